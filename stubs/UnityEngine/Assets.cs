// Stand-in for the Unity engine (not the engine): materials, textures and the other assets, loaded
// from Resources folders on disk or fetched by WWW, as the scripts use them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
	}

	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture texture;
			textures.TryGetValue(propertyName, out texture);
			return texture;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		static readonly byte[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		internal Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Takes a PNG's size from its header; anything else is refused.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if(data.Length < 24 || !data.Take(8).SequenceEqual(pngSignature))
			{
				return false;
			}
			width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			return true;
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
	}

	/// <summary>
	/// The bundle format is the engine's own, so a bundle hands back a blank asset of the asked type
	/// under the asked name.
	/// </summary>
	public class AssetBundle : Object
	{
		public Object Load(string name, Type type)
		{
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Every Resources folder is merged, as in Unity: the game's own beside the build, and any that
		/// the host adds.
		/// </summary>
		public static List<string> folders = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>
		/// Finds the file by its path without the extension; the same path gives back the same object.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach(string folder in folders)
			{
				string dir = Path.GetDirectoryName(Path.Combine(folder, path));
				if(!Directory.Exists(dir))
				{
					continue;
				}
				foreach(string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
				{
					string key = file + ":" + systemTypeInstance.Name;
					if(!loaded.ContainsKey(key))
					{
						loaded[key] = LoadFile(file, systemTypeInstance);
					}
					if(loaded[key] != null)
					{
						return loaded[key];
					}
				}
			}
			return null;
		}

		static Object LoadFile(string file, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset = null;
			switch(Path.GetExtension(file))
			{
				case ".prefab":
					if(type == typeof(GameObject))
					{
						GameObject prefab = new GameObject(string.Empty);
						prefab.renderer = new Renderer();
						prefab.renderer.sharedMaterial = new Material();
						prefab.renderer.sharedMaterial.name = name;
						asset = prefab;
					}
					break;

				case ".png":
					if(type == typeof(Texture2D))
					{
						Texture2D tex = new Texture2D();
						asset = tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
					}
					break;

				case ".wav":
				case ".ogg":
				case ".mp3":
					if(type == typeof(AudioClip))
					{
						asset = new AudioClip();
					}
					break;

				default:
					if(type == typeof(TextAsset))
					{
						asset = new TextAsset { text = File.ReadAllText(file) };
					}
					break;
			}
			if(asset != null)
			{
				asset.name = name;
			}
			return asset;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	/// <summary>
	/// Fetches a URL in the background, file:// from disk and http:// over the network.
	/// </summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		Task fetch;
		long received;
		long length;
		byte[] data = new byte[0];
		public string error;

		public WWW(string url)
		{
			fetch = Task.Run(() => Fetch(url));
		}

		public bool isDone { get { return fetch.IsCompleted; } }
		public float progress { get { return isDone ? 1f : length > 0 ? (float)received / length : 0f; } }
		public byte[] bytes { get { return data; } }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public AssetBundle assetBundle { get { return isDone && error == null ? new AssetBundle() : null; } }

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(data);
		}

		public void Dispose()
		{
		}

		async Task Fetch(string url)
		{
			try
			{
				Uri uri = new Uri(url);
				Stream input;
				if(uri.IsFile)
				{
					input = File.OpenRead(uri.LocalPath);
					length = input.Length;
				}
				else
				{
					HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
					response.EnsureSuccessStatusCode();
					length = response.Content.Headers.ContentLength ?? 0;
					input = await response.Content.ReadAsStreamAsync();
				}
				using(input)
				{
					MemoryStream output = new MemoryStream();
					byte[] buffer = new byte[81920];
					int count;
					while((count = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
						received += count;
					}
					data = output.ToArray();
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
		}
	}
}
