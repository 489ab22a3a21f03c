/*
 * Builds a developer console screen. The upper half shows read-only diagnostics: build and
 * source-control info, storage path, app and API versions, A/B experiment buckets, stored
 * preferences, device details, feature flags and the signed-in user. The lower half holds action
 * buttons, a four-way API server switch and a long column of setting check boxes. Start lays
 * everything out top to bottom by adding up a running height, then gives each half its own
 * ScrollingHandler and masks. Update polls the navigation and action buttons every frame, and each
 * action opens a DialogM dialog whose callback does the work and then unsubscribes. Clearing and
 * toggling actions set the shared static isHomeSceneNeedRefresh, which is consumed when the user
 * leaves through Home or Settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Networking;

using Cyvibex;
using Cyvibex.IO;
using Cyvibex.L10n;

using Cyvibex.Common;
using static Cyvibex.Common.Settings;
using Cyvibex.Models;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;

using Cyvibex.Handlers;
using Cyvibex.Controllers;

namespace Cyvibex.Scenes
{
	/// <summary>
	/// Scene component that is reparented under the shared objects root in Start and destroys
	/// itself when the user leaves through the Home button.
	/// </summary>
	public class ConsoleScene : GenericScene
	{
		/// <summary>
		/// Public serialized field; Update compares it with the private shadow copy apiServer_ and,
		/// on a difference, writes it to Settings.ApiServer and clears all assets.
		/// </summary>
		public ApiServerEnum apiServer;
		private ApiServerEnum apiServer_;

		/// <summary>
		/// Same shadow-copy scheme as apiServer, applied to Settings.ApiMode.
		/// </summary>
		public ApiModeEnum apiMode;
		private ApiModeEnum apiMode_;

		private ButtonS homeButtonScript;
		private ButtonS settingsButtonScript;
		/// <summary>
		/// The four server switch buttons in the order Prod, Stage, Test, Local; the array index
		/// equals each button's Id and matches the mapping in RefreshSwServBtns and
		/// SwitchServerDialogShown.
		/// </summary>
		private ButtonS_UI[] swServBtns;

		/// <summary>
		/// Every ButtonS_UI under Actions at the moment Start collects them, including the switch
		/// buttons; Update matches them by GameObject name.
		/// </summary>
		private ButtonS_UI[] actionButtons;

		/// <summary>
		/// Dialog captions; a caption's position is the buttonId the dialog callbacks receive, so 0
		/// is OK and 1 is Cancel.
		/// </summary>
		private string[] buttonNames;

		/// <summary>
		/// Screen width minus the horizontal padding on both sides; used as the text box width and
		/// applied again when the preferences text is rewritten.
		/// </summary>
		private float maxTextWidth;

		/// <summary>
		/// scroller moves the info block and scrollerA the actions block; Update advances both.
		/// </summary>
		private ScrollingHandler scroller;
		private ScrollingHandler scrollerA;

		/// <summary>
		/// Font name recorded at the end of Start; static so the static CheckFontChange can compare
		/// against it.
		/// </summary>
		private static string fontPrev;
		/// <summary>
		/// Static so the static ClearAllAssets can set it; it is read and reset when the user
		/// leaves through Home or Settings.
		/// </summary>
		private static bool isHomeSceneNeedRefresh = false;

		Transform delimiterBTrf;

		/// <summary>
		/// Index 0 to 3 of the selected server button; OnSwitchServer sets it to the tapped button,
		/// and RefreshSwServBtns resets it from Settings.ApiServer, which undoes a cancelled
		/// choice.
		/// </summary>
		int btnIdxLast;

		void Start()
		{
			// Setting the local position to zero after reparenting puts the scene at the origin of
			// the shared objects root.
			this.transform.SetParent(CyvibexController.oObjects.transform);
			this.transform.localPosition = Vector3.zero;

			// The public field and its shadow start equal, so Update sees no change on the first
			// frame.
			apiServer = apiServer_ = Settings.ApiServer;
			apiMode   = apiMode_   = Settings.ApiMode;

			// These lookups, and the later Info, Actions and delimiterB lookups, need the scene
			// prefab to contain children with exactly these names.
			homeButtonScript     = transform.Find("Navigation/Home")    .gameObject.GetComponent<ButtonS>();
			settingsButtonScript = transform.Find("Navigation/Settings").gameObject.GetComponent<ButtonS>();

			Vector3 lpos = homeButtonScript.transform.localPosition;
			// Both navigation buttons get the same fixed depth of minus twenty paddings, well
			// apart from the z of −1 used for the scene's texts and buttons.
			lpos.z = -CyvibexController.padding * 20f;
			homeButtonScript.transform.localPosition = lpos;

			lpos = settingsButtonScript.transform.localPosition;
			lpos.z = -CyvibexController.padding * 20f;
			settingsButtonScript.transform.localPosition = lpos;

			Transform trf = transform.Find("Navigation");
			// Vertical centre of the navigation row, set so the bottom of the Home button's
			// collider sits 1.2 paddings above the screen's bottom edge; with ScreenHeight 1000,
			// padding 20 and a collider 60 high, −500 + 24 + 30 = −446.
			float nbpy = -CyvibexController.ScreenHeight/2f + CyvibexController.padding*1.2f + homeButtonScript.GetComponent<BoxCollider>().size.y/2f;
			Vector3 nbpos = trf.localPosition;
			nbpos.y = nbpy;
			trf.localPosition = nbpos;

			delimiterBTrf = transform.Find("delimiterB");

			buttonNames = new string[] { "OK", "Cancel" };

			float hpad = 0.75f * CyvibexController.padding;
			// With padding 20, hpad is 15 and the text width is ScreenWidth − 30.
			maxTextWidth = CyvibexController.ScreenWidth - hpad*2f;

			// Running downward offset of the info layout; each section places a text at −y and
			// then adds its rendered height plus hpad.
			float y = 0f;

			// Clears the local log console and destroys the home scene, the score top bar and the
			// dev panel; OnSceneExit builds the dev panel again on the way out.
			LogConsoleLocal.Instance.Clear();
			HomeScene.DestroyInstance();

			UnityEngine.Object.Destroy(ScorePanel.topbarObj);
			DevPanel.DestroyInstance();

			GameObject infoObj = transform.Find("Info").gameObject;
			Vector3 ipos = infoObj.transform.localPosition;
			// Top-left corner of the info block, inset by hpad from the left and top edges; all
			// section texts hang down from here.
			ipos.x = hpad - CyvibexController.ScreenWidth/2f;
			ipos.y = CyvibexController.ScreenHeight/2f - hpad;
			infoObj.transform.localPosition = ipos;

			int labelTextSize = 25;
			int valueTextSize = 18;
			Color labelTextColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
			Color valueTextColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
			TextAnchor valueTextAnchor = TextAnchor.UpperCenter;

			// Git info
			{
				GameObject branchObj = new GameObject("Git");
				branchObj.transform.SetParent(infoObj.transform);
				branchObj.transform.localPosition = Vector3.zero;

				// Each section is a child of Info holding texts named Label and Value;
				// UpdatePreferencesInfo later relies on these names.
				var uiText = UTextCreate.CreateUiTextGO(branchObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = "Git info:";

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;
				// With hpad 15 and a label 30 high, y moves from 0 to 45, where the value text is
				// placed.
				y += uiText.renderedHeight + hpad;

				uiText = UTextCreate.CreateUiTextGO(branchObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;

				// Value texts get 1.3 times the line spacing, except the App Info value.
				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperCenter;
				uiText.SetFont("Arial.ttf");

				// A bundled git-info text resource takes priority. GitUtil is queried only when
				// that resource is missing or empty, and commit and branch are shown only if both
				// are non-null.
				var asset = Resources.Load<TextAsset>("git-info");
				if (asset != null && !string.IsNullOrEmpty(asset.text))
					uiText.text = asset.text;
				else {
					var commit = GitUtil.GetLatestCommitHash();
					var branch = GitUtil.GetCurrentBranchName();
					if (commit != null && branch != null)
						uiText.text = "Git: on “" + branch + "”, " + commit;
					else uiText.text = "Git info unavailable";
				}

				y += uiText.renderedHeight + hpad;
			}

			{ // Storage
				GameObject storageObj = new GameObject("Storage");
				storageObj.transform.SetParent(infoObj.transform);
				storageObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(storageObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				// The label is translated with the fixed language "en", not the current one.
				uiText.text = Localization.Translate("storage", "en");

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				uiText = UTextCreate.CreateUiTextGO(storageObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = Storage.directory;

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;

				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			{ // App Version
				GameObject appInfoObj = new GameObject("AppInfo:");
				appInfoObj.transform.SetParent(infoObj.transform);
				appInfoObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(appInfoObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = "App Info:";

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				uiText = UTextCreate.CreateUiTextGO(appInfoObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = "App Ver: " + Settings.APP_VERSION + "  (" + Settings.BUILD_VERSION + ")  API:" + Storage.ApiVersionUrlString;

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;

				uiText.alignment = TextAnchor.UpperCenter;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			{ // Log AB test info
				GameObject appInfoObj = new GameObject("ABtestInfo:");
				appInfoObj.transform.SetParent(infoObj.transform);
				appInfoObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(appInfoObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = "AB test info:";

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				uiText = UTextCreate.CreateUiTextGO(appInfoObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				string experimentsText = "";
				// One line per experiment, giving its name, the bucket counts of its groups, the
				// user's bucket and the exposure; with no experiments the value text stays empty.
				if (ABTesting.expirements != null && ABTesting.expirements.Length > 0) {
					for (int i = 0; i < ABTesting.expirements.Length; i++) {
						string bucCountsTxt = "";
						foreach (var b in ABTesting.expirements[i].groups) {
							bucCountsTxt += b.bucketsCount.ToString() + ",";
						}
						// Strips the trailing comma, so counts 50 and 50 give "50,50"; this relies
						// on each experiment having at least one group.
						bucCountsTxt = bucCountsTxt.Remove(bucCountsTxt.Length-1);
						experimentsText += "exp: " + ABTesting.expirements[i].name + " (" + bucCountsTxt + ")  bucket: " +
						                   ABTesting.expirements[i].userBucketNum.ToString() +
						                   " exposure:" + ABTesting.expirements[i].exposure +
						                   "\n";
					}
				}
				uiText.text =  experimentsText;

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;

				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			{ // Preferences
				GameObject prefsObj = new GameObject("Preferences");
				prefsObj.transform.SetParent(infoObj.transform);
				prefsObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(prefsObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.text = "Preferences:";

				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				uiText = UTextCreate.CreateUiTextGO(prefsObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				// The same text is rebuilt later by UpdatePreferencesInfo after assets are
				// cleared.
				uiText.text = GetPreferencesAsString();
				uiText.canvasOverrideSorting = true;

				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			{ // System Settings
				GameObject systemsObj = new GameObject("SystemInfo");
				systemsObj.transform.SetParent(infoObj.transform);
				systemsObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(systemsObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.text = "System info:";

				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				uiText = UTextCreate.CreateUiTextGO(systemsObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.text = GetSystemSettingsString();

				uiText.canvasOverrideSorting = true;

				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			{ // Features
				GameObject featuresObj = new GameObject("Features");
				featuresObj.transform.SetParent(infoObj.transform);
				featuresObj.transform.localPosition = Vector3.zero;

				var uiText = UTextCreate.CreateUiTextGO(featuresObj, "Label", true);
				uiText.Init(new Vector2(maxTextWidth, 50), labelTextSize, labelTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.text = "Features:";

				uiText.canvasOverrideSorting = true;
				y = y + hpad + uiText.renderedHeight;

				string s = "";
				// Flag names are listed sorted and without values; numeric features follow after a
				// blank line as name=value, with each value read through Features.GetInt.
				var flags = Features.flags.Keys;
				var flagsSorted = new List<string>();
				foreach (string flag in flags) {
					flagsSorted.Add(flag);
				}
				flagsSorted.Sort();
				foreach (var flag in flagsSorted) {
					s += flag + "; ";
				}
				s += "\n\n";

				var numbers = Features.numbers.Keys;
				// The same list is reused for the numeric keys after clearing it.
				flagsSorted.Clear();
				foreach (string flag in numbers) {
					flagsSorted.Add(flag);
				}
				flagsSorted.Sort();
				foreach (var flag in flagsSorted) {
					s += flag + "=" + Features.GetInt(flag) + "; ";
				}


				s += "\n\nFirebase user:";
				// User details appear only when a user object exists; otherwise only the heading
				// is shown.
				if (FirebaseAuthUtils.user != null) {
					s += "\nID: " + FirebaseAuthUtils.user.UserId;
					s += "\nProvider: " + FirebaseAuthUtils.user.ProviderId;
					if (FirebaseAuthUtils.user.IsAnonymous)
						s += " anonymous";
					s += "\nEmail: " + FirebaseAuthUtils.user.Email;
					s += "\nName: " + FirebaseAuthUtils.user.DisplayName;
				}
				// The achievements count is added only when the achievements flag is set and the
				// list exists.
				if (PlayGamesScript.haveAchievements && PlayGamesScript.achievementsList != null) {
					s += "\nHave " + PlayGamesScript.achievementsList.Count + " google achievements recieved";
				}


				uiText = UTextCreate.CreateUiTextGO(featuresObj, "Value", true);
				uiText.Init(new Vector2(maxTextWidth, 50), valueTextSize, valueTextColor, "", valueTextAnchor,
				            new Vector2(0f, 1f));
				uiText.transf.localPosition = new Vector3(0f, -y, -1.0f);
				uiText.text = s;

				uiText.canvasOverrideSorting = true;

				uiText.lineSpacing *= 1.3f;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.SetFont("Arial.ttf");

				y += uiText.renderedHeight + hpad;
			}

			// The collider is as tall as the whole info layout. Its offset is half the width to
			// the right and half the height down because the block's origin is its top-left
			// corner.
			infoObj.AddComponent<BoxCollider2D>().size = new Vector2(CyvibexController.ScreenWidth, y);
			infoObj.GetComponent<BoxCollider2D>().offset = new Vector2(infoObj.GetComponent<BoxCollider2D>().size.x / 2f, -y/2f);

			scroller = infoObj.AddComponent<ScrollingHandler>();
			float topbarHeight = CyvibexController.ScreenHeight/2f - CyvibexController.padding*0.5f;
			float topLimitY = CyvibexController.ScreenHeight/2f;
			int scrVertOffset = 0;
			float curScrollObjHeight = y;
			// Content shorter than the top area is raised to one unit more than that height, and
			// the collider is resized to match, so the scroll extent and touch area are never
			// smaller than the visible area.
			if (curScrollObjHeight < topbarHeight) {
				curScrollObjHeight = topbarHeight + 1f;
				BoxCollider2D scrollBox = infoObj.GetComponent<BoxCollider2D>();
				scrollBox.size = new Vector2(scrollBox.size.x, curScrollObjHeight);
				scrollBox.offset = new Vector2(scrollBox.size.x / 2f, -curScrollObjHeight/2f);
			}
			scroller.InitScroll(isHorizontal: false, infoObj.transform);
			scroller.UpdateScroll(curScrollObjHeight, scrVertOffset, topLimitY, topbarHeight, 0, 0, 0, 0);

			// Mask
			Vector3 maskPos = new Vector3(0f, 0f, infoObj.transform.localPosition.z + 1f);
			// With its upper-centre anchor at y = 0, this mask reaches down half the unsafe screen
			// height.
			Vector2 maskSize = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe/2f + maskPos.y);
			TaskUtils.CreateTK2DMask("oMaskTk2dBot", transform, maskSize, maskPos,
			                         5f, tk2dBaseSprite.Anchor.UpperCenter, false,
			                         new Color(), TaskUtils.Anchor.UpperCenter);


			// Actions
			GameObject actionsObj = transform.Find("Actions").gameObject;
			// Buttons are 400 by 40, and button n sits at y = −n·(40 + padding) − (20 +
			// 2·padding); with padding 10, button 0 is at −40 and button 1 at −90.
			Vector2 actionButtonSize = new Vector2(400f, 40f);
			int actionButtonNum = 0;
			float actionButtonTopY = actionButtonSize.y/2f + 2f*CyvibexController.padding;
			float actionButtonVertOffset = actionButtonSize.y + CyvibexController.padding;

			var actionButton = ButtonS_UI.CreateButtonS(actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Send logs", 0, 45);
			// The name is the key Update's switch uses; the dialog callbacks also find the
			// LoadFrom and OnlineOffline buttons by name.
			actionButton.name = "SendLogs";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS(actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "SendTestReport", 0, 45);
			actionButton.name = "SendTestReport";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Clear assets", 0, 45);
			actionButton.name = "ClearAssets";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Clear preferences", 0, 45);
			actionButton.name = "ClearPrefs";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Reset migrate flag", 0, 45);
			actionButton.name = "ResetMigrateFlag";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Reset to preloaded", 0, 45);
			actionButton.name = "ResetToPreloaded";
			actionButtonNum++;

			// The four server buttons share one row. Each is 95 wide (400/4 × 0.95), with (400 −
			// 380)/3 ≈ 6.67 between them. x starts at −200 + 47.5 = −152.5 and moves in steps of
			// about 101.67, giving centres −152.5, −50.83, 50.83 and 152.5.
			swServBtns = new ButtonS_UI[4];
			float wid = actionButtonSize.x / 2f;
			Vector2 switchButtonSize = actionButtonSize;
			switchButtonSize.x = actionButtonSize.x/swServBtns.Length * 0.95f;
			float spaceBetween = (actionButtonSize.x - switchButtonSize.x*swServBtns.Length)/(swServBtns.Length-1);
			string btnTxt = "Prod";
			float btnX = 0f;
			for (int i = 0; i < swServBtns.Length; i++) {
				if (i == 0) {
					btnTxt = "Prod";
					btnX = -wid + switchButtonSize.x * 0.5f;
				} else if (i == 1) {
					btnTxt = "Stage";
					btnX += switchButtonSize.x + spaceBetween;
				} else if (i == 2) {
					btnTxt = "Test";
					btnX += switchButtonSize.x + spaceBetween;
				} else if (i == 3) {
					btnTxt = "Local";
					btnX += switchButtonSize.x + spaceBetween;
				}
				swServBtns[i] = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(btnX, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, switchButtonSize,
			                        CyvibexController.ButtonColors.Blue, btnTxt, 0, 45);
				swServBtns[i].name = "Switch" + btnTxt;
				// OnSwitchServer indexes swServBtns with the value it receives, so Id must equal
				// the array index.
				swServBtns[i].Id = i;
				swServBtns[i].SubscribeOnButtonClick(OnSwitchServer);
			}
			// Marks the current server's button before any tap.
			RefreshSwServBtns();
			// The whole switch row takes a single vertical slot.
			actionButtonNum++;


			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, Settings.LoadAllFromWeb ? "Load from storage" : "Load all from web", 0, 45);
			actionButton.name = "LoadFrom";
			actionButtonNum++;

			actionButton = ButtonS_UI.CreateButtonS( actionsObj.transform,
			                        new Vector3(0f, actionButtonNum*-actionButtonVertOffset - actionButtonTopY, -1f),
			                        CyvibexController.ButtonTypes.NoIcon, actionButtonSize,
			                        CyvibexController.ButtonColors.Blue, "Go " + (Settings.IsOffline ? "online" : "offline"), 0, 45);
			actionButton.name = "OnlineOffline";
			actionButtonNum++;


			// Collected before any check box is created below, so those check boxes are not in
			// this array. The switch buttons are included but match no case in Update and act only
			// through OnSwitchServer.
			actionButtons = actionsObj.GetComponentsInChildren<ButtonS_UI>();

			BoxCollider2D actBox = actionsObj.AddComponent<BoxCollider2D>();
			// The height of 290 is provisional and is replaced once the check box column has been
			// measured.
			actBox.size = new Vector2(CyvibexController.ScreenWidth*0.9f, 290f);
			// Check boxes start one padding below the last action button; each AddSomeCheckBox
			// call moves this position down through its ref parameter.
			Vector3 checkBoxPos = new Vector3(0f, actionButton.transform.localPosition.y - CyvibexController.padding, -1f);

			// Flag names come from Settings through the static using; the optional fourth argument
			// is a toggle callback.
			AddSomeCheckBox(Settings.TeacherMode,  actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.AdjmalMode,   actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.DemoMode,     actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.MovieMode,    actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.DisableBiblePanel, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.DisableHandHelper, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.EnableChat, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.CalcBrushSize, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.DrawLineUseCircles, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.CameraCountdownFlag, actionsObj, ref checkBoxPos, OnToggleCountDownCheckBox);
			AddSomeCheckBox(Settings.AutoTestFlag, actionsObj, ref checkBoxPos, OnToggleAutoTestCheckBox);
			AddSomeCheckBox(Settings.AccelerateTestFlag, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.AutoTestOnlyOneLessonFlag, actionsObj, ref checkBoxPos);
			// Checking removes the signed-in user, the auth object and the chat user. Unchecking
			// initialises chat and auth again and fetches the user asynchronously into
			// DBChat.currentUser.
			AddSomeCheckBox(Settings.RestartAutotestFlag, actionsObj, ref checkBoxPos, (flag) => {
				if (flag == true) {
					// disable chat
					FirebaseAuthUtils.user = null;
					FirebaseAuthUtils.auth = null;
					DBChat.currentUser = null;
				} else {
					// enable chat
					DBChat.InitDBChat();
					FirebaseAuthUtils.Init();
					DBChat.GetFirebaseUser(u => {
						DBChat.currentUser = u;
					});
				}
			});
			AddSomeCheckBox(Settings.SendFailedTasksScreensFlag, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.SendAllTaskScreensFlag, actionsObj, ref checkBoxPos);

			Vector2 welcomeCheckBoxSize = new Vector2(CyvibexController.ScreenWidth * 0.75f, CyvibexController.padding*4f);
			// Built directly instead of through AddSomeCheckBox. The position moves down three
			// paddings plus half the box height, and the box starts checked when
			// Settings.AutoTestSysScenes is set.
			CheckBoxWithLabel welcomeCheckBox = CheckBoxWithLabel.CreateObj("AutoTestWelcomeCheckBox", actionsObj.transform,
			                                                                welcomeCheckBoxSize, "AutoTestSysScenes");
			checkBoxPos.y = checkBoxPos.y - CyvibexController.padding*3f - welcomeCheckBoxSize.y/2f;
			welcomeCheckBox.Transf.localPosition = checkBoxPos;
			welcomeCheckBox.SubscribeToToggleCheck(OnToggleAutoTestWelcomeCheckBox);
			if (Settings.AutoTestSysScenes)
				welcomeCheckBox.Check();

			AddSomeCheckBox(Settings.AcceleratedEngagementFlag, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.EngagementDuringAutoTestFlag, actionsObj, ref checkBoxPos);

			Vector2 engCheckBoxSize = new Vector2(CyvibexController.ScreenWidth * 0.75f, CyvibexController.padding*4f);
			// Three more boxes follow the same manual pattern, each writing one Settings property
			// from its toggle handler.
			CheckBoxWithLabel crashlyticsLogsCheckBox =
				CheckBoxWithLabel.CreateObj("CrashlyticsLogsCheckBox", actionsObj.transform, engCheckBoxSize,
				                                            "Disable Crashlytics logs");
			checkBoxPos.y = checkBoxPos.y - CyvibexController.padding*3f - engCheckBoxSize.y/2f;
			crashlyticsLogsCheckBox.Transf.localPosition = checkBoxPos;
			crashlyticsLogsCheckBox.SubscribeToToggleCheck(OnToggleCrashlyticsLogsCheckBox);
			if (Settings.DisableCrashlyticsLogs)
				crashlyticsLogsCheckBox.Check();

			CheckBoxWithLabel cloudFlareCheckBox = CheckBoxWithLabel.CreateObj("CloudFlareCheckBox", actionsObj.transform, engCheckBoxSize,
			                                                                   "Disable CloudFlare");
			checkBoxPos.y = checkBoxPos.y - CyvibexController.padding*3f - engCheckBoxSize.y/2f;
			cloudFlareCheckBox.Transf.localPosition = checkBoxPos;
			cloudFlareCheckBox.SubscribeToToggleCheck(OnToggleCloudFlareCheckBox);
			if (Settings.DisableCloudFlare)
				cloudFlareCheckBox.Check();

			CheckBoxWithLabel cachCheckBox = CheckBoxWithLabel.CreateObj("DisableCacheCheckBox", actionsObj.transform, engCheckBoxSize,
			                                                                   "Disable Cache");
			checkBoxPos.y = checkBoxPos.y - CyvibexController.padding*3f - engCheckBoxSize.y/2f;
			cachCheckBox.Transf.localPosition = checkBoxPos;
			cachCheckBox.SubscribeToToggleCheck(OnToggleDisableCacheCheckBox);
			if (Settings.DisableCache)
				cachCheckBox.Check();

			AddSomeCheckBox(Settings.IsBackController,  actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.IsNewFont,         actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.ShowSyntheticFlag, actionsObj, ref checkBoxPos);

			AddSomeCheckBox(Settings.SimulateSafeArea, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.DisableSafeArea,  actionsObj, ref checkBoxPos);

			AddSomeCheckBox(Settings.KeepHomeScene,   actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.EnableDebugLogs, actionsObj, ref checkBoxPos);
			AddSomeCheckBox(Settings.ShowMemPanel,    actionsObj, ref checkBoxPos);

			// Column height as a positive number: the distance down to the last check box position
			// plus six paddings.
			float vPos = CyvibexController.padding*6f - checkBoxPos.y;
			// This is algebraically zero, H/2 − (H/2 − 0.5·padding) − 0.5·padding, so the top of
			// the actions viewport is at y = 0.
			float topbarHeight2 = topLimitY - topbarHeight - CyvibexController.padding*0.5f;
			// After substituting topbarHeight this is H/2 − 1.5·padding − navigation bar height;
			// for example, H 1000, padding 20 and a bar of 80 give 390.
			float botbarHeight = CyvibexController.ScreenHeight - topbarHeight - CyvibexController.GetNaviBarHeight() - CyvibexController.padding*2f;
			scrollerA = actionsObj.AddComponent<ScrollingHandler>();
			curScrollObjHeight = vPos;
			// Same minimum rule as the info block: a short column is raised to one unit more than
			// the viewport height.
			if (curScrollObjHeight < botbarHeight) {
				curScrollObjHeight = botbarHeight + 1;
			}
			actBox.size = new Vector2(actBox.size.x, curScrollObjHeight);
			actBox.offset = new Vector2(0, -curScrollObjHeight/2f);

			scrollerA.InitScroll(isHorizontal: false, actionsObj.transform);
			scrollerA.UpdateScroll(curScrollObjHeight, 0, topbarHeight2, botbarHeight, 0, 0, 0, 0);

			// The delimiter sits at y = −botbarHeight, the bottom edge of the actions viewport.
			delimiterBTrf.localPosition = new Vector3(0f, topbarHeight2-botbarHeight, -50f);

			// Mask
			maskPos = new Vector3(0f, topbarHeight2-botbarHeight, actionsObj.transform.localPosition.z + 1f);
			// This mask starts at the bottom edge of the actions viewport and reaches downward.
			maskSize = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe/2f + actionsObj.transform.localPosition.y + 1f);
			TaskUtils.CreateTK2DMask("oMaskTk2dBotA", transform, maskSize, maskPos,
			                         5f, tk2dBaseSprite.Anchor.UpperCenter, false,
			                         new Color(), TaskUtils.Anchor.UpperCenter);

			// Mask
			Vector3 maskPos2 = new Vector3(0f, CyvibexController.ScreenHeightUnSafe/2f - CyvibexController.objectsPosYoffset, actionsObj.transform.localPosition.z + 1f);
			// This mask hangs from near the top of the unsafe screen down to topbarHeight2, the
			// top of the actions viewport.
			Vector2 maskSize2 = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe/2f - topbarHeight2 + 1f);
			TaskUtils.CreateTK2DMask("oMaskTk2dUpA", transform, maskSize2, maskPos2,
			                         5f, tk2dBaseSprite.Anchor.UpperCenter, false,
			                         new Color(), TaskUtils.Anchor.UpperCenter);


			// Recorded last, so CheckFontChange detects any font change made while the console is
			// open.
			fontPrev = CyvibexController.CurrentFont;
		}

		/// <summary>
		/// Maps Settings.ApiServer to a button index, falling back to 0 for any other value, then
		/// enables every switch button except the one for the current server.
		/// </summary>
		private void RefreshSwServBtns() {
			switch (Settings.ApiServer) {
				case ApiServerEnum.Production:
					btnIdxLast = 0;
					break;
				case ApiServerEnum.Staging:
					btnIdxLast = 1;
					break;
				case ApiServerEnum.Testing:
					btnIdxLast = 2;
					break;
				case ApiServerEnum.Local:
					btnIdxLast = 3;
					break;
				default:
					btnIdxLast = 0;
					break;
			}
			for (int i = 0; i < swServBtns.Length; i++)
				swServBtns[i].EnableButtonUI(btnIdxLast != i);
		}

		/// <summary>
		/// Static pass-through to CheckBoxWithLabel.AddSomeCheckBox; lpos is passed by ref so the
		/// callee's change to the position reaches the caller.
		/// </summary>
		public static CheckBoxWithLabel AddSomeCheckBox(string flag, GameObject actionsObj, ref Vector3 lpos, Action<bool> action = null) {

			return CheckBoxWithLabel.AddSomeCheckBox(flag, actionsObj, ref lpos, action);
		}

		private void OnToggleCountDownCheckBox(bool isCheck) {
			Settings.CameraCountdown = isCheck;
			Dbg.LogDebug("OnToggleCountDownCheckBox = " + isCheck, Color.green);
		}

		/// <summary>
		/// SwitchAutoTest is called when unchecking, or when checking while Settings.AutoTest is
		/// off; checking while auto test is already on only logs.
		/// </summary>
		public static void OnToggleAutoTestCheckBox(bool isCheck) {
			if ((!Settings.AutoTest && isCheck) || !isCheck) {
				Utils.AutoTest.SwitchAutoTest(isCheck);
			}
			Dbg.LogDebug("OnToggleAutoTestCheckBox = " + isCheck, Color.green);
		}

		private void OnToggleAutoTestWelcomeCheckBox(bool isCheck) {
			Settings.AutoTestSysScenes = isCheck;
			Dbg.LogDebug("OnToggleAutoTestWelcomeCheckBox = " + isCheck, Color.green);
		}

		private void OnToggleCrashlyticsLogsCheckBox(bool isCheck) {
			Settings.DisableCrashlyticsLogs = isCheck;
			Dbg.LogDebug("OnToggleCrashlyticsLogsCheckBox = " + isCheck + " </color>");
		}

		private void OnToggleCloudFlareCheckBox(bool isCheck) {
			Settings.DisableCloudFlare = isCheck;
			Dbg.LogDebug("OnToggleCloudFlareCheckBox = " + isCheck, Color.green);
		}
		
		private void OnToggleDisableCacheCheckBox(bool isCheck) {
			Settings.DisableCache = isCheck;
			Dbg.LogDebug("OnToggleDisableCacheCheckBox = " + isCheck, Color.green);
		}

		/// <summary>
		/// The home scene is recreated only when the font differs from the recorded one and a home
		/// scene object exists, and then the new font is recorded; InitFont runs in every case.
		/// </summary>
		public static void CheckFontChange() {
			if (fontPrev != CyvibexController.CurrentFont && HomeScene.isGameObject) {
				HomeScene.RecreateInstance();
				fontPrev = CyvibexController.CurrentFont;
			}
			CyvibexController.InitFont();
		}

		/// <summary>
		/// Applies console changes on exit: refreshes cached flags, the colour theme and the mode,
		/// and rebuilds the dev panel destroyed in Start.
		/// </summary>
		void OnSceneExit()
		{
			Settings.UpdateCachedFlags();
			ColorUtils.UpdateColorTheme();
			CyvibexController.InitMode();
			DevPanel.Instance.CreatePanel();
		}

		void Update()
		{
			// A change made to the public field is written to Settings once, the shadow is updated
			// so it does not fire again, and a full asset clear follows.
			if (apiServer != apiServer_)
			{
				Settings.ApiServer = apiServer;
				apiServer_ = apiServer;
				ClearAllAssetsAndDoCleanup();
			}

			if (apiMode != apiMode_)
			{
				Settings.ApiMode = apiMode;
				apiMode_ = apiMode;
				ClearAllAssetsAndDoCleanup();
			}

			scroller.ScrollController();
			scrollerA.ScrollController();

			// Leaving for Home applies settings first, then loads the home scene and refreshes it
			// if an action flagged it. The console object is destroyed last.
			if (homeButtonScript.IsUpCheckOnce)
			{
				OnSceneExit();

				CheckFontChange();
				CyvibexController.LoadHome();
				if (isHomeSceneNeedRefresh)
					HomeScene.Instance.RefreshScene();
				isHomeSceneNeedRefresh = false;

				if (Settings.DeveloperMode) {
                    // In developer mode the lessons list is also requested again, and the home
                    // scene is refreshed again when the callback runs.
                    CyvibexController.mainScript.TryToUpdateLessonsJson(false, true, 0, b => {
                        HomeScene.Instance.RefreshScene(true);
                    });
				}
                
				UnityEngine.Object.Destroy(gameObject);
			}
			else if (settingsButtonScript.IsUpCheckOnce)
			{
				// Leaving for Settings refreshes the home scene and loads settings without
				// destroying this object; here OnSceneExit runs after LoadSettings.
				CheckFontChange();
				if (isHomeSceneNeedRefresh)
					HomeScene.Instance.RefreshScene();
				isHomeSceneNeedRefresh = false;
				
				CyvibexController.LoadSettings();
				OnSceneExit();
			}

			// The switch picks the dialog by the GameObject name set in Start, so renaming a
			// button there detaches its action.
			for (int i = 0; i < actionButtons.Length; i++)
			{
				if (actionButtons[i].IsUpCheckOnce)
				{
					string caption;
					string message;
					switch (actionButtons[i].gameObject.name)
					{
						case "SendLogs":
							DialogM.Show("alert", "Send Logs",
							             "This will send 3 last log files to CyviBex server", buttonNames);
							DialogM.SubscribeToButtonClick(SendLogsDialogCallback);
							break;
						case "SendTestReport":
							DialogM.Show("alert", "SendTestReport",
							             "This will send AutoTest report files to CyviBex server", buttonNames);
							DialogM.SubscribeToButtonClick(SendTestReportDialogCallback);
							break;
						case "ClearAssets":
							DialogM.Show("alert", "Clear assets", "This will clear all downloaded assets", buttonNames);
							DialogM.SubscribeToButtonClick(ClearAssetsDialogCallback);
							break;
						case "ClearPrefs":
							// This dialog replaces Cancel with a Test Crash button, which
							// ClearPrefsDialogShown handles as button 1.
							DialogM.Show("alert", "Clear preferences", "Danger! This will clear all your preferences",
							             new string[] {buttonNames[0], "Test Crash"});
							DialogM.SubscribeToButtonClick(ClearPrefsDialogShown);
							break;
						case "ResetToPreloaded":
							DialogM.Show("alert", "Unpack preloaded lessons", "This may overwrite some downloaded files",
							             buttonNames);
							DialogM.SubscribeToButtonClick(ResetToPreloadedDialogShown);
							break;
						case "ResetMigrateFlag":
							DialogM.Show("alert", "Reset migrate flag", "All lesson scores will be migrated from the results",
							             buttonNames);
							DialogM.SubscribeToButtonClick(ResetMigrateFlag);
							break;
						case "LoadFrom":
							// Both texts describe the mode the toggle would switch to.
							caption = Settings.LoadAllFromWeb ? "Load from storage" : "Load from web";
							message = Settings.LoadAllFromWeb ? "All assets will be loaded from local storage" : "All assets will be downloaded from web.";
							DialogM.Show("info", caption, message, buttonNames);
							DialogM.SubscribeToButtonClick(LoadFromDialogShown);
							break;
						case "OnlineOffline":
							message = Settings.IsOffline ? "You will go online" : "You’ll go into offline mode, nothing will be dowloaded.";
							DialogM.Show("alert", "Go " + (Settings.IsOffline ? "online" : "offline"),
							             message,
							             buttonNames);
							DialogM.SubscribeToButtonClick(OnlineOfflineDialogShown);
							break;
					}
				}
			}
		}

		/// <summary>
		/// OK flips LoadAllFromWeb and rewrites the caption at Actions/LoadFrom to name the
		/// opposite mode again; Cancel changes nothing. In both cases the callback is removed.
		/// </summary>
		void LoadFromDialogShown(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					Settings.LoadAllFromWeb = !Settings.LoadAllFromWeb;
					var uitext = transform.Find("Actions/LoadFrom").gameObject.GetComponentInChildren<ISunText>();
					uitext.canvasOverrideSorting = true;
					uitext.text = Settings.LoadAllFromWeb ? "Load from storage" : "Load all from web";

					isHomeSceneNeedRefresh = true;
					break;
				case 1:
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// Same pattern for Settings.IsOffline and the Actions/OnlineOffline caption.
		/// </summary>
		void OnlineOfflineDialogShown(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					Settings.IsOffline = !Settings.IsOffline;
					var uitext = transform.Find("Actions/OnlineOffline").GetComponentInChildren<ISunText>();
					uitext.canvasOverrideSorting = true;
					uitext.text = "Go " + (Settings.IsOffline ? "online" : "offline");

					isHomeSceneNeedRefresh = true;
					break;
				case 1:
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// Static full reset of downloaded content. Downloads are cancelled first, so none is still
		/// running while scores, the Unity cache, lessons, storage, localization timestamps,
		/// alphabets and saved download records are cleared. State is then rebuilt: the back stack
		/// is reduced to Settings, preloaded content is unpacked and the magic file is written to
		/// the sandbox.
		/// </summary>
		public static void ClearAllAssets()
		{
			DownloadLessonAssetsController.CancelAllDownloads();
			CyvibexController.backgrdMusicController.ResetPlayList();
			CyvibexController.backgrdMusicController.ResetBackgroundMusic();
			Scores.InitTotalScores(reset: true, recalculate: false);
			Scores.InitLessonsScores(reset: true);
			// If the cache cannot be cleared this is only logged, and the rest of the reset
			// continues.
			bool isCleared = Caching.ClearCache();
			if(!isCleared) {
				Debug.LogWarning("Was unable to clean cache.");
			}
			Lesson.ClearLessonsSizesInfo();
			Lesson.ClearAllCachedTimestamps();
			Lesson.Clear();
			Storage.Clear();
			Localization.ResetTextsFilesLocalTs();
			Alphabet.ResetAllAlphabets();
			
			Settings.ClearSavedLessonVersions();
			Settings.ClearDownloadedAssetsInfo();
			Settings.ClearIconsDownloadedVersion();
			Settings.IconsDownloaded = false;
			if(AppConfig.EnableLocalNotification) {
				Main.InitNotifications();
			}

			CyvibexController.mainScript.CancelUpdateLessonsJson(null);
			// Read when the user leaves the console, so the home scene shows the cleared state.
			isHomeSceneNeedRefresh = true;

			BackController.Clear();
			BackController.Push(BackController.SceneType.Settings);
			if (LogConsoleLocal.IsInstance)
				LogConsoleLocal.Instance.Clear();
			Storage.UnpackPreloaded();
			Task.ClearTasksViews();

			Storage.SaveMagicFileToSandbox();
		}

		/// <summary>
		/// Adds what only this scene needs after a reset: the preferences text is rewritten, the
		/// star and diamond scores are set to zero, and the log console is no longer hidden for the
		/// session.
		/// </summary>
		void ClearAllAssetsAndDoCleanup()
		{
			ClearAllAssets();
			UpdatePreferencesInfo();
			StarScorePanel.Instance.SetScoreText(0);
			DiamondScorePanel.Instance.SetScoreText(0);
			if (LogConsoleLocal.IsInstance)
				LogConsoleLocal.Instance.HideOnSession = false;
		}

		/// <summary>
		/// OK uploads log files; button 1, which is Cancel in buttonNames, starts the
		/// TestActualException coroutine.
		/// </summary>
		void SendLogsDialogCallback(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					Logs.UploadLogFiles();
					break;
				case 1:
					StartCoroutine(TestActualException());
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// OK sends the current auto-test report, passing whether all languages were tested.
		/// </summary>
		void SendTestReportDialogCallback(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					Utils.AutoTest.SendCurrentAutoTestReport(Utils.AutoTest.isAllLangTested());
					break;
				case 1:
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// OK clears assets and runs the scene cleanup; Cancel only logs an error.
		/// </summary>
		void ClearAssetsDialogCallback(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					ClearAllAssetsAndDoCleanup();
					break;
				case 1:
					Debug.LogError("Just a test error!!");
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// OK cancels downloads, then deletes every PlayerPrefs key and clears task views. Button
		/// 1, labelled Test Crash, throws, so the method exits before UnSubscribeToButtonClick.
		/// </summary>
		void ClearPrefsDialogShown(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					DownloadLessonAssetsController.CancelAllDownloads();
					PlayerPrefs.DeleteAll();
					Task.ClearTasksViews();
					isHomeSceneNeedRefresh = true;
					break;
				case 1:
					throw new Exception("Test Exception From Unity");
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// Like the ClearAssets action, but without zeroing the score panels or changing the log
		/// console; Cancel logs a warning.
		/// </summary>
		void ResetToPreloadedDialogShown(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					ClearAllAssets();
					UpdatePreferencesInfo();
					break;
				case 1:
					Debug.LogWarning("Just a test warning!!");
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// OK clears IsLvlBugMigrated, which the dialog text ties to scores being migrated from
		/// results again.
		/// </summary>
		void ResetMigrateFlag(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					Settings.IsLvlBugMigrated = false;
					break;
				case 1:
					break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// Records the tapped index and asks for confirmation; the server in the title is the
		/// button name minus its "Switch" prefix, so "SwitchTest" gives "Test".
		/// </summary>
		void OnSwitchServer(int btnIdx)
		{
			btnIdxLast = btnIdx;
			string mod = swServBtns[btnIdx].name.Replace("Switch", string.Empty);
			DialogM.Show("warning", "Switch to " + mod + " server",
			             "Downloaded data will be erased and downloaded again", buttonNames);
			DialogM.SubscribeToButtonClick(SwitchServerDialogShown);
		}

		/// <summary>
		/// On OK, assets are cleared before the server changes, and the index chain overwrites the
		/// first default assignment for indices 0 to 3. On both OK and Cancel the buttons are
		/// refreshed, which restores btnIdxLast from Settings after a cancel. The lessons list is
		/// also requested again, and for the Us flavor its callback fetches the languages list too.
		/// </summary>
		void SwitchServerDialogShown(int buttonId)
		{
			switch (buttonId)
			{
				case 0:
					ClearAllAssets();
					UpdatePreferencesInfo();
					Settings.ApiServer = Settings.ProductionServer ? ApiServerEnum.Production : ApiServerEnum.Staging;
					if (btnIdxLast == 0)
						Settings.ApiServer = ApiServerEnum.Production;
					else if (btnIdxLast == 1)
						Settings.ApiServer = ApiServerEnum.Staging;
					else if (btnIdxLast == 2)
						Settings.ApiServer = ApiServerEnum.Testing;
					else if (btnIdxLast == 3)
						Settings.ApiServer = ApiServerEnum.Local;
					break;
				case 1:
					break;
			}
			RefreshSwServBtns();
			DialogM.UnSubscribeToButtonClick();
			CyvibexController.mainScript.TryToUpdateLessonsJson(true, true, 0, ss => {
				if (AppConfig.flavor == AppConfig.Flavor.Us) {
					StartCoroutine(CyvibexController.mainScript.GetLanguagesJsonIe());
				}
			});
		}

		/// <summary>
		/// Waits three frames, then logs actionButtons at index 123; any exception is raised inside
		/// the coroutine, not in the dialog callback that started it.
		/// </summary>
		IEnumerator TestActualException()
		{
			yield return 0;
			yield return 0;
			yield return 0;
			Debug.Log("Buttons = " + actionButtons[123]);
		}

		/// <summary>
		/// Finds the text through the Info/Preferences/Value path built in Start and resets its
		/// container to the original width and a height of 50.
		/// </summary>
		private void UpdatePreferencesInfo()
		{
			var uiText = transform.Find("Info/Preferences/Value").gameObject.GetComponent<ISunText>();
			uiText.text = GetPreferencesAsString();
			uiText.TextContainerSize = new Vector2(maxTextWidth, 50f);
		}

		private string GetPreferencesAsString()
		{
			string str = "";
			str += "lesson-icons-downloaded: " + Convert.ToString(Settings.IconsDownloaded) + "\n";
			// PlayerPrefs.GetString returns an empty string for a missing key; adding a space
			// after each semicolon, so "a;b" becomes "a; b", gives the text places to wrap.
			str += "saved-lesson-versions: " + PlayerPrefs.GetString("saved-lesson-versions").Replace(";","; ");
			return str;
		}

		string GetSystemSettingsString()
		{
			string str = "";
			// Screen size is read when Start builds the text and is not updated afterwards.
			str += "Preferred resolution: " + Settings.BestResolution + ", screen: " + Screen.width + "x" + Screen.height + "\n";
			str += "SystemInfo.deviceModel: " + SystemInfo.deviceModel + "\n";
			str += "SystemInfo.deviceName: " + SystemInfo.deviceName + "\n";
			str += "SystemInfo.deviceType: " + SystemInfo.deviceType + "\n";
			str += "SystemInfo.deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier + "\n";
			str += "SystemInfo.operatingSystem: " + SystemInfo.operatingSystem + "\n";
			str += "SystemInfo.graphicsMemorySize: " + SystemInfo.graphicsMemorySize + "\n";
			str += "SystemInfo.systemMemorySize: " + SystemInfo.systemMemorySize + "\n";
			str += DevProfiling.GetRamMaxMinShortString() + "\n";
			// The NO_INFORMATION_AVAILABLE sentinel is checked before any size comparison.
			long size = Storage.FreeSpace;
			string sizeLabel = "";
			// Picks the largest unit whose ten-unit threshold is strictly exceeded, then divides
			// with integer division. For example, 15 GB shows "15 GB", exactly 10 GB fails the
			// strict test and shows "10240 MB", and 20,000 bytes shows "19 KB".
			if      (size == Storage.NO_INFORMATION_AVAILABLE)           sizeLabel = "NO INFO AVAILABLE";
			else if (size > (10L * 1024L * 1024L * 1024L))               sizeLabel = Convert.ToString(size / (1024 * 1024 * 1024)) + " GB";
			else if (size > (10L * 1024 * 1024)) /* 10*1024*1024 = 10M */ sizeLabel = Convert.ToString(size / (1024 * 1024)) + " MB";
			else if (size > (10L * 1024))        /* 10*1024     = 10K */ sizeLabel = Convert.ToString(size / (1024)) + " KB";
			else                                                         sizeLabel = Convert.ToString(size) + " bytes";
			str += "Free disk space: " + sizeLabel;
			return str;
		}
	}
}
