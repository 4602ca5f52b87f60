// Stand-in for UnityEngine.Resources, TextAsset, Texture2D and AssetBundle (Unity engine): assets read from the Resources folder beside the program,
// bundles from placeholder files.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] _bytes;

		public TextAsset(string text)
		{
			_bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			_bytes = bytes;
		}

		public byte[] bytes => _bytes;

		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public override string ToString() => text;
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// Only the size is kept and no pixels are allocated, unlike Unity, whose texture has pixel
		/// data of that size.
		/// </summary>
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// Files under <program folder>/Resources, looked up by their path without extension (as Unity does). By extension a file gives a
	// TextAsset (text and data files), an AudioClip (sound) or a Texture2D / Sprite (image); all but text are blank placeholders.
	// A typed load of an AudioClip, Sprite or texture with no file gives a blank placeholder named after the path; anything else null.
	public static class Resources
	{
		private static readonly string[] s_textExtensions = { ".txt", ".json", ".csv", ".tsv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt", ".md" };
		private static readonly string[] s_audioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".flac" };
		private static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff" };

		public static string RootPath => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string file = Find(path);
			Object asset = file == null ? Placeholder(path, type) : FromFile(path, file, type);
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest { asset = Load(path, type) };
			// Completes before returning, unlike Unity, which finishes the load over later frames.
			request.Complete();
			return request;
		}

		// Nothing is cached, so there is nothing to free.
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			// Completes at once and frees nothing, unlike Unity, which unloads unused assets over
			// later frames.
			op.Complete();
			return op;
		}

		private static string Find(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string full = Path.Combine(RootPath, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			return Directory.EnumerateFiles(dir)
				.Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		}

		private static Object FromFile(string path, string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileName(path);
			if (s_textExtensions.Contains(ext))
			{
				return new TextAsset(name, File.ReadAllBytes(file));
			}
			if (s_audioExtensions.Contains(ext))
			{
				return new AudioClip(name, 0f);
			}
			if (s_imageExtensions.Contains(ext))
			{
				return type == typeof(Sprite) ? new Sprite(name) : new Texture2D(0, 0) { name = name };
			}
			return null;
		}

		private static Object Placeholder(string path, Type type)
		{
			string name = Path.GetFileName(path ?? "");
			if (type == typeof(AudioClip))
			{
				return new AudioClip(name, 0f);
			}
			if (type == typeof(Sprite))
			{
				return new Sprite(name);
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				return new Texture2D(0, 0) { name = name };
			}
			return null;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : ResourceRequest
	{
	}

	// Unity reads bundles built from the project's assets; here a bundle file is a placeholder: JSON naming each asset with the count
	// of each Sprite[] field, e.g. {"AssetList": {"CardArt": 12}}. An asset is made as the type asked for, with a blank sprite in each
	// Sprite field and that many blank sprites in each Sprite[] field (none if the file names no count).
	public sealed class AssetBundle : Object
	{
		private readonly JsonElement _assets;

		private AssetBundle(string name, JsonElement assets)
		{
			this.name = name;
			_assets = assets;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundle bundle = File.Exists(path) ? new AssetBundle(Path.GetFileName(path), JsonDocument.Parse(File.ReadAllText(path)).RootElement) : null;
			AssetBundleCreateRequest request = new AssetBundleCreateRequest { assetBundle = bundle };
			request.Complete();
			return request;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object asset = _assets.TryGetProperty(name, out JsonElement counts) ? MakeAsset(name, type, counts) : null;
			AssetBundleRequest request = new AssetBundleRequest { asset = type.IsInstanceOfType(asset) ? asset : null };
			request.Complete();
			return request;
		}

		private static Object MakeAsset(string name, Type type, JsonElement counts)
		{
			Object asset = (Object)Activator.CreateInstance(type);
			asset.name = name;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.FieldType == typeof(Sprite))
				{
					field.SetValue(asset, new Sprite(field.Name));
				}
				else if (field.FieldType == typeof(Sprite[]))
				{
					int count = counts.TryGetProperty(field.Name, out JsonElement n) ? n.GetInt32() : 0;
					field.SetValue(asset, Enumerable.Range(0, count).Select(i => new Sprite(field.Name + "-" + i)).ToArray());
				}
			}
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The argument is ignored: unlike Unity, Unload(true) here does not destroy assets
			// already loaded from the bundle.
			_destroyed = true;
		}
	}
}
