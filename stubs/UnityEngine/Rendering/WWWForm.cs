// Stands in for Unity (UnityEngine): WWWForm, form fields and files encoded as a url-encoded or multipart/form-data body.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public partial class WWWForm
	{
		readonly List<string> m_Names = new List<string>();
		readonly List<byte[]> m_Values = new List<byte[]>();
		readonly List<string> m_FileNames = new List<string>();
		readonly List<string> m_Types = new List<string>();
		readonly string m_Boundary;
		bool m_ContainsFiles;

		public WWWForm()
		{
			var rnd = new System.Random();
			var sb = new StringBuilder();
			for (int i = 0; i < 40; i++)
			{
				sb.Append((char)('a' + rnd.Next(26)));
			}
			m_Boundary = sb.ToString();
		}

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			m_Names.Add(fieldName);
			m_FileNames.Add(null);
			m_Values.Add(e.GetBytes(value ?? ""));
			m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_ContainsFiles = true;
			m_Names.Add(fieldName);
			m_FileNames.Add(fileName ?? fieldName + ".dat");
			m_Values.Add(contents ?? new byte[0]);
			m_Types.Add(mimeType ?? "application/octet-stream");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var h = new Dictionary<string, string>();
				h["Content-Type"] = m_ContainsFiles
					? "multipart/form-data; boundary=\"" + m_Boundary + "\""
					: "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				if (m_ContainsFiles)
				{
					for (int i = 0; i < m_Names.Count; i++)
					{
						Write(ms, "--" + m_Boundary + "\r\n");
						Write(ms, "Content-Disposition: form-data; name=\"" + m_Names[i] + "\"");
						if (m_FileNames[i] != null)
						{
							Write(ms, "; filename=\"" + m_FileNames[i] + "\"");
						}
						Write(ms, "\r\nContent-Type: " + m_Types[i] + "\r\n\r\n");
						ms.Write(m_Values[i], 0, m_Values[i].Length);
						Write(ms, "\r\n");
					}
					Write(ms, "--" + m_Boundary + "--\r\n");
				}
				else
				{
					for (int i = 0; i < m_Names.Count; i++)
					{
						if (i > 0)
						{
							Write(ms, "&");
						}
						// Each value's bytes are read back as UTF-8 before escaping, so a field
						// added with another encoding is sent as its UTF-8 reading. Unity's
						// WWWForm instead escapes the field's own bytes.
						Write(ms, WebUtility.UrlEncode(m_Names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(m_Values[i])));
					}
				}
				return ms.ToArray();
			}
		}

		static void Write(MemoryStream ms, string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			ms.Write(b, 0, b.Length);
		}
	}
}
