// Stands in for the app's content server (the API host that Storage.ApiHost names: lesson JSON, languages, additional data,
// app texts, flags and lesson assets under /api/v6/..., /lessons/..., /media/...; and the POSTs the app sends: app_installed,
// unity_exceptions, feedback). A small HTTP/1.1 server on 127.0.0.1 (a TcpListener loop) that serves a folder:
// GET/HEAD of a file answers its bytes; GET of X.zip where only X exists answers X packed alone in a zip (the server's
// .json.zip of each .json); anything else is 404. A POST to /api/session/start opens a session of a new account (a new
// session key and account id); /api/account/create and /update answer that session's account, /api/session/end ends
// it (a session it did not open is refused with error code 10); every other POST/PUT is read and answered 200 with an
// empty JSON object (nothing to report: no error code). Each request is printed
// to standard output as "[content server] METHOD /path -> STATUS (bytes)"; an auto test report's fields follow it.
// The default folder is stubs/ContentServer/site: links into src/Assets/Resources/Preloaded (the data shipped with the app).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ContentServer
{
	public sealed class Server
	{
		readonly TcpListener m_Listener;
		readonly string m_Root;
		static int s_accounts;
		static readonly Dictionary<string, int> s_sessions = new Dictionary<string, int>();

		public Server(string root, int port)
		{
			m_Root = Path.GetFullPath(root);
			m_Listener = new TcpListener(IPAddress.Loopback, port);
		}

		public string Root { get { return m_Root; } }

		// stubs/ContentServer/site found upward from the program's and the current folder
		public static string DefaultRoot()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "stubs", "ContentServer", "site");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		// Starts listening; connections are served in the background until Stop.
		public void Start()
		{
			m_Listener.Start();
			Task.Run(AcceptLoop);
		}

		public void Stop()
		{
			m_Listener.Stop();
		}

		async Task AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await m_Listener.AcceptTcpClientAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return; // stopped
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "content server connection" }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					while (ServeOne(stream))
					{
					}
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
			}
		}

		// reads one request and answers it; false when the connection is to be closed
		bool ServeOne(NetworkStream stream)
		{
			string head = ReadHead(stream);
			if (head == null)
			{
				return false;
			}
			string[] lines = head.Split("\r\n");
			string[] start = lines[0].Split(' ');
			if (start.Length < 3)
			{
				Answer(stream, "GET", "400 Bad Request", "text/plain", Encoding.ASCII.GetBytes("Bad Request"), true);
				return false;
			}
			string method = start[0].ToUpperInvariant();
			string target = start[1];
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0)
				{
					headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
				}
			}
			byte[] body = ReadBody(stream, headers);
			bool close = start[2] == "HTTP/1.0" || (headers.TryGetValue("Connection", out string conn) && conn.Equals("close", StringComparison.OrdinalIgnoreCase));

			int q = target.IndexOfAny(new[] { '?', '#' });
			string path = Uri.UnescapeDataString(q >= 0 ? target.Substring(0, q) : target);
			if (method == "POST" && path.EndsWith("/session/start"))
			{
				// a new session of a new account, as the app's Account.LogIn reads it
				string key = Guid.NewGuid().ToString("N");
				int account = Interlocked.Increment(ref s_accounts);
				lock (s_sessions)
				{
					s_sessions[key] = account;
				}
				string session = "{\"session_key\":\"" + key + "\",\"account\":{\"id\":" + account + "}}";
				Answer(stream, method, "200 OK", "application/json", Encoding.ASCII.GetBytes(session), close, path, body.Length);
				return !close;
			}
			if (method == "POST" && (path.EndsWith("/account/create") || path.EndsWith("/account/update") || path.EndsWith("/session/end")))
			{
				// the account of the session the form names (Account.Synchronize reads its id), or the session ended
				// (Account.LogOut reads success); a session the server did not open is refused with the invalid-session code
				string key = FormField(body, "session_key");
				int account = 0;
				bool known;
				lock (s_sessions)
				{
					known = key != null && s_sessions.TryGetValue(key, out account);
					if (known && path.EndsWith("/session/end"))
					{
						s_sessions.Remove(key);
					}
				}
				string json = !known ? "{\"success\":false,\"error_code\":10,\"error_message\":\"Invalid session key\"}"
					: path.EndsWith("/session/end") ? "{\"success\":true}" : "{\"account\":{\"id\":" + account + "}}";
				Answer(stream, method, "200 OK", "application/json", Encoding.ASCII.GetBytes(json), close, path, body.Length);
				return !close;
			}
			if (method == "POST" || method == "PUT")
			{
				Answer(stream, method, "200 OK", "application/json", Encoding.ASCII.GetBytes("{}"), close, path, body.Length);
				if (path.Contains("/autotest/"))
				{
					// the auto test's report, as the server's log keeps it: its form fields
					Console.WriteLine("[content server] autotest report: " + Uri.UnescapeDataString(Encoding.UTF8.GetString(body).Replace('+', ' ')).Replace("&", ", "));
				}
				return !close;
			}
			if (method != "GET" && method != "HEAD")
			{
				Answer(stream, method, "405 Method Not Allowed", "text/plain", Encoding.ASCII.GetBytes("Method Not Allowed"), close, path);
				return !close;
			}
			byte[] data = Find(path, out string type);
			if (data == null)
			{
				Answer(stream, method, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not Found"), close, path);
			}
			else
			{
				Answer(stream, method, "200 OK", type, data, close, path);
			}
			return !close;
		}

		// a field of a url-encoded form body, null when absent
		static string FormField(byte[] body, string name)
		{
			foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
				{
					return WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return null;
		}

		// the file under the root for a request path; X.zip made from X when only X is there; a folder answers its files
		// zipped in name order (an asset bundle of the AssetBundle stand-in)
		byte[] Find(string path, out string type)
		{
			type = "application/octet-stream";
			string rel = path.TrimStart('/');
			if (rel.Length == 0 || rel.Contains("..") || rel.Contains('\\') || rel.Contains(':'))
			{
				return null;
			}
			string file = Path.Combine(m_Root, rel);
			if (File.Exists(file))
			{
				type = TypeOf(file);
				return File.ReadAllBytes(file);
			}
			if (Directory.Exists(file))
			{
				string[] files = Directory.GetFiles(file);
				Array.Sort(files, StringComparer.Ordinal);
				return Zip(files);
			}
			if (file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
			{
				string inner = file.Substring(0, file.Length - 4);
				if (File.Exists(inner))
				{
					type = "application/zip";
					return Zip(inner);
				}
			}
			return null;
		}

		static byte[] Zip(params string[] files)
		{
			using (var mem = new MemoryStream())
			{
				using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
				{
					foreach (string file in files)
					{
						ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(file), CompressionLevel.Optimal);
						using (Stream s = entry.Open())
						{
							byte[] bytes = File.ReadAllBytes(file);
							s.Write(bytes, 0, bytes.Length);
						}
					}
				}
				return mem.ToArray();
			}
		}

		static string TypeOf(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".json": return "application/json; charset=utf-8";
				case ".tsv": return "text/tab-separated-values; charset=utf-8";
				case ".txt": return "text/plain; charset=utf-8";
				case ".html": case ".htm": return "text/html; charset=utf-8";
				case ".zip": return "application/zip";
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".ogg": return "audio/ogg";
				case ".mp3": return "audio/mpeg";
				case ".wav": return "audio/wav";
				case ".mp4": return "video/mp4";
				default: return "application/octet-stream";
			}
		}

		static void Answer(NetworkStream stream, string method, string status, string type, byte[] data, bool close, string path = null, int received = -1)
		{
			var head = new StringBuilder();
			head.Append("HTTP/1.1 ").Append(status).Append("\r\n");
			head.Append("Content-Type: ").Append(type).Append("\r\n");
			head.Append("Content-Length: ").Append(data.Length).Append("\r\n");
			head.Append("Connection: ").Append(close ? "close" : "keep-alive").Append("\r\n\r\n");
			byte[] h = Encoding.ASCII.GetBytes(head.ToString());
			stream.Write(h, 0, h.Length);
			if (method != "HEAD")
			{
				stream.Write(data, 0, data.Length);
			}
			stream.Flush();
			Console.WriteLine("[content server] " + method + " " + path + " -> " + status.Substring(0, 3) +
				(received >= 0 ? " (received " + received + " bytes)" : " (" + data.Length + " bytes)"));
		}

		// the request line and headers, up to the empty line; null when the connection closed first
		static string ReadHead(NetworkStream stream)
		{
			var buf = new List<byte>();
			while (true)
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					return null;
				}
				if (buf.Count == 0 && b == 0x16)
				{
					return null; // a TLS handshake: this server speaks plain HTTP only
				}
				buf.Add((byte)b);
				int n = buf.Count;
				if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n')
				{
					return Encoding.ASCII.GetString(buf.ToArray(), 0, n - 4);
				}
				if (n > 65536)
				{
					return null;
				}
			}
		}

		static byte[] ReadBody(NetworkStream stream, Dictionary<string, string> headers)
		{
			if (headers.TryGetValue("Content-Length", out string len) && long.TryParse(len, out long length) && length > 0)
			{
				return ReadExactly(stream, (int)length);
			}
			if (headers.TryGetValue("Transfer-Encoding", out string te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				var body = new MemoryStream();
				while (true)
				{
					string sizeLine = ReadLine(stream);
					int semi = sizeLine.IndexOf(';');
					int size = Convert.ToInt32((semi >= 0 ? sizeLine.Substring(0, semi) : sizeLine).Trim(), 16);
					if (size == 0)
					{
						while (ReadLine(stream).Length > 0)
						{
						}
						return body.ToArray();
					}
					byte[] chunk = ReadExactly(stream, size);
					body.Write(chunk, 0, chunk.Length);
					ReadLine(stream);
				}
			}
			return new byte[0];
		}

		static byte[] ReadExactly(NetworkStream stream, int count)
		{
			byte[] data = new byte[count];
			stream.ReadExactly(data, 0, count);
			return data;
		}

		static string ReadLine(NetworkStream stream)
		{
			var sb = new StringBuilder();
			while (true)
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					throw new IOException("connection closed");
				}
				if (b == '\n')
				{
					return sb.ToString().TrimEnd('\r');
				}
				sb.Append((char)b);
			}
		}
	}
}
