// Stands in for SimpleJSON: the leaf nodes JSONString, JSONNumber, JSONBool, JSONNull.
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public partial class JSONString : JSONNode
	{
		string m_Data;

		public JSONString(string aData)
		{
			m_Data = aData;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.String; } }
		public override bool IsString { get { return true; } }

		public override string Value
		{
			get { return m_Data; }
			set { m_Data = value; }
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			WriteString(aSB, m_Data);
		}
	}

	public partial class JSONNumber : JSONNode
	{
		double m_Data;

		public JSONNumber(double aData)
		{
			m_Data = aData;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.Number; } }
		public override bool IsNumber { get { return true; } }

		public override string Value
		{
			get { return m_Data.ToString("R", CultureInfo.InvariantCulture); }
			set
			{
				double v;
				if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					m_Data = v;
			}
		}

		public override double AsDouble { get { return m_Data; } }
		public override long AsLong { get { return (long)m_Data; } }

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append(Value);
		}
	}

	public partial class JSONBool : JSONNode
	{
		bool m_Data;

		public JSONBool(bool aData)
		{
			m_Data = aData;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }
		public override bool IsBoolean { get { return true; } }

		public override string Value
		{
			// Gives lowercase "true" or "false"; SimpleJSON's JSONBool returns bool.ToString()
			// here, "True" or "False", and uses the lowercase form only when writing JSON.
			get { return m_Data ? "true" : "false"; }
			set
			{
				bool v;
				if (bool.TryParse(value, out v))
					m_Data = v;
			}
		}

		public override bool AsBool { get { return m_Data; } }
		public override double AsDouble { get { return m_Data ? 1.0 : 0.0; } }

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append(m_Data ? "true" : "false");
		}
	}

	public partial class JSONNull : JSONNode
	{
		public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }
		public override bool IsNull { get { return true; } }

		public override string Value
		{
			get { return "null"; }
			set { }
		}

		public override bool AsBool { get { return false; } }

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj) || obj is JSONNull;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append("null");
		}
	}
}
