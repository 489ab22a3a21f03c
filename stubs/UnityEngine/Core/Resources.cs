// Stands in for Unity (UnityEngine): Resources: loads src/Assets/Resources (or $CYVIBEX_RESOURCES): TextAssets from files, GameObjects from prefab descriptions (<path>.prefab.json, see Prefabs.cs), blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
namespace UnityEngine
{
	public static partial class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static string s_root;
		static bool s_rootSearched;

		static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr", ".tif", ".tiff" };
		static readonly string[] s_audioExtensions = { ".mp3", ".wav", ".ogg", ".aif", ".aiff", ".m4a" };
		const string PrefabSuffix = ".prefab.json";

		// the Resources folder: $CYVIBEX_RESOURCES, else src/Assets/Resources found upward from the program's and the current folder
		internal static string Root
		{
			get
			{
				if (!s_rootSearched)
				{
					s_rootSearched = true;
					string env = Environment.GetEnvironmentVariable("CYVIBEX_RESOURCES");
					s_root = !string.IsNullOrEmpty(env) ? env : FindUpward(Path.Combine("src", "Assets", "Resources"));
				}
				return s_root;
			}
		}

		internal static string FindUpward(string relative)
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, relative);
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path.Replace('\\', '/').Trim('/').ToLowerInvariant() + "|" + type.FullName;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached)
			{
				return cached;
			}
			Object loaded = LoadUncached(path, type);
			if ((object)loaded != null)
			{
				s_cache[key] = loaded;
			}
			return loaded;
		}

		static Object LoadUncached(string path, Type type)
		{
			List<string> files = FindFiles(path);
			string assetName = Path.GetFileName(path.TrimEnd('/'));
			string prefab = files.Find(f => f.EndsWith(PrefabSuffix, StringComparison.OrdinalIgnoreCase));
			string image = files.Find(f => HasExtension(f, s_imageExtensions));
			string audio = files.Find(f => HasExtension(f, s_audioExtensions));
			string text = files.Find(f => f != prefab && f != image && f != audio);
			if (type == typeof(Object))
			{
				if (prefab != null)
				{
					return Prefabs.Load(prefab, assetName);
				}
				if (text != null)
				{
					return new TextAsset(assetName, File.ReadAllBytes(text));
				}
				if (image != null)
				{
					return Placeholder(typeof(Texture2D), assetName, image);
				}
				if (audio != null)
				{
					return Placeholder(typeof(AudioClip), assetName, null);
				}
				return null;
			}
			if (type == typeof(GameObject))
			{
				return prefab == null ? null : Prefabs.Load(prefab, assetName);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = prefab == null ? null : Prefabs.Load(prefab, assetName);
				return (object)go == null ? null : go.GetComponent(type);
			}
			if (type == typeof(TextAsset))
			{
				return text == null ? null : new TextAsset(assetName, File.ReadAllBytes(text));
			}
			if ((type.IsAbstract || type == typeof(Texture)) && type.IsAssignableFrom(typeof(Texture2D)))
			{
				type = typeof(Texture2D);
			}
			// Any other type gets a blank placeholder here even when no file matches, with null
			// only if the type cannot be created, whereas Unity's Resources.Load returns null when
			// no asset of that type exists at the path.
			return Placeholder(type, assetName, image);
		}

		// a blank asset of that type (missing art); a texture or sprite of an image file there gets its pixels
		static Object Placeholder(Type type, string name, string imageFile)
		{
			if (imageFile != null && (type == typeof(Texture2D) || type == typeof(Sprite)))
			{
				Texture2D tex = (Texture2D)Activator.CreateInstance(typeof(Texture2D), true);
				tex.name = name;
				if (!tex.LoadImage(File.ReadAllBytes(imageFile)))
				{
					Debug.LogWarning("Resources: cannot read image " + imageFile);
				}
				if (type == typeof(Texture2D))
				{
					return tex;
				}
				Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				return sprite;
			}
			Object o;
			try
			{
				o = Activator.CreateInstance(type, true) as Object;
			}
			catch (Exception)
			{
				return null;
			}
			if ((object)o != null)
			{
				o.name = name;
			}
			return o;
		}

		static bool HasExtension(string file, string[] extensions)
		{
			string ext = Path.GetExtension(file);
			foreach (string e in extensions)
			{
				if (string.Equals(ext, e, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		// the files under Resources whose name without extension is the path's last part (case-insensitive, as on devices)
		static List<string> FindFiles(string path)
		{
			List<string> found = new List<string>();
			string dir = Root;
			if (dir == null)
			{
				return found;
			}
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				dir = FindEntry(Directory.GetDirectories(dir), parts[i]);
				if (dir == null)
				{
					return found;
				}
			}
			string last = parts[parts.Length - 1];
			foreach (string f in Directory.GetFiles(dir))
			{
				string file = Path.GetFileName(f);
				if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string bare = file.EndsWith(PrefabSuffix, StringComparison.OrdinalIgnoreCase)
					? file.Substring(0, file.Length - PrefabSuffix.Length)
					: Path.GetFileNameWithoutExtension(file);
				if (string.Equals(bare, last, StringComparison.OrdinalIgnoreCase))
				{
					found.Add(f);
				}
			}
			found.Sort(StringComparer.Ordinal);
			return found;
		}

		static string FindEntry(string[] entries, string name)
		{
			foreach (string e in entries)
			{
				if (Path.GetFileName(e) == name)
				{
					return e;
				}
			}
			foreach (string e in entries)
			{
				if (string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase))
				{
					return e;
				}
			}
			return null;
		}

		public static Object GetBuiltinResource(Type type, string path)
		{
			string key = "builtin:" + path + "|" + type.FullName;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached)
			{
				return cached;
			}
			// Every builtin path gets a blank placeholder here, unknown names included, whereas
			// Unity returns its own built-in asset and gives no asset for a name it does not have.
			Object o = Placeholder(type, Path.GetFileNameWithoutExtension(path), null);
			if ((object)o != null)
			{
				s_cache[key] = o;
			}
			return o;
		}

		// nothing is held apart from the cache of loaded assets, which stays (Unity keeps what is referenced)
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_isDone = true;
			return op;
		}

		internal static void ClearCache()
		{
			s_cache.Clear();
			s_rootSearched = false;
		}
	}
}
