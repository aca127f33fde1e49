using UnityEngine;
using System.Collections;
using System.Xml;
using System.Globalization;

public class AnalogStickInputProcessor : InputProcessor 
{
	bool needsInit = false; //Lets us know whether or not we need to reset the center position of the input	
	Vector2 centerPos = Vector2.zero; //Center of the input
	Vector2 currPos = Vector2.zero; //The current position that we are poking the input

	public AnalogStickInputProcessor(){}
	float horizontalDist = 50f;
	float verticalDist = 50f;
	float horizontalBias = 1.0f;

	void Awake()
	{
		StartCoroutine("LoadInit");
	}

	/// <summary>
	/// Settings fall back to defaults for any missing node; a non-numeric value makes float.Parse
	/// throw and leaves later settings at defaults.
	/// </summary>
	IEnumerator LoadInit()
	{	
		string xmlFile = string.Empty;
		//Fallback to local file if server is down or uploading the file failed
		if(xmlFile == string.Empty)
		{
			TextAsset tempText = (TextAsset)Resources.Load("InputInit/AnalogInputInit", typeof(TextAsset));
			xmlFile = tempText.text;

			Debug.Log("Loaded from local File");
		}
		Debug.Log("XML File: " + xmlFile);
		XmlDocument doc = new XmlDocument();
		
		//load as text
		doc.LoadXml(xmlFile);
		XmlNode root = doc.FirstChild;
		
		//Done talking to the server, so go ahead and setup our object
		XmlNode tNode = root["HorizontalValue"];
		if(tNode != null)
		{	
			horizontalDist = float.Parse(tNode.InnerText, CultureInfo.InvariantCulture);
		}
		
		tNode = root["VerticalValue"];
		if(tNode != null)
		{
			verticalDist = float.Parse(tNode.InnerText, CultureInfo.InvariantCulture);
		}
	
		tNode = root["HorizontalBias"];
		if(tNode != null)
		{
			horizontalBias = float.Parse(tNode.InnerText, CultureInfo.InvariantCulture);
		}
		yield return 0;
	}
	
	//Called when the input gets poked
	public override InputResult ProcessInput(Vector2 deltaChange)
	{
		if(needsInit)
		{
			Init(deltaChange);
		}

		//Store which input happened
		InputResult input = InputResult.input_None;

		currPos += deltaChange;

		float horiz = 0f;

		float horizontalMag = 0; 
		float verticalMag = 0;
		// Direction is measured from centerPos, which moves to the current touch after each
		// reported move, so a long drag reports a move each time it covers another threshold
		// distance.
		Vector2 dir = currPos - centerPos;
		float mag = dir.magnitude;
		dir.Normalize();
		
		// Both thresholds test the same full drag length, not the x or y part; with the default
		// 50, a 30 by 30 drag (length about 42) yields no move.
		if(mag >= horizontalDist)
		{
			horizontalMag = 1.0f;
		}
		else
		{
			horizontalMag = 0;
		}
		
		float vert = 0f;
		
		if(mag >= verticalDist)
		{
			verticalMag = 1.0f;
		}
		else
		{
			verticalMag = 0;
		}
		
		horiz = Vector2.Dot(new Vector2(1f, 0f), dir);
		vert = Vector2.Dot(new Vector2(0f, 1f), dir);
		// A horizontalBias above 1 favours left and right on near-diagonal drags; a bias of 0
		// leaves only up and down.
		horiz *= horizontalBias * horizontalMag;
		vert *= verticalMag;
		
		// On a tie, such as an exact diagonal, horizontal wins; with both magnitudes zero nothing
		// is reported and the center stays put.
		if(Mathf.Abs(vert) > Mathf.Abs(horiz))
		{
			if(vert > 0)
			{
				input = InputResult.input_UP;
 			}
			else
			{
				input = InputResult.input_DOWN;
			}
			
			Init(currPos);
		}
		else if(horiz != 0f)
		{
			if(horiz > 0)
			{
				input = InputResult.input_RIGHT;
			}
			else
			{
				input = InputResult.input_LEFT;
			}
			Init(currPos);
		}		

		return input;
	}

	//Called when the player lifts their finger up
	public override void Reset()
	{
		centerPos = Vector2.zero; //Put the center back to the origin
		currPos = Vector2.zero; //Reset the pointer
	}

	//Called when the player first touches the input
	public override void Init(Vector2 startingTouchPos)
	{
		needsInit = false; //We have already initialized
		// Setting both to the touch point makes the first delta measure from where the finger
		// landed rather than from the origin.
		centerPos = currPos = startingTouchPos; //We are currently touching a spot, so don't have it snap; 
	}

	public override void Clear(){}
}
