// Stands in for Unity (UnityEngine): Application: platform of this machine, data folders of this machine (movable with CYVIBEX_* environment variables), Quit, OpenURL, log callback, LoadLevel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
namespace UnityEngine
{
	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public delegate void LowMemoryCallback();

		internal static LogCallback s_logCallback;
		static readonly Dictionary<LogType, StackTraceLogType> s_stackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
		static readonly List<string> s_openedUrls = new List<string>();

		public static event LowMemoryCallback lowMemory;

		public static event Action<string> deepLinkActivated;

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_logCallback = handler;
		}

		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
		{
			s_stackTraceTypes[logType] = stackTraceType;
		}

		internal static StackTraceLogType StackTraceOf(LogType logType)
		{
			StackTraceLogType t;
			return s_stackTraceTypes.TryGetValue(logType, out t) ? t : StackTraceLogType.ScriptOnly;
		}

		public static RuntimePlatform platform
		{
			get
			{
				RuntimePlatform p;
				// Unity reports the platform the player runs as. This stub takes CYVIBEX_PLATFORM
				// (an enum name, case ignored), or else the host OS, and reports every OS other
				// than Windows and macOS as LinuxPlayer.
				string env = Environment.GetEnvironmentVariable("CYVIBEX_PLATFORM");
				if (!string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out p))
				{
					return p;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					return RuntimePlatform.WindowsPlayer;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					return RuntimePlatform.OSXPlayer;
				}
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool isEditor
		{
			get { return false; }
		}

		// the player is always playing (never in edit mode)
		public static bool isPlaying
		{
			get { return true; }
		}

		public static string identifier
		{
			get { return Env("CYVIBEX_APP_ID", "com.cyvibex.app"); }
		}

		public static string version
		{
			get { return Env("CYVIBEX_APP_VERSION", "1.0.0"); }
		}

		// the URL the app was opened with (deep link), from CYVIBEX_URL; empty when none
		public static string absoluteURL
		{
			get { return Env("CYVIBEX_URL", ""); }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static string persistentDataPath
		{
			// On Windows Unity uses the LocalLow company and product folder. Here it is the local
			// application data folder or CYVIBEX_DATA, and Folder creates that directory on every
			// read.
			get { return Folder("CYVIBEX_DATA", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Cyvibex")); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("CYVIBEX_CACHE", persistentDataPath.TrimEnd(Path.DirectorySeparatorChar) + "-cache"); }
		}

		public static string streamingAssetsPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("CYVIBEX_STREAMING");
				if (!string.IsNullOrEmpty(env))
				{
					return env;
				}
				string assets = Resources.FindUpward(Path.Combine("src", "Assets"));
				return Path.Combine(assets ?? Directory.GetCurrentDirectory(), "StreamingAssets");
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("CYVIBEX_LANGUAGE");
				SystemLanguage lang;
				if (!string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out lang))
				{
					return lang;
				}
				// Without a parsable CYVIBEX_LANGUAGE, the UI culture decides instead of the OS
				// language Unity reads. For example, de-DE climbs to the neutral culture de, and
				// its English name German is parsed as a SystemLanguage name, giving Unknown when
				// there is no such name.
				CultureInfo c = CultureInfo.CurrentUICulture;
				if (c.Name.StartsWith("zh"))
				{
					return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				}
				while (!c.IsNeutralCulture && c.Parent != null && c.Parent != CultureInfo.InvariantCulture)
				{
					c = c.Parent;
				}
				if (c == CultureInfo.InvariantCulture || c.Name.Length == 0)
				{
					return SystemLanguage.English;
				}
				return Enum.TryParse(c.EnglishName, out lang) ? lang : SystemLanguage.Unknown;
			}
		}

		// sets FrameLoop.QuitRequested; the player stops at the end of the frame
		public static void Quit()
		{
			FrameLoop.QuitRequested = true;
		}

		// no browser here: the URL is printed and kept (OpenedUrls)
		public static void OpenURL(string url)
		{
			s_openedUrls.Add(url);
			Console.Out.WriteLine("OpenURL: " + url);
		}

		// the URLs OpenURL was given (stand-in's own, for the player and tests)
		public static IList<string> OpenedUrls
		{
			get { return s_openedUrls; }
		}

		public static int loadedLevel { get; private set; }

		// destroys the scene's objects but those kept by DontDestroyOnLoad; the player lays out level FrameLoop.LevelToLoad again
		public static void LoadLevel(int index)
		{
			Engine.DestroySceneObjects(false);
			loadedLevel = index;
			FrameLoop.LevelToLoad = index;
		}

		static string Env(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		static string Folder(string envName, string fallback)
		{
			string path = Env(envName, fallback);
			Directory.CreateDirectory(path);
			return path;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}
}
