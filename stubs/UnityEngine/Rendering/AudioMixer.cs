// Stands in for Unity (UnityEngine.Audio and UnityEngine): AudioMixer with its groups and exposed values, AudioListener; they
// keep their state (nothing is mixed, so the output is silence).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public partial class AudioMixer : Object
	{
		// The mixer's groups as paths from the master ("Master", "Master/Music", ...), as its asset describes them.
		[SerializeField] string[] groupPaths = new string[] { "Master" };

		List<AudioMixerGroup> m_Groups;
		readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

		AudioMixer()
		{
			name = "";
		}

		List<AudioMixerGroup> Groups
		{
			get
			{
				if (m_Groups == null)
				{
					m_Groups = new List<AudioMixerGroup>();
					foreach (string path in groupPaths ?? new string[0])
					{
						m_Groups.Add(new AudioMixerGroup(this, path));
					}
				}
				return m_Groups;
			}
		}

		// Groups whose path contains subPath, as Unity matches them.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var found = new List<AudioMixerGroup>();
			foreach (var g in Groups)
			{
				if (string.IsNullOrEmpty(subPath) || g.m_Path.Contains(subPath))
				{
					found.Add(g);
				}
			}
			return found.ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			m_Values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_Values.TryGetValue(name, out value);
		}

		public bool ClearFloat(string name)
		{
			return m_Values.Remove(name);
		}
	}

	public partial class AudioMixerGroup : Object
	{
		internal readonly string m_Path;

		AudioMixerGroup()
		{
			m_Path = "";
			name = "";
		}

		internal AudioMixerGroup(AudioMixer mixer, string path)
		{
			audioMixer = mixer;
			m_Path = path;
			int slash = path.LastIndexOf('/');
			name = slash >= 0 ? path.Substring(slash + 1) : path;
		}

		public AudioMixer audioMixer { get; private set; }
	}
}

namespace UnityEngine
{
	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		// Nothing is mixed: the output is silence.
		public static void GetOutputData(float[] samples, int channel)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}
	}
}
