// Stands in for Unity (UnityEngine): WWW, a real request (HttpClient or file://) that a coroutine can wait on; its text, bytes,
// texture and audio clip come from the downloaded data.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebFetch m_Fetch;
		readonly string m_Url;
		bool m_Disposed;

		public WWW(string url) : this(url, null, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, null, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, null, headers)
		{
		}

		WWW(string url, byte[] postData, string contentType, Dictionary<string, string> headers)
		{
			m_Url = url;
			string method = postData == null ? "GET" : "POST";
			if (postData != null && (headers == null || !ContainsKey(headers, "Content-Type")))
			{
				contentType = "application/x-www-form-urlencoded";
			}
			m_Fetch = WebFetch.Start(url, method, postData, contentType, headers, 0);
		}

		static bool ContainsKey(Dictionary<string, string> headers, string key)
		{
			foreach (var k in headers.Keys)
			{
				if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public override bool keepWaiting { get { return !isDone; } }

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Disposed || m_Fetch.Done; } }
		public float progress { get { return m_Fetch.Progress; } }
		public int bytesDownloaded { get { return (int)m_Fetch.Downloaded; } }

		// Null while loading and on success; the transfer failure, or the HTTP status for an error status ("404 Not Found").
		public string error
		{
			get
			{
				if (!m_Fetch.Done)
				{
					return null;
				}
				if (m_Fetch.TransportError != null)
				{
					return m_Fetch.TransportError;
				}
				if (m_Fetch.ResponseCode >= 400)
				{
					string line = m_Fetch.StatusLine ?? "";
					int sp = line.IndexOf(' ');
					return sp >= 0 ? line.Substring(sp + 1) : m_Fetch.ResponseCode.ToString();
				}
				return null;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				if (!m_Fetch.Done)
				{
					return new Dictionary<string, string>();
				}
				return m_Fetch.Headers;
			}
		}

		public byte[] bytes
		{
			get
			{
				byte[] d = m_Fetch.Data;
				return d == null ? new byte[0] : d;
			}
		}

		// UTF-8, without a byte order mark.
		public string text
		{
			get
			{
				byte[] d = bytes;
				int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(d, skip, d.Length - skip);
			}
		}

		// A new texture of the downloaded image each time (the 8x8 error image when it is not one).
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public Texture2D textureNonReadable { get { return texture; } }

		// The clip's data is read when the download has finished; until then it is in the Loading state.
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			WebFetch fetch = m_Fetch;
			return AudioClip.FromPending(System.IO.Path.GetFileNameWithoutExtension(m_Url ?? ""), audioType, stream,
				() => fetch.Done ? (fetch.TransportError == null && fetch.ResponseCode < 400 ? fetch.Data : new byte[0]) : null);
		}

		public void Dispose()
		{
			if (!m_Fetch.Done)
			{
				m_Fetch.MarkAborted();
			}
			m_Disposed = true;
		}

		public static string EscapeURL(string s)
		{
			if (s == null)
			{
				return null;
			}
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			if (s == null)
			{
				return null;
			}
			return WebUtility.UrlDecode(s);
		}
	}
}
