// Stands in for SimpleJSON: JSONObject, keyed nodes in insertion order; a missing key reads as a lazy creator.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	public partial class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		// Nothing is ever removed, so the dictionary keeps insertion order.
		readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNodeType Tag { get { return JSONNodeType.Object; } }
		public override bool IsObject { get { return true; } }

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				// A null key reads as a lazy creator here; SimpleJSON passes it to
				// Dictionary.ContainsKey, which throws ArgumentNullException.
				if (aKey != null && m_Dict.TryGetValue(aKey, out node))
					return node;
				return new JSONLazyCreator(this, aKey);
			}
			set
			{
				Add(aKey, value);
			}
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
			set
			{
				if (value == null)
					value = new JSONNull();
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				m_Dict[m_Dict.ElementAt(aIndex).Key] = value;
			}
		}

		public override int Count { get { return m_Dict.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aItem == null)
				aItem = new JSONNull();
			if (aKey == null)
				aKey = System.Guid.NewGuid().ToString();
			m_Dict[aKey] = aItem;
		}

		public override IEnumerable<string> Keys
		{
			get { return m_Dict.Keys.ToList(); }
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return m_Dict.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('{');
			bool first = true;
			foreach (var item in m_Dict)
			{
				if (!first)
					aSB.Append(',');
				first = false;
				WriteString(aSB, item.Key);
				aSB.Append(':');
				item.Value.WriteToStringBuilder(aSB);
			}
			aSB.Append('}');
		}
	}
}
