// Plays Unity's part for the game's scripts: creates game objects, adds the scripts' components so
// that their Awake runs, runs frames, hands on touches and application messages, and makes the
// calls that the game would make; one command for each part.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	const string usage = "usage: input analog|swipe|touchpad X,Y X,Y ...\n"
		+ "       assets DATA_DIR LIST_URL [texture:NAME|movie:NAME|clip:NAME ...]\n"
		+ "       zip URL FOLDER\n"
		+ "       zone RESOURCES_DIR ZONE_XML [TEXTURE ...]";

	public static int Main(string[] args)
	{
		switch(args.Length > 0 ? args[0] : string.Empty)
		{
			case "input":
				return Input(args);

			case "assets":
				return Assets(args);

			case "zip":
				return Zip(args);

			case "zone":
				return Zone(args);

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

	/// <summary>
	/// Updates the asset store in DATA_DIR from the content list at LIST_URL, then looks up each
	/// asset named.
	/// </summary>
	static int Assets(string[] args)
	{
		if(args.Length < 3)
		{
			Console.Error.WriteLine(usage);
			return 1;
		}
		Application.persistentDataPath = Directory.CreateDirectory(args[1]).FullName;
		GameObject store = new GameObject("Assets");
		AssetManager assets = store.AddComponent<AssetManager>();
		assets.pathToCytera[0] = args[2];
		assets.StartAssetUpdate();
		RunFrames();
		Console.WriteLine("doneInitializing: " + assets.doneInitializing + ", percentLoaded: " + assets.percentLoaded + ", totalUpdatekB: " + AssetManager.totalUpdatekB);
		Console.WriteLine(File.ReadAllText(Application.persistentDataPath + "/fileLocs.xml"));

		for(int i = 3; i < args.Length; i++)
		{
			string name = args[i].Substring(args[i].IndexOf(':') + 1);
			if(args[i].StartsWith("movie:"))
			{
				Console.WriteLine(args[i] + " -> " + AssetManager.GetMoviePath(name));
			}
			else if(args[i].StartsWith("clip:"))
			{
				AudioSource source = store.AddComponent<AudioSource>();
				AssetManager.SetAudioClip(source, name);
				RunFrames();
				Console.WriteLine(args[i] + " -> " + (source.clip == null ? "no clip" : "clip " + source.clip.name));
			}
			else
			{
				Material mat = new Material();
				AssetManager.SetTexture(mat, name);
				RunFrames();
				Texture tex = mat.mainTexture;
				Console.WriteLine(args[i] + " -> " + (tex == null ? "no texture" : "texture '" + tex.name + "' " + tex.width + "x" + tex.height));
			}
		}
		return 0;
	}

	/// <summary>
	/// Downloads the zip at URL and unpacks it into FOLDER, then quits as Unity would.
	/// </summary>
	static int Zip(string[] args)
	{
		if(args.Length < 3)
		{
			Console.Error.WriteLine(usage);
			return 1;
		}
		GameObject downloads = new GameObject("Zip");
		ZipDownloader zip = downloads.AddComponent<ZipDownloader>();
		zip.StartCoroutine(zip.DownloadAndProcessZip(args[1], args[2]));
		RunFrames();
		Console.WriteLine("successfulDownload: " + zip.successfulDownload + ", percentComplete: " + zip.percentComplete);
		foreach(string file in Directory.Exists(args[2]) ? Directory.GetFiles(args[2]) : new string[0])
		{
			Console.WriteLine(file);
		}
		downloads.SendMessage("OnApplicationQuit", null);
		return 0;
	}

	/// <summary>
	/// Sets up the zone from ZONE_XML in RESOURCES_DIR, loads its textures, then each TEXTURE, and
	/// dumps them, printing zoneTextures after each step.
	/// </summary>
	static int Zone(string[] args)
	{
		if(args.Length < 3)
		{
			Console.Error.WriteLine(usage);
			return 1;
		}
		Resources.folders.Add(Path.GetFullPath(args[1]));
		GameZoneAssetHandler zone = new GameObject("Zone").AddComponent<GameZoneAssetHandler>();
		zone.InitZoneAssets(args[2]);
		if(zone.zoneTextures == null)
		{
			return 1;
		}
		PrintZoneTextures("InitZoneAssets", zone);
		zone.LoadZoneAssets();
		RunFrames();
		PrintZoneTextures("LoadZoneAssets", zone);
		for(int i = 3; i < args.Length; i++)
		{
			zone.LoadSpecificTexture(args[i]);
			PrintZoneTextures("LoadSpecificTexture " + args[i], zone);
		}
		zone.DumpUnusedZoneAssets();
		PrintZoneTextures("DumpUnusedZoneAssets", zone);
		zone.DumpAllZoneAssets();
		PrintZoneTextures("DumpAllZoneAssets", zone);
		return 0;
	}

	static void PrintZoneTextures(string step, GameZoneAssetHandler zone)
	{
		Console.WriteLine(step + ": " + string.Join(", ", zone.zoneTextures.Select(tex => tex == null ? "empty" : tex.name)));
	}

	static void RunFrames()
	{
		while(Coroutine.RunFrame())
		{
		}
	}
}
