// Stands in for Unity (UnityEngine): the transfer under WWW and UnityWebRequest: a real request with HttpClient (http, https)
// or a file read (file://), run in the background and watched by the yield targets frame after frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal class WebFetch
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		readonly object m_Lock = new object();
		volatile bool m_Done;
		long m_Downloaded;
		long m_Total = -1;
		long m_Uploaded;
		byte[] m_Data;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();

		public long ResponseCode { get; private set; }
		public string StatusLine { get; private set; }
		// Set when the transfer failed (no connection, no file, timeout, aborted); HTTP error statuses are not failures here.
		public string TransportError { get; private set; }
		public bool TimedOut { get; private set; }
		public long UploadSize { get; private set; }

		public bool Done { get { return m_Done; } }
		public long Downloaded { get { return Interlocked.Read(ref m_Downloaded); } }
		public long Total { get { return Interlocked.Read(ref m_Total); } }
		public long Uploaded { get { return Interlocked.Read(ref m_Uploaded); } }
		public byte[] Data { get { return m_Done ? m_Data : null; } }

		public Dictionary<string, string> Headers
		{
			get { lock (m_Lock) { return new Dictionary<string, string>(m_Headers); } }
		}

		// A url with no scheme is a local file when such a file exists, else an http address (as Unity reads it).
		public static Uri ToUri(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.IsFile || uri.Scheme == "http" || uri.Scheme == "https"))
			{
				return uri;
			}
			if (!string.IsNullOrEmpty(url) && Path.IsPathRooted(url) && File.Exists(url))
			{
				return new Uri(Path.GetFullPath(url));
			}
			if (!string.IsNullOrEmpty(url) && Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
			{
				return uri;
			}
			return null;
		}

		public static WebFetch Start(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeoutSeconds)
		{
			var fetch = new WebFetch();
			fetch.UploadSize = body == null ? 0 : body.Length;
			if (timeoutSeconds > 0)
			{
				fetch.m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
			}
			Task.Run(() => fetch.Run(url, method, body, contentType, headers));
			return fetch;
		}

		public void Abort()
		{
			m_Cancel.Cancel();
		}

		async Task Run(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = ToUri(url);
				if (uri == null)
				{
					TransportError = "Cannot resolve destination host";
				}
				else if (uri.IsFile)
				{
					RunFile(uri.LocalPath);
				}
				else
				{
					await RunHttp(uri, method, body, contentType, headers);
				}
			}
			catch (OperationCanceledException)
			{
				TimedOut = !m_Aborted && m_Cancel.IsCancellationRequested;
				TransportError = TimedOut ? "Request timeout" : "Request aborted";
			}
			catch (HttpRequestException e)
			{
				TransportError = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
					? "Cannot resolve destination host" : "Cannot connect to destination host";
			}
			catch (Exception e)
			{
				TransportError = e.Message;
			}
			finally
			{
				if (m_Data == null)
				{
					m_Data = new byte[0];
				}
				m_Done = true;
			}
		}

		bool m_Aborted;

		public void MarkAborted()
		{
			m_Aborted = true;
			Abort();
		}

		void RunFile(string path)
		{
			if (!File.Exists(path))
			{
				TransportError = "Cannot connect to destination host";
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			Interlocked.Exchange(ref m_Total, data.Length);
			m_Data = data;
			Interlocked.Exchange(ref m_Downloaded, data.Length);
			ResponseCode = 0;
		}

		async Task RunHttp(Uri uri, string method, byte[] body, string contentType, Dictionary<string, string> headers)
		{
			var request = new HttpRequestMessage(new HttpMethod(method), uri);
			if (body != null && method != "GET" && method != "HEAD")
			{
				request.Content = new ByteArrayContent(body);
			}
			if (headers != null)
			{
				foreach (var kv in headers)
				{
					if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						contentType = kv.Value;
						continue;
					}
					if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && request.Content != null)
					{
						request.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
					}
				}
			}
			if (request.Content != null && !string.IsNullOrEmpty(contentType))
			{
				request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
			}
			using (HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
			{
				Interlocked.Exchange(ref m_Uploaded, UploadSize);
				ResponseCode = (int)response.StatusCode;
				StatusLine = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
				lock (m_Lock)
				{
					m_Headers["STATUS"] = StatusLine;
					foreach (var h in response.Headers)
					{
						m_Headers[h.Key] = string.Join(", ", h.Value);
					}
					foreach (var h in response.Content.Headers)
					{
						m_Headers[h.Key] = string.Join(", ", h.Value);
					}
				}
				if (response.Content.Headers.ContentLength.HasValue)
				{
					Interlocked.Exchange(ref m_Total, response.Content.Headers.ContentLength.Value);
				}
				using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
				using (var ms = new MemoryStream())
				{
					var buffer = new byte[64 * 1024];
					int n;
					while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
					{
						ms.Write(buffer, 0, n);
						Interlocked.Add(ref m_Downloaded, n);
					}
					m_Data = ms.ToArray();
				}
			}
		}

		// Share of the download done: 0 before the size is known, 1 when finished.
		public float Progress
		{
			get
			{
				if (m_Done)
				{
					return 1f;
				}
				long total = Total;
				return total > 0 ? Math.Min(1f, (float)Downloaded / total) : 0f;
			}
		}
	}
}
