// Stands in for Unity (UnityEngine): AudioSource; it keeps its settings and plays silently in game time: playing until the
// clip's length has passed (at its pitch), pausable, looping, seekable.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public partial class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool m_Playing;
		bool m_Paused;
		float m_Start;        // game time at which the clip position was 0
		float m_PausedAt;     // clip position kept while paused
		readonly List<float> m_OneShotEnds = new List<float>();

		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		/// <summary>
		/// Playback follows Time.time, so Time.timeScale stretches or stops it here, unlike Unity,
		/// whose audio runs on its own clock.
		/// </summary>
		static float Now { get { return Time.time; } }

		/// <summary>
		/// A pitch of zero or below is taken as a tiny positive rate, so the position barely moves;
		/// Unity plays a negative pitch backwards.
		/// </summary>
		float Rate { get { return pitch > 0 ? pitch : 1e-6f; } }

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				if (!ReferenceEquals(value, m_Clip))
				{
					Stop();
				}
				m_Clip = value;
			}
		}

		// Position in the clip, in seconds, without wrapping.
		float RawPosition { get { return m_Paused ? m_PausedAt : (Now - m_Start) * Rate; } }

		bool ClipRunning
		{
			get
			{
				if (!m_Playing || m_Clip == null)
				{
					return false;
				}
				if (m_Paused)
				{
					return false;
				}
				return loop ? m_Clip.length > 0 : RawPosition < m_Clip.length;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (ClipRunning)
				{
					return true;
				}
				m_OneShotEnds.RemoveAll(end => end <= Now);
				return m_OneShotEnds.Count > 0;
			}
		}

		public float time
		{
			get
			{
				if (!m_Playing || m_Clip == null || m_Clip.length <= 0)
				{
					return 0f;
				}
				float pos = RawPosition;
				if (pos < 0)
				{
					return 0f;
				}
				if (loop)
				{
					return pos % m_Clip.length;
				}
				return pos < m_Clip.length ? pos : 0f;
			}
			set
			{
				float len = m_Clip == null ? 0f : m_Clip.length;
				float pos = System.Math.Clamp(value, 0f, len);
				if (m_Paused)
				{
					m_PausedAt = pos;
				}
				else
				{
					m_Start = Now - pos / Rate;
				}
			}
		}

		public int timeSamples
		{
			get { return m_Clip == null ? 0 : (int)(time * m_Clip.frequency); }
			set { time = m_Clip == null || m_Clip.frequency == 0 ? 0 : (float)value / m_Clip.frequency; }
		}

		// Resumes a paused source; otherwise starts the clip from the beginning.
		public void Play()
		{
			if (m_Clip == null)
			{
				return;
			}
			if (m_Playing && m_Paused)
			{
				UnPause();
				return;
			}
			m_Playing = true;
			m_Paused = false;
			m_Start = Now;
		}

		public void PlayDelayed(float delay)
		{
			if (m_Clip == null)
			{
				return;
			}
			m_Playing = true;
			m_Paused = false;
			m_Start = Now + System.Math.Max(0f, delay);
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
			{
				return;
			}
			m_OneShotEnds.Add(Now + clip.length / Rate);
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_OneShotEnds.Clear();
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_PausedAt = time;
				m_Paused = true;
			}
		}

		public void UnPause()
		{
			if (m_Playing && m_Paused)
			{
				m_Paused = false;
				m_Start = Now - m_PausedAt / Rate;
			}
		}
	}
}
