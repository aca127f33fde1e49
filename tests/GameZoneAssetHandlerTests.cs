using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameZoneAssetHandlerTests : IDisposable
{
	/// <summary>
	/// A zone as a game writes one: its materials show their textures in the main game and the
	/// default in the main menu, and one material can be hidden.
	/// </summary>
	class Cave : GameZoneAssetHandler
	{
		public override void PrepareForMainGame()
		{
			SetAllMaterials();
		}

		public override void PrepareForMainMenu()
		{
			SetAllMatsToDefault();
		}

		public void Hide(string matName)
		{
			SetMaterialToDefault(matName);
		}
	}

	string folder = Directory.CreateTempSubdirectory().FullName;
	Cave zone;

	/// <summary>
	/// Floor lists Stone and Moss, Wall lists Stone; Brick is in Resources but listed by none.
	/// </summary>
	public GameZoneAssetHandlerTests()
	{
		Directory.CreateDirectory(folder + "/Cave");
		Directory.CreateDirectory(folder + "/Textures");
		File.WriteAllText(folder + "/Cave/Layout.xml", "<Zone>"
			+ "<Floor Path=\"Cave\" Name=\"Floor\"><Tex TexID=\"_MainTex\" TexName=\"Stone\"/><Tex TexID=\"_Detail\" TexName=\"Moss\"/></Floor>"
			+ "<Wall Path=\"Cave\" Name=\"Wall\"><Tex TexID=\"_MainTex\" TexName=\"Stone\"/></Wall>"
			+ "</Zone>");
		File.WriteAllText(folder + "/Cave/Floor.prefab", string.Empty);
		File.WriteAllText(folder + "/Cave/Wall.prefab", string.Empty);
		foreach(string name in new[] { "Stone", "Brick", "Textures/Moss" })
		{
			File.Copy(Host.placeholder, folder + "/" + name + ".png");
		}
		// Moss is not in Resources but downloaded into the asset store's Textures folder.
		Application.persistentDataPath = folder;
		Resources.folders.Add(folder);
		zone = new GameObject("Zone").AddComponent<Cave>();
		zone.InitZoneAssets("Cave/Layout");
	}

	public void Dispose()
	{
		Resources.folders.Remove(folder);
	}

	/// <summary>
	/// The texture that a holder's material shows in a slot; the holders share their prefab's material.
	/// </summary>
	static string Shown(string matName, string texID)
	{
		return ((GameObject)Resources.Load("Cave/" + matName, typeof(GameObject))).renderer.sharedMaterial.GetTexture(texID).name;
	}

	string[] Cached()
	{
		return zone.zoneTextures.Select(tex => tex == null ? null : tex.name).ToArray();
	}

	void LoadAll()
	{
		zone.LoadZoneAssets();
		Host.RunFrames();
	}

	[Fact]
	public void LoadZoneAssets_CachesEachListedTextureOnceWhileTheSlotsShowTheDefault()
	{
		Assert.Equal(new string[] { null, null }, Cached());
		LoadAll();

		Assert.True(zone.doneLoading);
		Assert.Equal(new[] { "Stone", "Moss" }, Cached());
		Assert.Equal("DefaultTexture", Shown("Floor", "_MainTex"));
		Assert.Equal("DefaultTexture", Shown("Floor", "_Detail"));
		Assert.Equal("DefaultTexture", Shown("Wall", "_MainTex"));
	}

	[Fact]
	public void LoadSpecificTexture_ShowsAListedTextureOnEverySlotAndReusesTheCache()
	{
		zone.LoadSpecificTexture("Stone");
		zone.LoadSpecificTexture("Stone");
		zone.LoadSpecificTexture("Brick");

		Assert.Equal(new[] { "Stone", null }, Cached());
		Assert.Equal("Stone", Shown("Floor", "_MainTex"));
		Assert.Equal("Stone", Shown("Wall", "_MainTex"));
		Assert.Equal("DefaultTexture", Shown("Floor", "_Detail"));

		// A texture in a folder is named after its file, so it misses the cache; with no free slot it is dropped.
		File.WriteAllText(folder + "/Cave/Pit.xml", "<Zone><Wall Path=\"Cave\" Name=\"Wall\"><Tex TexID=\"_MainTex\" TexName=\"Cave/Lava\"/></Wall></Zone>");
		File.Copy(Host.placeholder, folder + "/Cave/Lava.png");
		Cave pit = new GameObject("Pit").AddComponent<Cave>();
		pit.InitZoneAssets("Cave/Pit");
		pit.LoadZoneAssets();
		Host.RunFrames();
		pit.LoadSpecificTexture("Cave/Lava");
		Assert.Equal("DefaultTexture", Shown("Wall", "_MainTex"));
	}

	[Fact]
	public void SetTextureOnMaterial_AppliesOnlyALoadedTextureToItsOwnSlot()
	{
		Assert.Contains("Moss is not a valid texture for material: Floor in _Detail", Host.Logged(() => zone.SetTextureOnMaterial("Floor", "Moss", "_Detail")));
		Assert.Equal("DefaultTexture", Shown("Floor", "_Detail"));

		LoadAll();
		zone.SetTextureOnMaterial("Floor", "Moss", "_Detail");
		Assert.Equal("Moss", Shown("Floor", "_Detail"));
		Assert.Contains("Stone is not a valid texture", Host.Logged(() => zone.SetTextureOnMaterial("Floor", "Stone", "_Detail")));
		Assert.Equal("Moss", Shown("Floor", "_Detail"));
	}

	[Fact]
	public void ZoneSubclass_ShowsAllMaterialsThenPutsTheDefaultBackWithoutDroppingTheCache()
	{
		LoadAll();
		zone.PrepareForMainGame();
		Assert.Equal(new[] { "Stone", "Moss", "Stone" }, new[] { Shown("Floor", "_MainTex"), Shown("Floor", "_Detail"), Shown("Wall", "_MainTex") });

		zone.Hide("Wall");
		Assert.Equal(new[] { "Stone", "Moss", "DefaultTexture" }, new[] { Shown("Floor", "_MainTex"), Shown("Floor", "_Detail"), Shown("Wall", "_MainTex") });

		zone.PrepareForMainMenu();
		Assert.Equal(new[] { "DefaultTexture", "DefaultTexture" }, new[] { Shown("Floor", "_MainTex"), Shown("Floor", "_Detail") });
		Assert.Equal(new[] { "Stone", "Moss" }, Cached());
	}

	[Fact]
	public void Dumps_FreeOnlyTexturesThatASlotNoLongerShowsAndDumpAllResetsEverything()
	{
		LoadAll();
		zone.PrepareForMainGame();
		zone.DumpUnusedZoneAssets();
		Assert.Equal(new[] { "Stone", "Moss" }, Cached());

		zone.Hide("Wall");
		zone.DumpUnusedZoneAssets();
		Assert.Equal(new[] { null, "Moss" }, Cached());

		zone.DumpAllZoneAssets();
		Assert.Equal(new string[] { null, null }, Cached());
		Assert.Equal("DefaultTexture", Shown("Floor", "_Detail"));
	}
}
