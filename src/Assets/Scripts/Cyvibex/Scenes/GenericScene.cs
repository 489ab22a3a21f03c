namespace Cyvibex.Scenes {
	using System.Collections.Generic;
	using L10n;
	using UnityEngine;
	using Common;
	using Handlers;
	using Controllers;
	using Utils;

	/// <summary>
	/// Base class for game scenes. Checks the user settings, updates the loading progress and profiles scene loading.
	/// Also handles the dialogue shown while a lesson is still downloading.
	/// </summary>
	public class GenericScene : CyvibexController {
		#region PROPERTIES

		[HideInInspector]
		protected string language;
		[HideInInspector]
		protected int level;
		public string sceneName;
		private float loadingSceneStartTime = 0.0f;
		List<float> startProfile = null;
		List<float> endProfile = null;
		List<string> profileNames = null;

		private static LessonIconController cancelDownloadDialogueIconController = null;
		private static bool cancelDownloadDialogueShown = false;
		#endregion PROPERTIES

		#region FUNCTIONS

		protected void CheckSettings(){
			// language is read before the fallback switch, so an empty stored value still opens
			// the Settings scene.
			language = Settings.Language;
			level = Settings.Level;
			Settings.IfLangNotAcceptableSwitchToDefault ();
			if (string.IsNullOrEmpty (language)) {
				Debug.Log ("No user settings found, loading “Settings” scene.");
				LoadSettings (false);
			}
		}

		/// <summary>
		/// Sets your progress on the LoadingProgress object. You can use this for example before instantiating objects in another loading step.
		/// </summary>
		/// <param name="iPercent">New percent value for progress.</param>
		protected void SetLoadingProgress(int iPercent){
			LoadingProgress.Instance.SetProgress (iPercent);
		}

		/// <summary>
		/// This needs ProfileStartLoadingScene first, which creates the lists.
		/// </summary>
		protected void ProfileStartBlock(string name){
			if (startProfile == null || profileNames == null){
				Debug.LogWarning ("Profiler wasn't inited properly!! some flow bug!!!");
				return;
			}
			startProfile.Add (Time.realtimeSinceStartup);
			profileNames.Add (name);
		}

		protected void ProfileEndBlock(){
			if (endProfile == null){
				Debug.LogWarning ("Profiler wasn't inited properly!! some flow bug!!!");
				return;
			}
			endProfile.Add (Time.realtimeSinceStartup);
		}

		/// <summary>
		/// This closes the current block and opens the next, so consecutive steps are timed back to
		/// back.
		/// </summary>
		protected void ProfileEndAndStartBlock(string name){
			ProfileEndBlock ();
			ProfileStartBlock (name);

		}

		protected void ProfileStartLoadingScene(string name){
			// Fresh lists mean each scene load reports only its own blocks.
			startProfile = new List<float> ();
			endProfile = new List<float> ();
			profileNames = new List<string> ();
			sceneName = name;
			loadingSceneStartTime = Time.realtimeSinceStartup;
		}

		protected void ProfileFinishLoadingScene(){
			if (endProfile == null){
				Debug.LogWarning ("Profiler wasn't inited properly!! some flow bug!!!");
				return;
			}
			string log = "";
			// Starts and ends pair up by index. A block started but never ended is left out.
			// Example entry: "Icons:0.125; ".
			for (int i = 0; i < endProfile.Count; ++i){
				log += profileNames [i] + ":" + (endProfile [i] - startProfile [i]).ToString ("f3") + "; ";
			}
			Dbg.Log (sceneName + " loaded in = " + (Time.realtimeSinceStartup - loadingSceneStartTime).ToString ("f3") + "s (" + log + ") lessCount=" + Lesson.Count.ToString (), Color.white, false);
		}

		// Защита от повторного вызова CancelDownloadDialogue.
		// Где может произойти двойной вызов?
		//   └ При долгом нажатии случавшимся последним кликом при входе в урок - попадаем на 2-3 CancelDownloadDialogue_Show
		//   └ В Exam - CancelDownloadDialogue_Show -> 'да'-> CancelDownload(), но диалог так же вызывает у иконки IconClicked() который включает CancelDownloadDialogue_Show покауроку еще не удалено. диалог покажет снова
		public static bool CancelDownloadDialogue_Show(LessonIconController ctl) {
			bool isShown = false;
			if (!cancelDownloadDialogueShown) {
				string[] choices = { L10n.Localization.Translate ("NO"), L10n.Localization.Translate ("YES") };
				string body = L10n.Localization.Translate ("LessonIsStillDownloading");
				string title = L10n.Localization.Translate ("WaitMore");
				isShown = DialogM.Show ("info", body, title, choices, false, false, false);
				DialogM.SubscribeToButtonClick (CancelDownloadDialogueOnClick);
				// The flag is set only if DialogM actually showed the dialog, so a failed show can
				// be retried.
				cancelDownloadDialogueShown = isShown;
				cancelDownloadDialogueIconController = ctl;
			}
			return isShown;
		}

		private static void CancelDownloadDialogueOnClick(int buttonId){
			string buttonName = "none";

			// If the icon is gone or finished downloading, the dialog closes itself and the choice
			// logs as "auto". Button 1 still overwrites this with "wait".
			if (cancelDownloadDialogueIconController == null || !cancelDownloadDialogueIconController.IsBeingDownloaded ()){
				buttonName = "auto";
				cancelDownloadDialogueShown = false;
				DialogM.Destroy ();
			}

			// Other ids leave the flag set, so no event is sent and the icon controller is kept.
			switch (buttonId) {
			// Button 0 is "NO" (don't wait) and cancels the download through the icon.
			case 0:
				if (cancelDownloadDialogueIconController != null && cancelDownloadDialogueIconController.IsBeingDownloaded ()){
					cancelDownloadDialogueIconController.IconClicked(true);
					buttonName = "cancel";
				}
				cancelDownloadDialogueShown = false;
				break;
			case 1:
				buttonName = "wait";
				cancelDownloadDialogueShown = false;
				break;
			}

			// Была ли закрыта сплывашка окончательно?
			if (!cancelDownloadDialogueShown) {
				string eventName = "cancelDownloadShown";
				// The event records the choice as cancel, wait, auto or none.
				Dictionary<string, object> parameters = new Dictionary<string, object> ();	parameters.Add ("choice", buttonName);
				Main.SendEvent (eventName, parameters);

				// Наконец сбрасываем контроллер иконки
				cancelDownloadDialogueIconController = null;
			}

			DialogM.UnSubscribeToButtonClick ();
		}
		#endregion FUNCTIONS
	}
}
