// Stands in for the Firebase SDK (Firebase.Crashlytics): records the logs, keys, user id and exceptions and prints
// them to standard output; sends nothing.
using System;
using System.Collections.Generic;

namespace Firebase.Crashlytics
{
	public static partial class Crashlytics
	{
		static readonly object s_Lock = new object();
		static readonly List<string> s_Logs = new List<string>();
		static readonly Dictionary<string, string> s_CustomKeys = new Dictionary<string, string>();
		static readonly List<Exception> s_Exceptions = new List<Exception>();
		static string s_UserId;

		public static void Log(string message)
		{
			lock (s_Lock)
				s_Logs.Add(message);
			Console.WriteLine("[Crashlytics] log: " + message);
		}

		public static void SetUserId(string identifier)
		{
			lock (s_Lock)
				s_UserId = identifier;
			Console.WriteLine("[Crashlytics] user id: " + identifier);
		}

		public static void SetCustomKey(string key, string value)
		{
			lock (s_Lock)
				s_CustomKeys[key] = value;
			Console.WriteLine("[Crashlytics] key " + key + " = " + value);
		}

		public static void LogException(Exception exception)
		{
			lock (s_Lock)
				s_Exceptions.Add(exception);
			Console.WriteLine("[Crashlytics] exception: " + exception);
		}
	}
}
