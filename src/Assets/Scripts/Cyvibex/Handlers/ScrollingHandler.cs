/*
 * Moves a transform along one axis in response to the mouse wheel or the first touch, with
 * inertia, smoothing, spring-back at the content edges and optional snapping to evenly spaced
 * positions. InitScroll and UpdateScroll set the target and its geometry first. The owner then
 * calls ScrollController every frame. It reads input, integrates scrollVelocity, blends the new
 * displacement with the previous two, writes localPosition, fires the edge callbacks and pauses
 * child ButtonS components while scrolling. GlueToDiscreetPosition runs only while no touch is
 * active and adds its bounds or step correction to that frame's delta. AnimToPos moves the
 * transform by a delayed DOTween tween inside a coroutine, and a real drag cancels that animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using Cyvibex;
using Cyvibex.Common;
using UnityEngine;

namespace Cyvibex.Handlers
{
	public class ScrollingHandler : MonoBehaviour
	{
		private float viewHeight;                        // interface hight
		private float viewTopPosition;
		private float viewWidth = 0;                     // interface width
		private float viewRightPosition = 0;

		private float contentOverflowY = 0;              // hight of the part that goes beyond the visible screen area
		// scripted calculation is used for the top and bottom limitation of scrolling
		private float _contentHeight;

		private float contentOverflowX = 0;              // width of the part that goes beyond the visible screen area
		// scripted calculation is used for the top and bottom limitation of scrolling
		private float _contentWidth;

		private float scrollDeltasAbs;                   // accumulates absolute values ​​of position changes with the mouse/touch dragging
		private float scrollVelocity = 0;                // current speed for inertial scrolling

		private bool isScrollArea = false;               // true if the mouse/touch is in the interface area
		public bool doCheckIsScrollArea = true;

		private bool isSpringing = false;

		private float wheelScrollSensitivity = 500.0f;   // scroll wheel sensitivity
		private Transform _transform;                    //reference to the object and position for the scroll object
		private Vector3 scrollPosition;

		private bool _Horizontal;
		private float noTouchTime = 0;  // time from the last touch of the scrolling region
		private float _contentAreaY_top = 0;             // posible scroll positions
		private float _contentAreaX_right = 0;           // posible scroll positions
		private float _contentAreaY_bottom = 0;          // posible scroll positions
		private float _contentAreaX_left = 0;            // posible scroll positions

		private float _FirstCenterOffset;
		private float _StepOffset;                       // change step
		private float lastPos;
		/// <summary>
		/// Number of consecutive near-still frames that GlueToDiscreetPosition waits for before
		/// correcting. The wheel sets it to 3, and a drag that passes the 7-unit threshold sets it
		/// to 0.
		/// </summary>
		private long stationaryCountForEdgeSpring;
		private long stationaryCount;
		public bool didScrolling;
		public int lastDirection;
		private Vector2 pastTouchPosition;               // last touch position
		private Touch pastTouch;                        // last touch

		private float prevDragDelta;
		private float prevDelta1;
		private float prevDelta2;
		private int stationaryInARow;
		private int minorMovedSinceStationary;
		private int movedSinceBegan;

		/// <summary>
		/// True while an AnimToPos coroutine is alive, or while the last glue step changed the
		/// predicted position.
		/// </summary>
		public bool isAnimating
		{
			get
			{
				return animToPosCo != null || isSpringing;
			}
		}

		/// <summary>
		/// Each Subscribe method replaces the stored callback instead of adding to it. The edges
		/// callback gets false at the bottom and true at the top.
		/// </summary>
		public void SubscribeOnScrollToBottom(Action callback)
		{
			OnScrollToBottom = callback;
		}
		public void SubscribeOnScrollToTop(Action callback)
		{
			OnScrollToTop = callback;
		}
		public void SubscribeOnScrollToEdges(Action<bool> callback)
		{
			OnScrollToEdges = callback;
		}

		/// <summary>
		/// Wheel and touch input are only applied while isEnable is true, and these mouse events
		/// switch it on and off.
		/// </summary>
		private void OnMouseOver()
		{
			isEnable = true;
		}

		private void OnMouseExit()
		{
			isEnable = false;
		}

		public bool isEnable;

		private Transform _parentTrf;

		private Action OnScrollToBottom;
		private bool onScrollToBottomFired;
		private Action OnScrollToTop;
		private bool onScrollToTopFired;
		private Action<bool> OnScrollToEdges;
		private bool onScrollToEdgesFired;

		/// <summary>
		/// Falls back to this component's own transform. The parent is kept so that touch points
		/// can be converted into the space the content's localPosition uses.
		/// </summary>
		public void InitScroll(bool isHorizontal = false, Transform scrollTransform = null)
		{
			_Horizontal = isHorizontal;
			_transform = scrollTransform;

			if (_transform == null)
			{
				_transform = transform;
			}

			_parentTrf = _transform.parent;
		}

		public Vector2 ContentSize
		{
			get
			{
				return new Vector2(_contentWidth, _contentHeight);
			}

			set
			{
				// Resizes the content while keeping the view geometry and step settings already
				// stored.
				UpdateScroll(value.y, value.x, viewTopPosition, viewHeight, viewRightPosition, viewWidth, _FirstCenterOffset, _StepOffset);
			}
		}

		/// <summary>
		/// Converts a view centre into its top and right edges. For example, a centre y of 0 with a
		/// height of 800 gives viewTopPosition 400.
		/// </summary>
		public void UpdateScroll(Vector2 contentSize, Vector2 viewSize, Vector2 viewPos, float FirstCenterOffset = 0.0f, float StepOffset = 0.0f)
		{
			UpdateScroll(contentSize.y, contentSize.x, viewPos.y + viewSize.y / 2.0f, viewSize.y, viewPos.x + viewSize.x / 2.0f, viewSize.x, FirstCenterOffset, StepOffset);
		}

		private bool isPreventScrollWhileAnimating;
		private Coroutine animToPosCo;
		/// <summary>
		/// Stores the geometry and derives the scroll limits. A zero view size falls back to the
		/// screen size, and a zero content size falls back to the view size. For example, content
		/// 1500, view 1000 and top 400 give an overflow of 500, a top limit of 400 and a bottom
		/// limit of 900.
		/// </summary>
		public void UpdateScroll(float ContentHeight, float ContentWidth, float ViewTopPosition, float ViewHeight, float ViewRightPosition, float ViewWidth, float FirstCenterOffset = 0.0f, float StepOffset = 0.0f)
		{
			_contentHeight = ContentHeight;
			_contentWidth = ContentWidth;
			viewTopPosition = ViewTopPosition;
			viewHeight = ViewHeight;
			viewRightPosition = ViewRightPosition;
			viewWidth = ViewWidth;

			_FirstCenterOffset = FirstCenterOffset;
			_StepOffset = StepOffset;

			if (viewHeight == 0.0f)
				viewHeight = CyvibexController.ScreenHeight;

			if (viewWidth == 0.0f)
			{
				viewWidth = CyvibexController.ScreenWidth;
				viewRightPosition = viewWidth / 2.0f;
			}

			if (_contentHeight == 0.0f)
				_contentHeight = viewHeight;

			if (_contentWidth == 0.0f)
				_contentWidth = viewWidth;

			contentOverflowY = _contentHeight - viewHeight;
			contentOverflowX = _contentWidth - viewWidth;

			if (contentOverflowY < 0)
				contentOverflowY = 0.0f;

			if (contentOverflowX < 0)
				contentOverflowX = 0.0f;

			_contentAreaY_top = viewTopPosition;
			// With right 500, view width 1000 and content width 2000, the right limit is 500 -
			// 1000 + 1000 = 500 and the left limit is 500 - 1000 = -500.
			_contentAreaX_right = viewRightPosition - viewWidth + _contentWidth / 2.0f;

			_contentAreaY_bottom = contentOverflowY + _contentAreaY_top;
			_contentAreaX_left = viewRightPosition - _contentWidth / 2.0f;

			didScrolling = false;
		}

		public float contentHeight
		{
			get { return _contentHeight; }
			set
			{
				// Recomputes the overflow and the bottom limit from the stored view height and top
				// limit, without clamping the overflow at zero.
				_contentHeight = value;
				contentOverflowY = _contentHeight - viewHeight;
				_contentAreaY_bottom = contentOverflowY + _contentAreaY_top;
			}
		}

		public float contentWidth
		{
			get { return _contentWidth; }
			set
			{
				_contentWidth = value;
				contentOverflowX = _contentWidth - viewWidth;
				_contentAreaX_right = viewRightPosition - viewWidth + _contentWidth / 2.0f;
				_contentAreaX_left = viewRightPosition - _contentWidth / 2.0f;
			}
		}

		/// <summary>
		/// Compares floats exactly, so the check only holds after the position was set to that
		/// limit directly.
		/// </summary>
		public bool IsScrollAtInitPosition()
		{
			return _Horizontal && scrollPosition.x == _contentAreaX_right
				|| (!_Horizontal && scrollPosition.y == _contentAreaY_top);
		}

		public float contentAreaY_top
		{
			get { return _contentAreaY_top; }
			set
			{
				// Moving the top limit shifts the bottom limit by the same amount, so the span
				// between them stays equal to the overflow.
				_contentAreaY_top = value;
				contentOverflowY = _contentHeight - viewHeight;
				_contentAreaY_bottom = contentOverflowY + _contentAreaY_top;
			}
		}

		public Vector2 Position
		{
			get { return scrollPosition; }
			set
			{
				// Jumps at once because the duration is 0, and only the active axis of the value
				// is used.
				AnimToPos(value, 0.0f);
			}
		}

		public void AnimBy(float value, float duration, bool isScrollPrevent = false, Ease ease = Ease.Linear, Action callback = null)
		{
			// A positive value moves toward the lower coordinate. For example, position 300 and
			// value 100 give a target of 200.
			float targetPosition = (_Horizontal ? scrollPosition.x : scrollPosition.y) - value;

			AnimToPos(targetPosition, duration, isScrollPrevent, ease, callback);
		}

		public void AnimToPos(float pos, float duration, bool isScrollPrevent = false, Ease ease = Ease.Linear, Action callback = null)
		{
			// The running coroutine and any tweens are cancelled first, so only one animation
			// drives the transform at a time.
			if (animToPosCo != null)
				StopCoroutine(animToPosCo);
			animToPosCo = null;

			_transform.DOKill();

			isPreventScrollWhileAnimating = isScrollPrevent;
			if (_transform == null)
				_transform = gameObject.transform;

			// The other axes keep their current localPosition, and only the scrolling axis is
			// replaced.
			scrollPosition = _transform.localPosition;

			if (_Horizontal)
				scrollPosition.x = pos;
			else
				scrollPosition.y = pos;

			if (duration > 0)
				animToPosCo = StartCoroutine(AnimToPosIe(scrollPosition, duration, ease, callback));
			else
				_transform.localPosition = scrollPosition;
		}

		public void AnimToPos(Vector2 pos, float duration, bool isScrollPrevent = false, Ease ease = Ease.Linear, Action callback = null)
		{
			AnimToPos(_Horizontal ? pos.x : pos.y, duration, isScrollPrevent, ease, callback);
		}

		private IEnumerator AnimToPosIe(Vector2 pos, float duration, Ease ease, Action callback)
		{
			// The tween starts after a 0.2 s pause. The coroutine then waits out the duration, so
			// isAnimating stays true for about 0.2 s plus the duration.
			yield return new WaitForSeconds(0.2f);
			// The callback runs from OnComplete, so it is skipped if the tween is killed first.
			_transform.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
			{
				if (callback != null)
					callback();
			});

			yield return new WaitForSeconds(duration);

			animToPosCo = null;
		}

		/// <summary>
		/// Places the content at once, at viewRightPosition horizontally or at the top limit
		/// vertically.
		/// </summary>
		public void SetStartPos()
		{
			if (_transform == null)
				_transform = gameObject.transform;

			scrollPosition = _transform.localPosition;

			if (_Horizontal)
				scrollPosition.x = viewRightPosition;
			else
				scrollPosition.y = _contentAreaY_top;

			_transform.localPosition = scrollPosition;
		}

		/// <summary>
		/// Works only for vertical scrolling when the content is more than about 3% taller than the
		/// view. It animates by up to 90% of the view height and then back to the start, ignoring
		/// input during both animations.
		/// </summary>
		public void DemonstrateScrolling()
		{
			if (viewHeight < 0.97f * contentHeight && !_Horizontal)
			{
				Vector2 startPos = Position;
				var scrollingShow = 0.9f * viewHeight;
				var contentBelow = contentHeight - startPos.y - viewHeight;
				// When less than 20% of the content lies below and the start is above 0, it shows
				// a move back, clamped at 0. Otherwise it moves forward, capped by the content
				// below. For example, view 1000, content 3000 and start 0 give 2000 below, so the
				// target is 900.
				var scrollTargetPos = new Vector2(0, (contentBelow < 0.2f * contentHeight && startPos.y > 0)
					? ((startPos.y - scrollingShow < 0) ? 0.0f : startPos.y - scrollingShow)
					: ((startPos.y + contentBelow < scrollingShow) ? contentBelow : scrollingShow));

				AnimToPos(scrollTargetPos, 0.24f, true, Ease.OutSine, () =>
				{
					AnimToPos(startPos, 0.18f, true, Ease.InSine);
				});
			}
		}

		private int stableFramesCnt;

		/// <summary>
		/// Must be called once per frame by its owner. It re-reads localPosition first, so tweens
		/// and outside moves are respected.
		/// </summary>
		public void ScrollController()
		{
			if (_transform == null)
				return;

			float deltaTime = Time.smoothDeltaTime;
			float delta = 0.0f; //displacement in this frame

			Vector3 lastScrollPosition = scrollPosition;

			scrollPosition = _transform.localPosition;

			// While a scroll-preventing animation runs, delta stays 0, but the smoothing below
			// still releases earlier deltas.
			if (isPreventScrollWhileAnimating && animToPosCo != null)
			{
				//gameobject animating programmatically	
			}
			else
			{
				var wheelDelta = Input.GetAxis("Mouse ScrollWheel");
				if (wheelDelta != 0 && isEnable)
				{
					// Moving the wheel up gives a negative delta. For example, an axis value of
					// 0.1 moves by -50.
					delta = -wheelDelta * wheelScrollSensitivity;
					didScrolling = true;
					stationaryCountForEdgeSpring = 3;
				}
				else if (Input.touchCount < 1)
				{
					// Inertia: velocity decays by 4.5% per frame while the per-frame step is above
					// 0.5, and stops below that. For example, velocity 1000 at 0.016 s gives a
					// step of 16, and the velocity becomes 955.
					delta = scrollVelocity * deltaTime;
					var speed = Mathf.Abs(delta);
					if (speed > 0.5f)
					{
						float d = 0.045f * scrollVelocity;

						scrollVelocity += -d;
						if (Mathf.Abs(delta) <= 2.0f)
						{
							didScrolling = false;
						}
					}
					else
					{
						scrollVelocity = 0;
						didScrolling = false;
					}

					// May add a spring or snap correction to delta through ref.
					GlueToDiscreetPosition(deltaTime, ref delta);
				}
				else
				{
					var touch = Input.GetTouch(0);
					//used to determine tapping
					var isSameTouch = touch.Equals(pastTouch);
					// If the touch struct is identical to last frame's, there is no new touch
					// data, so the velocity is not updated from it.
					pastTouch = touch;

					//sometimes both networks work simultaneously (mouse motion comes together with Touch), we use the one that was activated
					var touchPosition = _parentTrf != null
						? _parentTrf.InverseTransformPoint(Camera.main.ScreenToWorldPoint(touch.position))
						: Camera.main.ScreenToWorldPoint(touch.position);

					// Movement since the previous frame. A Began phase applies no delta, so the
					// stale position left from the last gesture is harmless.
					var diff = new Vector2(touchPosition.x - pastTouchPosition.x, touchPosition.y - pastTouchPosition.y);

					pastTouchPosition = touchPosition;

					if (doCheckIsScrollArea)
					{
						// The view rectangle reaches left from viewRightPosition and down from
						// viewTopPosition. Once it is hit, isScrollArea stays true until the touch
						// ends, so dragging outside the view keeps scrolling.
						if (touchPosition.x >= viewRightPosition - viewWidth && touchPosition.x <= viewRightPosition && touchPosition.y >= viewTopPosition - viewHeight && touchPosition.y <= viewTopPosition)
							isScrollArea = true;
					}
					else
						isScrollArea = true;

					if (isScrollArea && isEnable)
					{
						// if the touch state is ubegan - the scroll is stationary
						if (touch.phase == TouchPhase.Began)
						{
							scrollVelocity = 0;
							scrollDeltasAbs = 0;
							stationaryInARow = 0;
							minorMovedSinceStationary = 0;
							movedSinceBegan = 0;
						}
						else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended)
						{
							delta = _Horizontal ? diff.x : diff.y;
							// Consecutive deltas count as the same direction when they share a
							// sign and are within a factor of 5 of each other. This decides
							// whether an Ended frame may still feed the velocity.
							var ratio = prevDragDelta / delta;
							var isSameffectiveDir = prevDragDelta == 0 || (ratio > 0.2f && ratio < 5f);
							prevDragDelta = delta;

							scrollDeltasAbs += Mathf.Abs(delta);

							// After three or more moves, an Ended frame still scrolls by its delta
							// but no longer changes the velocity or the counters.
							if (touch.phase == TouchPhase.Moved || movedSinceBegan < 3)
							{
								movedSinceBegan++;
								// on MacOS both networks on the mouse sometimes work simultaneously
								if (deltaTime > 0 && !isSameTouch && (touch.phase == TouchPhase.Moved | isSameffectiveDir))
								{
									// The velocity is 75% the new per-frame speed and 25% the old
									// value. For example, delta 10 over 0.02 s gives 500, and from
									// 0 the velocity becomes 375.
									var nvs = (delta) / deltaTime;
									// the influence of delta on scrolling is somewhat dependent on FPS
									float speedReduction = 0.75f;
									scrollVelocity = speedReduction * nvs + (1.0f - speedReduction) * scrollVelocity;
								}

								// Once 7 units of total movement have built up, the gesture counts
								// as a scroll. This pauses the buttons and lets the spring act
								// without waiting.
								if (scrollDeltasAbs >= 7)
								{
									didScrolling = true;
									stationaryCountForEdgeSpring = 0;
								}

								// Counts small moves made after holding still. On release, one
								// such move or none means the velocity is zeroed, so holding and
								// then lifting does not fling.
								if (stationaryInARow > 1 && delta < 4f)
								{
									minorMovedSinceStationary++;
								}
								else
								{
									stationaryInARow = 0;
								}
							}
						}
						else if (touch.phase == TouchPhase.Stationary)
						{
							// Two or more stationary frames in a row kill the velocity and restart
							// the move counters.
							stationaryInARow++;
							if (stationaryInARow > 1)
							{
								scrollVelocity = 0;
								minorMovedSinceStationary = 0;
								movedSinceBegan = 0;
							}
						}

						if (touch.phase == TouchPhase.Ended)
						{
							isScrollArea = false;
							if (stationaryInARow > 1 && minorMovedSinceStationary <= 1)
							{
								scrollVelocity = 0;
							}
						}
					}

					// A real drag cancels any programmatic animation that is running.
					if (didScrolling && animToPosCo != null)
					{
						StopCoroutine(animToPosCo);
						animToPosCo = null;
						_transform.DOKill();
					}
				}
			}

			//smooth a little
			var newDelta = delta * 0.45f + prevDelta1 * 0.33f + prevDelta2 * 0.22f;
			// The weights 0.45, 0.33 and 0.22 sum to 1, so a steady delta passes through
			// unchanged. A single 10-unit step is spread as 4.5, 3.3 and 2.2 over three frames.
			prevDelta2 = prevDelta1;
			prevDelta1 = delta;

			if (_Horizontal)
				scrollPosition.x += newDelta;
			else
				scrollPosition.y += newDelta;


			_transform.localPosition = scrollPosition;

			var position = _Horizontal ? scrollPosition.x : scrollPosition.y;
			var viewSize = _Horizontal ? viewWidth : viewHeight;
			var contentSize = _Horizontal ? contentWidth : contentHeight;

			// Edge events only apply when the content exceeds the view by more than ten paddings.
			var tolerance = CyvibexController.padding * 10.0f;

			if (contentSize > viewSize + tolerance)
			{
				// Each edge event fires once, then stays silent until the position returns to the
				// middle band, which resets all flags. For example, content 5000, view 1000 and
				// padding 10 give the bottom at 3990 or more, the top at 1000 or less, and the
				// reset between 1050 and 3900.
				if (position >= contentSize - viewSize - CyvibexController.padding)
				{
					if (!onScrollToBottomFired)
					{
						if (OnScrollToBottom != null)
							OnScrollToBottom();

						onScrollToBottomFired = true;

						if (OnScrollToEdges != null)
							OnScrollToEdges(false);

						onScrollToEdgesFired = true;

						Debug.Log("SCROLL: Scroll to bottom!!");
					}

				}
				else if (position <= viewSize)
				{
					if (!onScrollToTopFired)
					{
						if (OnScrollToTop != null)
							OnScrollToTop();

						onScrollToTopFired = true;

						if (OnScrollToEdges != null)
							OnScrollToEdges(true);

						onScrollToEdgesFired = true;

						Debug.Log("SCROLL: Scroll to top!!");
					}
				}
				else if (position < contentSize - viewSize - tolerance && position > viewSize + tolerance / 2.0f && onScrollToEdgesFired) //this was firing again unecessarily
				{
					Debug.Log("SCROLL: reset fires flags");
					onScrollToBottomFired = false;
					onScrollToTopFired = false;
					onScrollToEdgesFired = false;
				}
			}
			else
			{
				// Content that does not overflow by enough keeps every flag cleared.
				onScrollToBottomFired = false;
				onScrollToTopFired = false;
				onScrollToEdgesFired = false;
			}

			// lastDirection records the sign of this frame's actual movement, and stableFramesCnt
			// counts frames without any.
			var posDelta = _Horizontal ? scrollPosition.x - lastScrollPosition.x : scrollPosition.y - lastScrollPosition.y;
			if (Mathf.Abs(posDelta) > 0)
			{
				stableFramesCnt = 0;
				lastDirection = posDelta > 0 ? 1 : -1;
			}
			else
			{
				stableFramesCnt++;
			}

			// Pausing is switched only when didScrolling changes, so child components are not
			// searched every frame.
			if (didScrolling)
			{
				if (!buttonSOnPause)
					SetButtonsPause(true);
			}
			else
			{
				if (buttonSOnPause)
					SetButtonsPause(false);
			}
		}

		/// <summary>
		/// Searches the children of this component's transform, not those of _transform.
		/// </summary>
		private void SetButtonsPause(bool enable)
		{
			buttonSOnPause = enable;
			var bss = transform.GetComponentsInChildren<ButtonS>();

			if (bss != null && bss.Length > 0)
			{
				foreach (var bs in bss) // collect all children ButtonS and block their working if scrolling is active.
					bs.IsPaused = enable;
			}
		}

		private bool buttonSOnPause;

		// The whole thing is based on whether the scrolling should be attracted to discrete elements, fixing which element is immobile when scrolling delta is less than the threshold.
		private void GlueToDiscreetPosition(float deltaTime, ref float newDelta)
		{
			// current scroll position (centre/pivot of content?)
			var newPosition = _Horizontal ? scrollPosition.x : scrollPosition.y;
			// predicts the future
			newPosition += newDelta + prevDelta1 * 0.55f + prevDelta2 * 0.22f;

			float stepDelta = 0f;

			// lastPos tracks the predicted position, and a change below 0.2 counts as a still
			// frame. No correction happens until stationaryCountForEdgeSpring such frames have
			// passed.
			var posDelta = newPosition - lastPos;
			lastPos = newPosition;
			if (Mathf.Abs(posDelta) < 0.2f)
				stationaryCount++;
			else
				stationaryCount = 0;

			// if the inertia is above 0.2 - it is too high and it will not be found and the EdgeSpring is not switched on, if below 0.2 - then it can be done under certain conditions
			if (stationaryCount < stationaryCountForEdgeSpring) //when there is too much scroll to correct the position back()
				return;

			var edgeDelta = 0.0f;
			bool edgeHooked = false;

			// The correction scales with frame time. At 60 fps fixSpeed is 4 and maxMoveSpeed is
			// 16. At 30 fps they are 2 and 8, so each frame closes a larger share of the gap.
			// Neither goes below 1.
			float boostingFactor = Mathf.Max(0.2f, deltaTime * 60.0f); //corrects spedd-up edge spring at lower fps
			float fixSpeed = Mathf.Max(1.0f, 4.0f / boostingFactor);
			float maxMoveSpeed = Mathf.Max(1.0f, 16.0f / boostingFactor);

			if (_StepOffset == 0)
			{
				//usual edges of scrolling area
				float Right = _Horizontal ? _contentAreaX_right : _contentAreaY_bottom;
				float Left = _Horizontal ? _contentAreaX_left : _contentAreaY_top;

				// For overshoot beyond a limit, gaps above 0.25 close by gap / (fixSpeed * 0.8)
				// per frame, and smaller gaps snap shut. For example, an overshoot of 32 at 60 fps
				// gives -10.
				if (newPosition > Right)
					edgeDelta = newPosition - Right;

				if (newPosition < Left)
					edgeDelta = newPosition - Left;

				if (edgeDelta != 0)
				{
					edgeHooked = true;
					if (Mathf.Abs(edgeDelta) > 0.25)
						stepDelta = -(edgeDelta / (fixSpeed * 0.8f));
					else if (Mathf.Abs(edgeDelta) > 0)
						stepDelta = -(edgeDelta);
				}
			}
			else
			{
				// Stepped mode treats positions above _FirstCenterOffset or below minus
				// _FirstCenterOffset as edges.
				var t = newPosition - _FirstCenterOffset;

				if (t > 0)
					edgeHooked = true;

				if (t < -_FirstCenterOffset * 2)
					edgeHooked = true;
			}

			// At an edge, inertia is dropped so that only the spring moves the content.
			if (edgeHooked)
				scrollVelocity = 0;

			//if we are not hooked to any edges nor to any elements - don't mess with the delta
			if (!edgeHooked && stationaryCount < 2)
				return;

			// Snapping runs only for a positive step. For example, with offset 50 and step 100,
			// position 20 gives a gap of -30 and rounds to 0 steps. At 60 fps it moves about 2.34
			// per frame toward 50.
			if (edgeDelta == 0 && _StepOffset > 0)
			{
				edgeDelta = newPosition - _FirstCenterOffset;

				float pointDelta = 0.0f;
				float moveSpeed = maxMoveSpeed;
				float stepsCount = 0.0f;

				if (edgeDelta > 0)
				{
					scrollVelocity = 0;
					pointDelta = edgeDelta;
					moveSpeed = fixSpeed;

				}
				else if (edgeDelta < -_FirstCenterOffset * 2)
				{
					scrollVelocity = 0;
					pointDelta = edgeDelta + _FirstCenterOffset * 2;
					moveSpeed = fixSpeed;
				}
				else
				{
					stepsCount = Mathf.Round(edgeDelta / _StepOffset);
					pointDelta = edgeDelta - stepsCount * _StepOffset;
				}

				if (Mathf.Abs(pointDelta) > 0.25f)
					stepDelta -= (pointDelta / (moveSpeed * 0.8f));
				else if (Mathf.Abs(pointDelta) > 0)
					stepDelta -= (pointDelta);
			}

			newPosition += stepDelta;

			// lastPos still holds the uncorrected prediction, so springing means a non-zero
			// correction was applied.
			if (lastPos != newPosition)
			{
				isSpringing = true;
			}
			else isSpringing = false;

			lastPos = newPosition;
			// The correction reaches ScrollController through ref and is smoothed there with the
			// rest of the delta.
			newDelta += stepDelta;
		}
	}
}
