/*
 * Static helpers that answer platform-dependent questions: a TextMeshPro font resource path, the
 * audio file extension chosen from PlatformAPIs, and fixed answers for web platform and project
 * directory.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cyvibex.Utils {
    public class CommonUtils : MonoBehaviour{
        public static string GetTMProFontName() {
            string defaultStr = "Fonts/NotoSans-Bold SDF";
            // The switch has only a default branch, so every platform gets the same font path.
            switch (UnityEngine.Application.platform) {
                default: return defaultStr;
            }
        }

        public static string GetAudioFormatExtension() {
            if (PlatformAPIs.isMP3AudioNotSupported()) {
                return "ogg";
            }
            return "mp3";
        }

        public static bool IsWebPlatform() {
            return false;
        }

        public static string GetProjectDirectory() {
            return null;
        }
    }
}
