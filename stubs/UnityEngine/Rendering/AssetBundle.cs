// Stands in for Unity (UnityEngine): AssetBundle. Unity's bundle files are built by the editor in its own binary format, which
// this stand-in does not read; it reads a plain bundle of its own instead: a zip whose entries are its assets, in the
// zip's order, as Resources reads them: "<name>.prefab.json" a prefab description (a GameObject named <name>), any other
// file a TextAsset. Asset names are the entries' paths in lower case. Anything else answers null, as Unity does for a file
// it cannot read.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public partial class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();

		AssetBundle()
		{
			name = "";
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return LoadFromMemory(File.ReadAllBytes(path));
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			AssetBundle bundle = new AssetBundle();
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/"))
						{
							continue;
						}
						byte[] bytes;
						using (Stream s = entry.Open())
						using (MemoryStream m = new MemoryStream())
						{
							s.CopyTo(m);
							bytes = m.ToArray();
						}
						string file = Path.GetFileName(entry.FullName);
						Object asset = file.EndsWith(".prefab.json")
							? Prefabs.Parse(System.Text.Encoding.UTF8.GetString(bytes), file.Substring(0, file.Length - ".prefab.json".Length), entry.FullName)
							: new TextAsset(Path.GetFileNameWithoutExtension(file), bytes);
						if (asset == null)
						{
							return null;
						}
						bundle.m_Assets.Add(entry.FullName.ToLowerInvariant(), asset);
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to decompress data for the AssetBundle: not a bundle the stand-in reads");
				return null;
			}
			return bundle;
		}

		public string[] GetAllAssetNames()
		{
			return new List<string>(m_Assets.Keys).ToArray();
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			Object asset;
			return m_Assets.TryGetValue(name.ToLowerInvariant(), out asset) ? asset as T : null;
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset<Object>(name);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Assets.Clear();
		}
	}
}
