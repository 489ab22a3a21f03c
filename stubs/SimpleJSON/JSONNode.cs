// Stands in for SimpleJSON: JSONNode, the base of every JSON value (indexers, typed reads, conversions, null comparison, writing).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
	}

	public abstract partial class JSONNode
	{
		public abstract JSONNodeType Tag { get; }

		public virtual bool IsArray { get { return false; } }
		public virtual bool IsObject { get { return false; } }
		public virtual bool IsString { get { return false; } }
		public virtual bool IsNumber { get { return false; } }
		public virtual bool IsBoolean { get { return false; } }
		public virtual bool IsNull { get { return false; } }

		public virtual JSONNode this[int aIndex]
		{
			get { return null; }
			set { }
		}

		public virtual JSONNode this[string aKey]
		{
			get { return null; }
			set { }
		}

		public virtual string Value
		{
			get { return ""; }
			set { }
		}

		public virtual int Count { get { return 0; } }

		public virtual IEnumerable<string> Keys { get { return new string[0]; } }

		public virtual void Add(string aKey, JSONNode aItem)
		{
		}

		public void Add(JSONNode aItem)
		{
			Add("", aItem);
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					return v;
				return 0.0;
			}
		}

		public virtual int AsInt { get { return (int)AsDouble; } }
		public virtual float AsFloat { get { return (float)AsDouble; } }

		/// <summary>
		/// This stub falls back to the number parsed as a double when the text is not a whole
		/// number, so "1.5" gives 1; SimpleJSON gives 0L there.
		/// </summary>
		public virtual long AsLong
		{
			get
			{
				long v;
				if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
					return v;
				return (long)AsDouble;
			}
		}

		public virtual bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v))
					return v;
				return !string.IsNullOrEmpty(Value);
			}
		}

		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONObject AsObject { get { return this as JSONObject; } }

		public static JSONNode Parse(string aJSON)
		{
			return JSONParser.Parse(aJSON);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteToStringBuilder(sb);
			return sb.ToString();
		}

		internal abstract void WriteToStringBuilder(StringBuilder aSB);

		internal static void WriteString(StringBuilder aSB, string aText)
		{
			aSB.Append('"');
			foreach (char c in aText)
			{
				switch (c)
				{
					case '\\': aSB.Append("\\\\"); break;
					case '"': aSB.Append("\\\""); break;
					case '\n': aSB.Append("\\n"); break;
					case '\r': aSB.Append("\\r"); break;
					case '\t': aSB.Append("\\t"); break;
					case '\b': aSB.Append("\\b"); break;
					case '\f': aSB.Append("\\f"); break;
					default:
						if (c < ' ')
							aSB.Append("\\u").Append(((int)c).ToString("X4"));
						else
							aSB.Append(c);
						break;
				}
			}
			aSB.Append('"');
		}

		// A missing key (lazy creator), a JSON null and a C# null all compare equal to null, as in SimpleJSON.
		static bool IsNullLike(object o)
		{
			return o == null || o is JSONNull || o is JSONLazyCreator;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
				return true;
			bool aIsNull = IsNullLike(a);
			bool bIsNull = IsNullLike(b);
			if (aIsNull && bIsNull)
				return true;
			return !aIsNull && a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static implicit operator JSONNode(string s)
		{
			return s == null ? (JSONNode)new JSONNull() : new JSONString(s);
		}

		/// <summary>
		/// Of the conversions out of a node, only string, bool and float are defined in this stub;
		/// SimpleJSON also converts a node to int, long and double.
		/// </summary>
		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}

		public static implicit operator bool(JSONNode d)
		{
			return d == null ? false : d.AsBool;
		}

		public static implicit operator float(JSONNode d)
		{
			return d == null ? 0f : d.AsFloat;
		}

		public static implicit operator JSONNode(double n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator JSONNode(float n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator JSONNode(int n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator JSONNode(long n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator JSONNode(bool b)
		{
			return new JSONBool(b);
		}
	}
}
