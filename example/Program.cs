// Plays Unity's part for the game's scripts: creates game objects, adds the scripts' components so
// that their Awake runs, runs frames, hands on touches and application messages, and makes the
// calls that the game would make; one command a job.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	const string usage = "usage: input analog|swipe|touchpad X,Y X,Y ...";

	public static int Main(string[] args)
	{
		switch(args.Length > 0 ? args[0] : string.Empty)
		{
			case "input":
				return Input(args);

			default:
				Console.Error.WriteLine(usage);
				return 1;
		}
	}

	/// <summary>
	/// Begins a touch at the first point, moves it through the others and ends it, printing each
	/// point with the direction that the manager's listener received.
	/// </summary>
	static int Input(string[] args)
	{
		GameObject pad = new GameObject("Input");
		InputProcessor processor;
		switch(args.Length > 2 ? args[1] : string.Empty)
		{
			case "analog":
				processor = pad.AddComponent<AnalogStickInputProcessor>();
				break;

			case "swipe":
				processor = pad.AddComponent<SwipeInputProcessor>();
				break;

			case "touchpad":
				processor = pad.AddComponent<TouchPadInputProcessor>();
				break;

			default:
				Console.Error.WriteLine(usage);
				return 1;
		}
		CHGameInputManager manager = pad.AddComponent<CHGameInputManager>();
		manager.inputProcessor = processor;
		string received = string.Empty;
		manager.inputCallBack = game => received = game.lastInput.ToString();
		Coroutine.RunFrame();

		Vector2 point = Vector2.zero;
		for(int i = 2; i < args.Length; i++)
		{
			string[] xy = args[i].Split(',');
			point = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
			received = "-";
			manager.ProcessTouch(i == 2 ? CHInputState.BEGAN : CHInputState.MOVED, point);
			Console.WriteLine(args[i] + (i == 2 ? " began" : " " + received));
		}
		manager.ProcessTouch(CHInputState.ENDED, point);
		return 0;
	}
}
