// Stands in for SimpleJSON: JSONLazyCreator, what a missing key or index reads as. It equals null, reads as
// empty/0/false, and a write through it (set, Add, AsArray, AsObject) creates the value in its parent; later writes
// through the same creator go to that value.
using System.Text;

namespace SimpleJSON
{
	internal partial class JSONLazyCreator : JSONNode
	{
		readonly JSONNode m_Node;
		readonly string m_Key;
		JSONNode m_Created;

		public JSONLazyCreator(JSONNode aNode)
		{
			m_Node = aNode;
			m_Key = null;
		}

		public JSONLazyCreator(JSONNode aNode, string aKey)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.None; } }

		T Set<T>(T aVal) where T : JSONNode
		{
			if (m_Created is T created)
				return created;
			if (m_Key == null)
				m_Node.Add(aVal);
			else
				m_Node.Add(m_Key, aVal);
			m_Created = aVal;
			return aVal;
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONObject()).Add(aKey, value); }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aKey == null || aKey.Length == 0)
				Set(new JSONArray()).Add(aItem);
			else
				Set(new JSONObject()).Add(aKey, aItem);
		}

		public override double AsDouble { get { return 0.0; } }
		public override long AsLong { get { return 0; } }
		public override bool AsBool { get { return false; } }

		public override JSONArray AsArray
		{
			get { return Set(new JSONArray()); }
		}

		public override JSONObject AsObject
		{
			get { return Set(new JSONObject()); }
		}

		public override bool Equals(object obj)
		{
			return obj == null || ReferenceEquals(this, obj);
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
