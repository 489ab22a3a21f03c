/*
 * Builds and runs a developer panel that slides in from the left screen edge, with a gear icon
 * left showing at the edge as its handle. CreateObj builds the layout once, moving one position
 * cursor downward control by control: auto-test check boxes, a lesson predownload button, a
 * deeplink field with GoTo, bug report, broken reference search, an encouragement playback test,
 * and three aspect-ratio buttons that restart the app. Drag state changes reach OnStatePanel,
 * which fades the icon, pauses input and hides the background while hidden. Update feeds the
 * pointer to the drag logic each frame and keeps the auto-test check box matched to
 * Settings.AutoTest. Orientation changes recompute the shown and hidden positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Scenes;
using DebugS = Cyvibex.Utils.Dbg;

namespace Cyvibex.Utils {
	public class DevPanel : DraggablePanel {

		private tk2dSlicedSprite panelSpr;
		private tk2dSlicedSprite btnSlSpr;				// for opacity only
		private SunSprite btnSpr;
		/// <summary>
		/// Button on a collider child of the gear icon; it is paused while the panel is open and
		/// unpaused only when the panel reaches the Hidden state.
		/// </summary>
		private ButtonS bibleIconBtn;

		/// <summary>
		/// Holds the running icon fade so OnStatePanel can stop it before starting another, keeping
		/// at most one fade active.
		/// </summary>
		private Coroutine dofadeCo;

		private CheckBoxWithLabel checkBoxAutoTest;

		private SunInputText[] sunInputTexts;
		/// <summary>
		/// Upper bound for the loops in Update and OnSelectInputText, so it must match the length
		/// of sunInputTexts.
		/// </summary>
		private int inTextsCount;

		/// <summary>
		/// Static, so the text last sent by GoTo is kept even after the panel is destroyed and
		/// rebuilt.
		/// </summary>
		static private string deeplinkTextPrev = "";

		/// <summary>
		/// Starting alpha of the gear icon, also passed to the fade started when the panel becomes
		/// hidden.
		/// </summary>
		private float bibleIconAlfaDef = 0.7f;

		private static DevPanel instance;
		private bool isPause;
		
		private float panelPosY;
		/// <summary>
		/// Static so it survives DestroyInstance in ResizeScr; the rebuilt panel then disables the
		/// button of the size just chosen. At first start it is 0, so the 3/4 button starts
		/// disabled.
		/// </summary>
		private static int btnIdxLast = 0;
		/// <summary>
		/// Indexed by the size button Id, so the order must match the captions "3/4", "9/16" and
		/// "9/19.5" set in CreateObj.
		/// </summary>
		private static float[] scrSizes = new float[] {1.3333334f /*3/4*/, 1.7777778f /*9/16*/, 2.1666667f /*9/19.5*/ };
		private ButtonS_UI[] sizeBtns;
		private ISunText labelTextE;
		private ButtonS_UI btnEncour;
		private Coroutine TestEncouragementsCo;

		/// <summary>
		/// A second DevPanel destroys its own GameObject, so the static instance always stays the
		/// first one.
		/// </summary>
		private void Awake () {
			if (instance) Destroy (gameObject);
			else instance = this;
		}
		public static void DestroyInstance () {
			if (instance != null) {
				Destroy (instance.gameObject);
				instance = null;
			}
		}
		public static bool IsInstance { get { return instance != null; } }
		
		public static DevPanel Instance {
			get {
				// AddComponent runs Awake right away, and Awake stores the new component as
				// instance before this assignment.
				if (instance == null) instance = new GameObject ("DevPanel").AddComponent <DevPanel> ();
				return instance;
			}
		}

		/// <summary>
		/// Undoes the orientation subscription made in CreateObj.
		/// </summary>
		private void OnDisable () {
			CyvibexController._OrientationHandler.UnSubscribeOnChangeOrient (OnChangeOrient);
		}


		/// <summary>
		/// Tests the field before using Instance, so querying never creates a panel.
		/// </summary>
		public static bool IsShown { get { return instance ? Instance.IsPanelShown : false; }}


		/// <summary>
		/// When the dev panel is disabled the instance is destroyed instead of built. Height 0
		/// makes CreateObj use 80% of the screen height.
		/// </summary>
		public void CreatePanel () {
			if (CyvibexController.IsDisableDevPanel) {
				DestroyInstance ();
				return;
			}
			CreateObj (transform, 0, new Color (0.5f, 0.5f, 0.5f, 1), TextAnchor.MiddleLeft);
		}

		/// <summary>
		/// Positions depend on screen size, so they are recomputed first; an open panel animates
		/// closed, a closed one snaps to the new hidden position.
		/// </summary>
		private void OnChangeOrient () {
			InitDragProper ();
			if (IsPanelShown) {
				HidePanel(0.5f);
			}
			else {
				transform.localPosition = hiddenPos;
			}
		}

		private void CreateObj (Transform parentTrf, float panelHeight, Color backgrdColor, TextAnchor textAlignment = TextAnchor.MiddleCenter) {
			// Only the first call builds the panel; later calls return at once.
			if (panelSpr) return;
			if (panelHeight == 0) panelHeight = CyvibexController.ScreenHeight * 0.8f;

			// Keeps the panel top three paddings below the screen top: with ScreenHeight 1000,
			// padding 10 and height 800, y = 500 - 30 - 400 = 70 and the top lands at 470.
			panelPosY = CyvibexController.ScreenHeight / 2 - CyvibexController.padding * 3 - panelHeight / 2;
			_size = new Vector2(CyvibexController.ScreenWidth - CyvibexController.padding * 2, panelHeight);
			
			transform.SetParent(parentTrf);
			CyvibexController._OrientationHandler.SubscribeOnChangeOrient (OnChangeOrient);

			var btnSize = new Vector2(CyvibexController.padding * 6, CyvibexController.padding * 6);

			var boxColliderP = gameObject.AddComponent<BoxCollider>();
			boxColliderP.size = _size;
			// The panel collider sits at z 1, behind the controls placed at negative z.
			boxColliderP.center = new Vector3(0f, 0f, 1f);

			// Needs _size and panelPosY, so it has to run after they are set.
			InitDragProper ();
			SetAnimProp (0.5f, Ease.OutQuart);

			panelSpr = (Instantiate(Resources.Load("Prefabs/Tasks/Common/bubbleSprite")) as GameObject).GetComponent<tk2dSlicedSprite>();
			panelSpr.transform.SetParent(transform);
			panelSpr.transform.name = "developPanelSpr";
			
			panelSpr.anchor = tk2dSlicedSprite.Anchor.MiddleCenter;
			panelSpr.dimensions = _size;
			panelSpr.color = backgrdColor;
			panelSpr.gameObject.AddComponent<BoxCollider2D>();
			transform.localPosition = hiddenPos;

			btnSpr = SunSprite.CreateSpriteFromCollection(
				"btnSpr", transform, btnSize,
				"ButtonIconCollection", "gearIcon");
			btnSlSpr = btnSpr.GetComponent<tk2dSlicedSprite>();

			// The icon sits on the panel's right edge, top aligned. At hiddenPos the panel's right
			// edge is the screen's left edge, so half the icon stays on screen as the handle.
			btnSpr.transform.localPosition = new Vector3 (_size.x / 2, _size.y / 2 - btnSize.y / 2, -1.5f);
			btnSpr.Color = new Color(1, 1, 1, bibleIconAlfaDef);
			btnSpr.gameObject.AddComponent<BoxCollider2D>();

			// The click is taken by a separate collider child at z 1 behind the icon, which
			// carries the ButtonS.
			var bibleIconColideProtGo = new GameObject("devPanelIconProt");
			bibleIconColideProtGo.transform.SetParent(btnSpr.transform);
			bibleIconColideProtGo.transform.localPosition = new Vector3 (0, 0, 1);
			var prtColider = bibleIconColideProtGo.AddComponent<BoxCollider> ();
			prtColider.size = new Vector3 (btnSize.x, btnSize.y, 0.5f);

			bibleIconBtn = bibleIconColideProtGo.AddComponent<ButtonS>();
			bibleIconBtn.SetNotScaleOnClick = true;
			bibleIconBtn.SubscribeOnButtonClick(OnClickBibleIcon);

			Vector3 lpos = new Vector3(0, _size.y / 2 - CyvibexController.padding, -3);

			// Each check box moves lpos down by ref, so they stack in call order.
			checkBoxAutoTest = ConsoleScene.AddSomeCheckBox (Settings.AutoTestFlag, gameObject, ref lpos, ConsoleScene.OnToggleAutoTestCheckBox);
			ConsoleScene.AddSomeCheckBox (Settings.AccelerateTestFlag, gameObject, ref lpos);
			ConsoleScene.AddSomeCheckBox (Settings.AutoTestOnlyOneLessonFlag, gameObject, ref lpos);

			var btnSz = new Vector2(_size.x * 0.8f, CyvibexController.padding * 5);
			// Each control moves lpos.y down a gap plus half its height to reach its centre, then
			// down another half height after creation, so lpos.y ends at the bottom of the last
			// control.
			lpos.y += -CyvibexController.padding * 4 - btnSz.y * 0.5f;

			var tmpBtn = ButtonS_UI.CreateButtonS(gameObject.transform, lpos, CyvibexController.ButtonTypes.NoIcon,
				btnSz, CyvibexController.ButtonColors.Blue, "Download All Lessons", 0, 45);
			tmpBtn.SubscribeOnButtonClick ((int idx) => {
				StartCoroutine (Lesson.PredownloadAllAvailableLessonsIe ());
			});

			lpos.y -= btnSz.y * 0.5f;
			inTextsCount = 1;
			sunInputTexts = new SunInputText[inTextsCount];

			var inpSz = new Vector2(_size.x * 0.65f, CyvibexController.padding * 3);
			// AddInputText treats lpos.x as the left edge: the centre lands at -0.45 + 0.03 +
			// 0.325 = -0.095 of the width, and the GoTo button is placed right of the field at
			// 0.35.
			lpos.x = -_size.x * 0.45f;
			lpos.y += -CyvibexController.padding * 2 - inpSz.y * 0.5f;
			sunInputTexts[0] = AddInputText("", inpSz, ref lpos, 20, "Deeplink", 0);

			btnSz = new Vector2(CyvibexController.padding * 8, CyvibexController.padding * 4);
			lpos.y += - inpSz.y * 0.5f;
			lpos.x = _size.x * 0.35f;
			lpos.z = -4;

			tmpBtn = ButtonS_UI.CreateButtonS(gameObject.transform, lpos, CyvibexController.ButtonTypes.NoIcon,
				btnSz, CyvibexController.ButtonColors.Blue, "GoTo", 0, 45);
			tmpBtn.SubscribeOnButtonClick ((int idx) => {
				string urlTextToGoTo = sunInputTexts[0].Text;
				int tmpNum;
				// A failed parse leaves tmpNum at 0, so only a positive integer becomes a "#///"
				// link; any other text is sent unchanged.
				int.TryParse (urlTextToGoTo, out tmpNum);
				if (tmpNum > 0) {
					urlTextToGoTo = "#///" + tmpNum;
				}
				Main.deepLinkCtrl.Goto (urlTextToGoTo);
				deeplinkTextPrev = urlTextToGoTo;
				HidePanel (0.5f);
			});			

			lpos.y -= btnSz.y * 0.5f;

			btnSz = new Vector2(_size.x * 0.8f, CyvibexController.padding * 4.5f);
			lpos.y += -CyvibexController.padding * 2 - btnSz.y * 0.5f;
			lpos.x = 0;

			tmpBtn = ButtonS_UI.CreateButtonS(gameObject.transform, lpos, CyvibexController.ButtonTypes.NoIcon,
				btnSz, CyvibexController.ButtonColors.Blue, "Report a bug", 0, 30);
			tmpBtn.SubscribeOnButtonClick ((int idx) => {
				// Opens the report dialog only when no InputDialog exists; the dialog is 90% by
				// 70% of the screen.
				if (!InputDialog.isInstance) {
					HidePanel (0.5f);
					ReportDialog.Instance.CreateObj (null, new Vector2 (CyvibexController.ScreenWidth * 0.9f, CyvibexController.ScreenHeight * 0.7f),
						new Vector3 (0, 0, CyvibexController.inputDialogPosZ), Localization.Translate ("ReportBug"), Localization.Translate ("Send"), string.Empty, "BugReport");
				}
			});

			lpos.y -= btnSz.y * 0.5f;

			lpos.y += -CyvibexController.padding * 2 - btnSz.y * 0.5f;
			
			tmpBtn = ButtonS_UI.CreateButtonS(gameObject.transform, lpos, CyvibexController.ButtonTypes.NoIcon,
				btnSz, CyvibexController.ButtonColors.Blue, "Find broken bible ref", 0, 45);
			tmpBtn.SubscribeOnButtonClick ((int idx) => {
				StartCoroutine (Lesson.FindBrokenBiblRefIe ());
            });

            lpos.y -= btnSz.y * 0.5f;
            lpos.y += -CyvibexController.padding * 2 - btnSz.y * 0.5f;
			
			tmpBtn = btnEncour = ButtonS_UI.CreateButtonS(gameObject.transform, lpos, CyvibexController.ButtonTypes.NoIcon,
				btnSz, CyvibexController.ButtonColors.Blue, "Test Encouragements", 0, 45);
			tmpBtn.SubscribeOnButtonClick ((int idx) => {
				// The same button starts and stops the test; a second click while it runs calls
				// StopTestEncour.
				if (TestEncouragementsCo != null) {
					StopTestEncour ();
					return;
				}
				TestEncouragementsCo = StartCoroutine (TestEncouragements ());
				tmpBtn.ButtonCaptionText = "Stop Test Encour";
            });

            lpos.y -= btnSz.y * 0.5f;
            lpos.y += -CyvibexController.padding * 2;
			
			var labelStr = "";
			labelTextE = UTextCreate.CreateUiTextGO(gameObject, "Label");
			labelTextE.Init(new Vector2(btnSz.x, CyvibexController.padding * 2), 10, 35, Color.white, labelStr, TextAnchor.MiddleCenter, new Vector2(0.5f, 0));
			labelTextE.transf.localPosition = new Vector3(0f, lpos.y, -1f);
			lpos.y += -CyvibexController.padding * 2;

			sizeBtns = new ButtonS_UI[3];
			var sizeBtnSz = btnSz;
			var posX = sizeBtnSz.x * 0.5f;
			// Each size button takes 95% of a third and two gaps share the rest: with btnSz.x 900,
			// buttons are 285 wide, gap is 22.5, and centres are -307.5, 0 and 307.5.
			sizeBtnSz.x = btnSz.x / sizeBtns.Length * 0.95f;
			var gap = (btnSz.x - sizeBtnSz.x * sizeBtns.Length) / (sizeBtns.Length - 1);
			var txt = string.Empty;
			var posx = 0f;
			for (int i = 0; i < sizeBtns.Length; i++) {
				if (i == 0) {
					txt = "3/4";
					posx = (-posX + sizeBtnSz.x * 0.5f);
				} else if (i == 1) {
					txt = "9/16";
					posx += sizeBtnSz.x + gap;
				}
				else if (i == 2) {
					txt = "9/19.5";
					posx += sizeBtnSz.x + gap;
				}
				sizeBtns [i] = ButtonS_UI.CreateButtonS(gameObject.transform, new Vector3(posx, lpos.y, lpos.z), CyvibexController.ButtonTypes.NoIcon,
					sizeBtnSz, CyvibexController.ButtonColors.Blue, txt, 0, 45);
				sizeBtns [i].Id = i;
				sizeBtns [i].SubscribeOnButtonClick (ResizeScr);
			}
			RefreshSwServBtns ();
			lpos.y -= btnSz.y * 0.5f;

			// Drags are taken only when they start on the panel sprite or the gear icon sprite.
			SetDragTransfNames(panelSpr.name + ";" + btnSpr.name);
			SubscribeOnChangeStatePanelEvent (OnStatePanel);
			SubscribeOnDragBeganEvent (OnDragBegan);
		}

		/// <summary>
		/// Every size button except the last chosen one is enabled.
		/// </summary>
		private void RefreshSwServBtns () {
			for (int i = 0; i < sizeBtns.Length; i++) {
				sizeBtns [i].EnableButtonUI (btnIdxLast != i, null);
			}
		}
		
		/// <summary>
		/// Builds a deeplink to reopen the current place after restart: "#stage/" or "#/", language
		/// code, "level5", then "/number/" and the task id when a lesson and task are open.
		/// btnIdxLast is stored before the panel is destroyed so the rebuilt panel can disable that
		/// button.
		/// </summary>
		public void ResizeScr (int scrIdx) {
			var deeplink = Settings.ApiServer == Settings.ApiServerEnum.Staging ? "#stage/" : "#/";
			deeplink += Settings.LanguageFullCode + "/";
			deeplink += "level5";
			if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson != null) {
				deeplink += "/" + CyvibexController._LessonScene.lesson.number + "/";
				var ts = CyvibexController._LessonScene.GetCurrentTaskScript ();
				if (ts != null && ts.CurrentTask != null) {
					deeplink += ts.CurrentTask.taskId;
                }
			}
			btnIdxLast = scrIdx;
			CyvibexController.mainScript.CleanScene ();
			CleanAllObjects ();
			Main.deepLinkCtrl.ResizeAndRestartStandalone (scrSizes [scrIdx], deeplink);
			DevPanel.DestroyInstance ();
		}
		/// <summary>
		/// Destroys every child of CyvibexController.oObjects.
		/// </summary>
		public void CleanAllObjects () {
			foreach (Transform item in CyvibexController.oObjects.transform) {
				Destroy(item.gameObject);
            }
        }

		
		/// <summary>
		/// Does nothing when no test is running; otherwise resets the label and the button caption.
		/// </summary>
		private void StopTestEncour () {
			if (TestEncouragementsCo != null) {
				StopCoroutine (TestEncouragementsCo);
				TestEncouragementsCo = null;
				labelTextE.text = "";
				btnEncour.ButtonCaptionText = "Test Encouragements";
			}
		}
		
		/// <summary>
		/// For each non-empty key, plays it, waits 1 s, plays it again with the "{g}" or "[g]"
		/// prefix chosen by EncourageData.newMode, and waits 1 s. encourageTexts is read at the
		/// same index, so it must be at least as long as the keys. Empty keys are skipped.
		/// </summary>
		public IEnumerator TestEncouragements () {
			labelTextE.text = "Running...";
			var idx = 0;
			while (EncourageData.encourageTextsKeys != null && idx < EncourageData.encourageTextsKeys.Length) {
				var key = EncourageData.encourageTextsKeys[idx];
				var txt = EncourageData.encourageTexts[idx];
				if (!string.IsNullOrEmpty(key)) {
					var voiceKeys = new List<string> ();
					voiceKeys.Add (key);
					DebugS.LogShowOnScreen ($"===> Text: {txt}  ", Color.green);
					yield return StartCoroutine(EncourageData.PlayNextEncouragementIe(voiceKeys, 0.0f, true));
					yield return new WaitForSeconds(1.0f);

					voiceKeys = new List<string> ();
					voiceKeys.Add ((EncourageData.newMode ? "{g}" : "[g]") + key);
					yield return StartCoroutine(EncourageData.PlayNextEncouragementIe(voiceKeys, 0.0f, true));
					yield return new WaitForSeconds(1.0f);
				}
				idx++;
			}
			// Shows "Finished!" for 2 s, then resets the same state StopTestEncour does.
			labelTextE.text = "Finished!";
			yield return new WaitForSeconds(2.0f);
			TestEncouragementsCo = null;
			labelTextE.text = "";
			btnEncour.ButtonCaptionText = "Test Encouragements";
		}

		
		/// <summary>
		/// Hidden puts the whole panel left of the screen, shown puts its left edge at the screen's
		/// left edge. The z is half a padding less than biblePanelPosZ. The third Vector4 value is
		/// ScreenWidth times 1 - safeAspect clamped to 0.3..0.5, so safeAspect 0.9 gives 0.3.
		/// </summary>
		private void InitDragProper () {
			float biblePanelPos = CyvibexController.biblePanelPosZ - CyvibexController.padding / 2;
			hiddenPos = new Vector3 (-CyvibexController.ScreenWidth / 2 - _size.x / 2, panelPosY,
				biblePanelPos);
			shownPos = new Vector3 (-CyvibexController.ScreenWidth / 2 + _size.x / 2, panelPosY,
				biblePanelPos);
			SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Horizontal,
				CyvibexController.padding * 8, CyvibexController.padding / 2f,
				new Vector4(CyvibexController.padding * 12, 0, Mathf.Clamp(1f-CyvibexController.safeAspect, 0.3f, 0.5f) * CyvibexController.ScreenWidth, 0));
    }


		/// <summary>
		/// Moves lpos.x from the field's left edge to its centre for placement, then to its right
		/// edge for the caller. The label is a child of the field.
		/// </summary>
		private SunInputText AddInputText (string text, Vector2 inputSize, ref Vector3 lpos, int charsMax, string labelText, int idx) {
			float i = _size.x * 0.03f;
			lpos.x += i + inputSize.x / 2;
			var tmptext = SunInputText.CreateNewObj("SunInputText",transform, inputSize, lpos, TextAnchor.UpperCenter, false);
			tmptext.SetCursorIdlePos(Vector3.zero);
			tmptext.CharCountMax = charsMax;

			tmptext.Text = text;
			tmptext.Idx = idx;
			tmptext.selectEffect = true;
			lpos.x += inputSize.x / 2;
			tmptext.DummyText = Localization.Translate ("InputDummyText", "en");
			tmptext.SubscribeOnSelect (OnSelectInputText);

			var lableTxt = UTextCreate.CreateUiTextGO(tmptext.gameObject, "Lable");
			lableTxt.Init(new Vector2(inputSize.x, CyvibexController.padding * 1.7f), 10, 25, Color.white, labelText, TextAnchor.MiddleCenter, new Vector2(0.5f, 0));
			lableTxt.transf.localPosition = new Vector3(0f, CyvibexController.padding * 0.05f, 0f);

			return tmptext;
		}


		/// <summary>
		/// Unselects every other field, so at most one is selected.
		/// </summary>
		private void OnSelectInputText (int idx) {
			for (int i = 0; i < inTextsCount; i++) {
				if (i != idx) sunInputTexts [i].UnSelect ();
			}
		}


		private void OnClickBibleIcon (string name) {
			// Opens the panel and pauses the icon button until the Hidden state unpauses it.
			AnimToShowPanel (0.5f);
			bibleIconBtn.IsPaused = true;
		}

		private void OnDragBegan () {
			// SetPause(true) turns the background off while hidden, so it is turned back on as
			// soon as a drag starts.
			if (!panelSpr.gameObject.activeSelf) panelSpr.gameObject.SetActive (true);
		}

		private void Update () {
			// Runs every frame, even while paused, so the panel can still be dragged open.
			DragController (CyvibexController.mainCamera.ScreenToWorldPoint (InputS.mousePosition), "", "");
			// The check box follows Settings.AutoTest both ways, including changes made elsewhere.
			if (Settings.AutoTest && !checkBoxAutoTest.IsCkecked) {
				checkBoxAutoTest.Check ();
            }
			if (!Settings.AutoTest && checkBoxAutoTest.IsCkecked) {
				checkBoxAutoTest.Uncheck ();
            }
			

			// While hidden only selected input fields stop updating; the lines above still run.
			if (isPause) return;
			for (int i = 0; i < inTextsCount; i++) {
				if (sunInputTexts [i] != null && sunInputTexts [i].IsSelected) {
					sunInputTexts [i].UpdateInputText ();
				}
			}
		}

		public override Vector2 Size {
			get {
				return base.Size;
			}
			set {
				base.Size = value;
			}
		}

		


		private void UpdateMask (Vector2 viewSize) {
			Vector3 posOnScreen = transform.localPosition;
		}


		public float BibleIconAlfa {
			get {
				// Returns 0 when there is no icon.
				if (btnSpr != null) return btnSpr.Color.a;
				else return 0;
			}
			set {
				// Keeps the colour white and clamps the alpha to 0..1.
				if (btnSpr != null) btnSpr.Color = new Color (1, 1, 1, Mathf.Clamp01 (value));
			}
		}

		public Vector3 BibleIconPos {
			get {
				if (btnSpr == null) return Vector3.zero;
				return btnSpr.transform.position;
			}
		}


		private void OnStatePanel (DraggingHandler.StateOfShow state) {
			// Stops any running fade so two fades never act on the icon at once.
			if (dofadeCo != null) {
				StopCoroutine (dofadeCo);
				dofadeCo = null;
			}
			if (state == DraggingHandler.StateOfShow.Shown) {
				dofadeCo = StartCoroutine (TaskUtils.DoFadeIe(btnSlSpr, 0.2f, 0.8f, 1.0f));
				SetPause (false);
				if (InputDialog.isInstance) {
					ReportDialog.Instance.HideAndDestroy (0.2f);
                }
			} else if (state == DraggingHandler.StateOfShow.Hidden) {
				dofadeCo = StartCoroutine (TaskUtils.DoFadeIe (btnSlSpr, bibleIconAlfaDef, 0.4f, 0.0f));
				bibleIconBtn.IsPaused = false;
				SetPause (true);
				StopTestEncour ();
			} else if (state == DraggingHandler.StateOfShow.Showing) {
				SetPause (false);
				if (InputDialog.isInstance) {
					ReportDialog.Instance.HideAndDestroy (0.2f);
                }
            }
		}

		private void SetPause (bool value) {
			isPause = value;
			// Keeps the background active exactly while not paused, calling SetActive only when
			// the state differs.
			if ((panelSpr.gameObject.activeSelf && value) || (!panelSpr.gameObject.activeSelf && !value)) panelSpr.gameObject.SetActive (!value);
		}
	}

}
