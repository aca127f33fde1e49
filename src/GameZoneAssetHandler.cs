/*
 * Loads a zone's material prefabs from an XML description in Resources, parents them under this
 * object and controls which textures their shared materials show. InitZoneAssets must run first.
 * It fills the materials array, sets every texture property to the shared default texture and
 * sizes zoneTextures to one slot per distinct texture name. LoadZoneAssets then fills those slots
 * through AssetManager and records each entry's slot in textureIdx. SetTextureOnMaterial,
 * SetAllMaterials or LoadSpecificTexture push slot textures onto the materials, and the Dump
 * methods restore defaults and free slots.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public struct TextureInfo
{
	/// <summary>
	/// Shader property name passed to SetTexture and GetTexture.
	/// </summary>
	public string textureID;
	/// <summary>
	/// Used both to request the texture from AssetManager and to match it against loaded textures'
	/// names.
	/// </summary>
	public string textureName;
	public bool isActive;
	/// <summary>
	/// Index into zoneTextures of the loaded texture, or -1 until a slot is assigned.
	/// </summary>
	public int textureIdx;
	/// <summary>
	/// True when the XML texture node has an InResources attribute at all; its value is not read.
	/// </summary>
	public bool inResources;
}

public struct MaterialInfo
{
	/// <summary>
	/// Textures go onto this object's renderer.sharedMaterial, so every renderer using that
	/// material asset changes with it.
	/// </summary>
	public GameObject holderObj;
	public TextureInfo[] textures;
}

public class GameZoneAssetHandler : MonoBehaviour
{
	/// <summary>
	/// Static, so it is loaded once and shared by every handler instance.
	/// </summary>
	protected static Texture2D defaultTex;
	public bool doneLoading = false;
	private MaterialInfo[] materials;
	/// <summary>
	/// Null entries are free slots, and a texture keeps its slot until a Dump method clears it.
	/// </summary>
	public Texture2D[] zoneTextures;
	
	public virtual void InitZoneAssets(string xmlFile)
	{
		if (defaultTex == null)
		{
			defaultTex = (Texture2D)Resources.Load("DefaultTexture", typeof(Texture2D));
		}
		
		transform.position = new Vector3(0, -100, 0);
		
		TextAsset ta = (TextAsset)Resources.Load(xmlFile, typeof(TextAsset));
		
		if (ta != null)
		{
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(ta.text);
			// Each child of the root describes one material; its prefab is loaded from
			// "Path/Name".
			XmlNode root = xml.FirstChild;
			
			materials = new MaterialInfo[root.ChildNodes.Count];
			List<String> builtTextureNames = new List<string>();
			
			for (int i = 0; i < materials.Length; i++)
			{
				XmlNode node = root.ChildNodes[i];
				materials[i].holderObj = (GameObject)GameObject.Instantiate(
										(GameObject)Resources.Load(node.Attributes["Path"].InnerText
											+ "/" + node.Attributes["Name"].InnerText,
										typeof(GameObject)));
				
				if (materials[i].holderObj != null)
				{
					materials[i].holderObj.name = node.Attributes["Name"].InnerText;
					materials[i].holderObj.transform.parent = transform;
					materials[i].holderObj.transform.localPosition = Vector3.zero;
				}
				
				// Each child of a material node is one texture entry, with TexID, TexName and an
				// optional InResources attribute.
				materials[i].textures = new TextureInfo[node.ChildNodes.Count];
				for (int t = 0; t < materials[i].textures.Length; t++)
				{
					XmlNode texNode = node.ChildNodes[t];
				
					materials[i].textures[t].inResources = !(texNode.Attributes["InResources"] == null);
					materials[i].textures[t].textureID = texNode.Attributes["TexID"].InnerText;
					materials[i].textures[t].textureName = texNode.Attributes["TexName"].InnerText;
					materials[i].textures[t].isActive = false;
					materials[i].textures[t].textureIdx = -1;
					
					// Until textures are loaded, every property shows the default texture.
					materials[i].holderObj.renderer.sharedMaterial.SetTexture(
							materials[i].textures[t].textureID, defaultTex);
							
					// Distinct names only size zoneTextures: two materials using "rock" and one
					// using "grass" give two slots.
					bool buildTex = true;
					foreach (string txName in builtTextureNames)
					{
						if (txName == materials[i].textures[t].textureName)
						{
							buildTex = false;
							break;
						}
					}
					
					if (buildTex)
					{
						builtTextureNames.Add(materials[i].textures[t].textureName);
					}
				}
			}
			
			zoneTextures = new Texture2D[builtTextureNames.Count];
			builtTextureNames.Clear();
		}
		else
		{
			Debug.LogError("COULD NOT LOAD " + xmlFile + " IN GameZoneAssetHandler");
		}
	}
	
	protected void SetAllMatsToDefault()
	{
		if (materials != null)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				for (int t = 0; t < materials[i].textures.Length; t++)
				{
					materials[i].holderObj.renderer.sharedMaterial.SetTexture(
							materials[i].textures[t].textureID, defaultTex);
				}
			}
		}
	}
	
	/// <summary>
	/// Matches the renderer's shared material name, not the holder's name, and resets only the
	/// first match. An error is logged if nothing matched or the match has no texture entries.
	/// </summary>
	protected void SetMaterialToDefault(string matName)
	{
		if (materials != null)
		{
			bool didSomething = false;
			
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i].holderObj.renderer.sharedMaterial.name == matName)
				{
					for (int t = 0; t < materials[i].textures.Length; t++)
					{
						materials[i].holderObj.renderer.sharedMaterial.SetTexture(
							materials[i].textures[t].textureID, defaultTex);
							
						didSomething = true;
					}
					
					break;
				}
			}
			
			if (!didSomething)
			{
				Debug.LogError(matName + " is not a valid material");
			}
		}
	}
	
	/// <summary>
	/// A texture with this name that is already in a slot is reused. Otherwise, if some entry
	/// references the name, it is fetched with the in-resources flag set to true and stored in the
	/// first empty slot. Then every entry with that name, in every material, gets the slot index
	/// and the texture. Nothing happens while zoneTextures is null.
	/// </summary>
	public void LoadSpecificTexture(string texName)
	{
		int whichTex = -1;
		
		if (zoneTextures != null)
		{
			for (int ct = 0; ct < zoneTextures.Length; ct++)
			{
				if (zoneTextures[ct] != null && zoneTextures[ct].name == texName)
				{
					Debug.Log("Got a match for: " + texName);
					whichTex = ct;
					break;
				}
			}
		}
		
		if (materials != null && zoneTextures != null)
		{
			if (whichTex == -1)
			{
				bool was_found = false;
				for (int i = 0; i < materials.Length; i++)
				{
					if (materials[i].textures != null)
					{
						for (int t = 0; t < materials[i].textures.Length; t++)
						{
							if (materials[i].textures[t].textureName == texName)
							{
								was_found = true;
								break;
							}
						}
					
						if (was_found)
						{
							break;
						}
					}
				}
	
				if (was_found)
				{
					for (int ct = 0; ct < zoneTextures.Length; ct++)
					{
						if (zoneTextures[ct] == null)
						{
							zoneTextures[ct] = AssetManager.GetTexture(texName, true);
							whichTex = ct;
							break;
						}
					}
					
					// If every slot is taken the texture is dropped and no material is changed.
					for (int i = 0; whichTex != -1 && i < materials.Length; i++)
					{
						for (int t = 0; t < materials[i].textures.Length; t++)
						{
							if (materials[i].textures[t].textureName == texName)
							{
								materials[i].textures[t].textureIdx = whichTex;
								materials[i].holderObj.renderer.sharedMaterial.SetTexture(
									materials[i].textures[t].textureID, zoneTextures[whichTex]);
							}
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < materials.Length; i++)
				{
					for (int t = 0; t < materials[i].textures.Length; t++)
					{
						if (materials[i].textures[t].textureName == texName)
						{
							materials[i].textures[t].textureIdx = whichTex;
							materials[i].holderObj.renderer.sharedMaterial.SetTexture(
								materials[i].textures[t].textureID, zoneTextures[whichTex]);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only the first material whose shared material name equals matName is examined. Within it the
	/// entry must match both name and property and hold an in-range slot index, so an entry still
	/// at -1 logs an error instead.
	/// </summary>
	public virtual void SetTextureOnMaterial(string matName, string texName, string texID = "_MainTex")
	{
		if (materials != null)
		{
			bool didSomething = false;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i].holderObj.renderer.sharedMaterial.name == matName)
				{
					for (int t = 0; t < materials[i].textures.Length; t++)
					{
						if (materials[i].textures[t].textureName == texName
							&& materials[i].textures[t].textureID == texID
							&& materials[i].textures[t].textureIdx >= 0
							&& materials[i].textures[t].textureIdx < zoneTextures.Length)
						{
							materials[i].holderObj.renderer.sharedMaterial.
													SetTexture(texID, zoneTextures[materials[i].textures[t].textureIdx]);
							
							didSomething = true;
							break;
						}
					}
					
					break;
				}
			}
			
			if (!didSomething)
			{
				Debug.LogError(texName + " is not a valid texture for material: "
									+ matName + " in " + texID);
			}
		}
	}
	
	/// <summary>
	/// Passes the holder object's name, which SetTextureOnMaterial compares with the shared
	/// material name, so an entry is applied only when those two names are equal.
	/// </summary>
	protected void SetAllMaterials()
	{
		if (materials != null)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i].textures == null)
				{
					continue;
				}
				
				for (int t = 0; t < materials[i].textures.Length; t++)
				{
					SetTextureOnMaterial(materials[i].holderObj.name, materials[i].textures[t].textureName,
										materials[i].textures[t].textureID);
				}
			}
		}
	}
	
	/// <summary>
	/// doneLoading stays false until the coroutine has finished its pass and waited one frame.
	/// </summary>
	public void LoadZoneAssets()
	{
		doneLoading = false;
		StartCoroutine(LoadZoneTextures());
	}
	
	
	/// <summary>
	/// All lookups run synchronously in the first step. A name already in a slot is reused;
	/// otherwise the texture is fetched with the entry's own inResources flag and placed in the
	/// first empty slot. Only textureIdx is recorded, so materials keep showing the default until a
	/// Set method applies the slots. A failed fetch logs an error and leaves the index as it was.
	/// </summary>
	private System.Collections.IEnumerator LoadZoneTextures()
	{
		for (int i = 0; i < materials.Length; i++)
		{
			for(int ct = 0; ct < materials[i].textures.Length; ct++)
			{
				bool wasLoaded = false;
				
				for (int clt = 0; clt < zoneTextures.Length; clt++)
				{
					if (zoneTextures[clt] != null && zoneTextures[clt].name == materials[i].textures[ct].textureName)
					{
						wasLoaded = true;
						materials[i].textures[ct].textureIdx = clt;
						break;
					}
				}
				
				if (!wasLoaded)
				{
					Texture2D getTex = AssetManager.GetTexture(materials[i].textures[ct].textureName, materials[i].textures[ct].inResources);
				
					if (getTex != null)
					{
						for (int clt = 0; clt < zoneTextures.Length; clt++)
						{
							if (zoneTextures[clt] == null)
							{
								zoneTextures[clt] = getTex;
								materials[i].textures[ct].textureIdx = clt;
								break;
							}
						}
					}
					else
					{
						Debug.LogError(materials[i].textures[ct].textureName + " failed to load in the Zone Handler");
					}
				}
			}
		}
		
		yield return 0;
		doneLoading = true;
	}
	
	/// <summary>
	/// Materials are reset first so the cleared textures hold no references when UnloadUnusedAssets
	/// runs; textureIdx values are not reset.
	/// </summary>
	public virtual void DumpAllZoneAssets()
	{
		foreach (MaterialInfo mat in materials)
		{
			for (int t = 0; t < mat.textures.Length; t++)
			{
				mat.holderObj.renderer.sharedMaterial.SetTexture(mat.textures[t].textureID, defaultTex);
			}
		}
		
		if (zoneTextures != null)
		{
			for (int ct = 0; ct < zoneTextures.Length; ct++)
			{
				zoneTextures[ct] = null;
			}
			
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Clears an entry's slot when the material property no longer shows that entry's texture, for
	/// example after SetMaterialToDefault, so the unload can free it.
	/// </summary>
	public virtual void DumpUnusedZoneAssets()
	{
		foreach (MaterialInfo mat in materials)
		{
			for (int t = 0; t < mat.textures.Length; t++)
			{
				Texture tex = mat.holderObj.renderer.sharedMaterial.GetTexture(mat.textures[t].textureID);
				
				if (tex != null && zoneTextures != null && tex.name != mat.textures[t].textureName
					&& mat.textures[t].textureIdx >= 0 && mat.textures[t].textureIdx < zoneTextures.Length)
				{
					zoneTextures[mat.textures[t].textureIdx] = null;
				}
			}
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Empty hooks that subclasses can override.
	/// </summary>
	public virtual void PrepareForMainMenu()
	{

	}
	
	public virtual void PrepareForMainGame()
	{
		
	}
}
