/*
 * Static sharing entry points with no platform implementation here: ShareScreenshotWithText does
 * nothing, and Share only logs that sharing is not set up.
 */
using UnityEngine;

public class NativeShare : MonoBehaviour {
    public static string ScreenshotName = "screenshot.png";
    public static string subject;
    public static string ShareMessage;
    public static string url;

    public static void ShareScreenshotWithText() {
    }

    #region Nativ
    public static void Share(MonoBehaviour anyObj, string path = "", string text = "", string address = "", string subject = "") {
        UnityEngine.Debug.Log("No sharing set up for this platform.");
    }

    #endregion Nativ
}
