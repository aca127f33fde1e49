using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class AssetManagerTests
{
	string server = Directory.CreateTempSubdirectory().FullName;
	string data;

	public AssetManagerTests()
	{
		data = Directory.CreateDirectory(server + "/data").FullName;
		Application.persistentDataPath = data;
		File.Copy(Host.placeholder, server + "/Logo.png");
		File.WriteAllText(server + "/Intro.m4v", "movie");
		File.WriteAllText(server + "/Sounds.assetBundle", "bundle");
	}

	/// <summary>
	/// Serves the manifest and the given files in a content list, each file under its path without
	/// the extension, and runs the update as the game starts it.
	/// </summary>
	AssetManager UpdateFrom(string manifest, params string[] files)
	{
		File.WriteAllText(server + "/manifest.xml", manifest);
		string list = "{\"asset\":\"BH6Assets\",\"url\":\"file://" + server + "/manifest.xml\"}";
		foreach(string file in files)
		{
			string path = server + "/" + Path.GetFileName(file);
			list += ",{\"asset\":\"" + Path.ChangeExtension(file, null) + "\",\"url\":\"file://" + path + "\",\"fileSize\":" + (File.Exists(path) ? new FileInfo(path).Length : 0) + "}";
		}
		File.WriteAllText(server + "/list.json", "{\"result\":{\"data\":[" + list + "]}}");

		AssetManager assets = new GameObject("Assets").AddComponent<AssetManager>();
		assets.pathToCytera[0] = "file://" + server + "/list.json";
		assets.StartAssetUpdate();
		Host.RunFrames();
		return assets;
	}

	XmlElement FileLocs()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(data + "/fileLocs.xml");
		return doc.DocumentElement;
	}

	[Fact]
	public void StartAssetUpdate_DownloadsAndRecordsNewAssetsThatTheLookUpsFind()
	{
		AssetManager assets = UpdateFrom("<Assets Version=\"2\">"
			+ "<Logo Name=\"Logo\" Version=\"1\" extension=\"png\" w=\"8\" h=\"8\" size=\"5\"/>"
			+ "<Intro Name=\"Intro\" Version=\"1\" extension=\"m4v\"/>"
			+ "<Sounds Name=\"Sounds\" Version=\"1\" extension=\"assetBundle\"/>"
			+ "<Jingle Name=\"Jingle\" Version=\"1\" Bundle=\"Sounds\"/>"
			+ "<Blank Name=\"DefaultTexture\" Version=\"1\" Resources=\"\"></Blank>"
			+ "</Assets>", "Logo.png", "Intro.m4v", "Sounds.assetBundle");

		Assert.True(assets.doneInitializing);
		Assert.Equal(1f, assets.percentLoaded);
		Assert.Equal(5 + new FileInfo(Host.placeholder).Length + 5 + 6, AssetManager.totalUpdatekB);
		Assert.Equal(File.ReadAllBytes(Host.placeholder), File.ReadAllBytes(data + "/Textures/Logo.png"));
		Assert.Equal("movie", File.ReadAllText(data + "/Movies/Intro.m4v"));
		Assert.True(File.Exists(data + "/Bundles/Sounds.assetBundle"));

		XmlElement fileLocs = FileLocs();
		Assert.Equal("2", fileLocs.GetAttribute("Version"));
		Assert.Equal(data + "/Textures/", fileLocs["Logo"].GetAttribute("Path"));
		Assert.Equal("8", fileLocs["Logo"].GetAttribute("w"));
		Assert.Equal("Sounds", fileLocs["Jingle"].GetAttribute("Bundle"));
		Assert.True(fileLocs["DefaultTexture"].HasAttribute("Resources"));

		Assert.Equal(data + "/Movies/Intro.m4v", AssetManager.GetMoviePath("Intro"));
		Material downloaded = new Material();
		Material fromResources = new Material();
		AudioSource source = new GameObject("Audio").AddComponent<AudioSource>();
		AssetManager.SetTexture(downloaded, "Logo");
		AssetManager.SetTexture(fromResources, "DefaultTexture");
		AssetManager.SetAudioClip(source, "Jingle");
		Host.RunFrames();
		Assert.Equal(8, downloaded.mainTexture.width);
		Assert.Equal("DefaultTexture", fromResources.mainTexture.name);
		Assert.Equal("Jingle", source.clip.name);
	}

	[Fact]
	public void StartAssetUpdate_SkipsAnAssetMissingFromTheListFailingOrNamedOutsideItsFolderAndKeepsTheOldVersion()
	{
		File.Copy(Host.placeholder, server + "/Escape.png");
		string log = Host.Logged(() => UpdateFrom("<Assets Version=\"1\">"
			+ "<Ghost Name=\"Ghost\" Version=\"1\" extension=\"png\"/>"
			+ "<Lost Name=\"Lost\" Version=\"1\" extension=\"png\"/>"
			+ "<Escape Name=\"../Escape\" Version=\"1\" extension=\"png\"/>"
			+ "<Logo Name=\"Logo\" Version=\"1\" extension=\"png\"/>"
			+ "</Assets>", "../Escape.png", "Lost.png", "Logo.png"));

		Assert.Contains("Ghost is not found", log);
		Assert.Contains("Lost failed to download", log);
		Assert.Contains("../Escape has a file name outside", log);
		Assert.False(File.Exists(data + "/Escape.png"));
		Assert.False(File.Exists(data + "/Textures/Lost.png"));
		Assert.True(File.Exists(data + "/Textures/Logo.png"));
		Assert.Equal("Logo", Assert.Single(FileLocs().ChildNodes.Cast<XmlNode>()).Name);
		// The old version stays, so the next launch tries the skipped assets again.
		Assert.Equal("-1", FileLocs().GetAttribute("Version"));
	}

	[Fact]
	public void StartAssetUpdate_ChangesNothingWhenTheManifestIsNotNewer()
	{
		File.WriteAllText(data + "/fileLocs.xml", "<Files Version=\"2\"></Files>");
		AssetManager assets = UpdateFrom("<Assets Version=\"2\"><Logo Name=\"Logo\" Version=\"1\" extension=\"png\"/></Assets>", "Logo.png");

		Assert.True(assets.doneInitializing);
		Assert.False(Directory.Exists(data + "/Textures"));
		Assert.Equal("<Files Version=\"2\"></Files>", File.ReadAllText(data + "/fileLocs.xml"));

		// Nor when the content list, and so the manifest, cannot be had.
		assets.pathToCytera[0] = "file://" + server + "/missing.json";
		assets.doneInitializing = false;
		assets.StartAssetUpdate();
		Host.RunFrames();
		Assert.True(assets.doneInitializing);
		Assert.Equal("<Files Version=\"2\"></Files>", File.ReadAllText(data + "/fileLocs.xml"));
	}

	[Fact]
	public void TextureLookUps_LoadFromResourcesThenTexturesAndRefuseAFileThatIsNoImage()
	{
		Directory.CreateDirectory(data + "/Textures");
		File.Copy(Host.placeholder, data + "/Textures/Photo.png");
		File.WriteAllText(data + "/Textures/Broken.png", "not an image");

		Assert.Equal("DefaultTexture", AssetManager.GetTexture("DefaultTexture").name);
		Assert.Equal(8, AssetManager.GetTexture("Photo").height);
		Assert.Contains("ERROR LOADING FILE", Host.Logged(() => Assert.Null(AssetManager.GetTexture("Broken"))));

		Material mat = new Material();
		AssetManager.SetTextureOnMatFromResources(mat, "DefaultTexture");
		AssetManager.LoadTexture("DefaultTexture");
		Assert.Equal("DefaultTexture", mat.mainTexture.name);
		Assert.Equal("DefaultTexture", AssetManager.loadedTexture.name);
	}
}
