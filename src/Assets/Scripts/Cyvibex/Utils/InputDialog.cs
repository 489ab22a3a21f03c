/*
 * Builds and runs one input dialog at a time: Instance creates the object on first use, and
 * CreateObj lays out the panel off the left edge with title, input field and buttons, fades in a
 * shared overlay and slides the panel in. OK, Cancel and the close button each run their single
 * callback, then HideAndDestroy slides the panel out, fades the overlay and destroys the object;
 * OnDestroy clears the static instance and the overlay. Update passes typing to the field while it
 * is selected.
 */
using UnityEngine;
using DG.Tweening;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Utils
{
	/// <summary>
	/// Dialog with a caption, a multiline text input and an OK (and optional Cancel) button, slid in over an overlay.
	/// One at a time (isInstance); ReportDialog is the one the scenes open.
	/// </summary>
	public class InputDialog : CyvibexController
	{
		protected static InputDialog _instance;
		/// <summary>
		/// Static, so one overlay serves whichever dialog is open; CreateObj makes it only if none
		/// exists.
		/// </summary>
		static SunSprite overlay;
		protected SunSprite panel;
		protected SunInputText input;
		protected ISunText titleObj;
		protected ButtonS_UI btnOk, btnCancel, btnClose;
		readonly int inputFontSize = 30;
		Vector3 _shownPos;
		Vector3 _hiddenPos;
		/// <summary>
		/// Set once hiding starts, so a second tap cannot start another slide-out; CreateObj clears
		/// it.
		/// </summary>
		bool isHiding;
		protected System.Action callbackOk;
		System.Action callbackCancel;

		/// <summary>
		/// Unity's null check also counts a destroyed object as missing.
		/// </summary>
		public static bool isInstance { get { return (_instance != null) && (_instance.gameObject != null); } }
		public static InputDialog Instance
		{
			get { if (_instance == null) { GameObject go = new GameObject("InputDialog"); _instance = go.AddComponent<InputDialog>(); } return _instance; }
		}
		public static void DestroyInstance()
		{
			if (_instance != null)
			{
				// Destroy takes effect at the end of the frame, so the reference is cleared at
				// once.
				Destroy(_instance.gameObject);
				_instance = null;
			}
			DestroyOverlay();
		}
		private static void DestroyOverlay()
		{
			if (overlay != null)
				Destroy(overlay.gameObject);
			overlay = null;
		}
		protected virtual void OnDestroy()
		{
			// Only the current instance clears the static, so destroying an older dialog does not
			// drop a newer one.
			if (_instance == this)
				_instance = null;
			DestroyOverlay();
		}

		public string Text { get { return input != null ? input.Text : string.Empty; } set { if (input != null) input.Text = value ?? string.Empty; } }
		public string InputDummyText { set { if (input != null) input.DummyText = value; } }

		public InputDialog CreateObj(Transform parentTrf, Vector2 size, Vector3 lpos, string caption, string okText, string cancelText)
		{
			isHiding = false;
			_shownPos = lpos;
			transform.SetParent(parentTrf == null ? objectsTrf : parentTrf);
			transform.localPosition = Vector3.zero;
			if (panel != null)
				Destroy(panel.gameObject);
			panel = SunSprite.CreateSpriteFromCollection("panel", transform, size, "ButtonIconCollection",
				"panelBorder", false, false, .5f, 1, TaskUtils.Anchor.UpperCenter);
			// The panel is anchored at its upper centre, so raising it by half its height centres
			// it on lpos: with height 600 and lpos.y 0 it spans 300 to -300.
			_shownPos.y = lpos.y + size.y / 2;
			_hiddenPos = _shownPos;
			// Fully off the left edge: screen width 1080, panel width 800 and padding 20 give x =
			// -540 - 400 - 20 = -960, so the right edge is at -560.
			_hiddenPos.x = -ScreenWidth / 2 - size.x / 2 - padding;
			panel.transform.localPosition = _hiddenPos;

			// padd is the running depth below the panel's top: two paddings, then the title
			// centred at half its height, then the rest of the title and one padding.
			float padd = 2 * padding;
			titleObj = UTextCreate.CreateUiTextGO(gameObject, "Title");
			titleObj.transf.SetParent(panel.transform);
			titleObj.TextContainerSize = new Vector2(size.x * .85f, 80);
			titleObj.FontSize(40, 15);
			titleObj.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
			titleObj.text = caption;
			padd += titleObj.preferredHeight / 2;
			titleObj.transf.localPosition = new Vector3(0, -padd, -1);
			padd += titleObj.preferredHeight / 2 + padding;

			Vector2 sizeBtn = new Vector2(Mathf.Min(0.4f * size.x, 250), 54f);
			// The input fills what remains after the title, the button row and four paddings.
			float inputHeight = size.y - padd - sizeBtn.y - 4 * padding;
			input = SunInputText.CreateNewObj("Input", panel.transform, new Vector2(size.x - 2.1f * padding, inputHeight),
				new Vector3(0, -padd, -padding * 0.3f), TextAnchor.UpperLeft, false, inputFontSize,
				SunInputText.Flag.Multiline | SunInputText.Flag.OutsideTap);
			input.SetCursorIdlePos(Vector3.zero);
			input.SetColorScheme(ColorUtils.cyvibexColors[CyvibexColors.TextDefault], ColorUtils.cyvibexColors[CyvibexColors.WhiteTransp],
				ColorUtils.cyvibexColors[CyvibexColors.White] * new Vector4(1, 1, 1, 0.8f));
			input.selectEffect = true;

			float yp = -size.y + sizeBtn.y / 2 + 2 * padding;
			bool withCancel = !string.IsNullOrEmpty(cancelText);
			// With a Cancel button, OK sits a quarter width right of centre and Cancel a quarter
			// width left; otherwise OK is centred.
			float xOk = withCancel ? size.x / 4 : 0;
			btnOk = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(xOk, yp, -1), ButtonTypes.NoIcon, sizeBtn,
				ButtonColors.Blue, okText, 0, 45);
			btnOk.name = "ButtonOk";
			btnOk.SubscribeOnButtonClick((int n) => OnOk());
			if (withCancel)
			{
				btnCancel = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(-xOk, yp, -1), ButtonTypes.NoIcon, sizeBtn,
					ButtonColors.Red, cancelText, 0, 45);
				btnCancel.name = "ButtonCancel";
				btnCancel.SubscribeOnButtonClick((int n) => OnCancel());
			}
			// The close button sits at the top-right corner and acts as Cancel.
			btnClose = ButtonS_UI.CreateButtonS(panel.transform, new Vector3(size.x / 2 - padding * 4 / 5, -padding * 4 / 5, -1),
				ButtonTypes.Close, new Vector2(padding * 4, padding * 4), ButtonColors.Red, string.Empty, 0, 45);
			btnClose.SubscribeOnButtonClick((int n) => OnCancel());

			if (overlay == null)
				overlay = TaskUtils.OverlayFadeIn(transform.parent, lpos.z + 1, .45f, .4f);
			panel.transform.DOLocalMove(_shownPos, 0.5f).OnComplete(() => soundControl.PlayNewAudioOnce(soundControl.dragSound));
			return this;
		}

		protected virtual void OnOk()
		{
			if (callbackOk != null)
				callbackOk();
			HideAndDestroy();
		}

		void OnCancel()
		{
			if (callbackCancel != null)
				callbackCancel();
			HideAndDestroy();
		}

		public void SubscribeToOkButtonClick(System.Action action)
		{
			// Assignment keeps only the last callback given.
			callbackOk = action;
		}
		public void SubscribeToCancelButtonClick(System.Action action)
		{
			callbackCancel = action;
		}

		public void HideAndDestroy(float dur = .3f)
		{
			if (isHiding)
				return;
			isHiding = true;
			if (input != null)
				input.CloseKeyb();
			// The overlay fades over 90% of the slide time, so it is gone before the panel
			// finishes.
			TaskUtils.OverlayFadeOut(overlay, .9f * dur);
			if (panel == null)
			{
				Destroy(gameObject);
				return;
			}
			panel.transform.DOLocalMove(_hiddenPos, dur).OnComplete(() => Destroy(gameObject));
		}

		void Update()
		{
			if (input != null && input.IsSelected)
				input.UpdateInputText();
		}
	}
}
