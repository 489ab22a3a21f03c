using System.Text;
using System;
using System.IO;
using Cyvibex;
using Cyvibex.Utils;
using Cyvibex.L10n;
using UnityEngine.SocialPlatforms;
using Firebase.DynamicLinks;
using System.Collections.Generic;
using Cyvibex.Handlers;
using Cyvibex.Common;
using UnityEngine;
using Cyvibex.Controllers;
using Cyvibex.Scenes;
using Cyvibex.Models.Results;

public class PlatformAPIs : MonoBehaviour
{
	public enum ShareFileType
	{
		Picture,
		Text,
		Media
	}

	public delegate void SharePicEnd();

	public static PlatformAPIs instance;
	public static GameObject gameObj;
	public static AndroidExoPlayer androidNativePlayer;
	public ShareFileType shareFileType;

	private static bool isKnownFocusLoss_ = false;
	private static float lastTimeIsKnownFocusLossReset = -1;
	public static bool isKnownFocusLoss {
		get {
			if (isKnownFocusLoss_) {
				return true;
			}
			if (lastTimeIsKnownFocusLossReset >= 0) {
				return (Time.realtimeSinceStartup - lastTimeIsKnownFocusLossReset) < 0.5f;
			}
			return false;
		}
		set {
			isKnownFocusLoss_ = value;
			if (!value) {
				lastTimeIsKnownFocusLossReset = Time.realtimeSinceStartup;
			}
		}
	}
	
	public static string PlatformName ()
	{
		return "new";
	}

	public event SharePicEnd OnShareFileEnd;
	public static void Init ()
	{
		gameObj = new GameObject ("PlatformAPIs");
		instance = gameObj.AddComponent<PlatformAPIs> ();
		instance.ActivateDeepLink ();
	}

	public static PlatformAPIs Instance {
		get { return instance; }
	}

	public void shareFile_Res (bool didHelp, string action, string dest)
	{
		string ns = (shareFileType == ShareFileType.Picture) ? "shareResults" : "shareFromShop";
		var paramss = new Dictionary<string, object> ();
		paramss.Add ("request", (shareFileType == ShareFileType.Picture) ? "shareColoring" : "sharePurchases");
		paramss.Add ("action", action);
		paramss.Add ("destination", dest);

		Main.SendEvent (ns, paramss);
		if (OnShareFileEnd != null) {
			OnShareFileEnd ();
		}
	}

	public void SubscribeToShareFileEnd (SharePicEnd callback)
	{
		OnShareFileEnd += callback;
	}

	public void UnSubscribeToShareFileEnd (SharePicEnd callback)
	{
		OnShareFileEnd -= callback;
	}

	public void sendEmailCompleted (string result){
		shareFile_Res (true, result, "contest_email");
	}

	public void shareURLCompleted (string activity)
	{
		shareURL_Res (true, "shared", activity);
	}

	public void shareURLCancelled (string activity)
	{
		shareURL_Res (false, "cancelled", activity);
	}

	public void shareURLError (string error){
		shareURL_Res (false, "error", error);
	}

	public void shareURL_Res (bool didHelp, string action, string dest)
	{
		// results share action/text
		if (shareFileType == ShareFileType.Text) {
			CyvibexController.mainScript.ShowShareDialogue_ActionCallback (didHelp, action, dest);
		} else {
			shareFile_Res (didHelp, action, dest);
		}
	}

	public void OnSharePictureRes (string result)
	{
		// picture share from Purchases or results
		shareFile_Res (false, "", "");
	}

	public void OnShareRes (string result)
	{
		UnityEngine.Debug.Log ("<color=#00FF00ff> OnShareRes = " + result + " </color>");

		CyvibexController.mainScript.ShowShareDialogue_ActionCallback(false, "unkn_andr", result);
	}

	public static void Share (string text)
	{
		instance.shareFileType = ShareFileType.Text;
		UnityEngine.Debug.Log ("going to Share App");
		// Achievement Share
		if (PlayGamesScript.signedIn) {
			PlayGamesScript.UnlockAchievement ("ACHIEVEMENT_ID_SHARE_APP");
		}
		CyvibexController.achievementHandler.UnlockAchievement (CyvibexController.AchievementsIds.ShareApp, PlayGamesScript.signedIn);
	}

	public static void ShareFile (string text, string subject, string filePath = "", string toEmail = "", ShareFileType shareFileType = ShareFileType.Picture)
	{
		instance.shareFileType = shareFileType;
		Dbg.Log ("Share  " + filePath, Color.cyan);
	}

	public static void GoToRateApp (bool inAppReview = true)
	{
		if (inAppReview && Application.platform == RuntimePlatform.IPhonePlayer && PlatformAPIs.RequestStoreReviewInsideApp ()) {
			return; // only for iOS: show review request inside the app.
		}
#if UNITY_ANDROID
		Debug.Log ("Leaving the app to go to Rate App");
		Application.OpenURL ("");
#elif UNITY_IOS
		Application.OpenURL ("");
#else
		Application.OpenURL ("");
#endif
	}

	public static bool RequestStoreReviewInsideApp ()
	{
		return false;
	}

	public static void GoToAppUpdate ()
	{
#if UNITY_ANDROID
		Debug.Log ("Leaving the app to go to App Store");
		Application.OpenURL ("");
#elif UNITY_IOS
		Application.OpenURL ("");
#else
		Application.OpenURL ("");
#endif
	}

	public static bool IsSurrogateSafe ()
	{
		return true;
	}

	public static void ExitFromApp (bool isExitFromFullScreen = false)
	{
		if (Application.platform != RuntimePlatform.Android) {
			if (isExitFromFullScreen) {
				Screen.fullScreen = false;
			} else {
				string[] btnTitles = new string[2] {
					Localization.Translate ("OK"),
					Localization.Translate ("Cancel")
				};
				DialogM.Show ("warning", Localization.Translate ("ExitFromApp"), Localization.Translate ("DoYouWantQuit"), btnTitles, false, false, false);
				DialogM.SubscribeToButtonClick ((int btnId) => {
					if (btnId == 0) {
						Application.Quit ();
					}
					DialogM.Destroy ();
				});
			}
		}
	}

    public static void StandaloneExitMenu()
    {
		if (CyvibexController._LessonScene != null) {
			CyvibexController._LessonScene.SetPauseTask (true);
		}
		bool isHomeScene = HomeScene.isGameObject && !HomeScene.IsHidden;
		string[] btnTitles = (isHomeScene) ? new string[3] {
			Localization.Translate ("Continue"),Localization.Translate ("GoToSettings"),
			Localization.Translate ("ExitFromApp")
		} : new string[4] {
				Localization.Translate ("Continue"),Localization.Translate ("GoToSettings"),
				Localization.Translate ("GoToMain"),
            Localization.Translate("ExitFromApp") };
        if (DialogM.isShown ()) {
			if (CyvibexController._LessonScene != null) {
				CyvibexController._LessonScene.SetPauseTask (false);
			}
			DialogM.Destroy ();
		} else {
			DialogM.Show(Resources.Load<Texture2D>("Textures/AppIcon_64"), Localization.Translate ("Menu"), "", btnTitles, false, false);
			DialogM.SubscribeToButtonClick ((int btnId) => {
				if (btnId == 0) {
					if (CyvibexController._LessonScene != null) {
						CyvibexController._LessonScene.SetPauseTask (false);
					}
				} else if (btnId == 1) {
					CyvibexController.LoadSettings ();
				} else if (btnId == 2) {
					if (isHomeScene) {
						Application.Quit ();
                    }
                    else
                    {
						CyvibexController.LoadHome();
					}
				} else if (!isHomeScene && btnId == 3) {
					Application.Quit ();
                }
                DialogM.Destroy ();
			});
		}
	}

	public static void SetupAudioSession ()
	{
	}

	public static float outputVolume ()
	{
		return 1.0f;
	}

	public static bool isOutputVolumeTooLow ()
	{
		const float minVol = 0.2f;
		float ov = outputVolume ();
		return (ov <= minVol);
	}

	// For Native playback
	public static void InitNativeBgdPlayback (AudioControlBase acBase)
	{
	}

	public static void PlayNativeBgdMusic (string audioPath, float time, string artworkPath = "")
	{
	}

	public static void StopNativeBgdMusic (Action<float> callback)
	{
	}

	public static void ReleaseNativePlayer ()
	{
	}

	private static string deeplinkStr = string.Empty;

	public void InitDynamicLinks ()
	{
		DynamicLinks.DynamicLinkReceived += OnDynamicLink;
	}

	void OnDestroy ()
	{
		if (CyvibexController.firebaseReady) {
			DynamicLinks.DynamicLinkReceived -= OnDynamicLink;
		}
	}

	void OnDynamicLink (object sender, System.EventArgs args)
	{
		// Display the recieved link
		var receivedEventArgs = args as ReceivedDynamicLinkEventArgs;

		deeplinkStr = receivedEventArgs.ReceivedDynamicLink.Url.OriginalString;
		Dbg.LogShowOnScreen ("Received dynamic link: " + deeplinkStr + "   isUserEscaped = " + receivedEventArgs.ReceivedDynamicLink.Url.UserEscaped.ToString ());

		CyvibexController.mainScript.CheckDeepLinkActivated ();
	}

	public void OnNewIntent (string info)
	{
	}

	private void ActivateDeepLink ()
	{
		Application.deepLinkActivated += onDeepLinkActivated;
		if (!string.IsNullOrEmpty (Application.absoluteURL)) {
			// Cold start and Application.absoluteURL not null so process Deep Link.
			onDeepLinkActivated (Application.absoluteURL);
		}
	}

	private void onDeepLinkActivated (string url)
	{
		// Store the URL so it can be accessed from anywhere.
		deeplinkStr = url;
		Dbg.Log ("Received Deep link: " + deeplinkStr, Color.cyan);

		CyvibexController.mainScript.CheckDeepLinkActivated ();
	}

	public static void GetDeepLink (Action<string> callback)
	{
		if (callback != null) {
			callback (deeplinkStr);
		}
		deeplinkStr = string.Empty;
	}

	public static string getLocale()
	{
		return Localization.DefaultLanguageFullCode;
	}

	public static string GetDirForSaveFile ()
	{
		string home = GetHomePath ();
		if (!String.IsNullOrEmpty (home)) {
			return Path.Combine (home, "Downloads");
		} else {
			return "";
		}
	}
	// return the home path of the user
	public static string GetHomePath ()
	{
		if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX) {
			return Environment.GetEnvironmentVariable ("HOME");
		}

		return Environment.ExpandEnvironmentVariables ("%HOMEDRIVE%%HOMEPATH%");
	}

	public static bool isPushNotificationsPermissionGiven ()
	{
		return true;
	}

	public static void RegisterForNotifications ()
	{
	}

	public static void ScheduleNotification (string text, DateTime time, long timeoutOfRepeatInMs = 0, Color color = new Color ())
	{
		#if UNITY_EDITOR
		Debug.Log("ScheduleNotification: Skipping notification in EDITOR!");
		#endif
	}

	public static void ClearAllNotifications ()
	{
#if UNITY_ANDROID
		ClearAllDeliveredNotifications ();
#endif
	}

	public static void ClearAllDeliveredNotifications ()
	{
	}

	public static int localNotificationsCount ()
	{
		return 0;
	}

	public static int remoteNotificationsCount ()
	{
		return 0;
	}

	public static void CheckNotifications ()
	{
		int remoteCount = remoteNotificationsCount ();
		if (remoteCount <= 0) {
			localNotificationsCount ();
		}
	}

	// Called from Native plugin: int -> string
	public void OnNotificationTap (string message)
	{
		CyvibexController.mainScript.OnNotificationTap ();
	}

	public static string natifLangShCode = string.Empty;
	public static void ResetLangNotifIfNeed (string langShCodeNew = "")
	{
		if (!string.IsNullOrEmpty (natifLangShCode)) {
			if (string.IsNullOrEmpty (langShCodeNew) || langShCodeNew == natifLangShCode) {
				string langsCodesStr = PlayerPrefs.GetString ("lang_notif");
				langsCodesStr = langsCodesStr.Replace (natifLangShCode + ";", string.Empty);
				PlayerPrefs.SetString ("lang_notif", langsCodesStr);
				Debug.Log ("Local_notification: ResetLangNotifIfNeed natifLangShCode = " + natifLangShCode);
			}
		}
	}

	public static void CheckLangNotifications ()
	{
		string langsCodesStr = PlayerPrefs.GetString ("lang_notif");
		Debug.Log ("Local_notification: CheckLangNotif langsCodesStr = " + langsCodesStr);
		if (!string.IsNullOrEmpty (langsCodesStr)) {
			string langShCode = string.Empty;
			int langInd = 0;
			string[] languages = Settings.DeveloperMode ? Localization.availableLangShortCodes.Concat (Localization.availableDevLangShortCodes) : Localization.availableLangShortCodes;
			for (int i = 0; i < languages.Length; i++) {
				string lngSh = languages [i];
				if (langsCodesStr.IndexOf (lngSh + ";", StringComparison.Ordinal) >= 0) {
					langShCode = lngSh;
					langInd = i;
					break;
				}
			}
			Debug.Log ("Local_notification: CheckLangNotif langShCode = " + langShCode);
			if (!string.IsNullOrEmpty (langShCode)) {
				try {
					string[] arLangs = Localization.GetAvailableTranslatedLangNames ();
					ScheduleNotification (arLangs [langInd] + " " + Localization.Translate ("NotificationAboutNewLang"), DateTime.Now.AddSeconds (5), 0, Color.green);
					natifLangShCode = langShCode;
					Dbg.Log ("Local_notification: Set NEW LANG ''" + langShCode + "'' Notification!!!");
				} catch (Exception exc) {
					Debug.LogWarning ("Convert.ToBase64String error for notification:" + exc.Message);
					natifLangShCode = string.Empty;
				}
			}
		}
	}

	public static bool isMp3AudioFormatSupported ()
	{
		return true;
	}

	public static bool isMP3AudioNotSupported ()
	{
		return false;
	}

	public static bool SuggestGoingToSettings (string title, string message)
	{
		return false;
	}

	public static void OnUnityLoaded ()
	{
	}

	public static string GetVersionCode ()
	{
		return "0";
	}

	public struct MemoryStats
	{
		public long usedRam;
		public long freeRam;
		public long appRam;
	}

	public static MemoryStats GetMemoryStats ()
	{
		long appMemoryKb = 123;
		MemoryStats ms = new MemoryStats ();
		ms.appRam = appMemoryKb;
		return ms;
	}
}
