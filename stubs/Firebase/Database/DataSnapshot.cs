// Stands in for the Firebase SDK (Firebase.Database): DataSnapshot (a copy of the data at a place when it was read,
// children in the query's order) and the event arguments of the listeners.
using System;
using System.Collections.Generic;
using System.Text;

namespace Firebase.Database
{
	public sealed partial class DataSnapshot
	{
		readonly string m_Key;
		readonly object m_Data; // null, a leaf (long, double, bool, string) or a SortedDictionary<string, object> node
		readonly List<string> m_Order; // the children's order when a query gave it; key order otherwise

		internal DataSnapshot(string key, object data, List<string> order)
		{
			m_Key = key;
			m_Data = data;
			m_Order = order;
		}

		public string Key { get { return m_Key; } }

		public bool Exists { get { return m_Data != null; } }

		// Objects come as Dictionary<string, object> (in the children's order), integers as long, others as double.
		public object Value { get { return ToValue(m_Data, m_Order); } }

		public IEnumerable<DataSnapshot> Children
		{
			get
			{
				List<DataSnapshot> children = new List<DataSnapshot>();
				SortedDictionary<string, object> node = m_Data as SortedDictionary<string, object>;
				if (node != null)
				{
					foreach (string key in m_Order ?? new List<string>(node.Keys))
						children.Add(new DataSnapshot(key, node[key], null));
				}
				return children;
			}
		}

		public DataSnapshot Child(string path)
		{
			string[] segments = DatabaseStore.SplitPath(path);
			if (segments.Length == 0)
				return this;
			object data = DatabaseStore.Get(m_Data, segments, 0);
			return new DataSnapshot(segments[segments.Length - 1], data, null);
		}

		public string GetRawJsonValue()
		{
			if (m_Data == null)
				return null;
			StringBuilder sb = new StringBuilder();
			DatabaseStore.WriteJson(sb, m_Data, m_Order);
			return sb.ToString();
		}

		public override string ToString()
		{
			return "DataSnapshot { key = " + m_Key + ", value = " + (GetRawJsonValue() ?? "null") + " }";
		}

		static object ToValue(object data, List<string> order)
		{
			SortedDictionary<string, object> node = data as SortedDictionary<string, object>;
			if (node == null)
				return data;
			// Keys 0, 1, 2 and so on stay a Dictionary here, unlike Firebase, which can give such
			// array-like data as a List<object>.
			Dictionary<string, object> value = new Dictionary<string, object>();
			foreach (string key in order ?? new List<string>(node.Keys))
				value[key] = ToValue(node[key], null);
			return value;
		}
	}

	public sealed partial class ValueChangedEventArgs : EventArgs
	{
		internal ValueChangedEventArgs(DataSnapshot snapshot)
		{
			Snapshot = snapshot;
		}

		public DataSnapshot Snapshot { get; private set; }
	}

	public sealed partial class ChildChangedEventArgs : EventArgs
	{
		internal ChildChangedEventArgs(DataSnapshot snapshot)
		{
			Snapshot = snapshot;
		}

		public DataSnapshot Snapshot { get; private set; }
	}
}
