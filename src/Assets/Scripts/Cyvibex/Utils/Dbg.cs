using System.Collections.Generic;
using Cyvibex.Common;
using UnityEngine;

namespace Cyvibex.Utils {
    // Logging of the app: prints through UnityEngine.Debug (Consolation.Console picks the messages up from there).
    // Plain and debug logs are for developers: they print in the editor, in a dev build, in developer mode
    // or with the "EnableDebugLogs" flag set in the console scene; warnings always print.
    public static class Dbg {
        // appended to a warning already reported as an event, so that the Console does not report it again
        public const string sendedSuffix = " [sended]";
        // the Console shows a message with this tag on the screen (in developer mode)
        const string showOnScreenTag = "<show_on_screen>";

        /// <summary>
        /// Read on every call, so a change of the settings or the flag takes effect at the next log
        /// line.
        /// </summary>
        public static bool IsDevLogs {
            get {
                return Application.isEditor || Settings.DevApp || Settings.DeveloperMode || Settings.HasFlag(Settings.EnableDebugLogs);
            }
        }

        /// <summary>
        /// default(Color) (transparent black) means "no color": the message goes out without a
        /// rich-text tag. Color.red gives "&lt;color=#FF0000FF&gt;msg&lt;/color&gt;".
        /// </summary>
        static string Colored(string message, Color color) {
            if (color == default(Color)) {
                return message;
            }
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + message + "</color>";
        }

        // devOnly = false: printed in any build (timings, decisions worth seeing in a user's log)
        public static void Log(string message, Color color = default(Color), bool devOnly = true) {
            // With devOnly false the gate is skipped and the message prints in any build.
            if (devOnly && !IsDevLogs) {
                return;
            }
            Debug.Log(Colored(message, color));
        }

        /// <summary>
        /// Same gate as Log with devOnly, but with no way to bypass it.
        /// </summary>
        public static void LogDebug(string message, Color color = default(Color)) {
            if (!IsDevLogs) {
                return;
            }
            Debug.Log(Colored(message, color));
        }

        public static void LogWarning(string message, Color color = default(Color)) {
            Debug.LogWarning(Colored(message, color));
        }

        /// <summary>
        /// Not gated by IsDevLogs. The tag is always appended, after the closing color tag, and the
        /// Console decides whether to show it.
        /// </summary>
        public static void LogShowOnScreen(string message, Color color = default(Color)) {
            Debug.Log(Colored(message, color) + showOnScreenTag);
        }

        // a warning meant for the developers of the content: reported once as the event "devWarning"
        // (eventName, tag), printed as a warning, and shown on the screen in developer mode if asked
        public static void LogDevWarning(string message, string eventName, string tag, bool isShowOnScreen = false) {
            // Only the event text goes through Truncate4Log with 100. The full message is still
            // printed below.
            var eventParams = new Dictionary<string, object> {
                { "type", eventName },
                { "tag", tag },
                { "text", TextUtils.Truncate4Log(message, 100) },
                { "lessonId", Main.lastActiveLesson.ToString() },
                { "taskId", Main.lastActiveTask.ToString() }
            };
            // A failing send must not stop the warning from printing, so the exception is dropped.
            try {
                Main.SendEvent("devWarning", eventParams);
            } catch (System.Exception) {
            }
            // The on-screen tag is added only when asked for and dev logs are on.
            Debug.LogWarning(message + sendedSuffix + (isShowOnScreen && IsDevLogs ? showOnScreenTag : ""));
        }

        // a failed or incomplete asset (download, unzip, missing file) reported as the event "assetWarning";
        // isWarning: also printed as a warning, else only logged
        public static void SendEventOnWarning(string error, string fileName, string assetType, string language,
            int lessonNumber, long size, string details, bool isWarning) {
            // Lesson number and size are sent as strings.
            var eventParams = new Dictionary<string, object> {
                { "error", error },
                { "fileName", fileName },
                { "assetType", assetType },
                { "assetLanguage", language },
                { "lessonId", lessonNumber.ToString() },
                { "size", size.ToString() },
                { "details", TextUtils.Truncate4Log(details, 200) }
            };
            try {
                Main.SendEvent("assetWarning", eventParams);
            } catch (System.Exception) {
            }
            // Details are appended only when non-empty, so no trailing space is left.
            string text = "Asset warning: " + error + " file=" + fileName + " type=" + assetType + " lang=" + language +
                " lesson=" + lessonNumber + " size=" + size + (string.IsNullOrEmpty(details) ? "" : " " + details);
            // Only the warning path carries sendedSuffix. The other path goes through Log, which
            // is dev-only, so a user build prints nothing.
            if (isWarning) {
                Debug.LogWarning(text + sendedSuffix);
            } else {
                Log(text, Color.yellow);
            }
        }
    }
}
