// Stands in for the Firebase SDK (Firebase.Database): the in-memory tree behind FirebaseDatabase (values kept as Firebase
// keeps them: objects, long, double, bool, string; nulls and empty objects are not stored), query evaluation
// (OrderByChild, StartAt, EndAt, LimitToLast, in Firebase's ordering), push ids, and the listeners: after each write
// every listener's result is computed again and the differences are raised on the main thread. With CYVIBEX_FIREBASE
// naming a file, the tree is kept there, shared by every app process given the same file (the clients of one Firebase
// project): each write is made under a lock file on the file's latest data, and a change written by another process is
// read back within a tenth of a second and raised to the listeners, as Firebase pushes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Firebase.Extensions;

namespace Firebase.Database
{
	/// <summary>
	/// This stub has no ChildMoved kind, so a child whose place in a query's order changes raises
	/// no move event here. Firebase also raises ChildMoved for such a child.
	/// </summary>
	internal enum ListenerKind
	{
		Value,
		ChildAdded,
		ChildChanged,
		ChildRemoved,
	}

	/// <summary>
	/// A spec carries only an OrderByChild path, a StartAt bound, an EndAt bound and a LimitToLast
	/// count. A Firebase query can also order by key, value or priority and use LimitToFirst or
	/// EqualTo, and this spec has nowhere to hold any of them.
	/// </summary>
	internal sealed class QuerySpec : IEquatable<QuerySpec>
	{
		public static readonly QuerySpec None = new QuerySpec();

		public string[] OrderByChild { get; private set; }
		public bool HasStart { get; private set; }
		public object Start { get; private set; }
		public bool HasEnd { get; private set; }
		public object End { get; private set; }
		public int LimitToLast { get; private set; }

		public bool IsNone
		{
			get { return OrderByChild == null && !HasStart && !HasEnd && LimitToLast <= 0; }
		}

		QuerySpec Copy()
		{
			return (QuerySpec)MemberwiseClone();
		}

		public QuerySpec WithOrderByChild(string[] path)
		{
			QuerySpec q = Copy();
			q.OrderByChild = path;
			return q;
		}

		public QuerySpec WithStartAt(object value)
		{
			QuerySpec q = Copy();
			q.HasStart = true;
			q.Start = DatabaseStore.Normalize(value);
			return q;
		}

		public QuerySpec WithEndAt(object value)
		{
			QuerySpec q = Copy();
			q.HasEnd = true;
			q.End = DatabaseStore.Normalize(value);
			return q;
		}

		public QuerySpec WithLimitToLast(int limit)
		{
			QuerySpec q = Copy();
			q.LimitToLast = limit;
			return q;
		}

		string Id
		{
			get
			{
				return (OrderByChild == null ? "" : string.Join("/", OrderByChild)) + "|" + (HasStart ? DatabaseStore.ToJson(Start, null) : "") +
					"|" + (HasEnd ? DatabaseStore.ToJson(End, null) : "") + "|" + LimitToLast;
			}
		}

		public bool Equals(QuerySpec other)
		{
			return other != null && Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as QuerySpec);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

	internal sealed class DatabaseStore
	{
		const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
		const string InfoKey = ".info";

		sealed class Listener
		{
			public Query Query;
			public ListenerKind Kind;
			public Delegate Handler;
			public object LastData;
			public List<string> LastOrder;
			public string LastJson;
		}

		readonly object m_Lock = new object();
		readonly List<Listener> m_Listeners = new List<Listener>();
		readonly SortedDictionary<string, object> m_Info;
		object m_Root;
		long m_LastPushTime;
		readonly int[] m_LastRandChars = new int[12];
		readonly Random m_Random = new Random();
		readonly string m_File = Environment.GetEnvironmentVariable("CYVIBEX_FIREBASE");
		DateTime m_FileTime;
		System.Threading.Timer m_Poll;

		public DatabaseStore()
		{
			// No server: never connected, no clock offset.
			m_Info = new SortedDictionary<string, object>(KeyComparer.Instance);
			m_Info["connected"] = false;
			m_Info["serverTimeOffset"] = 0L;
			// The data the project holds before the app runs (its chat rooms): stubs/Firebase/Database/database.json.
			string dir = UnityEngine.Resources.FindUpward(System.IO.Path.Combine("stubs", "Firebase", "Database"));
			string file = dir == null ? null : System.IO.Path.Combine(dir, "database.json");
			if (file != null && System.IO.File.Exists(file))
			{
				using (JsonDocument doc = JsonDocument.Parse(System.IO.File.ReadAllText(file)))
					m_Root = FromJson(doc.RootElement);
			}
			if (!string.IsNullOrEmpty(m_File))
			{
				using (System.IO.FileStream fileLock = LockFile())
				{
					if (!Pull())
						Save();
				}
				m_Poll = new System.Threading.Timer(_ => { lock (m_Lock) PullToListeners(); }, null, 100, 100);
			}
		}

		// ---- the shared file

		System.IO.FileStream LockFile()
		{
			for (int i = 0; ; i++)
			{
				try
				{
					return new System.IO.FileStream(m_File + ".lock", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
				}
				catch (System.IO.IOException) when (i < 500)
				{
					System.Threading.Thread.Sleep(10);
				}
			}
		}

		// Reads the file when another process has written it since: true when it did.
		bool Pull()
		{
			if (string.IsNullOrEmpty(m_File) || !System.IO.File.Exists(m_File))
				return false;
			DateTime time = System.IO.File.GetLastWriteTimeUtc(m_File);
			if (time == m_FileTime)
				return false;
			m_FileTime = time;
			using (JsonDocument doc = JsonDocument.Parse(System.IO.File.ReadAllText(m_File)))
				m_Root = FromJson(doc.RootElement);
			return true;
		}

		// Reads what another process has written since, and raises it to the listeners
		void PullToListeners()
		{
			if (Pull())
				foreach (Listener listener in m_Listeners)
					Refresh(listener, false);
		}

		void Save()
		{
			string temp = m_File + ".new";
			System.IO.File.WriteAllText(temp, ToJson(m_Root, null));
			System.IO.File.Move(temp, m_File, true);
			m_FileTime = System.IO.File.GetLastWriteTimeUtc(m_File);
		}

		// ---- paths

		public static string[] SplitPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return new string[0];
			return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static string[] Concat(string[] a, string[] b)
		{
			string[] r = new string[a.Length + b.Length];
			a.CopyTo(r, 0);
			b.CopyTo(r, a.Length);
			return r;
		}

		public static object Get(object node, string[] path, int start)
		{
			for (int i = start; i < path.Length && node != null; i++)
			{
				SortedDictionary<string, object> dict = node as SortedDictionary<string, object>;
				object child = null;
				if (dict == null || !dict.TryGetValue(path[i], out child))
					return null;
				node = child;
			}
			return node;
		}

		object GetAt(string[] path)
		{
			if (path.Length > 0 && path[0] == InfoKey)
				return Get(m_Info, path, 1);
			return Get(m_Root, path, 0);
		}

		static object SetAt(object node, string[] path, int i, object value)
		{
			if (i == path.Length)
				return value;
			SortedDictionary<string, object> dict = node as SortedDictionary<string, object> ?? new SortedDictionary<string, object>(KeyComparer.Instance);
			object child;
			dict.TryGetValue(path[i], out child);
			object newChild = SetAt(child, path, i + 1, value);
			if (newChild == null)
				dict.Remove(path[i]);
			else
				dict[path[i]] = newChild;
			return dict.Count == 0 ? null : dict;
		}

		// ---- values

		public static object Normalize(object value)
		{
			if (value == null || value is string || value is bool)
				return value;
			if (value is Enum)
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			if (value is ulong || value is float || value is double || value is decimal)
			{
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (Math.Floor(d) == d && Math.Abs(d) < 9007199254740992.0)
					return (long)d;
				return d;
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				SortedDictionary<string, object> node = new SortedDictionary<string, object>(KeyComparer.Instance);
				foreach (DictionaryEntry entry in dictionary)
				{
					object child = Normalize(entry.Value);
					if (child != null)
						node[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = child;
				}
				return node.Count == 0 ? null : node;
			}
			IEnumerable list = value as IEnumerable;
			if (list != null)
			{
				SortedDictionary<string, object> node = new SortedDictionary<string, object>(KeyComparer.Instance);
				int i = 0;
				foreach (object item in list)
				{
					object child = Normalize(item);
					if (child != null)
						node[i.ToString(CultureInfo.InvariantCulture)] = child;
					i++;
				}
				return node.Count == 0 ? null : node;
			}
			throw new ArgumentException("Invalid type " + value.GetType().FullName + " for a database value");
		}

		static object FromJson(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
				{
					SortedDictionary<string, object> node = new SortedDictionary<string, object>(KeyComparer.Instance);
					foreach (JsonProperty p in e.EnumerateObject())
					{
						object child = FromJson(p.Value);
						if (child != null)
							node[p.Name] = child;
					}
					return node.Count == 0 ? null : node;
				}
				case JsonValueKind.Array:
				{
					SortedDictionary<string, object> node = new SortedDictionary<string, object>(KeyComparer.Instance);
					int i = 0;
					foreach (JsonElement item in e.EnumerateArray())
					{
						object child = FromJson(item);
						if (child != null)
							node[i.ToString(CultureInfo.InvariantCulture)] = child;
						i++;
					}
					return node.Count == 0 ? null : node;
				}
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
				{
					long l;
					if (e.TryGetInt64(out l))
						return l;
					return Normalize(e.GetDouble());
				}
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static object DeepCopy(object data)
		{
			SortedDictionary<string, object> dict = data as SortedDictionary<string, object>;
			if (dict == null)
				return data;
			SortedDictionary<string, object> copy = new SortedDictionary<string, object>(KeyComparer.Instance);
			foreach (var kv in dict)
				copy[kv.Key] = DeepCopy(kv.Value);
			return copy;
		}

		static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static void WriteJson(StringBuilder sb, object data, List<string> order)
		{
			SortedDictionary<string, object> dict = data as SortedDictionary<string, object>;
			if (dict != null)
			{
				sb.Append('{');
				bool first = true;
				foreach (string key in order ?? new List<string>(dict.Keys))
				{
					if (!first)
						sb.Append(',');
					first = false;
					sb.Append(JsonSerializer.Serialize(key, s_JsonOptions)).Append(':');
					WriteJson(sb, dict[key], null);
				}
				sb.Append('}');
			}
			else if (data == null)
				sb.Append("null");
			else if (data is string)
				sb.Append(JsonSerializer.Serialize((string)data, s_JsonOptions));
			else if (data is bool)
				sb.Append((bool)data ? "true" : "false");
			else if (data is long)
				sb.Append(((long)data).ToString(CultureInfo.InvariantCulture));
			else
				sb.Append(((double)data).ToString("R", CultureInfo.InvariantCulture));
		}

		public static string ToJson(object data, List<string> order)
		{
			StringBuilder sb = new StringBuilder();
			WriteJson(sb, data, order);
			return sb.ToString();
		}

		// Firebase's ordering of values: null, false, true, numbers, strings, objects.
		static int Rank(object v)
		{
			if (v == null) return 0;
			if (v is bool) return (bool)v ? 2 : 1;
			if (v is long || v is double) return 3;
			if (v is string) return 4;
			return 5;
		}

		static int CompareValues(object a, object b)
		{
			int ra = Rank(a), rb = Rank(b);
			if (ra != rb)
				return ra.CompareTo(rb);
			if (ra == 3)
				return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
			if (ra == 4)
				return string.CompareOrdinal((string)a, (string)b);
			return 0;
		}

		// Firebase's key order: 32-bit integer keys first, by value, then the others as strings.
		internal sealed class KeyComparer : IComparer<string>
		{
			public static readonly KeyComparer Instance = new KeyComparer();

			static bool IsInt(string s, out int v)
			{
				return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v) &&
					v.ToString(CultureInfo.InvariantCulture) == s;
			}

			public int Compare(string a, string b)
			{
				int ia, ib;
				bool aInt = IsInt(a, out ia), bInt = IsInt(b, out ib);
				if (aInt && bInt)
					return ia.CompareTo(ib);
				if (aInt)
					return -1;
				if (bInt)
					return 1;
				return string.CompareOrdinal(a, b);
			}
		}

		// ---- queries

		// The data a query gives (a copy) and its children's order (null: key order).
		object Evaluate(string[] path, QuerySpec spec, out List<string> order)
		{
			order = null;
			object node = GetAt(path);
			SortedDictionary<string, object> dict = node as SortedDictionary<string, object>;
			if (spec.IsNone || dict == null)
				return DeepCopy(node);
			Func<KeyValuePair<string, object>, object> sortValue = kv => spec.OrderByChild == null ? kv.Key : Get(kv.Value, spec.OrderByChild, 0);
			List<KeyValuePair<string, object>> entries = dict.ToList();
			entries.Sort((x, y) =>
			{
				int c = CompareValues(sortValue(x), sortValue(y));
				return c != 0 ? c : KeyComparer.Instance.Compare(x.Key, y.Key);
			});
			if (spec.HasStart)
				entries = entries.Where(kv => CompareValues(sortValue(kv), spec.Start) >= 0).ToList();
			if (spec.HasEnd)
				entries = entries.Where(kv => CompareValues(sortValue(kv), spec.End) <= 0).ToList();
			if (spec.LimitToLast > 0 && entries.Count > spec.LimitToLast)
				entries = entries.GetRange(entries.Count - spec.LimitToLast, spec.LimitToLast);
			if (entries.Count == 0)
				return null;
			SortedDictionary<string, object> result = new SortedDictionary<string, object>(KeyComparer.Instance);
			order = new List<string>();
			foreach (var kv in entries)
			{
				result[kv.Key] = DeepCopy(kv.Value);
				order.Add(kv.Key);
			}
			return result;
		}

		static string LastKey(string[] path)
		{
			return path.Length == 0 ? null : path[path.Length - 1];
		}

		public DataSnapshot Read(string[] path, QuerySpec spec)
		{
			lock (m_Lock)
			{
				PullToListeners();
				List<string> order;
				object data = Evaluate(path, spec, out order);
				return new DataSnapshot(LastKey(path), data, order);
			}
		}

		// ---- writes

		public void Write(string[] basePath, IDictionary<string, object> update, bool rawJson)
		{
			lock (m_Lock)
			{
				List<KeyValuePair<string[], object>> sets = new List<KeyValuePair<string[], object>>();
				foreach (var entry in update)
				{
					string[] path = Concat(basePath, SplitPath(entry.Key));
					if (path.Length > 0 && path[0] == InfoKey)
						throw new ArgumentException("Cannot write to " + string.Join("/", path));
					object value;
					if (rawJson)
					{
						using (JsonDocument doc = JsonDocument.Parse((string)entry.Value))
							value = FromJson(doc.RootElement);
					}
					else
					{
						value = Normalize(entry.Value);
					}
					sets.Add(new KeyValuePair<string[], object>(path, value));
				}
				using (System.IO.FileStream fileLock = string.IsNullOrEmpty(m_File) ? null : LockFile())
				{
					Pull();
					foreach (var set in sets)
						m_Root = SetAt(m_Root, set.Key, 0, set.Value);
					if (fileLock != null)
						Save();
				}
				foreach (Listener listener in m_Listeners)
					Refresh(listener, false);
			}
		}

		public string NextPushId()
		{
			lock (m_Lock)
			{
				long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				bool duplicateTime = now <= m_LastPushTime;
				if (duplicateTime)
					now = m_LastPushTime;
				m_LastPushTime = now;
				char[] id = new char[20];
				for (int i = 7; i >= 0; i--)
				{
					id[i] = PushChars[(int)(now % 64)];
					now /= 64;
				}
				if (!duplicateTime)
				{
					for (int i = 0; i < 12; i++)
						m_LastRandChars[i] = m_Random.Next(64);
				}
				else
				{
					int i = 11;
					for (; i >= 0 && m_LastRandChars[i] == 63; i--)
						m_LastRandChars[i] = 0;
					if (i >= 0)
						m_LastRandChars[i]++;
				}
				for (int i = 0; i < 12; i++)
					id[8 + i] = PushChars[m_LastRandChars[i]];
				return new string(id);
			}
		}

		// ---- listeners

		public void AddListener(Query query, ListenerKind kind, Delegate handler)
		{
			lock (m_Lock)
			{
				Listener listener = new Listener { Query = query, Kind = kind, Handler = handler };
				m_Listeners.Add(listener);
				Refresh(listener, true);
			}
		}

		public void RemoveListener(string[] path, QuerySpec spec, ListenerKind kind, Delegate handler)
		{
			lock (m_Lock)
			{
				int i = m_Listeners.FindIndex(l => l.Kind == kind && Equals(l.Handler, handler) && l.Query.Spec.Equals(spec) &&
					l.Query.Path.SequenceEqual(path));
				if (i >= 0)
					m_Listeners.RemoveAt(i);
			}
		}

		// Called under m_Lock. Works out what changed for this listener since its last result and posts the events.
		void Refresh(Listener listener, bool initial)
		{
			List<string> order;
			object data = Evaluate(listener.Query.Path, listener.Query.Spec, out order);
			string json = data == null ? null : ToJson(data, order);
			Query query = listener.Query;
			string key = LastKey(query.Path);
			if (listener.Kind == ListenerKind.Value)
			{
				if (initial || json != listener.LastJson)
				{
					var handler = (EventHandler<ValueChangedEventArgs>)listener.Handler;
					var args = new ValueChangedEventArgs(new DataSnapshot(key, data, order));
					MainThreadDispatcher.Post(() => handler(query, args));
				}
			}
			else
			{
				var handler = (EventHandler<ChildChangedEventArgs>)listener.Handler;
				SortedDictionary<string, object> oldChildren = listener.LastData as SortedDictionary<string, object>;
				SortedDictionary<string, object> newChildren = data as SortedDictionary<string, object>;
				List<string> oldKeys = oldChildren == null ? new List<string>() : listener.LastOrder ?? new List<string>(oldChildren.Keys);
				List<string> newKeys = newChildren == null ? new List<string>() : order ?? new List<string>(newChildren.Keys);
				List<DataSnapshot> fired = new List<DataSnapshot>();
				if (listener.Kind == ListenerKind.ChildRemoved)
				{
					foreach (string k in oldKeys)
						if (newChildren == null || !newChildren.ContainsKey(k))
							fired.Add(new DataSnapshot(k, oldChildren[k], null));
				}
				else if (listener.Kind == ListenerKind.ChildAdded)
				{
					foreach (string k in newKeys)
						if (oldChildren == null || !oldChildren.ContainsKey(k))
							fired.Add(new DataSnapshot(k, newChildren[k], null));
				}
				else
				{
					foreach (string k in newKeys)
						if (oldChildren != null && oldChildren.ContainsKey(k) && ToJson(oldChildren[k], null) != ToJson(newChildren[k], null))
							fired.Add(new DataSnapshot(k, newChildren[k], null));
				}
				foreach (DataSnapshot snapshot in fired)
				{
					var args = new ChildChangedEventArgs(snapshot);
					MainThreadDispatcher.Post(() => handler(query, args));
				}
			}
			listener.LastData = data;
			listener.LastOrder = order;
			listener.LastJson = json;
		}
	}
}
