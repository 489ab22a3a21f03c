// Stands in for SimpleJSON: the parser behind JSON.Parse / JSONNode.Parse. Reads objects, arrays, quoted strings
// (escapes \n \t \r \b \f \uXXXX and \" \\ \/), numbers, true/false/null, and like SimpleJSON tolerates unquoted words
// (read as strings), extra commas, // line comments and containers left open at the end of the text.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static partial class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}

	internal sealed class JSONParser
	{
		readonly string m_Text;
		int m_Pos;

		JSONParser(string aText)
		{
			m_Text = aText;
		}

		public static JSONNode Parse(string aJSON)
		{
			JSONParser p = new JSONParser(aJSON);
			p.SkipWhite();
			if (p.m_Pos >= aJSON.Length)
				return new JSONString("");
			JSONNode root = p.ParseValue();
			p.SkipWhite();
			if (p.m_Pos < aJSON.Length && (aJSON[p.m_Pos] == '}' || aJSON[p.m_Pos] == ']'))
				throw new Exception("JSON Parse: Too many closing brackets");
			return root;
		}

		bool AtEnd { get { return m_Pos >= m_Text.Length; } }

		void SkipWhite()
		{
			while (m_Pos < m_Text.Length)
			{
				char c = m_Text[m_Pos];
				if (char.IsWhiteSpace(c) || c == '\uFEFF')
				{
					m_Pos++;
				}
				else if (c == '/' && m_Pos + 1 < m_Text.Length && m_Text[m_Pos + 1] == '/')
				{
					while (m_Pos < m_Text.Length && m_Text[m_Pos] != '\n' && m_Text[m_Pos] != '\r')
						m_Pos++;
				}
				else
				{
					break;
				}
			}
		}

		JSONNode ParseValue()
		{
			char c = m_Text[m_Pos];
			if (c == '{')
				return ParseObject();
			if (c == '[')
				return ParseArray();
			if (c == '"')
				return new JSONString(ParseQuoted());
			if (c == '}' || c == ']' || c == ',' || c == ':')
				throw new Exception("JSON Parse: unexpected '" + c + "' at " + m_Pos);
			return ParseBare(ReadBare());
		}

		JSONObject ParseObject()
		{
			JSONObject obj = new JSONObject();
			m_Pos++;
			while (true)
			{
				SkipWhite();
				if (AtEnd)
					return obj;
				char c = m_Text[m_Pos];
				if (c == '}')
				{
					m_Pos++;
					return obj;
				}
				if (c == ',')
				{
					m_Pos++;
					continue;
				}
				string key;
				if (c == '"')
					key = ParseQuoted();
				else if (c == '{' || c == '[' || c == ']' || c == ':')
					throw new Exception("JSON Parse: expected a key at " + m_Pos);
				else
					key = ReadBare();
				SkipWhite();
				if (AtEnd)
					return obj;
				// A key with no ':' after it throws here, whereas SimpleJSON does not throw but
				// keeps the token as a value under an empty key.
				if (m_Text[m_Pos] != ':')
					throw new Exception("JSON Parse: expected ':' after key \"" + key + "\" at " + m_Pos);
				m_Pos++;
				SkipWhite();
				if (AtEnd)
					return obj;
				obj.Add(key, ParseValue());
			}
		}

		JSONArray ParseArray()
		{
			JSONArray arr = new JSONArray();
			m_Pos++;
			while (true)
			{
				SkipWhite();
				if (AtEnd)
					return arr;
				char c = m_Text[m_Pos];
				if (c == ']')
				{
					m_Pos++;
					return arr;
				}
				if (c == ',')
				{
					m_Pos++;
					continue;
				}
				arr.Add(ParseValue());
			}
		}

		string ParseQuoted()
		{
			char quote = m_Text[m_Pos++];
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (AtEnd)
					throw new Exception("JSON Parse: Quotation marks seems to be messed up.");
				char c = m_Text[m_Pos++];
				if (c == quote)
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (AtEnd)
					throw new Exception("JSON Parse: Quotation marks seems to be messed up.");
				char e = m_Text[m_Pos++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (m_Pos + 4 > m_Text.Length)
							throw new Exception("JSON Parse: bad \\u escape at " + m_Pos);
						sb.Append((char)int.Parse(m_Text.Substring(m_Pos, 4), NumberStyles.AllowHexSpecifier));
						m_Pos += 4;
						break;
					default: sb.Append(e); break;
				}
			}
		}

		string ReadBare()
		{
			int start = m_Pos;
			while (m_Pos < m_Text.Length)
			{
				char c = m_Text[m_Pos];
				if (c == ',' || c == ':' || c == '}' || c == ']' || c == '{' || c == '[' || c == '"' || char.IsWhiteSpace(c))
					break;
				m_Pos++;
			}
			return m_Text.Substring(start, m_Pos - start);
		}

		static JSONNode ParseBare(string aToken)
		{
			if (aToken.Length <= 5)
			{
				string lower = aToken.ToLowerInvariant();
				if (lower == "true")
					return new JSONBool(true);
				if (lower == "false")
					return new JSONBool(false);
				if (lower == "null")
					return new JSONNull();
			}
			double v;
			if (double.TryParse(aToken, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				return new JSONNumber(v);
			return new JSONString(aToken);
		}
	}
}
