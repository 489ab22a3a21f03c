// Stands in for Unity (UnityEngine): AudioClip; its length, samples, channels and frequency are read from the WAV, MP3 or Ogg
// Vorbis data it is made from (no sound is decoded or played).
using System;
using System.Text;

namespace UnityEngine
{
	public enum AudioType
	{
		UNKNOWN = 0,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20,
	}

	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3,
	}

	public enum AudioClipLoadType
	{
		DecompressOnLoad = 0,
		CompressedInMemory = 1,
		Streaming = 2,
	}

	public partial class AudioClip : Object
	{
		int m_Samples;
		int m_Channels;
		int m_Frequency;
		AudioDataLoadState m_LoadState;
		AudioClipLoadType m_LoadType;
		Func<byte[]> m_Pending;

		// Blank placeholder (missing sound): an empty clip, zero seconds long.
		AudioClip()
		{
			name = "";
			m_Channels = 1;
			m_Frequency = 44100;
			m_LoadState = AudioDataLoadState.Loaded;
		}

		public float length { get { Poll(); return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
		public int samples { get { Poll(); return m_Samples; } }
		public int channels { get { Poll(); return m_Channels; } }
		public int frequency { get { Poll(); return m_Frequency; } }
		public AudioDataLoadState loadState { get { Poll(); return m_LoadState; } }
		public AudioClipLoadType loadType { get { return m_LoadType; } }
		/// <summary>
		/// In Unity this is an import setting of its own, separate from the load type; here it is
		/// derived from it, so every clip not loaded as Streaming reports true.
		/// </summary>
		public bool preloadAudioData { get { return m_LoadType != AudioClipLoadType.Streaming; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
			{
				throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
			}
			var clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			clip.m_LoadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
			return clip;
		}

		// A clip whose data is still downloading: source answers null until the bytes are there.
		internal static AudioClip FromPending(string name, AudioType type, bool stream, Func<byte[]> source)
		{
			var clip = new AudioClip();
			clip.name = name ?? "";
			clip.m_LoadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
			clip.m_LoadState = AudioDataLoadState.Loading;
			clip.m_Pending = source;
			clip.Poll();
			return clip;
		}

		void Poll()
		{
			if (m_Pending == null)
			{
				return;
			}
			byte[] data = m_Pending();
			if (data == null)
			{
				return;
			}
			m_Pending = null;
			Read(data);
		}

		// A clip from the bytes of a sound file (downloads, files); a clip whose data cannot be read has the Failed state.
		internal static AudioClip FromData(string name, byte[] data, AudioType type, bool stream)
		{
			var clip = new AudioClip();
			clip.name = name ?? "";
			clip.m_LoadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
			clip.Read(data);
			return clip;
		}

		/// <summary>
		/// The AudioType handed to FromData and FromPending is not looked at: the format is told
		/// from the bytes alone (RIFF/WAVE, OggS, else MP3), and 12 bytes or fewer give Failed,
		/// whereas Unity's audio download handler decodes by the type it is given.
		/// </summary>
		void Read(byte[] data)
		{
			bool ok = false;
			if (data != null && data.Length > 12)
			{
				if (Ascii(data, 0, 4) == "RIFF" && Ascii(data, 8, 4) == "WAVE")
				{
					ok = ReadWav(data);
				}
				else if (Ascii(data, 0, 4) == "OggS")
				{
					ok = ReadOgg(data);
				}
				else
				{
					ok = ReadMp3(data);
				}
			}
			m_LoadState = ok ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed;
		}

		static string Ascii(byte[] d, int at, int n)
		{
			return at + n <= d.Length ? Encoding.ASCII.GetString(d, at, n) : "";
		}

		bool ReadWav(byte[] d)
		{
			int pos = 12;
			int blockAlign = 0;
			while (pos + 8 <= d.Length)
			{
				string id = Ascii(d, pos, 4);
				int size = BitConverter.ToInt32(d, pos + 4);
				if (size < 0)
				{
					return false;
				}
				if (id == "fmt " && pos + 24 <= d.Length)
				{
					m_Channels = BitConverter.ToInt16(d, pos + 10);
					m_Frequency = BitConverter.ToInt32(d, pos + 12);
					blockAlign = BitConverter.ToInt16(d, pos + 20);
				}
				else if (id == "data")
				{
					if (blockAlign <= 0)
					{
						return false;
					}
					int available = Math.Min(size, d.Length - pos - 8);
					m_Samples = available / blockAlign;
					return m_Frequency > 0;
				}
				pos += 8 + size + (size & 1);
			}
			return false;
		}

		// Channels and rate from the Vorbis identification header, length from the last page's granule position.
		bool ReadOgg(byte[] d)
		{
			int segs = d.Length > 26 ? d[26] : 0;
			int body = 27 + segs;
			if (body + 16 > d.Length || d[body] != 1 || Ascii(d, body + 1, 6) != "vorbis")
			{
				return false;
			}
			m_Channels = d[body + 11];
			m_Frequency = BitConverter.ToInt32(d, body + 12);
			for (int p = d.Length - 27; p >= 0; p--)
			{
				if (d[p] == (byte)'O' && Ascii(d, p, 4) == "OggS")
				{
					long granule = BitConverter.ToInt64(d, p + 6);
					m_Samples = (int)Math.Max(0, Math.Min(int.MaxValue, granule));
					return m_Frequency > 0;
				}
			}
			return false;
		}

		static readonly int[,] s_Mp3Bitrates =
		{
			// MPEG1 layer I, II, III, then MPEG2/2.5 layer I, II/III (kbit/s)
			{ 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448, 0 },
			{ 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384, 0 },
			{ 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 },
			{ 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256, 0 },
			{ 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 },
		};

		static readonly int[] s_Mp3Rates = { 44100, 48000, 32000 };

		// Counts the MPEG audio frames (after an ID3v2 tag) and adds up their samples.
		bool ReadMp3(byte[] d)
		{
			int pos = 0;
			if (Ascii(d, 0, 3) == "ID3" && d.Length > 10)
			{
				pos = 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | (d[9] & 0x7F));
			}
			long samples = 0;
			int frames = 0;
			while (pos + 4 <= d.Length)
			{
				if (d[pos] != 0xFF || (d[pos + 1] & 0xE0) != 0xE0)
				{
					if (frames > 0 && Ascii(d, pos, 3) == "TAG")
					{
						break;
					}
					pos++;
					continue;
				}
				int version = (d[pos + 1] >> 3) & 3; // 0: MPEG2.5, 2: MPEG2, 3: MPEG1
				int layer = (d[pos + 1] >> 1) & 3; // 1: III, 2: II, 3: I
				int bitrateIdx = (d[pos + 2] >> 4) & 15;
				int rateIdx = (d[pos + 2] >> 2) & 3;
				int padding = (d[pos + 2] >> 1) & 1;
				if (version == 1 || layer == 0 || bitrateIdx == 0 || bitrateIdx == 15 || rateIdx == 3)
				{
					pos++;
					continue;
				}
				bool mpeg1 = version == 3;
				int table = mpeg1 ? 3 - layer : (layer == 3 ? 3 : 4);
				int bitrate = s_Mp3Bitrates[table, bitrateIdx] * 1000;
				int rate = s_Mp3Rates[rateIdx] >> (mpeg1 ? 0 : (version == 2 ? 1 : 2));
				int frameSamples = layer == 3 ? 384 : (layer == 2 || mpeg1 ? 1152 : 576);
				int frameLen = layer == 3 ? (12 * bitrate / rate + padding) * 4 : frameSamples / 8 * bitrate / rate + padding;
				if (frameLen <= 4)
				{
					pos++;
					continue;
				}
				if (frames == 0)
				{
					m_Frequency = rate;
					m_Channels = ((d[pos + 3] >> 6) & 3) == 3 ? 1 : 2;
				}
				frames++;
				samples += frameSamples;
				pos += frameLen;
			}
			m_Samples = (int)Math.Min(int.MaxValue, samples);
			return frames > 0;
		}
	}
}
