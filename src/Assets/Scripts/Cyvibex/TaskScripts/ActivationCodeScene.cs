/*
 * Runs an activation-code scene as a singleton: the Instance getter builds it with a background,
 * then InitScene opens the install-reward screen (0), the intro screen with I-do and Skip buttons
 * (1), or the code entry screen (2). On screen 2 a colored-circle keyboard fills the code slots,
 * tracked together by codePosIdx, coderesultStr and coloredBtnForCodeObjs. OnClickOk checks the
 * code against configured prefixes and divisibility rules and grants diamonds on a match. Failed
 * tries are counted in Settings.ActivationTryCount, and after three, entry stays locked until
 * tryDelay seconds pass. Every exit goes through OnExitScene, which sends an event, loads the next
 * scene and destroys the instance.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.L10n;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using Spine.Unity;
using Cyvibex.Handlers;

namespace Cyvibex.TaskScripts
{
	public class ActivationCodeScene : TaskScript
	{
		/// <summary>
		/// Static, so it outlives the scene instance. It holds the realtimeSinceStartup of the
		/// second failed try. The value -1 means unset, and InitScene then replaces it with
		/// -tryDelay so that the lock check in OnClickDoBtn passes from startup.
		/// </summary>
		public static float timeFromLastTry = -1;

		private GameObject bgrSpr;
		public float sceneStartTime;

		/// <summary>
		/// If a scene already exists, the new object is removed at once so only the first stays the
		/// singleton. AddComponent in the Instance getter runs this with instance still null, so
		/// the new component registers itself here.
		/// </summary>
		void Awake ()
		{
			if (instance) {
				DestroyImmediate(this.gameObject);//Удаление созданного объекта
				return;
			}
			instance = this;
		}

		private static ActivationCodeScene instance;

		/// <summary>
		/// Builds the scene lazily under the controller's object root at local (0, 0, -10), unloads
		/// the home background and adds a full-screen background sprite kept in bgrSpr. Callers
		/// still need InitScene to create any UI.
		/// </summary>
		public static ActivationCodeScene Instance {
			get {
				if (instance == null) {
					GameObject oACS = new GameObject ("ActivationCodeScene");

					instance = oACS.AddComponent<ActivationCodeScene> ();
					instance.transform.SetParent (CyvibexController.oObjects.transform);

					Vector3 posScene = instance.transform.localPosition;
					posScene.z = -10;
					posScene.x = 0;
					posScene.y = 0;
					instance.transform.localPosition = posScene;

					CyvibexController.UnloadHomeBackground ();
					instance.bgrSpr = TaskUtils.CreateSpriteInScreen (instance.gameObject, Resources.Load<Texture2D> ("Textures/fon"), TaskUtils.Anchor.MiddleCenter, true);
				}
				return instance;
			}
		}

		/// <summary>
		/// Returns the scene object, or null when none exists, without creating one as Instance
		/// would.
		/// </summary>
		public static GameObject IsInstance {
			get {
				if (instance == null) {
					return null;
				}
				return instance.gameObject;
			}
		}

		/// <summary>
		/// Closes dialogs and disables the component so Update stops before the hierarchy is
		/// destroyed. Clearing the static reference makes the next Instance access build a fresh
		/// scene.
		/// </summary>
		public static void DestroyInstance ()
		{
			if (IsInstance != null) {
				DialogM.Destroy ();
				instance.enabled = false;
					
				TaskUtils.DestroyTrf (instance.transform);
				instance = null;
			}
		}


		private BubbleUI_Script titleBubble;
		private Vector2 titleSize;
		private string titleText;
		private ButtonS_UI getDiamondsButton;
		private ButtonS_UI questionBtn;
		private ButtonS_UI iDoButton;
		private ButtonS_UI skipButton;
		private ButtonS_UI okButton;
		private Vector2 buttonSize;

		private Vector2 codeAreaSize;
		private GameObject codeAreaObj;
		private float scaleCodeObjs;
		/// <summary>
		/// Count of entered symbols and index of the next free slot in codeObjs. Each key press
		/// advances it together with coderesultStr and coloredBtnForCodeObjs, and backspace rolls
		/// all three back.
		/// </summary>
		private int codePosIdx;
		private string coderesultStr = "";
		private List<GameObject> coloredBtnForCodeObjs = new List<GameObject> ();
		private Vector2 coloredBtnObjSize;
		private Vector2 codeObjSize;

		private ParticleSystem starsParticles;
		private Vector2 lockSize;
		private tk2dSlicedSprite lockSpr;

		private GameObject[] ColoredButtonObjs;
		private GameObject[] codeObjs;
		/// <summary>
		/// Seconds after the second failed try before three more tries are given.
		/// </summary>
		private float tryDelay = 60f;

		/// <summary>
		/// Area data is looped over but no area needs setup. The method only sets z to -10 and
		/// calls SetTask.
		/// </summary>
		private void SetAreas (Models.Tasks.Task.Area[] areasData, BoxCollider bkgCollider)
		{
			for (int i = 0; i < areasData.Length; i++) {			

				if (areasData [i].name == "bubble") {
					// Здесь делать ничего не надо, задание создано скриптом

				} else if (areasData [i].name == "work") {
					// Здесь делать ничего не надо, задание создано скриптом

				}
			}

			Vector3 pos = transform.localPosition;
			pos.z = -10;
			transform.localPosition = pos;

			SetTask ();
		}

		/// <summary>
		/// Hides hints and runs the base task without voiceover whatever the argument is.
		/// </summary>
		public override void RunTask (bool isRunPlayVoiceover = true)
		{
			base.forceHintHide = true;

			base.RunTask (false);
		}

		private bool isUserInfo;
		private int sceneNum = -1;
		private bool skipGiftTexts = true;
		private SkeletonAnimation skeletonAnimation;
		private bool showScreen0;
		private bool alreadyGiveOnInstallReward;
		private CustomKeyboard customKeyboard;
		/// <summary>
		/// Non-null once a delayed exit has started. Backspace, clear and OK check it so that input
		/// is ignored during that delay.
		/// </summary>
		private Coroutine DelayOnExitCo;

		/// <summary>
		/// Example: sceneStartNum 0 with isUserInfo false gives showScreen0 false but skipGiftTexts
		/// true, so ShowScreen1 runs with the gift texts and lock sprite hidden.
		/// </summary>
		public void InitScene (bool isUserInfo, int sceneStartNum = 1)
		{
			this.sceneStartTime = Time.time;
			this.showScreen0 = (sceneStartNum == 0) & isUserInfo;

			this.skipGiftTexts = (sceneStartNum == 0);

			DiamondScorePanel.Instance.SetVisibilityMode (2);

			this.isUserInfo = isUserInfo;

			// Diamond particles are parented to the scene and retextured if the texture loads.
			// DiamondEmmit plays them.
			var oPar = Instantiate (Resources.Load ("Prefabs/Particles/Diamonds1"));
			starsParticles = ((GameObject)oPar).GetComponent<ParticleSystem> ();
			starsParticles.transform.SetParent (transform);
			ParticleSystemRenderer pEvaporate = starsParticles.GetComponent<ParticleSystemRenderer> ();
			Texture2D tex0 = (Texture2D)Resources.Load ("Textures/diamond_100");
			if (tex0 != null) {
				pEvaporate.material.mainTexture = tex0;
			}

//Заголовок
			titleText = "";
			titleSize = new Vector2 (CyvibexController.ScreenWidth * 0.99f, CyvibexController.ScreenHeight * 0.25f); 
			titleBubble = BubbleUI_Script.Create (titleText, titleSize, "Title", base.transform, -1, false, 0, 0, new Vector4 (CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, 0), "", Color.clear, Color.white, Color.clear, false, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter, "");
			titleBubble.ForceSetFontSize (52, 15);
			titleBubble.BubbleAllUpdate (titleText, "", titleSize, false);
			// Places the bubble so that its top edge touches the top of the screen.
			titleBubble.transform.localPosition = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y / 2, -CyvibexController.padding * 10);
			titleBubble.gameObject.AddComponent<BoxCollider> ().size = titleSize;

			base.gameObject.AddComponent<Canvas> ().overrideSorting = true;
//questionBtn
			Vector2 questionBtnSize = Vector2.one * CyvibexController.padding * 2.5f;
			// The question button is a child of the title bubble, so ShowScreen1 can place it in
			// the bubble's local space right after the text.
			questionBtn = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (titleBubble.transform, Vector3.zero, CyvibexController.ButtonTypes.Asterisk, questionBtnSize, CyvibexController.ButtonColors.Red, "");
			questionBtn.SubscribeOnButtonClick (OnClickQuestBtn);
			questionBtn.isVisible = false;
			
			#region click protection area
			Vector2 screenSize = new Vector2 (CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
			GameObject ClickProtection2dObj = new GameObject ("ClickProtection2d");
			ClickProtection2dObj.transform.SetParent (base.transform);
			ClickProtection2d oClickProtection2d = ClickProtection2dObj.AddComponent<ClickProtection2d> ();
			oClickProtection2d.SetSize (screenSize);
			#endregion

			// The reward box skeleton is created at near-zero scale, so it is invisible until
			// ShowScreen0 or DiamondEmmit scales it up.
			if (skeletonAnimation == null) {
				GameObject goBoxReward = new GameObject ("boxReward");
				goBoxReward.transform.SetParent (this.transform);
				goBoxReward.transform.localPosition = new Vector3 (0f, -30f, -250f);
				SpineTask.CreateSkeletonObjFromLocal ("Prefabs/Spine/boxReward/skeleton", goBoxReward, 1);
				goBoxReward.transform.localScale = new Vector3 (0.35f, 0.35f, 1f);
				skeletonAnimation = goBoxReward.GetComponentInChildren<SkeletonAnimation> ();
				skeletonAnimation.loop = true;
				skeletonAnimation.timeScale = 2f;
				skeletonAnimation.transform.localScale = CyvibexController.nearZeroVector;
			}

			// On a first run, setting -tryDelay makes realtimeSinceStartup minus this value exceed
			// tryDelay, so any earlier lock can be reset.
			if (timeFromLastTry == -1) {
				timeFromLastTry = -tryDelay;
			}
			if (showScreen0) {
				ShowScreen0 ();

			} else if (sceneStartNum == 2) {
				ShowScreen2 (false);

			} else {
				ShowScreen1 ();
			}

			this._loaded = true;
		}

		/// <summary>
		/// No click handler is subscribed to the OK button here. In screen 0, Update grants the
		/// reward on any mouse-down.
		/// </summary>
		void ShowScreen0 ()
		{
			sceneNum = 0;
			skeletonAnimation.transform.localScale = Vector3.one;

			
			titleText = Localization.Translate ("GetRewardOnInstall");

			// The reward amount comes from the rewardOnInstall feature and defaults to 500.
			titleText = titleText.Replace("<rewardValue>", Features.GetInt("rewardOnInstall", 500).ToString());


			// Normalizes tag spelling. For example, "< ColorYellow>" becomes "<ColorYellow>", then
			// "<colorYellow>", and finally a line break followed by the color open tag with
			// #ffd403>.
			titleText = titleText.Replace ("< ", "<").Replace ("</ ", "</");
			titleText = titleText.Replace ("<ColorYellow>", "<colorYellow>").Replace ("</CloseColor>", "</closeColor>");
			titleText = titleText.Replace ("<colorYellow>", "\n" + UTextCreate.ColorOpenTag + "#ffd403>").Replace ("</closeColor>", UTextCreate.ColorCloseTag);
			titleSize = new Vector2 (CyvibexController.ScreenWidth * 0.99f, CyvibexController.ScreenHeight * 0.25f);
			titleBubble.ForceSetFontSize (40, 15);


			titleBubble.BubbleAllUpdate (titleText, "", titleSize, false);
			titleBubble.transform.localPosition = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y / 2, -CyvibexController.padding * 10);

			Vector2 okSize = new Vector2(170f, 80f);
			getDiamondsButton = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (transform, new Vector3(0, -CyvibexController.ScreenHeight / 4, -CyvibexController.padding * 10), CyvibexController.ButtonTypes.CheckMark, okSize, CyvibexController.ButtonColors.Blue, "OK");
		}


		/// <summary>
		/// Hidden when skipGiftTexts is set. ShowScreen2 still moves it and later swaps its sprite.
		/// </summary>
		void CreateLockSprite ()
		{
			lockSize = new Vector2 (CyvibexController.padding * 8, CyvibexController.padding * 8);
			lockSpr = ((GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/Common/prefArea1"))).GetComponent<tk2dSlicedSprite> ();
			lockSpr.name = "lockObj";
			lockSpr.SetSprite ("diamond_br");
			lockSpr.dimensions = lockSize;
			lockSpr.transform.SetParent (base.transform);
			lockSpr.transform.localPosition = new Vector3 (0, CyvibexController.padding * 18, -CyvibexController.padding * 10);
			lockSpr.gameObject.SetActive (!skipGiftTexts);
		}

		/// <summary>
		/// Slot colliders are disabled so that raycasts in Update hit the codeArea collider
		/// instead.
		/// </summary>
		void CreateCodeArea ()
		{
			codeAreaObj = new GameObject ("codeArea", new System.Type[] { typeof(BoxCollider) });
			codeAreaObj.transform.SetParent (base.transform);

			// Width is reduced on wider aspects. A safeAspect of 1.0 gives Clamp01(0.5) = 0.5, or
			// 47.5% of screen width, while 0.4 gives 1.25, clamped to 1, or 95%.
			codeAreaSize = new Vector2 (CyvibexController.ScreenWidth * 0.95f * Mathf.Clamp01 (0.5f / CyvibexController.safeAspect), CyvibexController.ScreenHeight * 0.10f);
			codeAreaObj.GetComponent<BoxCollider> ().size = codeAreaSize;
			codeAreaObj.transform.localPosition = new Vector3 (0, CyvibexController.padding * 2, -CyvibexController.padding * 10);

			GameObject prefBtn = (GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/Common/prefLetter3"));
			prefBtn.GetComponent<tk2dSlicedSprite> ().SetSprite ("btnOutline");
			prefBtn.GetComponent<tk2dSlicedSprite> ().color = new Color (0.9f, 0.9f, 0.9f, 0.7f);
			Vector2 itemSize = prefBtn.GetComponent<tk2dSlicedSprite> ().dimensions;

			codeObjs = TaskUtils.CreatePrefabsInArea (prefBtn, null, codeAreaObj, 5, 5, 1, new Vector2 (CyvibexController.padding * 0.7f, CyvibexController.padding * 0.7f), -4, false, Vector3.zero, TaskUtils.Anchor.MiddleCenter, false, false);
			foreach (GameObject codeObj in codeObjs) {
				codeObj.GetComponent<BoxCollider> ().enabled = false;
			}
			// Slot scale and scaled size are used by OnMouseUpColoredBtn to fit entered symbols
			// into the slots.
			scaleCodeObjs = codeObjs [0].transform.localScale.x;
			codeObjSize = codeObjs [0].GetComponent<tk2dSlicedSprite> ().dimensions * scaleCodeObjs;
			// The template is only needed for copying, so it is destroyed once the slots exist.
			Destroy (prefBtn);
		}

		void ShowScreen1 ()
		{
			if (sceneNum == 0) {
				// Coming from screen 0, the OK button is removed before screen 1 is built.
				Destroy (getDiamondsButton.gameObject);
			}
			// The two trailing non-breaking spaces give a last glyph whose bounds mark where the
			// question button sits after the visible text.
			titleText = Localization.Translate ("IsActivationCode") + TextUtils.spaceNoBreake.ToString () + TextUtils.spaceNoBreake.ToString ();
			questionBtn.isVisible = true;

			sceneNum = 1;
			titleSize = new Vector2 (CyvibexController.ScreenWidth * 0.99f, CyvibexController.ScreenHeight * 0.25f); 
			titleBubble.ForceSetFontSize (52, 15);
			titleBubble.BubbleAllUpdate (titleText, "", titleSize, false);
			titleBubble.transform.localPosition = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y / 2, -CyvibexController.padding * 10);
			var textSimbol = titleBubble.TitleTextMesh;
			var strLen = textSimbol.text.Length;
			var bounds = textSimbol.GetPhraseBounds (strLen - 1, strLen - 1);
			var localPos3 = new Vector3 (bounds.center.x, bounds.center.y, 1);
			questionBtn.transform.localPosition = new Vector3 (localPos3.x + bounds.size.x / 2, localPos3.y + CyvibexController.padding * 0.9f, localPos3.z - 2);

			CreateLockSprite ();
			CreateCodeArea ();

			buttonSize = new Vector2 (270, 100); 
			iDoButton = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (base.transform, new Vector3 (0, -CyvibexController.padding * 18, -CyvibexController.padding * 10), CyvibexController.ButtonTypes.CheckMark, new Vector2 (270f, 80f), CyvibexController.ButtonColors.Blue, Localization.Translate ("IDo"));
			iDoButton.SubscribeOnButtonClick (OnClickDoBtn);
			skipButton = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (base.transform, new Vector3 (0, -CyvibexController.ScreenHeight / 2 + buttonSize.y / 2 + CyvibexController.padding * 7, -CyvibexController.padding * 10), CyvibexController.ButtonTypes.Close, new Vector2 (324f, 100f), CyvibexController.ButtonColors.Red, Localization.Translate ("Skip"));
			skipButton.SubscribeOnButtonClick (OnClickSkip);

			ISunText iSunText_1 = iDoButton.gameObject.GetComponentInChildren<ISunText> ();
			ISunText iSunText_2 = skipButton.gameObject.GetComponentInChildren<ISunText> ();
			// Both button labels are set to the smaller of their two font sizes so they match.
			if (iSunText_1.fontSize < iSunText_2.fontSize) {
				iSunText_2.FontSize (iSunText_1.fontSize);
			} else {
				iSunText_1.FontSize (iSunText_2.fontSize);
			}
		}

		/// <summary>
		/// InitScene passes false for a short title, while the I-do path uses the default true and
		/// prefixes the Awesome text.
		/// </summary>
		void ShowScreen2 (bool longTitle = true)
		{
			sceneNum = 2;
			questionBtn.isVisible = false;

			titleText = Localization.Translate ("EnterActivationCode");
			if (longTitle) {
				titleText = Localization.Translate ("Awesome") + "[" + titleText + "]";
			}

			titleSize.y = CyvibexController.ScreenHeight * 0.15f;
			titleSize.x = CyvibexController.ScreenWidth - 120;
			titleBubble.BubbleAllUpdate (titleText, "", titleSize, false);
			titleBubble.transform.localPosition = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y / 2, -CyvibexController.padding * 10);

			Vector3 pos;

			pos = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y, -CyvibexController.padding * 10);
			if (lockSpr == null) {
				this.CreateLockSprite ();
			}
			lockSpr.transform.DOMoveY (pos.y, 0.5f);

			if (codeAreaObj == null) {
				this.CreateCodeArea ();
			}
			codeAreaSize.y = CyvibexController.ScreenHeight * 0.12f;
			codeAreaObj.GetComponent<BoxCollider> ().size = codeAreaSize;
			pos = new Vector3 (0, CyvibexController.ScreenHeight / 2 - titleSize.y - lockSize.y - codeAreaSize.y / 2, -CyvibexController.padding * 10);
			// The slots were made semi-transparent grey and become opaque white once the code area
			// reaches its place.
			codeAreaObj.transform.DOLocalMoveY (pos.y, 0.5f).OnComplete (delegate {
				for (int i = 0; i < codeObjs.Length; i++) {
					codeObjs [i].GetComponent<tk2dSlicedSprite> ().color = new Color (1, 1, 1, 1);
				}
			});

			float offsetX = CyvibexController.ScreenWidth + CyvibexController.padding;

			// The old buttons slide off the left edge. They are null when InitScene jumped
			// straight to screen 2.
			if (iDoButton != null) {
				iDoButton.transform.DOLocalMoveX (-offsetX, 0.5f);
			}
			if (skipButton != null) {
				skipButton.transform.DOLocalMoveX (-offsetX, 0.5f);
			}
			bgrSpr.transform.DOLocalMoveX (-CyvibexController.ScreenWidth * 0.1f, 0.5f);

			float position = titleSize.y + codeAreaSize.y + lockSize.y;

			Vector2 boxNumSize = new Vector2 (CyvibexController.ScreenWidth * 0.90f, CyvibexController.ScreenHeight * 0.45f);
			// If keyboard creation throws, ColoredButtonObjs stays null and the popup below exits
			// the scene.
			try {
				customKeyboard = CustomKeyboard.CreateInstance (base.transform, CustomKeyboard.KeybType.ColoredCircle, "1234567890ABCDEF", false, boxNumSize, CustomKeyboard.BackSpcPos.Separate, false);
				ColoredButtonObjs = customKeyboard.GetButtonsObjs ();

				CustomKeyboard sunCustomKeyboard = base.gameObject.GetComponentInChildren<CustomKeyboard> ();
				sunCustomKeyboard.AnimDuration = 0.12f;
				sunCustomKeyboard.OnClickScaleValue = 1.2f;
			} catch (System.Exception ex) {
				Dbg.LogWarning (ex.Message);
			}
			if (ColoredButtonObjs == null) {
				DialogM.CreatePopup (
					base.transform,
					new Vector2 (CyvibexController.ScreenWidth * 0.75f, 200),
					Localization.Translate ("TimeoutLock"),
					2.5f,
					delegate(bool timeout) {
						StopAllCoroutines ();
						OnExitScene (timeout ? "ColoredButtonObjs=null!!!" : "OK on TooManyWarn");
					}
				);
				return;
			}

			coloredBtnObjSize = ColoredButtonObjs [0].GetComponent<tk2dSlicedSprite> ().dimensions;

			// The start x is just past the right edge, so the keyboard slides in from the right.
			pos = new Vector3 (CyvibexController.ScreenWidth / 2 + boxNumSize.x / 2 + CyvibexController.padding, CyvibexController.ScreenHeight / 2 - position - boxNumSize.y / 2, -CyvibexController.padding * 10);

			// The keyboard is enabled only when the slide ends, so keys cannot be pressed while it
			// moves.
			customKeyboard.Enable = false;
			customKeyboard.transform.localPosition = pos;
			customKeyboard.SupscribeOnInputEvents (null,
													OnClickBackSpBtn,
													OnMouseUpColoredBtn);
			customKeyboard.transform.DOLocalMoveX (0, 0.5f).OnComplete (() => {
				customKeyboard.Enable = true;
			});

			pos = new Vector3 (0, -CyvibexController.ScreenHeight / 2 + CyvibexController.padding * 5, -CyvibexController.padding * 10);
			okButton = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (base.transform, pos, CyvibexController.ButtonTypes.CheckMark, Vector2.zero, CyvibexController.ButtonColors.Red, "");
			okButton.gameObject.name = "ButtonOk";
			okButton.SubscribeOnButtonClick (OnClickOk);
			pos = new Vector3 (CyvibexController.ScreenWidth / 2 - CyvibexController.padding * 7 / 3, CyvibexController.ScreenHeight / 2 - CyvibexController.padding * 7 / 3, -CyvibexController.padding * 11);
			// The corner close button shares OnClickSkip, so it ends the scene with the "Skip"
			// response.
			Cyvibex.Handlers.ButtonS_UI closeBtn = Cyvibex.Handlers.ButtonS_UI.CreateButtonS (base.transform, pos, CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue, "");
			closeBtn.SubscribeOnButtonClick (OnClickSkip);

			lockSpr.SetSprite ("code-lock");
		}


		/// <summary>
		/// Example: with "A3F" entered, codePosIdx drops from 3 to 2 and the symbol object and
		/// character at index 2 are removed, leaving "A3".
		/// </summary>
		private void OnClickBackSpBtn ()
		{
			if (codePosIdx > 0 && DelayOnExitCo == null) {
				codePosIdx--;
				Destroy (coloredBtnForCodeObjs [codePosIdx]);
				coloredBtnForCodeObjs.RemoveAt (codePosIdx);
				coderesultStr = coderesultStr.Remove (codePosIdx, 1);
			}
		}

		/// <summary>
		/// Only the OK-failure dialog's TryAgain path calls this, to empty all slots for a new try.
		/// </summary>
		private void ClearCode ()
		{
			if (codePosIdx > 0 && DelayOnExitCo == null) {
				foreach (GameObject coloredBtnObj in coloredBtnForCodeObjs) {
					Destroy (coloredBtnObj);
				}
				codePosIdx = 0;
				coloredBtnForCodeObjs.Clear ();
				coderesultStr = string.Empty;
			}
		}

		/// <summary>
		/// Ignores presses once five symbols are in.
		/// </summary>
		private void OnMouseUpColoredBtn (string colorBtnText, int idx)
		{
			if (codePosIdx < 5) {
				var newColoredBtnObj = Instantiate <GameObject> (ColoredButtonObjs [idx]);
				newColoredBtnObj.transform.SetParent (base.transform);
				newColoredBtnObj.name = "CodeSymbol_" + codePosIdx.ToString ();
				Destroy (newColoredBtnObj.GetComponent<Cyvibex.TaskScripts.Common.ItemAnim> ());
				coloredBtnForCodeObjs.Add (newColoredBtnObj);

				// The copy is placed at the slot's world position, offset by one unit on each
				// axis.
				Vector3 newPos = codeObjs [codePosIdx].transform.parent.TransformPoint (codeObjs [codePosIdx].transform.localPosition);
				newPos.x += 1;
				newPos.y += 1;
				newPos.z += -1;
				newColoredBtnObj.transform.position = newPos;
				// Fits the key copy into a slot. For example, a 100-wide slot and a 200-wide key
				// give 0.5 × 0.93 = 0.465.
				float scaleBtnColor = codeObjSize.x / coloredBtnObjSize.x;
				newColoredBtnObj.transform.localScale = Vector3.one * scaleBtnColor * 0.93f;

				coderesultStr += colorBtnText;

				codePosIdx++;

				CyvibexController.soundControl.PlayRandomAudio (CyvibexController.soundControl.notes, "xylophone_");
			}
		}

		private void OnGetDiamond (int rewardedScore)
		{
			// Setting this flag makes screen-0 taps in Update grant the reward only once.
			alreadyGiveOnInstallReward = true;
			if (getDiamondsButton != null) {
				getDiamondsButton.EnableButtonUI (false);
				// The base-class constant PERCENT_WIDTH_TO_MOVE_IN is used here as the tween
				// duration.
				getDiamondsButton.transform.DOScale (CyvibexController.nearZeroVector, PERCENT_WIDTH_TO_MOVE_IN);
			}
			

			Scores.currLangScores.CurrentLangTotalAdditionalScore += rewardedScore;
			DiamondScorePanel.Instance.UpdateScore ();

			ScoreFly.Show (base.transform, "+" + rewardedScore.ToString(), Vector2.zero);

			SuccessEffect ();
		}

		void OnGoodCodeEntry (int rewardedScore)
		{
			// The accepted code is stored through Settings.GiftCodes before any reward.
			Settings.GiftCodes = coderesultStr;
			// When gift texts are skipped and the reward is at most 500, the scene exits at once
			// with no effect. Otherwise diamonds are granted, the lock opens and the exit follows
			// after 4 seconds.
			if (skipGiftTexts && rewardedScore <= 500) {
				OnExitScene ("success");
			} else {
				OnGetDiamond (rewardedScore);
				lockSpr.SetSprite ("code_unlock");
				DelayOnExitCo = StartCoroutine (DelayOnExit (4, "success"));
			}
		}

		private void OnClickOk (string name)
		{
			if (DelayOnExitCo != null) {
				return;
			}
			// A comma-separated feature list with empty entries dropped. An empty feature gives no
			// prefixes.
			var activationCodes = Features.GetString("activationCodes", string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			bool isUsedEarlier = false;
			// Shorter codes skip every check and count as a failed try below.
			if (coderesultStr.Length >= 5) {
				if (Settings.HasGiftCode (coderesultStr)) {
					isUsedEarlier = true;
				}
				else {
					for (int i = 0; i < activationCodes.Length; i++) {
						// A configured code longer than the entry can't be its prefix. For
						// example, "AB1" matches the entry "AB1F0".
						if(coderesultStr.Length < activationCodes[i].Length){
							continue;
						}
						else if (coderesultStr.Substring (0, activationCodes[i].Length) == activationCodes [i]) {
							OnGoodCodeEntry (500);
							return;
						}
					}

					// The divisibility rules apply to the integer from TextUtils.IntFromHex. Order
					// matters: 2448 is divisible by both 17 and 144, so it gets 500 from the first
					// rule instead of 500 × (17 % 8) + 500 = 1000.
					var numCode = TextUtils.IntFromHex (coderesultStr);

					if (numCode % 17 == 0) {
						OnGoodCodeEntry (500);
						return;
					}
					else if (numCode % 144 == 0) {
						// Example: 288 / 144 = 2, 2 % 8 = 2, so the reward is 500 × 2 + 500 =
						// 1500. Rewards range from 500 to 4000.
						OnGoodCodeEntry (500 * (numCode / 144 % 8) + 500);
						return;
					}
				}
			}
				
			// ReplayDialogClick handles the buttons of the CodeIncorrect alert shown below.
			DialogM.SubscribeToButtonClick (ReplayDialogClick);
			// Incremented for short, unmatched and previously used codes alike.
			Settings.ActivationTryCount++;
			if (isUsedEarlier || Settings.ActivationTryCount >= 3) {
				string textShowed = isUsedEarlier ? "CodeUsedEarlier" : "TimeoutLock";

				DialogM.CreatePopup (
					base.transform,
					new Vector2 (CyvibexController.ScreenWidth * 0.75f, 200),
					Localization.Translate (textShowed),
					4.5f,
					delegate(bool timeout) {
						StopAllCoroutines ();
						OnExitScene (timeout ? (isUsedEarlier ? "CodeUsedEarlier" : "Timeout on TooManyWarn") : "OK on TooManyWarn");
					}
				);
				return;
			}
			else {
				// Only the second failure records the time, so the tryDelay lock in OnClickDoBtn
				// is measured from that moment.
				if (Settings.ActivationTryCount == 2) {
					timeFromLastTry = Time.realtimeSinceStartup;
				}
				string[] vsBtnNext = new string[] { 
					Localization.Translate ("TryAgain"),
					Localization.Translate ("Skip")
				};
				DialogM.Show ("alert", "", Localization.Translate ("CodeIncorrect"), vsBtnNext);
			}
		}

		/// <summary>
		/// Button ids follow vsBtnNext: 0 is TryAgain and 1 is Skip. The handler unsubscribes after
		/// either button.
		/// </summary>
		private void ReplayDialogClick (int buttonId)
		{
			switch (buttonId) {
				case 0:
					if (Settings.ActivationTryCount < 3) {
						ClearCode (); // replay
					} else {
						DelayOnExitCo = StartCoroutine (DelayOnExit (0.5f, "exit on TooManyFails"));
					}
					break;				
				case 1:
					DelayOnExitCo = StartCoroutine (DelayOnExit (0.5f, "skip after fail"));
					break;
			}
			DialogM.UnSubscribeToButtonClick ();
		}

		private void SuccessEffect ()
		{
			StartCoroutine (DiamondEmmit ());

			CyvibexController.soundControl.PlayNewAudioOnce (CyvibexController.soundControl.magicMallet);
		}


		/// <summary>
		/// In screen 0 the box plays its opening animation at triple speed, waiting until 0.1 s
		/// before its end before switching to the diamond animation. In other screens a darkening
		/// overlay with a collider is shown first. Both branches then emit particles, shrink the
		/// box after a second and, from screen 0, move on to screen 1.
		/// </summary>
		private IEnumerator DiamondEmmit ()
		{
			SpriteRenderer fadeSprite = null;
			if (!showScreen0) {
				var overlayObj = TaskUtils.CreateOverlay (base.transform, new Vector2 (CyvibexController.ScreenWidth, CyvibexController.ScreenHeight), Color.clear, "Overlay", false);
				Transform overLayTrf = overlayObj.transform;
				overlayObj.gameObject.AddComponent<BoxCollider> ();
				overLayTrf.localPosition = new Vector3 (0, 0, -160);
				fadeSprite = overLayTrf.GetComponent<SpriteRenderer> ();
				fadeSprite.DOFade (0.4f, PERCENT_WIDTH_TO_MOVE_IN);

				skeletonAnimation.state.ClearTracks ();
				skeletonAnimation.AnimationName = "3_diamond";
				skeletonAnimation.timeScale = 2f;
				skeletonAnimation.transform.localScale = Vector3.one;
			} else {

				skeletonAnimation.state.ClearTracks ();
				skeletonAnimation.state.SetAnimation (0, "2_open", true);
				skeletonAnimation.timeScale = 3f;

				var track = skeletonAnimation.state.GetCurrent (0);
				// Waits frame by frame because the track loops and never raises a completion.
				while (track.TrackTime < track.AnimationEnd - 0.1f) {
					yield return null;
				}
	
				skeletonAnimation.state.ClearTracks ();
				skeletonAnimation.AnimationName = "3_diamond";
				skeletonAnimation.timeScale = 2f;
			}
			starsParticles.transform.localPosition = new Vector3 (0, 0, -200);
			starsParticles.Play ();

			yield return new WaitForSeconds (1);
			skeletonAnimation.transform.DOScale (CyvibexController.nearZeroVector, 0.9f);
			if (!showScreen0) {
				fadeSprite.DOFade (0f, 0.9f);
			}

			yield return new WaitForSeconds (1);
			if (showScreen0) {
				ShowScreen1 ();
			}
		}

		/// <summary>
		/// The gift hint is added only when gift texts are shown.
		/// </summary>
		private void OnClickQuestBtn (string name)
		{
			string infoText = Localization.Translate ("ActivationCodeHintSkip");
			infoText += "\n\n" + Localization.Translate ("ActivationCodeHintCard");
			if (!skipGiftTexts) {
				infoText += "\n\n" + Localization.Translate ("ActivationCodeHintGift");
			}

			DialogM.Show ("info", "", infoText, new string[]{ "OK" });
		}

		/// <summary>
		/// Example: with three failures stamped at 100 s, a click at 170 s is 70 s past the stamp,
		/// more than 60, so the count resets and screen 2 opens. A click at 150 s shows the lock
		/// popup and exits.
		/// </summary>
		private void OnClickDoBtn (string name)
		{
			if (Settings.ActivationTryCount > 2 && (Time.realtimeSinceStartup - timeFromLastTry > tryDelay)) {
				Settings.ActivationTryCount = 0;	// Через некоторое время дать еще 3 шанса
			}
			if ( Settings.ActivationTryCount < 3) {
				ShowScreen2();
			} else {
				DialogM.CreatePopup(
					base.transform,
					new Vector2 (CyvibexController.ScreenWidth * 0.75f, 200),
					Localization.Translate ("TimeoutLock"),
					4.5f,
					delegate(bool timeout) {
						StopAllCoroutines ();
						OnExitScene (timeout ? "Timeout on TooManyWarn" : "OK on TooManyWarn");
					}
				);
			}
		}

		private void OnClickSkip (string name)
		{
			OnExitScene ("Skip");	
		}

		/// <summary>
		/// Used for every exit that needs a pause, such as after a successful code or a dialog
		/// choice.
		/// </summary>
		private IEnumerator DelayOnExit (float delay, string response)
		{
			yield return new WaitForSeconds (delay);
			OnExitScene (response);
		}
			
		/// <summary>
		/// Sends an activation-code event and marks the activation as shown. It then loads the
		/// account or settings scene, as chosen by isUserInfo, and destroys the singleton.
		/// </summary>
		private void OnExitScene (string response)
		{
			float timeOnScene = Time.time - sceneStartTime;
			string eventName = "activationCode";
			Dictionary<string, object> eventParams = new Dictionary<string, object> {
				{ "response", response },
				{ "codeLen", coderesultStr.Length },
				{ "code", coderesultStr },
				{ "code3d", coderesultStr.Substring (0, Mathf.Min (3, coderesultStr.Length)) },
				{ "totalTimeOnScene", timeOnScene.ToString ("f1") }
			};
			Main.SendEvent (eventName, eventParams);

			Settings.ActivationWasShown = true;

			foreach (GameObject coloredBtnObj in coloredBtnForCodeObjs) {
				Destroy (coloredBtnObj);
			}
			if (isUserInfo) {
				CyvibexController.LoadAccount ();
			} else {
				CyvibexController.LoadSettings ();
			}
			DestroyInstance ();
		}


		/// <summary>
		/// The keyboard is fed the pointer every frame. Raycast clicks are handled only until the
		/// keyboard exists.
		/// </summary>
		private void Update ()
		{
			if (!base.InitBaseTaskUpdate (false, true)) {
				return;
			}

			if (customKeyboard != null) {
				customKeyboard.UpdateThis (InputS.mousePosition);
			}

			if (InputS.GetMouseButtonDown (0)) {
				if (sceneNum == 0) {
					if (!alreadyGiveOnInstallReward) {
						OnGetDiamond (Features.GetInt ("rewardOnInstall", 500));	
					}
					return;
				} else {
					RaycastHit raycastHit;

					Physics.Raycast (MainCamera.ScreenPointToRay (posMouse), out raycastHit, CyvibexController.RayDistance);
					if (customKeyboard == null && raycastHit.collider != null) {
						if (raycastHit.collider.name.IndexOf ("codeArea") > -1) {
							OnClickDoBtn ("");
							// Disabling the code area collider stops a second click from reopening
							// screen 2.
							raycastHit.collider.enabled = false;
						} else if (raycastHit.collider.name == titleBubble.name || raycastHit.collider.name == lockSpr.name) {
							OnClickQuestBtn ("");
						}
					}
				}
			}

			// Checked every frame, so setting the flag at any time closes the scene.
			if (CyvibexController.disableActivationCode) {
				OnExitScene ("disableActivationCode=true");
			}
		}

	}
}
