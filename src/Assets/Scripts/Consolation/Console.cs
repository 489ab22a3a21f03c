/*
 * An in-game developer console that captures every Unity log message, keeps it in memory and draws
 * it in a draggable IMGUI window. HandleLog is the single entry point: each message is
 * timestamped, appended to the logs list, written to the local log file, and, for warnings,
 * errors, asserts and exceptions, forwarded to Crashlytics, to a backend endpoint and as an
 * analytics event, with a per-message 60-second throttle on the backend send. The window opens
 * through the toggle key, a device shake or Show, and OnGUI rebuilds its styles each call from the
 * size slider. lastSentLogIdx is shared between the Crashlytics and backend paths so that each one
 * attaches only the log lines it has not yet sent.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Collections;
using Cyvibex.Common;
using Cyvibex.Utils;
using Cyvibex.IO;
using Firebase.Crashlytics;
using Cyvibex.Net;

namespace Consolation {
	public class Console : MonoBehaviour {

		/*///////////////////// public static console calls - START////////////////////////*/
		public static Console getInstance() {
			// Returns the instance held by CyvibexController, so the static helpers only work once
			// that controller has assigned it.
			return CyvibexController.console;
		}
		
		public static void ShowConsole(bool showWarningErrorOnly = false, bool bForce = false) {
			getInstance().Show(showWarningErrorOnly, bForce);
		}
		/*///////////////////// public static console calls - FINISH////////////////////////*/

		public struct Log {
			/// <summary>
			/// Raw text shown in the window and compared for collapsing; messageWithTs is the copy
			/// that goes to files and reports.
			/// </summary>
			public string message;
			public string messageWithTs;
			public string stackTrace;
			/// <summary>
			/// Combined captured and Unity trace built by getStackTrace; it is left empty for plain
			/// Log entries.
			/// </summary>
			public string stackTraceWithDiagnotics;
			public LogType type;
		}


		//The hotkey to show and hide the console window.
		private KeyCode toggleKey = KeyCode.BackQuote;
		//call console on shake
		private bool shakeToOpen = true;
		/// <summary>
		/// Compared against the squared magnitude of Input.acceleration (in g), so a shake needs
		/// more than about 7.07 g (the square root of 50).
		/// </summary>
		private float shakeAcceleration = 50f;

		//Whether to only keep a certain number of logs
		//Setting this can be helpful if memory usage is a concern
		private bool restrictLogCount = false;
		//Number of logs to keep before removing old ones
		private int maxLogs = 500;

		/// <summary>
		/// Read position in logs for each destination index passed to GetLastLogLines: index 0 is
		/// the default used by the backend send and index 1 is used for Crashlytics breadcrumbs.
		/// </summary>
		private int[] lastSentLogIdx = new int[] { 0, 0, 0 };
		
		/// <summary>
		/// Maximum number of earlier lines attached to a warning report; every other non-Log type
		/// uses logsToAppendForError.
		/// </summary>
		private int logsToAppendForWarning = 200;
		private int logsToAppendForError = 300;

		private bool emailLog = true;
		private string logEmailAddress = "console-logs@mail.example";

		private readonly List<Log> logs = new List<Log>();
		private Vector2 scrollPosition;
		private bool visible;
		private bool collapse = true;

		//hSlider Variable
		private float hSliderValue = 20;
		
		private GUIStyle hSliderThumbStyle;
		private GUIStyle hSliderStyle;
		private GUIStyle  hScrollThumbStyle;
		private GUIStyle vScrollStyle;
		private GUIStyle hScrollStyle;
		private GUIStyle buttonStyle;
		private GUIStyle labelStyle;
		
		private string deviceUserName;

		private string memPanelText = "";
		private string ramMaxMinShortString = string.Empty;

		//Visual elements:
		private float innerScrollRectHeightLast;

		/// <summary>
		/// Changed both by Show and by the toolbar toggle; when true, DrawLogsList draws only
		/// Warning, Error and Exception entries.
		/// </summary>
		private bool isShowWarningErrorOnly = false;

		private Color _color = Color.white;

		/// <summary>
		/// Covers all five LogType values, so the lookup in DrawLogsList always finds a color.
		/// </summary>
		static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color> {
		{ LogType.Assert,    Color.white},
		{ LogType.Error,     Color.red },
		{ LogType.Exception, Color.red },
		{ LogType.Log,       Color.white },
		{ LogType.Warning,   Color.yellow },
		};
		//change color of some output types

		const string windowTitle = "Console";
		const int margin = 20;

		//GUIContent
		static readonly GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
		static readonly GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
		static readonly GUIContent showLabel = new GUIContent("ShowAll", "Show all message, not only warning and error");

		Rect windowRect;

		private GUIStyle  boxStyle;

		/// <summary>
		/// Maps a "message&amp;type" key to the boxed realtimeSinceStartup of the last backend
		/// send, and is used by HandleLog to throttle repeats.
		/// </summary>
		private Hashtable exceptionsForCheck = new Hashtable();
		private string exceptionUrl = "/admin/console/unity_exceptions";

		/*///////////////////// Interface - start ///////////////////////*/

		private void OnEnable() {
			// The file writer is initialized before the callback is registered, because HandleLog
			// writes every message to the log file.
			Logs.InitLogsWriter();
			Application.RegisterLogCallback(HandleLog); // call the HandleLog function any time Unity's log system receives a log message.
		}

		private void OnDisable() {
			// Remove callback when object goes out of scope
			Application.RegisterLogCallback(null); // clear callback!
		}

		/// <summary>
		/// Scales the current value instead of replacing it, e.g. 20 with a 1920-pixel screen and
		/// 960 units gives 40.
		/// </summary>
		public void SetSliderValue(float screenHeightInUnit) {
			hSliderValue *= Screen.height / screenHeightInUnit;
		}

		private void Start() {
			// For a 1080x1920 screen this gives a window at x=20, 1060 wide and 1860 tall.
			windowRect = new Rect(20, 0, Screen.width - margin, Screen.height - 2 * margin - 20);
			// Plain logs carry no stack trace, and the other types keep only script frames, which
			// reduces the text stored, written and sent for each entry.
			Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
			Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
		}

		private void Update() {
			// The key and shake toggles work only in developer mode; Show can still open the
			// window with bForce.
			if (Settings.DeveloperMode) {
				//Toggle the visibility of the window when the toggle key is pressed
				if (Input.GetKeyDown(toggleKey)) {
					visible = !visible;
				}

				if (shakeToOpen) {
					if (Input.acceleration.sqrMagnitude > shakeAcceleration) {
						visible = !visible;
					}
				}
			}
		}

		public void Show(bool showWarningErrorOnly = false, bool bForce = false) {
			if (Settings.DeveloperMode || bForce) {
				isShowWarningErrorOnly = showWarningErrorOnly;
				visible = true;
				// Hides the small on-screen log overlay while the full console is open; the Close
				// button reverses this.
				LogConsoleLocal.Instance.Hide = true;
			}
		}

		private void LateUpdate() {
			if (CyvibexController.ShowMemPanel) {
				ramMaxMinShortString = DevProfiling.GetRamMaxMinShortString();
			}

			// In auto-test runs, memory statistics are sent about every 60 seconds of accumulated
			// frame time, and the timer resets after each send.
			if (Settings.AutoTest) {
				if (timeSendMemStat < 60) {
					timeSendMemStat += Time.deltaTime;
				} else {
					DevProfiling.SendMemStat();
					timeSendMemStat = 0;
				}
			}
		}

		/*///////////////////// Interface - finish ///////////////////////*/

		private void OnGUI() {
			// The memory panel is drawn whether or not the console window is visible.
			if (CyvibexController.ShowMemPanel) {
				boxStyle = new GUIStyle(GUI.skin.box);
				boxStyle.fontSize = (int)(Screen.height * 0.02f);
				boxStyle.wordWrap = true;
				boxStyle.alignment = TextAnchor.UpperLeft;

				GUILayout.BeginVertical();
				GUI.color = _color;
				memPanelText = ramMaxMinShortString;
				if (CyvibexController._LessonScene != null) {
					memPanelText += CyvibexController._LessonScene.infoStr;
				}
				GUILayout.Label(memPanelText, boxStyle);
				GUILayout.EndVertical();
			}

			if (!visible) {
				return;
			}

			// Styles are rebuilt on every OnGUI call, so slider changes take effect on the next
			// GUI event.
			hSliderThumbStyle = new GUIStyle(GUI.skin.horizontalSliderThumb);
			hSliderThumbStyle.fixedHeight = 1f * (int)hSliderValue;
			hSliderStyle = new GUIStyle(GUI.skin.horizontalSlider);
			hSliderStyle.fixedHeight = 1f * (int)hSliderValue;
			hScrollStyle = new GUIStyle(GUI.skin.horizontalScrollbar);
			hScrollThumbStyle = new GUIStyle(GUI.skin.horizontalScrollbarThumb);
			hScrollThumbStyle.fixedHeight = 1f * (int)hSliderValue;
			vScrollStyle = new GUIStyle(GUI.skin.verticalScrollbar);
			vScrollStyle.fixedWidth = 1f * (int)hSliderValue;
			buttonStyle = new GUIStyle(GUI.skin.button);
			labelStyle = new GUIStyle(GUI.skin.label);
			buttonStyle.fontSize = (int)(hSliderValue);
			labelStyle.fontSize = (int)(hSliderValue);

			// The returned rect is stored so that dragging through GUI.DragWindow persists between
			// frames.
			windowRect = GUILayout.Window(123456, windowRect, DrawConsoleWindow, windowTitle); // Перетаскивание
		}


		/*///////////////////// GUI - start ///////////////////////*/

		void DrawConsoleWindow(int windowID) {
			DrawCloseButton();
			DrawLogsList();
			DrawToolbar();
			// A drag area far larger than the window makes the whole window draggable.
			GUI.DragWindow(new Rect(0, 0, 10000, 10000));
		}

		void DrawCloseButton() {
			GUILayout.BeginHorizontal();

			hSliderValue = GUILayout.HorizontalSlider(hSliderValue, minValue: 8.0f, maxValue: 40.0f, slider: hSliderStyle, thumb: hSliderThumbStyle);

			GUILayout.EndHorizontal();
		}

		void DrawLogsList() {
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, hScrollStyle, vScrollStyle);

			GUILayout.BeginVertical();
			//Iterate through the recorded logs
			for (var i = 0; i < logs.Count; i++) {
				var log = logs[i];

				//Combine identical messages if collapse option is chosen.
				if (collapse && i > 0) {
					var previousMessage = logs[i - 1].message;

					if (log.message == previousMessage) {
						continue;
					}
				}

				GUI.contentColor = logTypeColors[log.type];
				if (isShowWarningErrorOnly) {
					if (log.type == LogType.Warning || log.type == LogType.Error || log.type == LogType.Exception) {
						GUILayout.Label(log.message, labelStyle);
					}
				} else {
					GUILayout.Label(log.message, labelStyle);
				}
			}
			GUILayout.EndVertical();

			// The rect of the vertical group is taken before EndScrollView, so it gives the full
			// content height, while the next GetLastRect gives the visible scroll area.
			var inner = GUILayoutUtility.GetLastRect();

			GUILayout.EndScrollView();

			var outer = GUILayoutUtility.GetLastRect();

			// Auto-scroll runs only on Repaint, when the view is not already at the bottom and the
			// content height has changed since the last jump. A user who scrolls up stays there
			// until a new line arrives.
			if ((Event.current.type == EventType.Repaint)
				&& !IsScrolledToBottom(inner, outer)) {
				if (innerScrollRectHeightLast != inner.height) {
					ScrollToBottom();
					innerScrollRectHeightLast = inner.height;
				}
			}
			GUI.contentColor = Color.white;
		}

		void DrawToolbar() {
			GUILayout.BeginHorizontal();

			if (GUILayout.Button(clearLabel, buttonStyle)) {
				// Clears only the in-memory list; the log file and lastSentLogIdx are left
				// unchanged.
				logs.Clear();
			}

			GUILayout.Space((int)hSliderValue);

			collapse = GUILayout.Toggle(collapse, collapseLabel, buttonStyle);

			isShowWarningErrorOnly = GUILayout.Toggle(isShowWarningErrorOnly, showLabel, buttonStyle);

			GUILayout.Space((int)hSliderValue);

			if (GUILayout.Button("Close", buttonStyle)) {
				visible = false;
				LogConsoleLocal.Instance.Hide = false;
			}

			GUILayout.EndHorizontal();
		}

		/*///////////////////// GUI - finish ///////////////////////*/


		/// <summary>
		/// Records a log from the log callback.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="stackTrace">Trace of where the message came from.</param>
		/// <param name="type">Type of message (error, exception, warning, assert).</param>
		void HandleLog(string message, string stackTrace, LogType type) {
			// On platforms where PlatformAPIs reports surrogate pairs as unsafe, they are replaced
			// before the message is stored or displayed.
			if (!PlatformAPIs.IsSurrogateSafe()) {
				message = TextUtils.ReplaceSurrogate(message);
			}

			// The marker forces the message onto the on-screen overlay even for plain Log type,
			// and it is stripped so that it never reaches storage or reports.
			bool bForceShow = message.IndexOf("<show_on_screen>") > -1;
			if (bForceShow) {
				message = message.Replace("<show_on_screen>", String.Empty);
			}

			// For non-Log types this marker turns off the Crashlytics report and the analytics
			// event, but the backend send still follows the throttle.
			bool bDisableShowLog = type != LogType.Log && message.IndexOf(Dbg.sendedSuffix) > -1;
			if (bDisableShowLog) {
				message = message.Replace(Dbg.sendedSuffix, String.Empty);
			}
			
			////////////////////////////////////////////////
			//// once per minute for error or warning  ////
			////////////////////////////////////////////////
			bool allowSend = true;
			// Throttle example for one key: first seen at t=10 it is stored and sent; at t=40 the
			// gap of 30 blocks the send and the stored time stays 10; at t=75 the gap of 65
			// removes the entry, which is re-added with 75 and sent.
			if (type != LogType.Log) {
				string exceptionKey = message + "&" + type.ToString();
				if (exceptionsForCheck.Contains(exceptionKey)) {
					if (Time.realtimeSinceStartup - (float)exceptionsForCheck[exceptionKey] < 60) {
						allowSend = false;
					} else {
						exceptionsForCheck.Remove(exceptionKey);
					}
				}
				if (!exceptionsForCheck.Contains(exceptionKey)) {
					exceptionsForCheck.Add(exceptionKey, Time.realtimeSinceStartup);
				}
			}

			// Fallback prefix kept if formatting the time throws.
			string messageWithTs = "-000:";
			try {
				messageWithTs = Time.realtimeSinceStartup.ToString("f3") + ": " + message;
			}
			catch (Exception e) {
			}
			var entry = new Log { message = message, messageWithTs = messageWithTs, stackTrace = stackTrace, stackTraceWithDiagnotics = type != LogType.Log ? getStackTrace(stackTrace, message) : "", type = type };
			logs.Add(entry);

			string allMessage = entry.messageWithTs;
			if (type != LogType.Log) {
				// The file copy of non-Log entries holds both Unity's trace and a freshly captured
				// one, so the file is written even when every remote send is suppressed.
				allMessage += "\nexception stack trace:\n" + stackTrace + "\n\ngetStackTrace:\n" + Console.getStackTrace();
			}
			Logs.WriteToLogFile(allMessage, false); // local log file is always writed

			if (entry.type != LogType.Log) {
				if (!bDisableShowLog) {
					LogToCrashlytics(entry);
				}

				if (allowSend) {
					LogToCyvibexServer(entry);
				}

				if (!bDisableShowLog) {
					try {
						string rts = Time.realtimeSinceStartup.ToString("f3");
						// The event carries a message truncated to 100 characters, a minified
						// form, the time and current lesson and task, and a trace truncated to 700
						// characters; any failure while building or sending it is swallowed.
						Dictionary<string, object> eventJson = new Dictionary<string, object> {
								{ "text", TextUtils.Truncate4Log(message, 100) },
								{ "errMin", TextUtils.MinifyText(message) },
								{ "ts", rts },
								{ "setLanguage", Settings.Language },
								{ "lessonId", Main.lastActiveLesson.ToString() },
								{ "taskId", Main.lastActiveTask.ToString() },
								{ "stack", TextUtils.Truncate4Log(entry.stackTraceWithDiagnotics, 700) }
							};
						Main.SendEvent("warning", eventJson);
					}
					catch (Exception e) {
					}
				}
			}

			// Trimming runs after the sends, so GetLastLogLines still sees the entry just added.
			TrimExcessLogs();

			if (type != LogType.Log || bForceShow) {
				if (Settings.DeveloperMode || Settings.DevApp) {
					LogConsoleLocal.Instance.AddLog(type.ToString() + ": " + message, true);
				}
			}
		}

		/// <summary>
		/// Empty messages and warnings whose text starts with "WARN: " go to the backend but not to
		/// Crashlytics.
		/// </summary>
		bool shouldLogBeSentOnWarning(Log log) {
			return log.type != LogType.Log && !string.IsNullOrEmpty(log.message) && !log.message.StartsWith("WARN: ");
		} 

		/// <summary>
		/// Crashlytics exception whose StackTrace returns the text given at construction; it is
		/// only built and passed to LogException, so the reported trace is the captured log trace.
		/// </summary>
		private class MyException: System.Exception
		{
			string oldStackTrace;
			public MyException(string message, string stackTrace)
				:base(message)
			{
				this.oldStackTrace = stackTrace;
			}

			public override string StackTrace
			{
				get{
					return this.oldStackTrace;
				}
			}
		}

		/// <summary>
		/// Puts prefix right after the first "at ", e.g. prefix "X" and trace "  at Foo()" give "
		/// at XFoo()"; an empty trace gives "at X", and a trace with no "at " gets the prefix in
		/// front.
		/// </summary>
		static string prependToStackTrace(string prefix, string trace) {
			if (string.IsNullOrEmpty(trace)) {
				return "at " + prefix;
			}
			if (string.IsNullOrEmpty(prefix)) {
				return trace;
			}
			int i = trace.IndexOf("at ");
			if (i < 0 || trace.Length <= i + 3) {
				return prefix + trace;
			}
			return trace.Substring(0, i + 3) + prefix + trace.Substring(i + 3);
		}

		/// <summary>
		/// Captures the current managed stack and cuts away the logging frames: it finds the last
		/// logging marker, then starts from the next newline after it (or the next space, or the
		/// next "at ", or marker length). Unity's trace is appended below a separator line, and the
		/// minified message is inserted after the first "at".
		/// </summary>
		public static string getStackTrace(string logTrace = "" , string message = "" ) {
			string oldStackTrace = "";
			try {
				// oldStackTrace is always empty here, so the current stack is always captured,
				// with file and line info.
				if (string.IsNullOrEmpty(oldStackTrace)) {
					oldStackTrace = new System.Diagnostics.StackTrace(true).ToString();
				}
				int i = oldStackTrace.LastIndexOf("Debug:Log");
				int len = 9;
				if (i < 0) {
					i = oldStackTrace.LastIndexOf("Debug.Log");
				}
				if (i < 0) {
					i = oldStackTrace.LastIndexOf("Dbg.Log");
					len = 7;
				}
				if (i < 0) {
					i = oldStackTrace.LastIndexOf("SendEventOnWarning");
					len = 18;
				}
				if (i < 0) {
					i = oldStackTrace.LastIndexOf("CallLogCallback");
					len = 15;
				}
				if (i > 0) {
					int iNewLine = oldStackTrace.IndexOf("\n", i + 1);
					int iPunctSpace = oldStackTrace.IndexOf(" ", i + 1);
					int iStart = oldStackTrace.IndexOf("at ", i + 1);
					oldStackTrace = oldStackTrace.Substring(iNewLine > i ? iNewLine + 1 : (iPunctSpace > i ? iPunctSpace + 1 : ( iStart > i ? iStart : i + len )));
				}
			}catch(Exception e) {
			}
			
			try {
				string minMes = TextUtils.MinifyText( message );
				bool oldEmpty = string.IsNullOrEmpty(oldStackTrace);
				bool logEmpty = string.IsNullOrEmpty(logTrace);
				oldStackTrace = (oldEmpty? "" : oldStackTrace + "\n") + (logEmpty ? "" : (oldEmpty? "" : "()()****************()()\n") + logTrace);
				oldStackTrace = prependToStackTrace(minMes, oldStackTrace);
			}catch(Exception e) {
			}
			// If all processing produced nothing, the caller's logTrace is returned unchanged.
			return !string.IsNullOrEmpty(oldStackTrace) ? oldStackTrace : logTrace;
		}

		IEnumerator AsyncLog(string str) {
			Debug.Log(str);
			yield break;
		}

		public void LogWarningDetailed(string errorText, string errorKey, string errorType, string language = "",
			int lessonId = 0, int taskId = 0, string addText = "", string stackTrace = "", LogType logType = LogType.Warning) {
			LogToCrashlytics(errorText, errorKey, errorType, language, lessonId, taskId, addText, stackTrace, logType);
		}

		public void LogToCrashlytics(string errorText, string errorKey, string errorType, string language = "",
			int lessonId = 0, int taskId = 0, string addText = "",  string stackTrace = "", LogType logType = LogType.Warning)
		{
			// The device name is read once and cached for later calls.
			if(deviceUserName == null) {
				deviceUserName = SystemInfo.deviceName != null ? SystemInfo.deviceName : "";
			}
			Crashlytics.SetUserId(SystemInfo.deviceUniqueIdentifier);
			if (!Settings.DisableCrashlyticsLogs) {
				// The separator lines enclose the recent log lines that GetLastLogLines sends as
				// Crashlytics breadcrumbs through read index 1.
				Crashlytics.Log("****** ****** ******");
				GetLastLogLines(logType, 1, true);
				Crashlytics.Log("****** ****** ******");
			}
			Crashlytics.SetCustomKey("setLanguage", language ?? "");
			Crashlytics.SetCustomKey("scene", Main.lastActiveScene ?? "");
			Crashlytics.SetCustomKey("lessonID", lessonId.ToString());
			// Task keys are set only for a positive task id, so values set by an earlier report
			// stay in place otherwise.
			if (taskId > 0) {
				Crashlytics.SetCustomKey("taskID", taskId.ToString());
				Crashlytics.SetCustomKey("taskType", Main.lastActiveTaskType ?? "");
			}
			Crashlytics.SetCustomKey("deviceId", SystemInfo.deviceUniqueIdentifier ?? "");
			Crashlytics.SetCustomKey("deviceName", deviceUserName ?? "");
			Crashlytics.SetCustomKey("key", errorKey ?? "");
			Crashlytics.SetCustomKey("addText", addText ?? "");
			Crashlytics.SetCustomKey("devMode", Settings.DeveloperMode ? "true" : "false");

			bool hasKey = !string.IsNullOrEmpty(errorKey);
			string exText = errorText ?? (hasKey ? ": " + errorKey : "") ?? "";
			// Reported as a non-fatal exception whose trace is the supplied stackTrace text.
			Crashlytics.LogException(new MyException(exText, stackTrace));
		}

		private void LogToCrashlytics(Log log) {
			if (shouldLogBeSentOnWarning(log)) {
				int lastTaskId = Main.lastActiveTask;
				string lastActiveScene = Main.lastActiveScene;
				int lastLessonId = Main.lastActiveLesson;
				
				// A task key is attached only while the lesson scene is active with a non-zero
				// task.
				bool isTask = lastTaskId != 0 && lastActiveScene == "LessonScene";
				LogToCrashlytics(log.message, isTask ? "taskID" + lastTaskId.ToString() : "", log.type.ToString(), Settings.Language, lastLessonId, lastTaskId, "", log.stackTraceWithDiagnotics, log.type);
			}
		}

		public string GetAllLogLines() {
			string buf = "";
			for(int i = 0; i < logs.Count; i++) {
				// Uses the timestamped form, newest entry last.
				buf += logs[i].messageWithTs + "\n";
			}
			return buf;
		}

		/// <summary>
		/// Returns lines added since the last call for the same dest, capped at 200 for warnings
		/// and 300 for other types. Example: 10 logs with index 0 gives min(200, 9) = 9 lines, from
		/// indices 0 to 8, and the newest entry is left out. The index is then set to 10, so a
		/// later call sends only newer lines.
		/// </summary>
		public string GetLastLogLines(LogType type, int dest = 0, bool sendToCrashlytics = false) {
			string buf = "";
			int logLinesToList = 0;
			if (type == LogType.Warning) {
				logLinesToList = logsToAppendForWarning;
			} else {
				logLinesToList = logsToAppendForError;
			}
			int logLinesCount = Math.Min(logLinesToList, logs.Count - lastSentLogIdx[dest] - 1);
			if (logLinesCount > 0) {
				for (int i = logs.Count - 1 - logLinesCount; i < logs.Count - 1; i++) {
					string bufi = TextUtils.Truncate4Log(logs[i].messageWithTs);
					if (sendToCrashlytics) {
						Crashlytics.Log(bufi);
					}
					buf += bufi + "\n";
				}
			}
			lastSentLogIdx[dest] = logs.Count;
			return buf;
		}

		/// <summary>
		/// Device and app state block that the backend form sends for every report.
		/// </summary>
		public string GetSystemInfoStr() {
			string buf = "";
			buf += "deviceModel = " + SystemInfo.deviceModel + "\n";
			buf += "deviceName = " + SystemInfo.deviceName + "\n";
			buf += "deviceType = " + SystemInfo.deviceType.ToString() + "\n";
			buf += "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier + "\n";
			buf += "operatingSystem = " + SystemInfo.operatingSystem + "\n";
			buf += "systemMemorySize = " + SystemInfo.systemMemorySize.ToString() + "\n";
			buf += "systemFreeDisk = " + Storage.FreeSpace.ToString() + "\n";
			buf += "\n";
			buf += "setLanguage = " + Settings.Language + "\n";
			buf += "scene = " + Main.lastActiveScene + "\n";
			buf += "lessonID = " + Main.lastActiveLesson.ToString() + "\n";
			buf += "taskID = " + Main.lastActiveTask.ToString() + "\n";
			buf += "taskType = " + Main.lastActiveTaskType + "\n";
			buf += "appVersion = " + Settings.APP_VERSION + "(" + Settings.BUILD_VERSION + ")\n";
			buf += "devMode = " + (Settings.DeveloperMode ? "true" : "false") + "\n";
			buf += "debugApp = " + (Settings.DevApp ? "true" : "false") + "\n";
			return buf;
		}

		/// <summary>
		/// Builds a form for the exception endpoint and posts it, ignoring the response. fullLog
		/// replaces the recent-lines block, which would otherwise advance read index 0, and
		/// exLogType replaces the reported type name.
		/// </summary>
		public void LogToCyvibexServer(Log log, string fullLog = null, string exLogType = null) {
			Boolean isException = log.type != LogType.Log;

			WWWForm form = new WWWForm();
			form.AddField("time", System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
			form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
			form.AddField("device_os", SystemInfo.operatingSystem);
			form.AddField("device_system_info", GetSystemInfoStr() );
			form.AddField("exception_type", string.IsNullOrEmpty(exLogType) ? log.type.ToString() : exLogType);
			form.AddField("time_since_startup", Time.realtimeSinceStartup.ToString());
			form.AddField("message", log.message);
			form.AddField("flavor", AppConfig.flavor.ToString().ToLower());

			if (isException) {
				// Only non-Log entries carry a trace, since plain entries store an empty one.
				form.AddField("stack_trace", log.stackTraceWithDiagnotics);
			}

			form.AddField("log", fullLog != null ? fullLog : GetLastLogLines(log.type));
			if (emailLog) {
				form.AddField("email", logEmailAddress);
			}

			form.AddField("developer_mode", (Cyvibex.Common.Settings.DeveloperMode) ? "true" : "false");

            Cyvibex.Net.Backend.SendPostRequest(exceptionUrl, form, (json) => {});
        }


		//Helper functions.
		
		//This determines if the console is scrolled to the bottom
		bool IsScrolledToBottom(Rect innerScrollRect, Rect outerScrollRect) {
			var innerScrollHeight = innerScrollRect.height;
			//Take into account extra padding added to the scroll container.
			var outerScrollHeight = outerScrollRect.height - GUI.skin.box.padding.vertical;

			//If the inner scroll is shorter than the outer one, the console is not scrollable
			//(and so is at the bottom)
			if (outerScrollHeight > innerScrollHeight) {
				return true;
			}

			//Compare the height of the scroll area minus the scroll position (0 at the top) to the height of the outer container
			return Mathf.Approximately(innerScrollHeight, scrollPosition.y + outerScrollHeight);
		}

		void ScrollToBottom() {
			// GUILayout clamps the oversized offset to the real maximum on the next layout.
			scrollPosition = new Vector2(0, int.MaxValue);
		}

		void TrimExcessLogs() {
			if (!restrictLogCount) {
				return;
			}

			// Example when enabled: 503 logs with a limit of 500 remove the three oldest; while
			// restrictLogCount stays false, the list grows without limit.
			var amountToRemove = Mathf.Max(logs.Count - maxLogs, 0);

			if (amountToRemove == 0) {
				return;
			}

			logs.RemoveRange(0, amountToRemove);
		}

		/// <summary>
		/// Seconds since the last memory-stat send, advanced in LateUpdate only in auto-test runs.
		/// </summary>
		private float timeSendMemStat = 0;
	}
}
