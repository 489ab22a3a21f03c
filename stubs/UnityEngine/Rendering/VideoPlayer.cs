// Stands in for Unity (UnityEngine.Video): VideoPlayer. Preparing reads the video's size, frame count and frame rate from the
// MP4 file (local or downloaded); playing advances the frame over the frames of the frame loop and calls the player's events
// (no picture is decoded or drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
	/// <summary>
	/// The player has no picture or sound. Prepare starts a fetch of url and registers the player
	/// with VideoTicker, whose Update calls Tick every frame. Tick waits for the fetch, then
	/// FinishPrepare reads the bytes with Mp4Info and fires prepareCompleted. After that, Tick
	/// moves time forward by playbackSpeed, wraps or stops at the end, and fires the player's
	/// events.
	/// </summary>
	public enum VideoSource
	{
		VideoClip = 0,
		Url = 1,
	}

	public enum VideoRenderMode
	{
		CameraFarPlane = 0,
		CameraNearPlane = 1,
		RenderTexture = 2,
		MaterialOverride = 3,
		APIOnly = 4,
	}

	public enum VideoAudioOutputMode
	{
		None = 0,
		AudioSource = 1,
		Direct = 2,
		APIOnly = 3,
	}

	public partial class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

		public event EventHandler prepareCompleted;
		public event EventHandler started;
		public event EventHandler loopPointReached;
		public event EventHandler seekCompleted;
		public event ErrorEventHandler errorReceived;
		public event FrameReadyEventHandler frameReady;

		readonly Dictionary<ushort, AudioSource> m_AudioTargets = new Dictionary<ushort, AudioSource>();
		WebFetch m_Fetch;
		bool m_Preparing;
		bool m_Prepared;
		bool m_Playing;
		bool m_PlayWhenPrepared;
		bool m_SeekPending;
		bool m_StartedSent;
		double m_Time;
		long m_LastFrameSent = -1;
		Texture m_Texture;

		public string url { get; set; }
		public VideoSource source { get; set; } = VideoSource.VideoClip;
		/// <summary>
		/// This is only stored: nothing here starts playback when the object awakes, unlike Unity,
		/// which plays automatically when this is set.
		/// </summary>
		public bool playOnAwake { get; set; } = true;
		public bool skipOnDrop { get; set; } = true;
		public bool isLooping { get; set; }
		public bool sendFrameReadyEvents { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
		public ushort controlledAudioTrackCount { get; set; }
		public string targetMaterialProperty { get; set; } = "_MainTex";
		public RenderTexture targetTexture { get; set; }

		public bool isPrepared { get { return m_Prepared; } }
		public bool isPlaying { get { return m_Playing; } }
		public bool isPaused { get { return m_Prepared && !m_Playing; } }
		public bool canStep { get { return m_Prepared; } }
		public uint width { get; private set; }
		public uint height { get; private set; }
		public ulong frameCount { get; private set; }
		public float frameRate { get; private set; }
		public double length { get { return frameRate > 0 ? frameCount / (double)frameRate : 0; } }

		// The picture the player renders into: a texture of the video's size once prepared.
		public Texture texture { get { return m_Prepared ? m_Texture : null; } }

		public double time
		{
			get { return m_Time; }
			set { Seek(value); }
		}

		public long frame
		{
			get { return m_Prepared && frameRate > 0 ? Math.Min((long)(m_Time * frameRate), (long)frameCount - 1) : -1; }
			set { Seek(frameRate > 0 ? value / (double)frameRate : 0); }
		}

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
		{
			// The source is only recorded and no sound reaches it, unlike Unity, which sends the
			// video's audio track to it.
			m_AudioTargets[trackIndex] = source;
		}

		public AudioSource GetTargetAudioSource(ushort trackIndex)
		{
			AudioSource s;
			return m_AudioTargets.TryGetValue(trackIndex, out s) ? s : null;
		}

		public void Prepare()
		{
			if (m_Prepared || m_Preparing)
			{
				return;
			}
			m_Preparing = true;
			// This always fetches url, whatever source is set to, unlike Unity, which plays the
			// assigned clip when source is VideoClip.
			m_Fetch = WebFetch.Start(url, "GET", null, null, null, 0);
			VideoTicker.Add(this);
		}

		// Prepares first when needed, then plays from the current time.
		public void Play()
		{
			if (!m_Prepared)
			{
				m_PlayWhenPrepared = true;
				Prepare();
				return;
			}
			if (!m_Playing)
			{
				m_Playing = true;
				m_StartedSent = false;
				VideoTicker.Add(this);
			}
		}

		public void Pause()
		{
			if (!m_Prepared)
			{
				m_PlayWhenPrepared = false;
				Prepare();
				return;
			}
			m_Playing = false;
		}

		// Stops and releases the prepared video, as Unity does.
		public void Stop()
		{
			m_Playing = false;
			m_PlayWhenPrepared = false;
			m_Prepared = false;
			m_Preparing = false;
			m_Time = 0;
			m_LastFrameSent = -1;
			if (m_Fetch != null && !m_Fetch.Done)
			{
				m_Fetch.MarkAborted();
			}
			m_Fetch = null;
			VideoTicker.Remove(this);
		}

		public void StepForward()
		{
			if (!m_Prepared || frameRate <= 0)
			{
				return;
			}
			m_Playing = false;
			long next = Math.Min(frame + 1, (long)frameCount - 1);
			m_Time = next / (double)frameRate;
			SendFrame();
		}

		void Seek(double t)
		{
			double len = length;
			m_Time = Math.Max(0, len > 0 ? Math.Min(t, len) : t);
			m_SeekPending = true;
			VideoTicker.Add(this);
		}

		// One frame of the frame loop.
		internal bool Tick(float deltaTime)
		{
			if (m_Preparing)
			{
				if (m_Fetch == null || !m_Fetch.Done)
				{
					return true;
				}
				FinishPrepare();
				return m_Prepared;
			}
			if (!m_Prepared)
			{
				return false;
			}
			if (m_SeekPending)
			{
				m_SeekPending = false;
				SendFrame();
				seekCompleted?.Invoke(this);
			}
			if (!m_Playing)
			{
				return false;
			}
			if (!m_StartedSent)
			{
				m_StartedSent = true;
				started?.Invoke(this);
			}
			m_Time += deltaTime * playbackSpeed;
			double len = length;
			if (len > 0 && m_Time >= len)
			{
				loopPointReached?.Invoke(this);
				if (isLooping)
				{
					m_Time %= len;
					m_LastFrameSent = -1;
				}
				else
				{
					m_Time = len;
					m_Playing = false;
					return false;
				}
			}
			SendFrame();
			return true;
		}

		void SendFrame()
		{
			long f = frame;
			if (sendFrameReadyEvents && f >= 0 && f != m_LastFrameSent)
			{
				m_LastFrameSent = f;
				frameReady?.Invoke(this, f);
			}
		}

		void FinishPrepare()
		{
			m_Preparing = false;
			WebFetch fetch = m_Fetch;
			m_Fetch = null;
			string problem = null;
			Mp4Info info = null;
			if (fetch.TransportError != null || fetch.ResponseCode >= 400)
			{
				problem = "Cannot read file " + url + ": " + (fetch.TransportError ?? fetch.StatusLine);
			}
			else
			{
				info = Mp4Info.Read(fetch.Data);
				if (info == null)
				{
					problem = "Cannot read the video " + url + ": not an MP4 file with a video track";
				}
			}
			if (problem != null)
			{
				m_PlayWhenPrepared = false;
				errorReceived?.Invoke(this, problem);
				return;
			}
			width = info.Width;
			height = info.Height;
			frameCount = info.FrameCount;
			frameRate = info.FrameRate;
			m_Texture = new RenderTexture((int)width, (int)height, 0);
			m_Texture.name = Path.GetFileNameWithoutExtension(url ?? "");
			m_Prepared = true;
			m_Time = 0;
			if (renderMode == VideoRenderMode.MaterialOverride)
			{
				var renderer = GetComponent<Renderer>();
				if (renderer != null && !string.IsNullOrEmpty(targetMaterialProperty))
				{
					renderer.material.SetTexture(targetMaterialProperty, m_Texture);
				}
			}
			prepareCompleted?.Invoke(this);
			if (m_PlayWhenPrepared)
			{
				m_PlayWhenPrepared = false;
				Play();
			}
		}
	}

	// Drives the video players over the frames of the frame loop from a hidden object, made when first needed.
	internal class VideoTicker : MonoBehaviour
	{
		static VideoTicker s_Instance;
		static readonly List<VideoPlayer> s_Players = new List<VideoPlayer>();

		internal static void Add(VideoPlayer player)
		{
			if (!s_Players.Contains(player))
			{
				s_Players.Add(player);
			}
			if (s_Instance == null)
			{
				var go = new GameObject("[VideoPlayer ticker]");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<VideoTicker>();
			}
		}

		internal static void Remove(VideoPlayer player)
		{
			s_Players.Remove(player);
		}

		public void Update()
		{
			foreach (var player in s_Players.ToArray())
			{
				bool keep = player != null && player.isActiveAndEnabled && player.Tick(Time.deltaTime);
				if (!keep)
				{
					s_Players.Remove(player);
				}
			}
		}
	}

	// Size, frame count and frame rate of the first video track of an MP4 (ISO base media) file.
	internal class Mp4Info
	{
		public uint Width;
		public uint Height;
		public ulong FrameCount;
		public float FrameRate;

		public static Mp4Info Read(byte[] d)
		{
			if (d == null || d.Length < 16)
			{
				return null;
			}
			try
			{
				long moov = Find(d, 0, d.Length, "moov");
				if (moov < 0)
				{
					return null;
				}
				long moovEnd = moov + Size(d, moov);
				for (long trak = Find(d, moov + 8, moovEnd, "trak"); trak >= 0; trak = Find(d, trak + Size(d, trak), moovEnd, "trak"))
				{
					long trakEnd = trak + Size(d, trak);
					long mdia = Find(d, trak + 8, trakEnd, "mdia");
					if (mdia < 0)
					{
						continue;
					}
					long mdiaEnd = mdia + Size(d, mdia);
					long hdlr = Find(d, mdia + 8, mdiaEnd, "hdlr");
					if (hdlr < 0 || Encoding.ASCII.GetString(d, (int)hdlr + 16, 4) != "vide")
					{
						continue;
					}
					var info = new Mp4Info();
					long tkhd = Find(d, trak + 8, trakEnd, "tkhd");
					if (tkhd >= 0)
					{
						int off = d[tkhd + 8] == 1 ? 8 + 4 + 8 + 8 + 4 + 4 + 8 : 8 + 4 + 4 + 4 + 4 + 4 + 4;
						off += 8 + 2 + 2 + 2 + 2 + 36;
						info.Width = U32(d, tkhd + off) >> 16;
						info.Height = U32(d, tkhd + off + 4) >> 16;
					}
					double seconds = 0;
					long mdhd = Find(d, mdia + 8, mdiaEnd, "mdhd");
					if (mdhd >= 0)
					{
						bool v1 = d[mdhd + 8] == 1;
						long p = mdhd + 12 + (v1 ? 16 : 8);
						uint timescale = U32(d, p);
						ulong duration = v1 ? ((ulong)U32(d, p + 4) << 32) | U32(d, p + 8) : U32(d, p + 4);
						seconds = timescale > 0 ? duration / (double)timescale : 0;
					}
					long minf = Find(d, mdia + 8, mdiaEnd, "minf");
					long stbl = minf < 0 ? -1 : Find(d, minf + 8, minf + Size(d, minf), "stbl");
					long stsz = stbl < 0 ? -1 : Find(d, stbl + 8, stbl + Size(d, stbl), "stsz");
					if (stsz >= 0)
					{
						info.FrameCount = U32(d, stsz + 16);
					}
					info.FrameRate = seconds > 0 ? (float)(info.FrameCount / seconds) : 0f;
					return info.FrameCount > 0 ? info : null;
				}
			}
			catch (IndexOutOfRangeException)
			{
			}
			return null;
		}

		static uint U32(byte[] d, long at)
		{
			return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
		}

		static long Size(byte[] d, long at)
		{
			long size = U32(d, at);
			if (size == 1)
			{
				size = (long)(((ulong)U32(d, at + 8) << 32) | U32(d, at + 12));
			}
			else if (size == 0)
			{
				size = d.Length - at;
			}
			return size;
		}

		// The first box of that type among the boxes between start and end.
		static long Find(byte[] d, long start, long end, string type)
		{
			long at = start;
			while (at + 8 <= end && at + 8 <= d.Length)
			{
				long size = Size(d, at);
				if (size < 8)
				{
					return -1;
				}
				if (Encoding.ASCII.GetString(d, (int)at + 4, 4) == type)
				{
					return at;
				}
				at += size;
			}
			return -1;
		}
	}
}
