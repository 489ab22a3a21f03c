// Stands in for Unity (UnityEngine): AssetBundle. Unity's bundle files are built by the editor in its own binary format, which
// this stand-in cannot read: loading one reports the failure and answers null, as Unity does for a file it cannot read.
using System.Collections.Generic;
using System.IO;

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
			Debug.LogError("Failed to decompress data for the AssetBundle: the stand-in does not read Unity's asset bundle format");
			return null;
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
