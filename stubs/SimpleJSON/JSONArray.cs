// Stands in for SimpleJSON: JSONArray, an ordered list of nodes (index -1 or past the end on set appends).
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public partial class JSONArray : JSONNode
	{
		readonly List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNodeType Tag { get { return JSONNodeType.Array; } }
		public override bool IsArray { get { return true; } }

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set
			{
				if (value == null)
					value = new JSONNull();
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this); }
			set
			{
				if (value == null)
					value = new JSONNull();
				m_List.Add(value);
			}
		}

		public override int Count { get { return m_List.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aItem == null)
				aItem = new JSONNull();
			m_List.Add(aItem);
		}

		/// <summary>
		/// Writes only the compact form, as [1,"a"] with no spaces; SimpleJSON's writer also takes
		/// an indent and a text mode for indented output.
		/// </summary>
		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
					aSB.Append(',');
				m_List[i].WriteToStringBuilder(aSB);
			}
			aSB.Append(']');
		}
	}
}
