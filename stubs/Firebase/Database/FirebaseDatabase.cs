// Stands in for the Firebase SDK (Firebase.Database): FirebaseDatabase, Query and DatabaseReference over an in-memory
// tree kept in this process (what Firebase does offline: writes apply locally and raise the local events). Listeners are
// keyed by path, query and handler, so `-=` on another reference to the same place removes them, as the callers expect.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Extensions;

namespace Firebase.Database
{
	public sealed partial class FirebaseDatabase
	{
		static FirebaseDatabase s_Default;

		internal readonly DatabaseStore Store = new DatabaseStore();

		FirebaseDatabase()
		{
		}

		public static FirebaseDatabase DefaultInstance
		{
			get
			{
				if (s_Default == null)
					s_Default = new FirebaseDatabase();
				return s_Default;
			}
		}

		public DatabaseReference RootReference
		{
			get { return new DatabaseReference(this, new string[0]); }
		}

		public DatabaseReference GetReference(string path)
		{
			return new DatabaseReference(this, DatabaseStore.SplitPath(path));
		}
	}

	public partial class Query
	{
		internal readonly FirebaseDatabase Database;
		internal readonly string[] Path;
		internal readonly QuerySpec Spec;

		internal Query(FirebaseDatabase database, string[] path, QuerySpec spec)
		{
			Database = database;
			Path = path;
			Spec = spec;
		}

		public Query OrderByChild(string path)
		{
			return new Query(Database, Path, Spec.WithOrderByChild(DatabaseStore.SplitPath(path)));
		}

		public Query StartAt(string value)
		{
			return new Query(Database, Path, Spec.WithStartAt(value));
		}

		public Query EndAt(string value)
		{
			return new Query(Database, Path, Spec.WithEndAt(value));
		}

		public Query EndAt(double value)
		{
			return new Query(Database, Path, Spec.WithEndAt(value));
		}

		public Query LimitToLast(int limit)
		{
			return new Query(Database, Path, Spec.WithLimitToLast(limit));
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			// This stub answers at once from the in-memory tree; Firebase reads from its server
			// when it is online.
			return Task.FromResult(Database.Store.Read(Path, Spec));
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged
		{
			add { Listen(ListenerKind.Value, value); }
			remove { Database.Store.RemoveListener(Path, Spec, ListenerKind.Value, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildAdded
		{
			add { Listen(ListenerKind.ChildAdded, value); }
			remove { Database.Store.RemoveListener(Path, Spec, ListenerKind.ChildAdded, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildChanged
		{
			add { Listen(ListenerKind.ChildChanged, value); }
			remove { Database.Store.RemoveListener(Path, Spec, ListenerKind.ChildChanged, value); }
		}

		public event EventHandler<ChildChangedEventArgs> ChildRemoved
		{
			add { Listen(ListenerKind.ChildRemoved, value); }
			remove { Database.Store.RemoveListener(Path, Spec, ListenerKind.ChildRemoved, value); }
		}

		void Listen(ListenerKind kind, Delegate handler)
		{
			if (handler == null)
				return;
			MainThreadDispatcher.Ensure();
			Database.Store.AddListener(this, kind, handler);
		}
	}

	public sealed partial class DatabaseReference : Query
	{
		internal DatabaseReference(FirebaseDatabase database, string[] path) : base(database, path, QuerySpec.None)
		{
		}

		public string Key
		{
			get { return Path.Length == 0 ? null : Path[Path.Length - 1]; }
		}

		public DatabaseReference Child(string pathString)
		{
			return new DatabaseReference(Database, DatabaseStore.Concat(Path, DatabaseStore.SplitPath(pathString)));
		}

		public DatabaseReference Push()
		{
			return new DatabaseReference(Database, DatabaseStore.Concat(Path, new[] { Database.Store.NextPushId() }));
		}

		public Task SetValueAsync(object value)
		{
			return Write(new Dictionary<string, object> { { "", value } }, false);
		}

		public Task SetRawJsonValueAsync(string jsonValue)
		{
			return Write(new Dictionary<string, object> { { "", jsonValue } }, true);
		}

		public Task UpdateChildrenAsync(IDictionary<string, object> update)
		{
			return Write(update, false);
		}

		Task Write(IDictionary<string, object> update, bool rawJson)
		{
			try
			{
				Database.Store.Write(Path, update, rawJson);
				// Completes as soon as the local write has been applied; Firebase completes this
				// task only when its server has confirmed the write.
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(new DatabaseException(e.Message));
			}
		}
	}

	public partial class DatabaseException : Exception
	{
		public DatabaseException(string message) : base(message)
		{
		}
	}
}
