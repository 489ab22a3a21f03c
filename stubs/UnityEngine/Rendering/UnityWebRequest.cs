// Stands in for Unity (UnityEngine.Networking): UnityWebRequest and its handlers; a real request (HttpClient or file://) sent in
// the background, whose operation a coroutine can wait on.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress = 0,
			Success = 1,
			ConnectionError = 2,
			ProtocolError = 3,
			DataProcessingError = 4,
		}

		public const string kHttpVerbGET = "GET";

		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
		WebFetch m_Fetch;
		UnityWebRequestAsyncOperation m_Operation;
		bool m_Aborted;

		public UnityWebRequest()
		{
			method = kHttpVerbGET;
		}

		public UnityWebRequest(string url) : this()
		{
			this.url = url;
		}

		public UnityWebRequest(string url, string method) : this(url)
		{
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;

		public void SetRequestHeader(string name, string value)
		{
			m_RequestHeaders[name] = value;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Fetch != null)
			{
				throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again");
			}
			byte[] body = uploadHandler == null ? null : uploadHandler.data;
			string contentType = uploadHandler == null ? null : uploadHandler.contentType;
			m_Fetch = WebFetch.Start(url, method, body, contentType, m_RequestHeaders, timeout);
			m_Operation = new UnityWebRequestAsyncOperation(this);
			return m_Operation;
		}

		public void Abort()
		{
			if (m_Fetch != null && !m_Fetch.Done)
			{
				m_Aborted = true;
				m_Fetch.MarkAborted();
			}
		}

		// Done once the transfer has finished; the data then goes to the download handler.
		public bool isDone
		{
			get
			{
				if (m_Fetch == null || !m_Fetch.Done)
				{
					return false;
				}
				if (downloadHandler != null && !downloadHandler.m_Received)
				{
					downloadHandler.Receive(m_Fetch.TransportError == null ? m_Fetch.Data : new byte[0], m_Fetch.TransportError == null && m_Fetch.ResponseCode < 400);
				}
				return true;
			}
		}

		public Result result
		{
			get
			{
				if (!isDone)
				{
					return Result.InProgress;
				}
				if (m_Fetch.TransportError != null)
				{
					return Result.ConnectionError;
				}
				if (m_Fetch.ResponseCode >= 400)
				{
					return Result.ProtocolError;
				}
				if (downloadHandler != null && downloadHandler.m_Error != null)
				{
					return Result.DataProcessingError;
				}
				return Result.Success;
			}
		}

		public string error
		{
			get
			{
				switch (result)
				{
					case Result.ConnectionError:
						return m_Aborted ? "Request aborted" : m_Fetch.TransportError;
					case Result.ProtocolError:
						return m_Fetch.StatusLine;
					case Result.DataProcessingError:
						return downloadHandler.m_Error;
					default:
						return null;
				}
			}
		}

		public long responseCode { get { return m_Fetch == null || !m_Fetch.Done || m_Fetch.TransportError != null ? 0 : m_Fetch.ResponseCode; } }
		public float downloadProgress { get { return m_Fetch == null ? -1f : m_Fetch.Progress; } }
		public ulong downloadedBytes { get { return m_Fetch == null ? 0UL : (ulong)m_Fetch.Downloaded; } }

		public string GetResponseHeader(string name)
		{
			if (m_Fetch == null || !m_Fetch.Done)
			{
				return null;
			}
			foreach (var kv in m_Fetch.Headers)
			{
				if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return kv.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the download handler is disposed here, whereas Unity's Dispose also disposes the
		/// upload handler unless disposeUploadHandlerOnDispose is false.
		/// </summary>
		public void Dispose()
		{
			Abort();
			if (disposeDownloadHandlerOnDispose && downloadHandler != null)
			{
				downloadHandler.Dispose();
			}
		}
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; private set; }

		internal override bool IsDone() { return webRequest.isDone; }
		public float progress { get { return webRequest.downloadProgress; } }
	}

	public partial class UploadHandler : IDisposable
	{
		internal UploadHandler()
		{
		}

		public byte[] data { get; protected set; }
		public string contentType { get; set; }

		public void Dispose()
		{
		}
	}

	public partial class DownloadHandler : IDisposable
	{
		internal bool m_Received;
		internal string m_Error;
		byte[] m_Data;

		internal DownloadHandler()
		{
		}

		public bool isDone { get { return m_Received; } }
		public virtual byte[] data { get { return m_Data; } }
		public string error { get { return m_Error; } }

		// UTF-8, without a byte order mark.
		public virtual string text
		{
			get
			{
				if (m_Data == null)
				{
					return null;
				}
				int skip = m_Data.Length >= 3 && m_Data[0] == 0xEF && m_Data[1] == 0xBB && m_Data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Data, skip, m_Data.Length - skip);
			}
		}

		internal void Receive(byte[] bytes, bool success)
		{
			m_Received = true;
			m_Data = bytes;
			if (success)
			{
				Process(bytes);
			}
		}

		// What a handler makes of the data it got.
		internal virtual void Process(byte[] bytes)
		{
		}

		public virtual void Dispose()
		{
		}

		internal static T Handler<T>(UnityWebRequest www) where T : DownloadHandler
		{
			var handler = www.downloadHandler as T;
			if (handler == null)
			{
				throw new InvalidOperationException("The download handler of this request is not a " + typeof(T).Name);
			}
			return handler;
		}
	}

	public partial class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D m_Texture;
		readonly bool m_Readable;

		public DownloadHandlerTexture() : this(true)
		{
		}

		public DownloadHandlerTexture(bool readable)
		{
			// The flag is stored but never used, so the texture this stub builds stays readable;
			// in Unity a false value leaves the texture without CPU-readable pixel data.
			m_Readable = readable;
		}

		public Texture2D texture { get { return m_Texture; } }

		// The downloaded image (the 8x8 error image when the data is not one).
		internal override void Process(byte[] bytes)
		{
			m_Texture = new Texture2D(2, 2);
			m_Texture.LoadImage(bytes);
		}

		public static Texture2D GetContent(UnityWebRequest www)
		{
			if (!www.isDone)
			{
				return null;
			}
			return Handler<DownloadHandlerTexture>(www).m_Texture;
		}
	}

	public partial class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly string m_Url;
		readonly AudioType m_Type;
		AudioClip m_Clip;

		public DownloadHandlerAudioClip(string url, AudioType audioType)
		{
			m_Url = url;
			m_Type = audioType;
		}

		public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri == null ? null : uri.AbsoluteUri, audioType)
		{
		}

		public bool streamAudio { get; set; }
		/// <summary>
		/// compressed has no effect in this stub, whereas in Unity it keeps the decoded clip
		/// compressed in memory.
		/// </summary>
		public bool compressed { get; set; }

		public AudioClip audioClip { get { return m_Clip; } }

		internal override void Process(byte[] bytes)
		{
			m_Clip = AudioClip.FromData(System.IO.Path.GetFileNameWithoutExtension(m_Url ?? ""), bytes, m_Type, streamAudio);
			if (m_Clip.loadState == AudioDataLoadState.Failed)
			{
				m_Error = "Failed to decode the audio data";
				m_Clip = null;
			}
		}

		public static AudioClip GetContent(UnityWebRequest www)
		{
			if (!www.isDone)
			{
				return null;
			}
			return Handler<DownloadHandlerAudioClip>(www).m_Clip;
		}
	}

	public partial class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly string m_Url;
		AssetBundle m_Bundle;

		public DownloadHandlerAssetBundle(string url, uint crc)
		{
			// crc is ignored here; in Unity a nonzero crc is compared with the downloaded bundle's
			// checksum, and on a mismatch the bundle is not loaded.
			m_Url = url;
		}

		public AssetBundle assetBundle { get { return m_Bundle; } }

		internal override void Process(byte[] bytes)
		{
			m_Bundle = AssetBundle.LoadFromMemory(bytes);
			if (m_Bundle == null)
			{
				m_Error = "The AssetBundle '" + m_Url + "' could not be loaded";
			}
		}

		public static AssetBundle GetContent(UnityWebRequest www)
		{
			if (!www.isDone)
			{
				return null;
			}
			return Handler<DownloadHandlerAssetBundle>(www).m_Bundle;
		}
	}

	public static partial class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri)
		{
			return GetTexture(uri, false);
		}

		public static UnityWebRequest GetTexture(string uri, bool nonReadable)
		{
			return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
		}
	}

	public static partial class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, uint crc)
		{
			return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
		}
	}
}
