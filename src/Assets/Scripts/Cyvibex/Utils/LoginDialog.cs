/*
 * Builds and animates a single modal panel for registering, logging in or editing a display name,
 * with a static dimming overlay behind it. CreateObj lays the panel out from the top down by
 * summing a vertical offset. It reuses child objects that already exist, then slides the panel in
 * and pops its buttons up. SetDialogMode destroys the password fields of the old mode, clears all
 * callbacks, and then calls CreateObj again for the new mode. Callers supply their handlers
 * through the Subscribe methods; when a handler is missing, OK and close hide and destroy the
 * dialog. Update passes per-frame input to whichever field is selected.
 */
using UnityEngine;
using DG.Tweening;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;
using UnityEngine.EventSystems;

namespace Cyvibex.Utils
{
	public class LoginDialog : CyvibexController
	{
		/// <summary>
		/// Name and AnonymName show only one name field, LogIn adds a password field, and SignIn
		/// adds a second password field for confirmation.
		/// </summary>
		public enum Mode
		{
			SignIn,
#pragma warning disable RCS1214, RCS1032
			LogIn,
#pragma warning restore RCS1214, RCS1032
			Name,
			AnonymName
		}
		public Mode DialogMode { get { return _mode; } }
		Mode _mode = Mode.LogIn;
		/// <summary>
		/// Singleton reference, set by Awake and cleared by DestroyInstance.
		/// </summary>
		private static LoginDialog _instance;
		/// <summary>
		/// The initial panel width is 80% of the screen (640 for an 800-wide screen). The height is
		/// replaced later by the computed layout height.
		/// </summary>
		Vector2 size = new Vector2(0.8f * ScreenWidth, 360);
		/// <summary>
		/// Static, so one dimming overlay is shared, and it is destroyed along with the dialog or
		/// when it is destroyed.
		/// </summary>
		static SunSprite overlay;
		public SunInputText loginInput, passInput, pass2Input;
		SunSprite panel;
		ButtonS_UI btnOk, btnOk2, btnClose;
		ISunText titleObj, loginNoteObj, passNoteObj, pass2NoteObj;
		readonly int inputFontSize = 24;
		public string TitleText { get { return titleObj.text; } set { titleObj.text = value; } }
		public string LoginNoteText { set { loginNoteObj.text = value; } }
		public string PassNoteText { set { passNoteObj.text = value; } }
		public string Pass2NoteText { set { pass2NoteObj.text = value; } }
		private void Awake()
		{
			// A second LoginDialog destroys its own GameObject, so the first instance stays the
			// singleton.
			if (_instance)
			{
				Destroy(gameObject);
				return;
			}
			_instance = this;
		}
		public static void DestroyInstance()
		{
			if (_instance != null)
			{
				Destroy(_instance.gameObject);
				_instance = null;
			}
			DestroyOverlay();
		}
		public static LoginDialog Instance
		{
			// Lazily creates a "LoginDialog" GameObject with this component when no instance
			// exists.
			get { if (_instance == null) { GameObject go = new GameObject("LoginDialog"); _instance = go.AddComponent<LoginDialog>(); } return _instance; }
		}
		public static bool IsInstance { get { return ((_instance != null) && (_instance.gameObject != null)); } }
		private void OnDestroy()
		{
			DestroyOverlay();
		}
		private static void DestroyOverlay()
		{
			if (overlay != null)
				Destroy(overlay.gameObject);
			overlay = null;
		}
		Vector3 _shownPos;
		/// <summary>
		/// Same y and z as the shown position, but x lies left of the screen, so the panel slides
		/// in and out horizontally.
		/// </summary>
		Vector3 _hiddenPos;
		/// <summary>
		/// Baseline y that keyboard adjustments move away from and return to.
		/// </summary>
		float _defInputPosY;
		public System.Action<string, string> callbackOk;
		System.Action<Mode> callbackOk2;
		System.Action callbackCancel;
		/// <summary>
		/// The returned instance lets calls be chained. Text, positions and captions are refreshed
		/// on every call, while the panel and input objects are created only the first time they
		/// are needed.
		/// </summary>
		public LoginDialog CreateObj(Transform parentTrf, Vector3 lpos, Mode mode = Mode.LogIn)
		{
			Debug.Log("CreateObj mode " + mode.ToString());
			_mode = mode;
			_shownPos = lpos;
			this.transform.SetParent(parentTrf == null ? objectsTrf : parentTrf);
			if (panel == null)
			{
				panel = SunSprite.CreateSpriteFromCollection("panel", transform, size, "ButtonIconCollection",
					"panelBorder", false, false, .5f, 1, TaskUtils.Anchor.UpperCenter);
				_hiddenPos = _shownPos;
				// Worked example: for ScreenWidth 800 and a panel width of 640, hidden x is -400 -
				// 320 - padding, so the panel lies fully off screen. This value is computed only
				// when the panel is first built.
				_hiddenPos.x = -ScreenWidth / 2 - size.x / 2 - padding;
				_defInputPosY = _shownPos.y;
				panel.transform.localPosition = _hiddenPos;
			}
			// Button width is 70% of the panel width, capped at 250. A 640-wide panel gives 448,
			// which the cap reduces to 250.
			Vector2 sizeBtn = new Vector2(Mathf.Min(0.7f * size.x, 250), 54f);
			string title = string.Empty, caption = string.Empty, loginNote = string.Empty,
				passNote = string.Empty, pass2Note = string.Empty, caption2 = string.Empty;
			switch (_mode)
			{
				case Mode.AnonymName:
					title = Localization.Translate("loggedInAnonymously");
					loginNote = Localization.Translate("yourDisplayName");
					passNote = string.Empty;
					pass2Note = string.Empty;
					caption = "OK";
					caption2 = Localization.Translate("signin");
					break;
				case Mode.Name:
					title = Localization.Translate("loggedInAs");
					loginNote = Localization.Translate("yourDisplayName");
					passNote = string.Empty;
					pass2Note = string.Empty;
					caption = "OK";
					caption2 = Localization.Translate("logout");
					break;
				case Mode.LogIn:
					title = Localization.Translate("pleaseLogin");
					loginNote = Localization.Translate("yourEmail");
					passNote = Localization.Translate("yourPass");
					pass2Note = string.Empty;
					caption = Localization.Translate("login");
					caption2 = Localization.Translate("signin");
					break;
				case Mode.SignIn:
					title = Localization.Translate("registerUser");
					loginNote = Localization.Translate("yourEmail");
					passNote = Localization.Translate("yourPass");
					pass2Note = Localization.Translate("repeatPass");
					caption = Localization.Translate("signin");
					caption2 = Localization.Translate("login");
					break;
			}
			// padd is the running distance below the panel top (the panel is anchored
			// UpperCenter). Each element is placed at -padd and then adds its height to it.
			float localYpos = 0, padd = 2 * padding;
			if (titleObj == null)
			{
				titleObj = UTextCreate.CreateUiTextGO(this.gameObject, "Title");
				titleObj.transf.SetParent(panel.transform);
				float height = 80;
				titleObj.TextContainerSize = new Vector2(size.x * .9f, height);
				titleObj.FontSize(40, 15);
				titleObj.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
			}
			titleObj.text = title;
			// Half the title height is added before placing the title and half after, so the title
			// is centred in its own band.
			padd += titleObj.preferredHeight / 2;
			titleObj.transf.transform.localPosition = new Vector3(0, localYpos - padd, -1);
			padd += titleObj.preferredHeight / 2 + padding;
			float noteHeight = 42;
			if (loginNoteObj == null)
			{
				loginNoteObj = UTextCreate.CreateUiTextGO(this.gameObject, "Note");
				loginNoteObj.transf.SetParent(panel.transform);
				loginNoteObj.FontSize(24, 10);
				loginNoteObj.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
			}
			// An empty note gets zero height, so it takes no vertical space. Otherwise it is 21
			// high.
			loginNoteObj.TextContainerSize = new Vector2(size.x * .9f, string.IsNullOrEmpty(loginNote) ? 0 : noteHeight/2);
			loginNoteObj.transf.localPosition = new Vector3(0, localYpos - padd - loginNoteObj.TextContainerSize.y / 2, -1);
			loginNoteObj.text = loginNote;
			padd += loginNoteObj.TextContainerSize.y;
			Color colorInput = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
			Color colorSelect = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WhiteTransp];
			Color colorHighlight = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White] * new Vector4(1, 1, 1, 0.8f);
			SunInputText.Flag flag = SunInputText.Flag.DisableScrolling | SunInputText.Flag.OutsideTap;
			float inputHeight = 55;
			if (loginInput == null)
			{
				loginInput = SunInputText.CreateNewObj("LoginInput", panel.transform, new Vector2(size.x - 2.1f * padding, inputHeight),
					new Vector3(0, localYpos - padd, -padding * 0.3f), TextAnchor.UpperLeft, false, inputFontSize, flag);
				loginInput.SubscribeOnKeybStatusEvent(OnKeybStatus);
				loginInput.SetCursorIdlePos(Vector3.zero);
				loginInput.SetColorScheme(colorInput, colorSelect, colorHighlight);
				loginInput.selectEffect = true;
			}
			else loginInput.transform.localPosition = new Vector3(0, localYpos - padd, -padding * 0.3f);
			loginInput.DummyText = (_mode == Mode.AnonymName || _mode == Mode.Name) ? "Your name" : "Email";
			padd += inputHeight + padding / 2;
			// Password fields are laid out only for LogIn and SignIn.
			if (_mode != Mode.AnonymName && _mode != Mode.Name)
			{
				if (passNoteObj == null)
				{
					passNoteObj = UTextCreate.CreateUiTextGO(this.gameObject, "Note");
					passNoteObj.transf.SetParent(panel.transform);
					passNoteObj.FontSize(24, 10);
					passNoteObj.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
				}
				passNoteObj.TextContainerSize = new Vector2(size.x * .9f, string.IsNullOrEmpty(passNote) ? 0 : noteHeight/2);
				passNoteObj.transf.localPosition = new Vector3(0, localYpos - padd - passNoteObj.TextContainerSize.y / 2, -1);
				passNoteObj.text = passNote;
				padd += passNoteObj.TextContainerSize.y;
				if (passInput == null)
				{
					passInput = SunInputText.CreateNewObj("PassInput", panel.transform, new Vector2(size.x - 2.1f * padding, inputHeight),
						new Vector3(0, localYpos - padd, -padding * 0.3f), TextAnchor.UpperLeft, false, inputFontSize, flag | SunInputText.Flag.Password);
					passInput.SubscribeOnKeybStatusEvent(OnKeybStatus);
					passInput.SetCursorIdlePos(Vector3.zero);
					passInput.DummyText = "Password";
					passInput.SetColorScheme(colorInput, colorSelect, colorHighlight);
					passInput.selectEffect = true;
				}
				else passInput.transform.localPosition = new Vector3(0, localYpos - padd, -padding * 0.3f);
				padd += inputHeight + padding / 2;
				if (_mode == Mode.SignIn)
				{
					if (pass2NoteObj == null)
					{
						pass2NoteObj = UTextCreate.CreateUiTextGO(this.gameObject, "Note");
						pass2NoteObj.transf.SetParent(panel.transform);
						pass2NoteObj.FontSize(24, 10);
						pass2NoteObj.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
					}
					pass2NoteObj.TextContainerSize = new Vector2(size.x * .9f, string.IsNullOrEmpty(pass2Note) ? 0 : noteHeight/2);
					pass2NoteObj.transf.localPosition = new Vector3(0, localYpos - padd - pass2NoteObj.TextContainerSize.y / 2, -1);
					pass2NoteObj.text = pass2Note;
					padd += pass2NoteObj.TextContainerSize.y;
					if (pass2Input == null)
					{
						pass2Input = SunInputText.CreateNewObj("Pass2Input", panel.transform, new Vector2(size.x - 2.1f * padding, inputHeight),
							new Vector3(0, localYpos - padd, -padding * 0.3f), TextAnchor.UpperLeft, false, inputFontSize, flag | SunInputText.Flag.Password);
						pass2Input.SubscribeOnKeybStatusEvent(OnKeybStatus);
						pass2Input.SetCursorIdlePos(Vector3.zero);
						pass2Input.DummyText = "Password";
						pass2Input.SetColorScheme(colorInput, colorSelect, colorHighlight);
						pass2Input.selectEffect = true;
					}
					else pass2Input.transform.localPosition = new Vector3(0, localYpos - padd, -padding * 0.3f);
					padd += inputHeight + padding / 2;
				}
			}
			padd += padding;
			// Panel height is the content height plus one button height plus two paddings.
			panel.Size = new Vector2(panel.Size.x, padd + sizeBtn.y + 2 * padding);
			// Centre of the OK button, measured from the top: one button half-height plus two
			// paddings above the panel's bottom edge.
			float yp = -panel.Size.y + sizeBtn.y / 2 + 2 * padding;
			if (btnOk == null)
			{
				btnOk = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(0, yp, -1),
					CyvibexController.ButtonTypes.NoIcon, sizeBtn,
					CyvibexController.ButtonColors.Blue, caption, 0, 45);
				btnOk.name = "ButtonOk";
				btnOk.gameObject.transform.localScale = CyvibexController.nearZeroVector;
				btnOk.gameObject.SetActive(false);
				// Subscribed only when the button is first created. The lambda reads _mode and the
				// input fields at click time, so it follows later mode changes. Each check that
				// fails shows a popup and stops before any callback runs.
				btnOk.SubscribeOnButtonClick((int n) =>
				{
					int passwordLenMin = 8;
					Vector2 sizePopup = new Vector2(0.9f * ScreenWidth, 100);
					if (_mode == Mode.SignIn || _mode == Mode.LogIn)
						if (!loginInput.Text.Contains("@") || !loginInput.Text.Contains(".") || loginInput.Text.Trim().Length <= 5)
						{
							DialogM.CreatePopup(this.transform, sizePopup, Localization.Translate("badEmail"), 1, null);
							return;
						}
					if (_mode == Mode.AnonymName || _mode == Mode.Name)
						if (loginInput.Text.Trim().Length < 2)
						{
							DialogM.CreatePopup(this.transform, sizePopup, Localization.Translate("badName"), 1, null);
							return;
						}
					if (_mode == Mode.SignIn)
						if (passInput.Text != pass2Input.Text)
						{
							DialogM.CreatePopup(this.transform, sizePopup, Localization.Translate("passwordsDontMatch"), 1, null);
							return;
						}
					// Applies in any mode where a password field exists: at least 8 characters,
					// counted without trimming.
					if (passInput != null && passInput.Text.Length < passwordLenMin)
					{
						DialogM.CreatePopup(this.transform, sizePopup, Localization.Translate("badPassword"), 1, null);
						return;
					}
					// The callback receives the trimmed login and the untrimmed password, or an
					// empty string when there is no password field.
					if (callbackOk != null)
						callbackOk(loginInput.Text.Trim(), passInput != null ? passInput.Text : string.Empty);
					else HideAndDestroy();
				});
			}
			else
			{
				if (!string.IsNullOrEmpty(caption))
					btnOk.ButtonCaptionText = caption;
				btnOk.transform.localPosition = new Vector3(0, yp, -1);
			}
			//closing button
			Vector3 posBtn = new Vector3(size.x / 2 - padding * 4 / 5, -padding * 4 / 5, -1);
			btnClose = ButtonS_UI.CreateButtonS(panel.transform, posBtn, ButtonTypes.Close,
				new Vector2(padding * 4, padding * 4), ButtonColors.Red, string.Empty, 0, 45);
			btnClose.SubscribeOnButtonClick((int n) =>
			{
				if (callbackCancel != null)
					callbackCancel();
				else HideAndDestroy();
			});
			// Covers every Mode value, so each layout gets the second button, which makes the
			// panel taller by one button height plus half a padding.
			if (_mode == Mode.LogIn || _mode == Mode.Name || _mode == Mode.AnonymName || _mode == Mode.SignIn)
			{
				float moveDown = sizeBtn.y + padding / 2;
				yp -= moveDown;
				panel.Size = new Vector2(panel.Size.x, panel.Size.y + moveDown);
				if (btnOk2 == null)
				{
					btnOk2 = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(0, yp, -1),
						CyvibexController.ButtonTypes.NoIcon, sizeBtn,
						CyvibexController.ButtonColors.Yellow, caption2, 0, 45);
					btnOk2.name = "RegisterButton";
					btnOk2.gameObject.transform.localScale = CyvibexController.nearZeroVector;
					btnOk2.gameObject.SetActive(false);
				}
				else
				{
					btnOk2.ButtonCaptionText = caption2;
					btnOk2.transform.localPosition = new Vector3(0, yp, -1);
				}
				btnOk2.SubscribeOnButtonClick((int n) =>
				{
					// The current mode is passed along so the handler can choose which mode to
					// switch to.
					if (callbackOk2 != null)
						callbackOk2(_mode);
				});
			}
			if (overlay == null)
				overlay = TaskUtils.OverlayFadeIn(this.transform.parent, lpos.z + 1, .45f, .4f);
			// Reveal order: the panel slides in over 0.5 s, then OK turns on with a sound and
			// scales up from near zero with OutBack. After that, the second button scales to 0.8
			// over 0.4 s.
			panel.transform.DOLocalMove(_shownPos, 0.5f).
				OnComplete(() => //show
				{
					btnOk.gameObject.SetActive(true);
					soundControl.PlayNewAudioOnce(soundControl.dragSound);
					btnOk.gameObject.transform.DOScale(Vector3.one, .5f).SetEase(Ease.OutBack).
					OnComplete(() =>
					{
						if (btnOk2 != null)
						{
							btnOk2.gameObject.SetActive(true);
							btnOk2.gameObject.transform.DOScale(.8f * Vector3.one, .4f).SetEase(Ease.OutBack);
						}
					});
				});
			return this;
		}
		/// <summary>
		/// Switching to the same mode does nothing. Otherwise all callbacks are cleared, so callers
		/// must subscribe again. The old mode's password notes and inputs are destroyed and nulled,
		/// so CreateObj rebuilds only what the new mode needs.
		/// </summary>
		public void SetDialogMode(Mode mode)
		{
			Debug.Log("SetDialogMode: from " + _mode.ToString() + " to " + mode.ToString());
			if (_mode != mode)
			{
				UnSubscribeToButtonClick();
				switch (_mode)
				{
					case Mode.LogIn:
						if (passNoteObj.gameObj != null)
							Destroy(passNoteObj.gameObj);
						if (passInput.gameObject != null)
							Destroy(passInput.gameObject);
						passNoteObj = null;
						passInput = null;
						break;
					case Mode.SignIn:
						if (passNoteObj.gameObj != null)
							Destroy(passNoteObj.gameObj);
						if (passInput.gameObject != null)
							Destroy(passInput.gameObject);
						if (pass2NoteObj.gameObj != null)
							Destroy(pass2NoteObj.gameObj);
						if (pass2Input.gameObject != null)
							Destroy(pass2Input.gameObject);
						passNoteObj = null;
						passInput = null;
						pass2NoteObj = null;
						pass2Input = null;
						break;
#pragma warning disable RCS1046, RCS1163, RCS1036, RCS1037
					case Mode.Name:
						break;
					case Mode.AnonymName:
						break;
#pragma warning restore RCS1046, RCS1163, RCS1036, RCS1037
				}
				CreateObj(transform.parent, _shownPos, mode);
			}
		}
		/// <summary>
		/// When the keyboard opens and the bottom of OK lies below posY, the panel rises by the
		/// gap. For example, a button centred at y=100 with height 54 has its bottom at 73; if posY
		/// is 200, the panel moves to the baseline +127. On close it returns to the baseline.
		/// </summary>
		private void OnKeybStatus(float posY, bool isClose)
		{
			if (isClose)
			{
				panel.transform.DOLocalMoveY(_defInputPosY, 0.3f);
			}
			else
			{
				float posYbtn = btnOk.transform.position.y;
				if (btnOk.transform.position.y - btnOk.Size.y / 2 < posY)
				{
					float diff = posY - (posYbtn - btnOk.Size.y / 2);
					panel.transform.DOLocalMoveY(_defInputPosY + Mathf.Abs(diff), 0.3f);
				}
			}
		}
		/// <summary>
		/// Each Subscribe method replaces any earlier handler instead of adding to it.
		/// </summary>
		public virtual void SubscribeToOkButtonClick(System.Action<string, string> action)
		{
			callbackOk = action;
		}
		public virtual void SubscribeToOk2ButtonClick(System.Action<Mode> action)
		{
			callbackOk2 = action;
		}
		public virtual void SubscribeToCancelButtonClick(System.Action action)
		{
			callbackCancel = action;
		}
		public void UnSubscribeToButtonClick()
		{
			callbackCancel = null;
			callbackOk2 = null;
			callbackOk = null;
		}
		/// <summary>
		/// The overlay fades over 90% of the duration, so it finishes before the panel is off
		/// screen. DestroyInstance then runs when the slide completes.
		/// </summary>
		public void HideAndDestroy(float dur = .3f)
		{
			TaskUtils.OverlayFadeOut(overlay, .9f * dur);
			panel.transform.DOLocalMove(_hiddenPos, dur).OnComplete(() =>
			{
				DestroyInstance();
			});
		}
		/// <summary>
		/// Only the selected inputs get their per-frame text update.
		/// </summary>
		void Update()
		{
			if (loginInput != null && loginInput.IsSelected)
				loginInput.UpdateInputText();
			if (passInput != null && passInput.IsSelected)
				passInput.UpdateInputText();
			if (pass2Input != null && pass2Input.IsSelected)
				pass2Input.UpdateInputText();
		}
	}
}
