// Stands in for Unity (UnityEngine): PlayerPrefs: ints, floats and strings by key, kept in Application.persistentDataPath/PlayerPrefs.json (read at first use; written by Save, at the end of each frame that changed them, and when the program ends).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static bool s_dirty;
		static bool s_flushOnExit;
		// the file the values were read from: they are written back there, even once persistentDataPath has moved on
		static string s_file;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_file = FilePath;
					s_values = Read();
					if (!s_flushOnExit)
					{
						s_flushOnExit = true;
						System.AppDomain.CurrentDomain.ProcessExit += (sender, e) => Flush();
					}
				}
				return s_values;
			}
		}

		// the file: { "ints": { key: n }, "floats": { key: x }, "strings": { key: "s" } }
		static Dictionary<string, object> Read()
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			string file = FilePath;
			if (!File.Exists(file))
			{
				return values;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				{
					JsonElement group;
					if (doc.RootElement.TryGetProperty("ints", out group))
					{
						foreach (JsonProperty p in group.EnumerateObject())
						{
							values[p.Name] = p.Value.GetInt32();
						}
					}
					if (doc.RootElement.TryGetProperty("floats", out group))
					{
						foreach (JsonProperty p in group.EnumerateObject())
						{
							values[p.Name] = p.Value.GetSingle();
						}
					}
					if (doc.RootElement.TryGetProperty("strings", out group))
					{
						foreach (JsonProperty p in group.EnumerateObject())
						{
							values[p.Name] = p.Value.GetString();
						}
					}
				}
			}
			catch (JsonException e)
			{
				Debug.LogWarning("PlayerPrefs: cannot read " + file + ": " + e.Message);
			}
			return values;
		}

		public static void Save()
		{
			s_dirty = false;
			Dictionary<string, int> ints = new Dictionary<string, int>();
			Dictionary<string, float> floats = new Dictionary<string, float>();
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> p in Values)
			{
				if (p.Value is int)
				{
					ints[p.Key] = (int)p.Value;
				}
				else if (p.Value is float)
				{
					floats[p.Key] = (float)p.Value;
				}
				else
				{
					strings[p.Key] = (string)p.Value;
				}
			}
			string json = JsonSerializer.Serialize(new Dictionary<string, object> { { "ints", ints }, { "floats", floats }, { "strings", strings } }, new JsonSerializerOptions { WriteIndented = true });
			string file = s_file ?? FilePath;
			File.WriteAllText(file + ".tmp", json);
			File.Move(file + ".tmp", file, true);
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			s_dirty = true;
		}

		// writes the changes not saved yet (end of frame, end of program)
		internal static void Flush()
		{
			if (s_dirty && s_values != null)
			{
				Save();
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				s_dirty = true;
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			s_dirty = true;
		}

		// the stand-in's own: forget what was read, so the next use reads the file again (FrameLoop.Reset)
		internal static void Unload()
		{
			Flush();
			s_values = null;
		}
	}
}
