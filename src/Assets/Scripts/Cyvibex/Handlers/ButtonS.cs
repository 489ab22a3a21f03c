/*
 * Turns pointer events on a game object into button behaviour: a press scales the object up, plays
 * a sound, and records the time and pointer position. A release works out any swipe and restores
 * the scale. A completed click sorts the press into normal, long, very long or super long and
 * sends the object's name or id to subscribers. Callbacks are kept in delegates plus Hashtables
 * keyed by each delegate's Target, so a caller can unsubscribe by passing itself. The rest scale
 * is read lazily from localScale.y into ScaleDef, with -1000 meaning not read yet, and is shared
 * by the press, pause, reset and ping-pong code.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using static Cyvibex.Common.Settings;
using static Cyvibex.Utils.Extensions;
using DG.Tweening;


namespace Cyvibex.Handlers {
	/// <summary>
	/// Press state moves from OnMouseDownS (sets isWasDown, timeDown, startTapPos) to OnMouseUpS
	/// (swipe) and OnMouseUpAsButtonS (click kind and dispatch).
	/// </summary>
	public class ButtonS : CyvibexController  {
		private int id = -1;
		private bool isUp;
		private bool _enabled = true;
		private bool _enabledByTimer = true;
		private bool isPaused;
		public new Color defColor = Color.white;
		protected Transform _tr;

		/// <summary>
		/// -1000 means the rest scale has not been read yet; each method that needs it reads
		/// localScale.y first.
		/// </summary>
		private float scaleDef = -1000f;
		private float timeDown = -1f;
		private bool isWasDown;
		private bool enableInDeveloperMode = false;
		public bool pingpongStatusLast;
		protected CyvibexController.ButtonTypes _currentType = ButtonTypes.NoIcon;
		protected Transform _trIcon;
		protected Sequence animSequence;
		private float _onCLickScaleValue = 1.2f;
		private string parentNameLast = "";
		private Vector3 swipeValue = Vector3.zero;
		private readonly float clickdelay = 0.5f;
		public bool isLongPress = false;
		public bool isVeryLongPress = false;
		public bool isSuperLongPress = false;
		private bool isDoubleClick = false;
		public bool muteClickSound =false;
		private bool isDown = false;
		private float btnDisableStartTime = 0;
		private static float swipeTreshold = 400f;
		private bool isScaleOnClick =false;
		private float startDownTime = 0;
		private int tapDownCount;
		private Vector3 startTapPos;
		/// <summary>
		/// Shared by every ButtonS; while true, clicks are swallowed and a warning is logged if it
		/// stays true for 3 seconds or more.
		/// </summary>
		public static bool allButtonsDisabled = false;
		private Vector2 transformDragShift;
		private Vector2 transformStartPos;

		protected Tweener doScaleTw;
		protected Tweener doJumpTw;
		private Tweener pingpongTw;
		private SunSprite hl;


		private Action<string> OnClick;
		private Action<string, CyvibexController.ButtonTypes> OnClickType;
		private Action<int> OnClickId;
		/// <summary>
		/// The six Hashtables map a delegate's Target to the first delegate that target subscribed,
		/// so unsubscribing by object removes that delegate.
		/// </summary>
		private Hashtable OnClikOjs;
		private Hashtable OnClikIdOjs;
		private Hashtable OnClikTypeOjs;
		private Action<string> OnLongClick;
		private Hashtable OnLongClikOjs;
		private Action<Vector2> OnSwipe;
		private Hashtable OnSwipeOjs;
		private Action<string> OnDown;
		private Hashtable OnDownOjs;
		/// <summary>
		/// Read-and-clear: true once after a double tap, then false until the next double tap.
		/// </summary>
		public bool IsDoubleClick {
			get {
				var val = isDoubleClick;
				isDoubleClick = false;
				return val;
			}
		}

		private void Awake() {
			_tr = this.gameObject.transform;

			if (animSequence == null) {
				animSequence = DOTween.Sequence();
			}

		}

		private void Start() {

		}
		public int Id {
			set {
				this.id = value;
			}
			get {
				return this.id;
			}
		}

		public bool isVisible {
			set {
				this._enabled = value;
				var box = this.gameObject.GetComponent<BoxCollider>();
				if (box != null) { box.enabled = value; }

				var renders = this.GetComponentsInChildren<Renderer>();
				for (int i = 0; i < renders.Length; i++) {
					renders[i].enabled = value;
					if (renders[i].transform.childCount > 0) {
						Renderer[] rendersCh = this.GetComponentsInChildren<Renderer>();
						for (int i2 = 0; i2 < rendersCh.Length; i2++) {
							renders[i].enabled = value;
						}
					}
				}
			}
			get {
				return this._enabled;
			}
		}

		public bool Enabled {
			set {
				// Only a switch from enabled to disabled snaps the scale back, so a button
				// disabled mid-press does not stay enlarged.
				if (_enabled && !value) { ResetScale(); }
				_enabled = _enabledByTimer = value;
			}
			get {
				// In developer mode, a button flagged enabledInDeveloperMode reports enabled even
				// when both flags are false.
				if (enabledInDeveloperMode && DeveloperMode) {
					return true;
				}

				return _enabled && _enabledByTimer;
			}
		}

		public bool enabledInDeveloperMode {
			set {
				enableInDeveloperMode = value;
			}
			get {
				return enableInDeveloperMode;
			}
		}

		/// <summary>
		/// Read-and-clear: each press sets it once and OnMouseUpS also clears it.
		/// </summary>
		public bool IsDownCheckOnce {
			get {
				var val = isDown;
				isDown = false;
				return val;
			}
		}
		public bool IsUpCheckOnce {
			get {
				var val = isUp;
				isUp = false;
				return val;
			}
		}

		public bool IsPaused {
			set {
				this.isPaused = value;

				// Pausing finishes any scale tween and tweens back to the rest scale. Clearing
				// isWasDown keeps a release after the pause from counting as an up.
				if (value) {
					if (this._tr != null) {
						if (doScaleTw != null) {
							doScaleTw.Complete();
							doScaleTw = null;
						}
						if (ScaleDef == -1000)
							ScaleDef = this._tr.localScale.y;
						doScaleTw = _tr.DOScale(ScaleDef, 0.05f);
					}
					isWasDown = false;
				}
				else {
					if (ScaleDef != -1000) {
						doScaleTw = _tr.DOScale(ScaleDef, 0.05f);
					}
				}
			}
			get {
				return this.isPaused;
			}
		}

		public float ScaleDef {
			set {
				this.scaleDef = value;
			}
			get {
				return this.scaleDef;
			}
		}

		/// <summary>
		/// Runs the click logic: it checks the blocking flags, marks the up, classifies the press
		/// length, then calls the long-click callback and the first click callback that is set.
		/// </summary>
		protected override void OnMouseUpAsButtonS() {
			if (allButtonsDisabled) {
				var timeNow = Time.realtimeSinceStartup;
				var timeDelta = timeNow - btnDisableStartTime;
				// The first blocked click stores the time; a blocked click 3 or more seconds later
				// logs once and clears it, so the next blocked click starts a new count.
				if (btnDisableStartTime > 0 && timeDelta >= 3) {
					Dbg.LogWarning("ButtonS Error: allButtonsDisabled = true !!! even after 3 seconds ");
					btnDisableStartTime = 0; return;
				}
				if (btnDisableStartTime == 0)
					btnDisableStartTime = Time.realtimeSinceStartup;
				return;
			}

			btnDisableStartTime = 0;


			if (!Enabled || isPaused || mainScript != null && mainScript.IsLoadingIndicatorActive()) {
				return;
			}

			// A release counts as an up only after a press this button took and only if the button
			// itself has not moved far, for example a button in a list that scrolled during the
			// press.
			if (isWasDown && !didMoveTooFarFromDownPosition()) {
				isUp = true;
			}
			// Example: pressed at Time.time 10 and released at 14, a 4 second press, which is over
			// 1.3 and 3 but not 9, so it is long and very long but not super long. timeDown is
			// reset only on a long press.
			if (timeDown > 0 && Time.time - timeDown > 1.3f) {
				isLongPress = true;
				isVeryLongPress = (Time.time - timeDown > 3);
				if (isVeryLongPress) {
					isSuperLongPress = (Time.time - timeDown > 9);
				}
				timeDown = -1;
			}

			if (_trIcon)
				_trIcon.DOComplete();

			if (isLongPress || isVeryLongPress) {
				if (OnLongClick != null) {
					OnLongClick(this.gameObject.name);
				}
			}
			// Only one click form fires: the string callback wins over the type callback, which
			// wins over the id callback. A long press fires OnLongClick and then this as well.
			if (OnClick != null) {
				OnClick(this.gameObject.name);
			}
			else if (OnClickType != null) {
				OnClickType(this.gameObject.name, this._currentType);
			}
			else if (OnClickId != null) {
				OnClickId(this.id);
			}

		}

		public bool SetNotScaleOnClick {
			set { isScaleOnClick = value; }
		}

		public float OnClickScaleValue {
			set {
				// Clamped to 1..1.2, so 1.5 becomes 1.2 and 0.8 becomes 1.
				_onCLickScaleValue = Mathf.Clamp(value, 1, 1.2f);
			}
		}

		/// <summary>
		/// Counts taps on buttons under the same parent within clickdelay (0.5 s) of the first tap,
		/// with the last swipe under the threshold. At 5 taps it logs the button's path and state
		/// flags, then restarts the count.
		/// </summary>
		private void CheckingFrequentClicks() {
			var locPN = transform.parent.name;
			if (locPN == parentNameLast && Time.realtimeSinceStartup - startDownTime <= clickdelay
				&& swipeValue.sqrMagnitude < swipeTreshold) {
				tapDownCount++;
			}
			else {
				tapDownCount = 1;
				startDownTime = Time.realtimeSinceStartup;
				parentNameLast = locPN;
			}
			if (tapDownCount >= 5) {
				string path = transform.name;
				Transform parentTR = transform.parent;
				// Builds a dotted path from up to seven ancestors, for example "Panel.Menu.Play".
				for (int i = 0; i < 7; i++) {
					if (parentTR != null) {
						path = parentTR.name + "." + path;
					}
					parentTR = parentTR.parent;
					if (parentTR == null) {
						break;
					}
				}

				Dbg.LogDevWarning(path + " flags status: IsEnabled=" + Enabled
					+ " isPaused=" + isPaused + " LoadingProgressActive=" + (mainScript != null && mainScript.IsLoadingIndicatorActive()),
					"More than 5 clicks within 1.5 sec.", "ButtonS");

				tapDownCount = 0;
				startDownTime = Time.time;
			}
		}

		/// <summary>
		/// The tap count is updated before the enabled check, so taps on a disabled button still
		/// count toward the warning.
		/// </summary>
		protected override void OnMouseDownS() {
			CheckingFrequentClicks();
			if (!Enabled || isPaused || mainScript != null && mainScript.IsLoadingIndicatorActive()) {
				return;
			}

			timeDown = Time.time;
			startTapPos = InputS.mousePosition;

			// With tapDownCount 2 and the first tap 0.3 s before, this is a double click. A third
			// tap, or more than 1 s since the first, clears it.
			if (tapDownCount > 1 && (timeDown - startDownTime < clickdelay) ) {
				isDoubleClick = true;
			}
			if (tapDownCount > 2 || (timeDown - startDownTime> 1)) {
				isDoubleClick = false;
			}

			if (doScaleTw != null) {
				doScaleTw.Complete();
				doScaleTw = null;
			}

			if (doJumpTw != null) {
				doJumpTw.Complete();
				doJumpTw = null;
			}

			if (ScaleDef == -1000 && _tr != null)
				ScaleDef = this._tr.localScale.y;

			// isScaleOnClick true keeps the multiplier at 1, so SetNotScaleOnClick = true turns
			// off the press enlargement.
			doScaleTw = _tr.DOScale(ScaleDef * (isScaleOnClick ? 1 : _onCLickScaleValue), 0.1f);
			isWasDown = true;
			isDown = true;
			if (soundControl && !muteClickSound) {
				soundControl.PlayNewAudioOnce(soundControl.buttonClickDown);
			}
			isLongPress = false;
			isVeryLongPress = false;
			isSuperLongPress = false;
			// Saves the button's world position so that didMoveTooFarFromDownPosition can compare
			// against it on click.
			transformStartPos.y = this.transform.position.y;
			transformStartPos.x = this.transform.position.x;
			if (OnDown != null) {
				OnDown(this.gameObject.name);
			}
		}

		/// <summary>
		/// Unlike the down and click paths, only Enabled is checked here, so a paused button still
		/// works out swipes and restores its scale.
		/// </summary>
		protected override void OnMouseUpS() {
			if (!Enabled) { return; }
			Vector3 endTapPos = InputS.mousePosition;

			swipeValue = endTapPos - startTapPos;
			// The threshold applies to the squared pointer movement: a move of (12,16) gives
			// 144+256 = 400, which is a swipe and resets the tap count.
			if (swipeValue.sqrMagnitude >= swipeTreshold) {
				tapDownCount = 0;
				if (OnSwipe != null) {
					OnSwipe(swipeValue);
				}
			}

			isDown = false;

			if (doScaleTw != null) {
				doScaleTw.Complete();
				doScaleTw = null;
			}

			if (ScaleDef == -1000)
				ScaleDef = this._tr.localScale.y;

			doScaleTw = _tr.DOScale(ScaleDef * 1, 0.1f);

			if (!isPaused && soundControl && !muteClickSound) {
				soundControl.PlayNewAudioOnce(soundControl.buttonClickUp);
			}
		}
		/// <summary>
		/// True when the object moved more than half of CyvibexController.padding on either axis
		/// since the press.
		/// </summary>
		private bool didMoveTooFarFromDownPosition() {
			return Mathf.Abs(transformStartPos.x - this.transform.position.x) > CyvibexController.padding / 2
				 || Mathf.Abs(transformStartPos.y - this.transform.position.y) > CyvibexController.padding / 2;
		}

		/// <summary>
		/// Starts a looping yoyo scale on the icon, or on the button if there is no icon. With
		/// strength 1 the peak is ScaleDef*1.225, and a count of 0 or less means 777777 loops.
		/// pingpongStatusLast blocks a second start until the tween is killed.
		/// </summary>
		public void DoPingPong(float strength = 1f, int count = -1, bool doIcon = true) {
            if (pingpongStatusLast) { return; }
			Transform trTmp = doIcon && _trIcon != null ? this._trIcon : this._tr;
			if (trTmp != null) {
				if (ScaleDef == -1000)
					ScaleDef = trTmp.localScale.y;
				if (pingpongTw == null) {
					trTmp.localScale = Vector3.one * ScaleDef;
					pingpongTw = trTmp.DOScale(ScaleDef * (1 + 0.25f * strength * 0.9f), 0.2f)
						.SetLoops((count > 0 ? count : 777777), LoopType.Yoyo)
						.OnKill(
						() => {
							if (trTmp != null) {
								trTmp.localScale = Vector3.one * ScaleDef;
							}
							pingpongStatusLast = false;
							return;
						});
					
					animSequence.Join(pingpongTw);

					pingpongStatusLast = true;
				}
			}
		}

		/// <summary>
		/// Killing the tween runs its OnKill callback, which resets the scale and the running flag;
		/// doIcon is not read.
		/// </summary>
		public void StopPingPong(bool doIcon = true) {
				if (pingpongTw != null) {
					pingpongTw.Kill(false);
					pingpongTw = null;
				}
		}

		/// <summary>
		/// Stops any ping-pong first, then bobs the button up 32*strength local units and back.
		/// With strength 1 each leg takes 0.3 s, and a count of 0 or less loops 777777 times.
		/// </summary>
		public void DoJump(float strength = 1f, int count = 0) {
			StopPingPong(true);

			var tr = this._tr;
			var startYPos = tr.localPosition.y;
			doJumpTw = _tr.DOLocalMoveY(startYPos + 32 * strength, 0.25f + strength / 20, false).SetLoops((count > 0 ? count : 777777), LoopType.Yoyo).OnComplete(
				() => {
					// After the last loop this moves the button back to its starting Y, and the
					// tween is kept in doScaleTw.
					doScaleTw = tr.DOLocalMoveY(startYPos, 0.25f + strength / 20, false);
					return;
				}
			);
		}

		/// <summary>
		/// Completes the jump tween if one exists; otherwise it completes every tween on the
		/// transform.
		/// </summary>
		public void StopJump() {
			if (doJumpTw != null) {
				doJumpTw.Complete();
				doJumpTw = null;
			}
			else {
				_tr.DOComplete(true);
			}
		}

		/// <summary>
		/// True creates the highlight sprite once as a child, slightly behind on z, pulsing to
		/// scale 2.2 after delayBeforeHighlightNaviButton. False destroys it. The sprite, or null,
		/// is returned.
		/// </summary>
		public SunSprite Highlight(bool highlight) {
			if (highlight) {
				var dstdef = new Vector2(60f, 60f);
				if (hl == null) {
						hl = SunSprite.CreateSpriteFromTexture("highlight", this.transform, dstdef, "textures/stroke_128x128");
						hl.transform.localPosition = new Vector3(0, 0, 0.2f);
						hl.Color = ColorUtils.cyvibexColors[CyvibexColors.NaviButtonHighlight];

					hl.transform.DOScale(2.2f, 0.7f).SetDelay(delayBeforeHighlightNaviButton).SetLoops(777777, LoopType.Yoyo);
				}
			}
			else if (hl != null) { GameObject.Destroy(hl.gameObject); hl = null; }

			return hl;
		}

		/// <summary>
		/// Kills the current scale tween without completing it, then sets the button to the uniform
		/// rest scale and the icon to scale 1.
		/// </summary>
		public void ResetScale() {
			if (ScaleDef == -1000)
				ScaleDef = this._tr.localScale.y;
			if (doScaleTw != null) {
				doScaleTw.Kill(false);
				doScaleTw = null;
			}
			if (_tr != null) {
				_tr.localScale = Vector3.one * ScaleDef;

			}	


			if (_trIcon != null) {
				_trIcon.localScale = Vector3.one;
			}
		}

		public void DoCompleteFrontAnim() {
			if (_trIcon != null) {
				_trIcon.DOComplete();
			}
		}

		/// <summary>
		/// A null delegate is ignored. A second delegate from the same Target is added to OnClick
		/// but not recorded, so unsubscribing by that object removes only the first one.
		/// </summary>
		public void SubscribeOnButtonClick(Action<string> onClickAct) {
			if (onClickAct == null) { return; }
			if (OnClikOjs == null) { OnClikOjs = new Hashtable(); }
			if (!OnClikOjs.ContainsKey(onClickAct.Target)) {
				OnClikOjs.Add(onClickAct.Target, onClickAct);
			}
			OnClick += onClickAct;
		}

		public void SubscribeOnButtonClick(Action<int> onClickAct) {
			if (onClickAct == null) { return; }
			if (OnClikIdOjs == null) { OnClikIdOjs = new Hashtable(); }
			if (!OnClikIdOjs.ContainsKey(onClickAct.Target)) {
				OnClikIdOjs.Add(onClickAct.Target, onClickAct);
			}
			OnClickId += onClickAct;
		}

		public void SubscribeOnButtonClick(Action<string, CyvibexController.ButtonTypes> onClickAct) {
			if (onClickAct == null) { return; }
			if (OnClikTypeOjs == null) { OnClikTypeOjs = new Hashtable(); }
			if (!OnClikTypeOjs.ContainsKey(onClickAct.Target)) {
				OnClikTypeOjs.Add(onClickAct.Target, onClickAct);
			}
			OnClickType += onClickAct;
		}

		public void SubscribeOnButtonLongClick(Action<string> onClickAct) {
			if (onClickAct == null) { return; }
			if (OnLongClikOjs == null) { OnLongClikOjs = new Hashtable(); }
			if (!OnLongClikOjs.ContainsKey(onClickAct.Target)) {
				OnLongClikOjs.Add(onClickAct.Target, onClickAct);
			}
			OnLongClick += onClickAct;
		}

		public void SubscribeOnSwipe(Action<Vector2> onSwipeAct) {
			if (onSwipeAct == null) { return; }
			if (OnSwipeOjs == null) { OnSwipeOjs = new Hashtable(); }
			if (!OnSwipeOjs.ContainsKey(onSwipeAct.Target)) {
				OnSwipeOjs.Add(onSwipeAct.Target, onSwipeAct);
			}
			OnSwipe += onSwipeAct;
		}

		public void SubscribeOnDown(Action<string> onDownAct) {
			if (onDownAct == null) { return; }
			if (OnDownOjs == null) { OnDownOjs = new Hashtable(); }
			if (!OnDownOjs.ContainsKey(onDownAct.Target)) {
				OnDownOjs.Add(onDownAct.Target, onDownAct);
			}
			OnDown += onDownAct;
		}

		/// <summary>
		/// type picks which list is searched: string for name callbacks, int for id callbacks,
		/// ButtonTypes for type callbacks. Any other type does nothing.
		/// </summary>
		public void UnSubscribeOnButtonClick(object targClass, Type type) {
			if (targClass == null) { return; }
			if (type == typeof(string)) {
				if (OnClick != null && OnClikOjs != null && OnClikOjs.ContainsKey(targClass)) {
					OnClick -= (Action<string>)OnClikOjs[targClass];
					OnClikOjs.Remove(targClass);
				}
			} else if (type == typeof(int)) {
				if (OnClickId != null && OnClikIdOjs != null && OnClikIdOjs.ContainsKey(targClass)) {
					OnClickId -= (Action<int>)OnClikIdOjs[targClass];
					OnClikIdOjs.Remove(targClass);
				}
			} else if (type == typeof(ButtonTypes)) {
				if (OnClickType != null && OnClikTypeOjs != null && OnClikTypeOjs.ContainsKey(targClass)) {
					OnClickType -= (Action<string, CyvibexController.ButtonTypes>)OnClikTypeOjs[targClass];
					OnClikTypeOjs.Remove(targClass);
				}
			}
		}

		public void UnSubscribeOnButtonLongClick(object targClass) {
			if (targClass == null) { return; }
			if (OnLongClick != null && OnLongClikOjs != null && OnLongClikOjs.ContainsKey(targClass)) {
				OnLongClick -= (Action<string>)OnLongClikOjs[targClass];
				OnLongClikOjs.Remove(targClass);
			}
		}

		public void UnSubscribeOnSwipe(object targClass) {
			if (targClass == null) { return; }
			if (OnSwipe != null && OnSwipeOjs != null && OnSwipeOjs.ContainsKey(targClass)) {
				OnSwipe -= (Action<Vector2>)OnSwipeOjs[targClass];
				OnSwipeOjs.Remove(targClass);
			}
		}

		/// <summary>
		/// Removes the down callback recorded for this object; nothing happens if none was
		/// recorded.
		/// </summary>
		public void UnSubscribeOnDown(object targClass) {
			if (OnDown != null && OnDownOjs != null && OnDownOjs.ContainsKey(targClass)) {
				OnDown -= (Action<string>)OnDownOjs[targClass];
				OnDownOjs.Remove(targClass);
			}
		}
	}
}
