// Stands in for Unity (UnityEngine): the legacy Animation component with its clips and states; playing is kept as state and
// follows game time (no pose is computed).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	public partial class AnimationClip : Object
	{
		public AnimationClip()
		{
			name = "";
		}

		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;
	}

	[System.Serializable]
	public partial class AnimationState
	{
		internal float m_StartTime;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		/// <summary>
		/// Worked out from the start time and the current speed, so a later speed change rescales
		/// all the elapsed time, and speed 0 always reads 0; Unity advances time each frame by
		/// speed and holds it at speed 0.
		/// </summary>
		public float time
		{
			get { return enabled ? (Time.time - m_StartTime) * speed : 0f; }
			set { m_StartTime = Time.time - (speed == 0 ? 0 : value / speed); }
		}

		// A state that does not loop is over once its clip's length has played.
		internal bool Running
		{
			get
			{
				if (!enabled)
				{
					return false;
				}
				if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever)
				{
					return true;
				}
				return time < clip.length;
			}
		}
	}

	public partial class Animation : Behaviour
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;

		public AnimationState this[string name]
		{
			get
			{
				foreach (var s in m_States)
				{
					if (s.name == name)
					{
						return s;
					}
				}
				return null;
			}
		}

		public int GetClipCount()
		{
			return m_States.Count;
		}

		public AnimationClip GetClip(string name)
		{
			var s = this[name];
			return s == null ? null : s.clip;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_States.Add(new AnimationState(clip, newName));
			if (this.clip == null)
			{
				this.clip = clip;
			}
		}

		public void RemoveClip(string clipName)
		{
			m_States.RemoveAll(s => s.name == clipName);
		}

		public bool isPlaying
		{
			get
			{
				foreach (var s in m_States)
				{
					if (s.Running)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			var s = this[name];
			return s != null && s.Running;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		// Starts the named state and stops the others (Unity's PlayMode.StopSameLayer).
		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (var s in m_States)
			{
				s.enabled = false;
				s.weight = 0;
			}
			state.enabled = true;
			state.weight = 1;
			// This rewinds a state that is already playing, unlike Unity, which leaves it where it
			// is.
			state.m_StartTime = Time.time;
			return true;
		}

		// No blending is computed: the faded-to state is the one playing.
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void Stop()
		{
			foreach (var s in m_States)
			{
				s.enabled = false;
				s.weight = 0;
			}
		}

		public void Stop(string name)
		{
			var s = this[name];
			if (s != null)
			{
				s.enabled = false;
				s.weight = 0;
			}
		}
	}
}
