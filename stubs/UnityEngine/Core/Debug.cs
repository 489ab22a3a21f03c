// Stands in for Unity (UnityEngine): Debug logging: every message goes to standard output (warnings and errors marked) and to the log callback the app registers.
using System;
namespace UnityEngine
{
	public static partial class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception);
		}

		internal static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string stackTrace = "";
			Exception e = message as Exception;
			if (e != null)
			{
				text = e.GetType().FullName + ": " + e.Message;
				stackTrace = e.StackTrace ?? "";
			}
			string prefix = "";
			switch (type)
			{
				case LogType.Warning:
					prefix = "Warning: ";
					break;
				case LogType.Error:
					prefix = "Error: ";
					break;
				case LogType.Assert:
					prefix = "Assertion failed: ";
					break;
				case LogType.Exception:
					prefix = "Exception: ";
					break;
			}
			lock (typeof(Debug))
			{
				Console.Out.WriteLine(e != null ? prefix + text + "\n" + stackTrace : prefix + text);
				Console.Out.Flush();
			}
			Application.LogCallback callback = Application.s_logCallback;
			if (callback != null)
			{
				// ScriptOnly and Full both give the whole Environment.StackTrace here, the stub's
				// own frames included. Unity trims ScriptOnly to script frames.
				if (e == null && Application.StackTraceOf(type) != StackTraceLogType.None)
				{
					stackTrace = Environment.StackTrace;
				}
				callback(text, stackTrace, type);
			}
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum StackTraceLogType
	{
		None = 0,
		ScriptOnly = 1,
		Full = 2
	}
}
