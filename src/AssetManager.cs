using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JsonFx.Json;

public class AssetManager : MonoBehaviour
{
	public static int totalUpdatekB;
	public static float percentDownloaded;
	XmlNode fileLocs; //A file to store the paths of all the assets, in an xml file of the same name
	string fileLocPath; //Path to load up the file locations from
	static AssetManager instance;
	
	//Bool to tell us if we are done initializing or not
	[HideInInspector]
	public bool doneInitializing = false;
	public float percentLoaded = 0;
	public static Texture2D loadedTexture;
	public static bool doneLoadingTexture = false;

	public string[] pathToCytera = 
	{
		"https://amps.content-service.example/amps/api/listassets/BH6-BaymaxBlast?language=ge&deviceModel=iphone&pageSize=500"
	};
	
	void Awake()
	{
		//Save the instance
		instance = this;
		
		//Set the path
		fileLocPath = Application.persistentDataPath + "/fileLocs.xml";
		
		//Check for the file existing
		if(!File.Exists(fileLocPath))
		{
			//Create a file if it doesn't exist
			XmlDocument tempDoc = new XmlDocument();
			// Version -1 marks a store that has never been updated, so any server manifest is
			// newer.
			tempDoc.LoadXml("<Files Version=\"-1\"></Files>");
			tempDoc.Save(fileLocPath);
		}
	}
	
	public void StartAssetUpdate()
	{
		StartCoroutine(UpdateAssetsAsync(pathToCytera[0]));
	}
	
	void UpdateAssets(string updateFilePath)
	{

		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
		}

		//Open up the file selector
		XmlDocument assetXML = new XmlDocument();
		assetXML.Load(fileLocPath);
		XmlNode assetRoot = assetXML.FirstChild;
		
		int assVer = int.Parse(assetRoot.Attributes["Version"].InnerText);

		// This method never downloads; any local version other than 666 marks init finished
		// immediately.
		if(assVer != 666)
		{
			doneInitializing = true;
			percentLoaded = 1f;
		}
	}

	private static bool IsInsideFolder(string folder, string filePath)
	{
		string fullFolder = Path.GetFullPath(folder);
		// A trailing separator is added so that a sibling folder sharing the prefix, such as
		// "Textures2", does not count as inside.
		if(!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
		{
			fullFolder += Path.DirectorySeparatorChar;
		}
		// Ordinal comparison is case-sensitive, so paths differing only in case count as outside.
		return Path.GetFullPath(filePath).StartsWith(fullFolder, System.StringComparison.Ordinal);
	}

	/// <summary>
	/// Returns the first entry whose "asset" equals assetName, or -1; entries without "asset" are
	/// skipped.
	/// </summary>
	int GetIndexOfAsset(Dictionary<string, object>[] arr, string assetName)
	{
		int retVal = -1;
		 
		for(int i = 0; i<arr.Length; i++)
		{
			if(arr[i].ContainsKey("asset"))
			{
				Debug.Log((string)arr[i]["asset"]);
				if(assetName == (string)(arr[i]["asset"]))
				{
					retVal = i;
					break;
				}
			}
		}
		return retVal;
	}
	
	IEnumerator UpdateAssetsAsync(string updateFilePath)
	{
		WWW request = null;

		//Load the server asset file locations
		request = new WWW(updateFilePath);

		//Wait it getting it
		while(!request.isDone) 
		{
			yield return 0;
		}

		Debug.Log("We have the JSON asset list from Cytera :" + request.text);

		Dictionary<string, object> serverResponse = new Dictionary<string, object>();
		
		if(request.isDone && request.text != string.Empty)
		{
            serverResponse = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(request.text);
		}
	
		request.Dispose();
		request = null;

		percentLoaded = .1f;
		
		Dictionary<string, object> result = null;
		if(serverResponse.ContainsKey("result"))
		{
			result = (Dictionary<string, object>)serverResponse["result"];
		}
		
		Dictionary<string, object>[] dataPaths = null;
		if(result != null)
		{
			if(result.ContainsKey("data"))
			{
				dataPaths = (Dictionary<string, object>[])result["data"];
			}
		}

		string xmlManifestPath = string.Empty;
		if(dataPaths != null)
		{
			//Get the index of our assets.xml file
			int assIdx = GetIndexOfAsset(dataPaths, "BH6Assets");
			
			if(assIdx != -1)
			{
				if(dataPaths[assIdx].ContainsKey("url"))
				{
					xmlManifestPath = (string)(dataPaths[assIdx]["url"]);
				}
			}
		}

		if(xmlManifestPath != string.Empty)
		{
			request = new WWW(xmlManifestPath);
		}
		
		// If no manifest URL was found there is nothing to wait for
		while(request != null && !request.isDone) 
		{
			// Creeps 1% per frame and caps at 23% while the manifest downloads, then jumps to 25%
			// when done.
			percentLoaded += .01f;
			if(percentLoaded >= .23f)
			{
				percentLoaded = .23f;
			}
			yield return 0;
		}
		percentLoaded = .25f;



		//Load the XML file from the given path; without one, it reads as the oldest version, so nothing is updated
		XmlDocument updateDoc = new XmlDocument();
		updateDoc.LoadXml(request != null && request.error == null ? request.text : "<Files Version=\"-1\"></Files>");
		if(request != null)
		{
			request.Dispose();
		}
		request = null;


		//Open up the file selector
		XmlDocument assetXML = new XmlDocument();
		assetXML.Load(fileLocPath);
		XmlNode assetRoot = assetXML.FirstChild;

		//Get the root node
		XmlNode updateRoot = updateDoc.FirstChild;
		
		//Only update new files, do not delete old ones. Some people may still need them
		
		//Do nothing unless the version is different
		if(int.Parse(updateRoot.Attributes["Version"].InnerText) > int.Parse(assetRoot.Attributes["Version"].InnerText))
		{
			//Create our new list
			List<XmlNode> newAssets = new List<XmlNode>();
			
			//Grab the first child of the update file
			XmlNode child = updateRoot.FirstChild;

			AssetManager.totalUpdatekB = 0;

			//Start going through the files
			while(child != null)
			{
				//See if the asset already exists or not
				XmlNode assetVer = assetRoot[child.Attributes["Name"].InnerText];
				
				//Assume we will add this child
				bool addIt = true;
				
				//If something is there, check version
				if(assetVer != null)
				{
					//Get file ver to see if it should load or not
					int fileVer = int.Parse(assetVer.Attributes["Version"].InnerText);
					
					//If we have the same file version, then don't add it
					if(fileVer == int.Parse(child.Attributes["Version"].InnerText))
					{
						addIt = false;
					}
				}
				
				//If we decide to add this child, do so
				if(addIt == true)
				{
					//Add up the totalUpdatekB
					if(child.Attributes["size"] != null)
					{
						AssetManager.totalUpdatekB += int.Parse(child.Attributes["size"].InnerText);
					}
					
					//Add it on
					newAssets.Add(child);
				}

				//Check to see if we need to get the next sibling
				child = child.NextSibling;
			}

			int totalDL = 0;
			// Max with 1 avoids a divide by zero when nothing needs downloading.
			float divVal = Mathf.Max(newAssets.Count, 1.0f);
			float perItemVal = 1.0f / divVal;
			bool skipped = false;

			foreach(XmlNode tn in newAssets)
			{
				//Find for AMPs
				if((tn.Attributes["Resources"] == null) && (tn.Attributes["Bundle"] == null))
				{
					int fileIdx = GetIndexOfAsset(dataPaths, tn.Attributes["Name"].InnerText);
					
					if(fileIdx == -1)
					{
						Debug.LogError(tn.Attributes["Name"].InnerText + " is not found on AMPs");
					}
					else
					{
						// Server sizes are added on top of the manifest "size" totals, so
						// totalUpdatekB may count a file twice when both are present.
						AssetManager.totalUpdatekB += (int)(dataPaths[fileIdx]["fileSize"]);
					}
				}
			}

			foreach(XmlNode tNode in newAssets)
			{
				string fileDir = string.Empty; //Get the file directory information

				//Do nothing for resources or bundles
				if(tNode.Attributes["Resources"] != null)
				{
					
				}
				else
				{
					if(tNode.Attributes["Bundle"] == null)
					{
						int fileIdx = GetIndexOfAsset(dataPaths, tNode.Attributes["Name"].InnerText);
						
						if(fileIdx == -1)
						{
							Debug.LogError(tNode.Attributes["Name"].InnerText + " is not found on AMPs");
							skipped = true;
							continue;
						}
						
						//Setup the file size to get
						int fileSize = (int)dataPaths[fileIdx]["fileSize"];
						string dlPath = (string)dataPaths[fileIdx]["url"];
						int fileProgress = 0;

						//Go for it
						request = new WWW(dlPath);
						while(!request.isDone)
						{
							//Update the file progress
							fileProgress = (int)(fileSize * request.progress);
							// Overall progress is bytes finished plus the expected share of the
							// current file, over the total; e.g. 100 done plus half of 200, over
							// 400, gives 0.5.
							percentDownloaded = ((float)totalDL + (float)fileProgress) / (float)AssetManager.totalUpdatekB;
							
							yield return 0;
						}
						totalDL += fileSize;
						
						//Leave a failed download unrecorded, so it is fetched again
						if(request.error != null)
						{
							Debug.LogError(tNode.Attributes["Name"].InnerText + " failed to download: " + request.error);
							request.Dispose();
							request = null;
							skipped = true;
							continue;
						}
						
						//Save differently depending on the file extension
						//We should never have a file without a file extension!!!
						//But this server sucks so we are currently saving everything here..
						string writePath = Application.persistentDataPath;
						switch(tNode.Attributes["extension"].InnerText)
						{
							case "png":
								fileDir = "/Textures/";
								writePath += "/Textures/";
								break;
							
							case "assetBundle":
								fileDir = "/Bundles/";
								writePath += "/Bundles/";
								break;
							
							case "m4v":
								fileDir = "/Movies/";
								writePath += "/Movies/";
								break;
							
							default:
								fileDir = "/";
								writePath += "/";
								break;
						}
						 if(!Directory.Exists(writePath))
	                     {
	                         Directory.CreateDirectory(writePath);
	                     }
	                     
	                     string folderPath = writePath;
	                     writePath += tNode.Attributes["Name"].InnerText + "." + tNode.Attributes["extension"].InnerText;

						// Asset names come from the downloaded manifest, so a name holding ".." or
						// a separator could point outside the target folder; such entries are
						// skipped and not recorded.
						if(!IsInsideFolder(folderPath, writePath))
						{
							Debug.LogError(tNode.Attributes["Name"].InnerText + " has a file name outside of " + folderPath);
							request.Dispose();
							request = null;
							continue;
						}
						
						//Write it out in chunks
						using(FileStream oStream = new FileStream(writePath, FileMode.Create, FileAccess.Write))
						{
							//Write out the file
							oStream.Write(request.bytes, 0, request.bytes.Length);

							//Close it up
							oStream.Close();
						}
						request.Dispose();
						request = null;						
					}
				}

				// Elements are looked up by tag name, so each asset name must be a valid XML
				// element name or CreateElement throws.
				XmlNodeList elemList = assetXML.GetElementsByTagName(tNode.Attributes["Name"].InnerText);
				
				XmlElement elem = null;
				//If the idx is -1, create a new root element to write
				if(elemList.Count == 0)
				{
					elem = assetXML.CreateElement(tNode.Attributes["Name"].InnerText);
										
					assetRoot.AppendChild(elem);
				}
				else
				{
					//Otherwise grab the existing element
					elem = (XmlElement)elemList[0];
				}
					
				//Set the version information
				elem.SetAttributeNode(assetXML.CreateAttribute("Version"));
				elem.SetAttribute("Version", tNode.Attributes["Version"].InnerText);
					
				//Check to see if it we should load from resources
				if(tNode.Attributes["Resources"] != null)
				{
					elem.SetAttributeNode(assetXML.CreateAttribute("Resources"));
					elem.SetAttribute("Resources", string.Empty);
							
					elem.SetAttributeNode(assetXML.CreateAttribute("Path"));
					elem.SetAttribute("Path", tNode.InnerText);
				}
				else if(tNode.Attributes["Bundle"] != null)
				{
					elem.SetAttributeNode(assetXML.CreateAttribute("Bundle"));
						
					//Set the path
					elem.SetAttribute("Bundle", tNode.Attributes["Bundle"].InnerText);
						
					elem.SetAttributeNode(assetXML.CreateAttribute("Path"));
					elem.SetAttribute("Path", string.Empty);
				}
				else
				{
					//Write out the file path
					elem.SetAttributeNode(assetXML.CreateAttribute("Path"));
					elem.SetAttribute("Path", Application.persistentDataPath + fileDir);
				}
					
				//If the path has h or w, set it too
				if(tNode.Attributes["h"] != null)
				{	
					elem.SetAttributeNode(assetXML.CreateAttribute("h"));
					elem.SetAttribute("h", tNode.Attributes["h"].InnerText);
				}
						
				if(tNode.Attributes["w"] != null)
				{
					elem.SetAttributeNode(assetXML.CreateAttribute("w"));
					elem.SetAttribute("w", tNode.Attributes["w"].InnerText);
				}
					
				// Asset writes fill 70% of the bar spread evenly across items, capped at 95% until
				// the final step sets 100%.
				percentLoaded += perItemVal * .7f;
				if(percentLoaded > .95f)
				{
					percentLoaded = .95f;
				}
				
				// Saving after each asset keeps finished downloads recorded if the loop stops
				// partway; the root Version is only raised after all assets, so an interrupted
				// or incomplete update is retried next launch.
				assetXML.Save(fileLocPath);
			}
			//Cleanup
			XmlNodeList rootList = assetXML.GetElementsByTagName("Files");
			
			if(rootList.Count > 0 && !skipped)
			{
				XmlElement rootElement = (XmlElement)(rootList[0]);
				// Root Version is raised last, and only when no asset was missing or failed;
				// assets whose version already matches are never fetched again.
				rootElement.SetAttribute("Version", updateRoot.Attributes["Version"].InnerText);
				assetXML.Save(fileLocPath);
			}
			
		}
		else
		{
			Debug.Log("Nothing to update");
		}
		
		fileLocs = assetRoot;
		
		percentLoaded = 1f;
		yield return 0;
		// doneInitializing is set one frame after percentLoaded reaches 1, so a listener can see a
		// full bar before init is flagged.
		doneInitializing = true;
	}

	public static void SetTextureOnMatFromResources(Material mat, string relativeResourcesPath)
	{
		//Bail if no material
		if(mat == null)
		{
			Debug.LogError("SetTextureOnMatFromResources: mat is null for texture: " + relativeResourcesPath);
			return;
		}

		//Load in a texture and cast it
		Texture2D tempTex = (Texture2D)Resources.Load(relativeResourcesPath, typeof(Texture2D));

		//If it is valid, set it to the material
		if(tempTex != null)
		{
			mat.mainTexture = tempTex;
		}
		else
		{
			Debug.LogError("SetTextureOnMatFromResources: " + relativeResourcesPath + " could not be loaded!");
		}

	}
	
	public static string GetMoviePath(string fileName)
	{
		string resultPath = null;
		
		//Find our fileName
		XmlNode assetNode = instance.fileLocs[fileName];
		
		//Check to see if we found our asset
		if(assetNode != null)
		{
			//Set the name to the proper append info
			resultPath = assetNode.Attributes["Path"].InnerText + fileName + ".m4v";
		}
		else
		{
			Debug.LogError("Path for movie: " + fileName + " is null. No such asset exists");
		}

		return resultPath;		
	}
	public static void SetAudioClip(AudioSource sourceToSet, string fileName)
	{
		//Find our fileName
		XmlNode assetNode = instance.fileLocs[fileName];
		
		//If they are inside of resources, load it up and set it i
		if(assetNode != null && sourceToSet != null)
		{
			if(assetNode.Attributes["Resources"] != null)
			{
				sourceToSet.clip = (AudioClip)Resources.Load(assetNode.Attributes["Path"].InnerText + fileName, typeof(AudioClip));
			}
			else
			{
				instance.StartCoroutine(instance.SetClipAsync(assetNode, sourceToSet));
			}
		}
		else
		{
			if(sourceToSet == null)
			{
				Debug.LogError ("AudioSource is NULL and can not set the clip: " + fileName);
			}
			
			if(assetNode == null)
			{
				Debug.LogError("AudioClip: " + fileName + " doesn't exist!");
			}
		}
	}

	public static Texture2D GetTexture(string textureName, bool inResources = false)
	{
		Texture2D tex = null;
		// Resources are tried first, so a bundled texture shadows a downloaded PNG of the same
		// name.
		tex = (Texture2D)Resources.Load(textureName, typeof(Texture2D));
		if(tex == null)
		{
			if(File.Exists(Application.persistentDataPath + "/Textures/" + textureName + ".png"))
			{
				//Load it in if it is
				tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				//Name it after its file, as a texture from Resources is, so that caches find it
				tex.name = textureName;
				byte[] bytArr = File.ReadAllBytes(Application.persistentDataPath + "/Textures/" + textureName + ".png");
				if(!tex.LoadImage(bytArr))
				{
					Debug.LogError("ERROR LOADING FILE: " + Application.persistentDataPath + "/Textures/" + textureName + ".png... Setting texture to NULL");
					tex = null;
				}
			}
			else
			{
				Debug.LogError("NO FILE: " + Application.persistentDataPath + "/Textures/" + textureName + ".png");
			}
		}
		return tex;
	}
	public static void SetTexture(Material matToSet, string textureName, string textureChannel)
	{	
		//Find your texture name
		XmlNode assetNode = instance.fileLocs[textureName];
		
		//If they are inside of resources, load it up and set it i
		if(assetNode != null && matToSet != null)
		{
			if(assetNode.Attributes["Resources"] != null)
			{
				matToSet.mainTexture = (Texture2D)Resources.Load(assetNode.Attributes["Path"].InnerText + textureName, typeof(Texture2D));
			}
			else
			{
				instance.StartCoroutine(instance.SetMaterialAsync(assetNode, matToSet, textureChannel));
			}
		}
		else
		{
			if(matToSet == null)
			{
				Debug.LogError("Material is NULL and can not set the texture: " + textureName);
			}
			
			if(assetNode == null)
			{
				Debug.LogError("Texture: " + textureName + " doesn't exist!");
			}
		}
	}
	
	public static void SetTexture(Material matToSet, string textureName)
	{
		SetTexture(matToSet, textureName, "_MainTex");
	}
	
	//Load the Tex
	public static void LoadTexture(string texName)
	{
		doneLoadingTexture = true;
		loadedTexture = (Texture2D)Resources.Load(texName, typeof(Texture2D));
	}
	
	//Method to load a texture, with filters
	IEnumerator LoadTextureAsync(string texName)
	{
		//Find your texture name
		XmlNode assetNode = instance.fileLocs[texName];
		if(assetNode != null)
		{
			if(assetNode.Attributes["Resources"] != null)
			{
				loadedTexture = (Texture2D)Resources.Load(assetNode.Attributes["Path"].InnerText + texName, typeof(Texture2D));
				yield return 0;
			}
			else if(assetNode.Attributes["Bundle"] != null)
			{
				XmlNode bundleLoc = instance.fileLocs[assetNode.Attributes["Bundle"].InnerText];
				if(bundleLoc != null)
				{
				//Go for it
					WWW dl = new WWW("file://" + bundleLoc.Attributes["Path"].InnerText + assetNode.Attributes["Bundle"].InnerText + ".assetBundle");
					while(!dl.isDone)
					{
						yield return 0;
					}
					
					//Get the bundle
					AssetBundle bundle = dl.assetBundle;
					dl.Dispose();
					dl = null;
					loadedTexture = (Texture2D)bundle.Load(assetNode.Name, typeof(Texture2D));
					// Unload(false) keeps the loaded texture alive while freeing the bundle
					// itself.
					bundle.Unload(false);
				}
				else
				{
					Debug.LogError("Texture: " + assetNode.Name + " Bundle location isn't set");
				}
			}
			else if(assetNode.Attributes["w"] != null && assetNode.Attributes["h"] != null && assetNode.Attributes["Path"] != null)
			{
				//Create a texture of the correct size
				loadedTexture = new Texture2D(int.Parse(assetNode.Attributes["w"].InnerText), int.Parse(assetNode.Attributes["h"].InnerText), TextureFormat.ARGB32, false);
				
				// The stored Path already ends in a separator, so name and extension are appended
				// directly.
				WWW www = new WWW("file://" + assetNode.Attributes["Path"].InnerText + texName + ".png");
				
				Debug.Log("Path to load from: " + assetNode.Attributes["Path"].InnerText + texName + ".png");
				
				while(!www.isDone)
				{
					yield return 0;
				}
				www.LoadImageIntoTexture(loadedTexture);
				www.Dispose();
			}
			else
			{
				Debug.LogError("Texture: " + assetNode.Name + "isn't in resources, an asset bundle, nor has the width, height, or path values set");
			}
		}
		else
		{
			Debug.LogError("Texture: " + texName + " doesn't exist!");
			yield return 0;
		}
		
		//Tell us that it loaded up
		doneLoadingTexture = true;
	}
	
	//Method to set a material, with filters
	//Load up the materials
	IEnumerator SetMaterialAsync(XmlNode assetNode, Material matToSet, string textureChannel)
	{

		//Check to see if they are using an asset bundle
		if(assetNode.Attributes["Bundle"] != null)
		{
			XmlNode bundleLoc = instance.fileLocs[assetNode.Attributes["Bundle"].InnerText];
			if(bundleLoc != null)
			{
				//Go for it
					WWW dl = new WWW("file://" + bundleLoc.Attributes["Path"].InnerText + assetNode.Attributes["Bundle"].InnerText + ".assetBundle");
				while(!dl.isDone)
				{
					yield return 0;
				}
				
				//Get the bundle
				AssetBundle bundle = dl.assetBundle;

				dl.Dispose();
				dl = null;

				matToSet.SetTexture(textureChannel, (Texture2D)bundle.Load(assetNode.Name, typeof(Texture2D)));
				bundle.Unload(false);
			}
			else
			{
				Debug.LogError("Texture: " + assetNode.Name + " Bundle location isn't set");
			}
		}
		else if(assetNode.Attributes["w"] != null && assetNode.Attributes["h"] != null && assetNode.Attributes["Path"] != null)
		{
			//Create a texture of the correct size
			Texture2D setTex = new Texture2D(int.Parse(assetNode.Attributes["w"].InnerText), int.Parse(assetNode.Attributes["h"].InnerText), TextureFormat.ARGB32, false);
			
			//Load the image into the material
			WWW www = new WWW("file://" + assetNode.Attributes["Path"].InnerText + assetNode.Name + ".png");
			
			Debug.Log("Path to load from: " + assetNode.Attributes["Path"].InnerText + assetNode.Name + ".png");
			
			while(!www.isDone)
			{
				yield return 0;
			}
			
			www.LoadImageIntoTexture(setTex);
			www.Dispose();
			
			//Set the material's main texture to our new texture
			matToSet.SetTexture(textureChannel, setTex);
		}
		else
		{
			Debug.LogError("Texture: " + assetNode.Name + "isn't in resources, an asset bundle, nor has the width, height, or path values set");
		}
	}
	
	IEnumerator SetClipAsync(XmlNode assetNode, AudioSource sourceToSet)
	{
		if(assetNode.Attributes["Bundle"] != null)
		{
			XmlNode bundleLoc = instance.fileLocs[assetNode.Attributes["Bundle"].InnerText];
			if(bundleLoc != null)
			{
				//Go for it
					WWW dl = new WWW("file://" + bundleLoc.Attributes["Path"].InnerText + assetNode.Attributes["Bundle"].InnerText + ".assetBundle");
				while(!dl.isDone)
				{
					yield return 0;
				}
				
				//Get the bundle
				AssetBundle bundle = dl.assetBundle;
				dl.Dispose();
				dl = null;
				sourceToSet.clip = (AudioClip)bundle.Load(assetNode.Name, typeof(AudioClip));
				bundle.Unload(false);
			}
			else
			{
				Debug.LogError("AudioClip: " + assetNode.Name + " Bundle location isn't set");
			}
		}
	}
}
