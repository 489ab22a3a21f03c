/*
 * Moves, scales, rotates and colors one item's transform, using per-frame modes stepped in
 * LateUpdate plus one-shot DOTween sequences and coroutines that callers start. Callers pick a
 * per-frame mode through a property such as animToTarget, animToStartLine, animToCircle or
 * animToRotation, and f_Animation advances the first set flag in its if-else chain each frame
 * unless freeze is set, so only one mode moves per frame. Awake caches the transform and takes the
 * initial x scale as the default that the scaling coroutines and the ping-pong return to. A row of
 * drag slots lets a caller step the item between slots or snap it to the nearest one, and circle
 * mode places the item on an ellipse whose scale, depth and shade depend on the distance from
 * angle 0. Two static callbacks are shared by all instances, fire once and are then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using UnityEngine.Video;

namespace Cyvibex.TaskScripts.Common
{
	public class ItemAnim : MonoBehaviour
	{
		[HideInInspector]
		public int itemId;

		[HideInInspector]
		public int taskId;

		[HideInInspector]
		public string text;

		[HideInInspector]
		public Color itemColor;

		[HideInInspector]
		public int idMark;

		[HideInInspector]
		public int itemScore;

		[HideInInspector]
		public bool bReturnToStartPos;

		[HideInInspector]
		public Transform parentTransform;

		[HideInInspector]
		public Vector2Int itemCoord;

		/// <summary>
		/// Cached transform, set in Awake; setToTargetPos and setToTargetGPos also reassign it
		/// before use.
		/// </summary>
		private Transform _tr;

		/// <summary>
		/// Slot positions for drag stepping, indexed by _selItem; the scaling coroutines rescale
		/// only their x values.
		/// </summary>
		[HideInInspector]
		public Vector2[] itemsDragPos;

		/// <summary>
		/// Mode flags are checked in f_Animation in the order lerp, line, scale ping-pong, circle,
		/// rotation, so a set earlier flag holds back every later one until it clears.
		/// </summary>
		private bool _animLerp;

		private bool _animLine;

		private bool _animScalePingPong;

		private bool _animCircleMotion;

		private bool _animRotation;

		[HideInInspector]
		public Ease anim_ease = Ease.OutSine;

		[HideInInspector]
		public float anim_speedLerp = 7f;

		[HideInInspector]
		public float anim_speedLine = 850f;

		[HideInInspector]
		public float anim_speedScale = 0.2f;

		[HideInInspector]
		public float anim_speedCircle = 100f;

		[HideInInspector]
		public float anim_speedRot = 2.5f;

		[HideInInspector]
		public bool freeze;

		[HideInInspector]
		public bool isSelected;

		[HideInInspector]
		public bool unknownState;

		[HideInInspector]
		public string tag1 = "";

		[HideInInspector]
		public string tag2 = "";

		[HideInInspector]
		public int idxColorDef;

		[HideInInspector]
		public bool isMarked;

		[HideInInspector]
		public bool isPunctuation;

		[HideInInspector]
		public bool isNewLine;

		[HideInInspector]
		public bool isPreventSelect;

		/// <summary>
		/// Cleared when DoEffectYoYo starts and set only after both legs of its tween finish.
		/// </summary>
		private bool isYoYoComplete;

		private Vector3 _startPosition = Vector3.zero;

		private Vector3 _targetPosition = Vector3.zero;

		/// <summary>
		/// Shared destination of the lerp, line and circle modes, written by the mode setters and
		/// the drag methods.
		/// </summary>
		private Vector3 _toPosition = Vector3.zero;

		private Quaternion _targetRot = Quaternion.identity;

		private Quaternion _toRot = Quaternion.identity;

		public Tweener tweener;

		[HideInInspector]
		public float scaleTarget;

		/// <summary>
		/// Angle, in whole degrees, at which circle motion stops; RunAnimToAngle sets it.
		/// </summary>
		private int _targrtAngle;

		private float _defaultScale;

		private float _timeLeft;

		private int _selItem;

		/// <summary>
		/// Scale recorded by _ScaleObjCurrentTo and restored by _ScaleObjToCurrentDef.
		/// </summary>
		private float currentDef = 1f;

		/// <summary>
		/// Current circle angle in whole degrees, wrapped into 0..359 while circle mode runs.
		/// </summary>
		private int _angle;

		/// <summary>
		/// Fraction of a degree carried from frame to frame, so slow speeds still advance the
		/// whole-degree angle.
		/// </summary>
		private float _angleRemainder;

		/// <summary>
		/// Last angle drawn on the ellipse; -1 forces the next DragAnimToAngle call to draw.
		/// </summary>
		private float anglePrev = -1f;

		/// <summary>
		/// Ellipse offset last applied to the position; fCircleMotion moves the item by the
		/// difference from it, so any center already in the position is kept.
		/// </summary>
		private float canimX;

		private float canimY;

		/// <summary>
		/// Copy of the last offset, read by getDistPosCircle to measure the move to a new angle.
		/// </summary>
		private float canimXp;

		private float canimYp;

		private float _x_radius;

		private float _y_radius;

		/// <summary>
		/// Width of the snap window in circle mode; an overshoot of less than half of it snaps back
		/// to the target angle.
		/// </summary>
		private int stepAngleDef;

		/// <summary>
		/// Direction of circle travel, +1 for rising angles and -1 for falling ones.
		/// </summary>
		private int _sign = 1;

		private Vector2 stepA = Vector2.zero;

		private int shift;

		/// <summary>
		/// Scale lost per degree away from angle 0, set to scaleMin/180 so that at 180 degrees the
		/// scale has lost the fraction scaleMin.
		/// </summary>
		private float fScaleShiftAnle;

		private float fColorShiftAnle;

		private bool _choiceSingle;

		/// <summary>
		/// Base zoom on the circle; setCircleMotion sets it to 1.2, so the item at angle 0 is 1.2
		/// times its size.
		/// </summary>
		private float preZoom = 1f;

		/// <summary>
		/// Base z on the circle; the distance in degrees from angle 0 is added to it.
		/// </summary>
		private float circlPosZ;

		private tk2dSlicedSprite _slicedSprite;

		/// <summary>
		/// Score given to each palette index by SetColorScore_8; index 0 scores 11 and index 7
		/// scores 0.
		/// </summary>
		private List<int> scoreList = new List<int> { 11, 8, 6, 4, 3, 2, 1, 0 };

		public int selItem
		{
			get
			{
				return this._selItem;
			}
			set
			{
				this._selItem = value;
			}
		}

		/// <summary>
		/// Static, so one list serves every instance; the first sequence from DoTweenEffect to
		/// complete invokes it and sets it to null.
		/// </summary>
		public static event ItemAnim.EffectEnd _OnEndEffect;

		/// <summary>
		/// Adds to the static list, so the callback fires on whichever item's effect finishes
		/// first, not only this one.
		/// </summary>
		public void OnEndEffect(ItemAnim.EffectEnd callback)
		{
			ItemAnim._OnEndEffect += callback;
		}

		public void StopDoTweenEffect()
		{
			// DOKill(false) stops tweens on the transform where they are, without jumping to their
			// end values.
			this._tr.DOKill(false);
		}

		public ItemAnim DoTweenEffect(Vector3 endPos, int effectNum, float duration, bool Apearence = true)
		{
			// DOKill(true) completes running tweens first, so the item starts from their end
			// values before the new effect.
			this._tr.DOKill(true);
			// Zero duration places the item at once: no sequence is built, no callback fires and a
			// disappearance does not destroy the object.
			if (duration == 0f)
			{
				this._tr.localPosition = endPos;
				return this;
			}
			Sequence sequence = null;
			// effectNum picks the style; values outside 0..6 leave sequence null, so nothing moves
			// and no callback fires.
			switch (effectNum)
			{
				case 0:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.OutBack));
					}
					else
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.OutBack));
					}

					break;
				case 1:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						// The appearance starts at a tenth of full size; the scale tween begins at
						// duration/5 and lasts a full duration, so with duration 1 the move runs 0
						// to 1 s, the growth 0.2 to 1.2 s, and the punch follows.
						this._tr.localScale = new Vector3(0.1f, 0.1f, 1f);
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InOutQuad));
						sequence.Insert(duration / 5f, this._tr.DOScale(new Vector3(1f, 1f, 1f), duration).SetEase(Ease.InQuart).OnComplete(delegate
					   {
						   this._tr.DOPunchPosition(new Vector3(0f, 10f, 0f), 0.3f, 10, 1f, false);
					   }));
					}
					else
					{
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InQuart));
						// The disappearance punches at 0.05 s and shrinks from 0.4 s over
						// duration/1.8, e.g. about 0.56 s for duration 1.
						sequence.Insert(0.05f, this._tr.DOPunchPosition(new Vector3(0f, 10f, 0f), 0.3f, 10, 1f, false));
						sequence.Insert(0.4f, this._tr.DOScale(new Vector3(0.1f, 0.1f, 1f), duration / 1.8f).SetEase(Ease.Linear));
					}

					break;
				case 2:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						this._tr.localScale = new Vector3(0.1f, 0.1f, 1f);
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InOutQuad));
						sequence.Insert(duration / 5f, this._tr.DOScale(new Vector3(1f, 1f, 1f), duration).SetEase(Ease.InQuart).OnComplete(delegate
					   {
						   this._tr.DOShakeScale(0.3f, 0.2f, 20, 90f, true);
					   }));
					}
					else
					{
						// The disappearance mirrors the target's x, so the item leaves toward the
						// opposite side from the one given.
						endPos.x = -endPos.x;
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOShakeScale(0.3f, 0.2f, 20, 90f, true));
						sequence.Insert(0.2f, this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InQuart));
						sequence.Insert(0.4f, this._tr.DOScale(new Vector3(0.1f, 0.1f, 1f), duration / 1.8f).SetEase(Ease.Linear));
					}

					break;
				case 3:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						this._tr.localScale = new Vector3(0.1f, 0.1f, 1f);
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InOutQuad));
						sequence.Insert(duration / 5f, this._tr.DOScale(new Vector3(1f, 1f, 1f), duration).SetEase(Ease.InQuart));
					}
					else
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InQuart));
						sequence.Insert(0.2f, this._tr.DOScale(new Vector3(0.1f, 0.1f, 1f), duration / 2f).SetEase(Ease.Linear));
					}

					break;
				case 4:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						this._tr.localScale = new Vector3(0.1f, 0.1f, 1f);
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InOutQuad));
						sequence.Insert(duration / 5f, this._tr.DOScale(new Vector3(1f, 1f, 1f), duration).SetEase(Ease.InQuart).OnComplete(delegate
					   {
						   this._tr.DOShakeScale(0.2f, 0.2f, 10, 90f, true);
					   }));
					}
					else
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InQuart));
						sequence.Insert(0.2f, this._tr.DOScale(new Vector3(0.1f, 0.1f, 1f), duration / 2f).SetEase(Ease.Linear));
						sequence.Insert(0.05f, this._tr.DOShakeScale(0.2f, 0.2f, 10, 90f, true));
					}

					break;
				case 5:
					if (Apearence)
					{
						this._tr.localScale = new Vector3(0.1f, 0.1f, 1f);
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.OutQuad).OnComplete(delegate
					   {
						   this._tr.DOShakeScale(0.3f, 0.2f, 20, 90f, true);
					   }));
						// The spin and growth share the last four fifths of the duration, e.g. 0.2
						// to 1.0 s for duration 1, while the move covers the whole second.
						sequence.Insert(duration * 1f / 5f, this._tr.DOLocalRotate(new Vector3(0f, 0f, 360f), duration * 4f / 5f, RotateMode.FastBeyond360));
						sequence.Insert(duration * 1f / 5f, this._tr.DOScale(new Vector3(1f, 1f, 1f), duration * 4f / 5f).SetEase(Ease.InQuart));
					}
					else
					{
						sequence = DOTween.Sequence();
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InQuart));
						sequence.Insert(0f, this._tr.DOShakeScale(0.2f, 0.2f, 20, 90f, true));
						sequence.Insert(duration * 1f / 5f, this._tr.DOScale(new Vector3(0.1f, 0.1f, 1f), duration * 4f / 5f).SetEase(Ease.Linear));
						sequence.Insert(duration * 1f / 5f, this._tr.DOLocalRotate(new Vector3(0f, 0f, 200f), duration * 4f / 5f, RotateMode.FastBeyond360));
					}

					break;
				case 6:
					sequence = DOTween.Sequence();
					if (Apearence)
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InSine));
					}
					else
					{
						sequence.Append(this._tr.DOLocalMove(endPos, duration, false).SetEase(Ease.InSine));
					}

					break;
			}

			if (sequence != null)
			{
				// When the sequence completes it fires the static effect callback once and clears
				// it; a disappearance then destroys the game object immediately.
				sequence.OnComplete(delegate
				   {
					   if (ItemAnim._OnEndEffect != null)
					   {
						   ItemAnim._OnEndEffect.Invoke();
						   ItemAnim._OnEndEffect = null;
					   }

					   if (!Apearence)
					   {
						   UnityEngine.Object.DestroyImmediate(base.gameObject);
					   }
				   });
			}

			return this;
		}

		private void DoEffectSequence(Vector3 endPos)
		{
			float duration = 1f;
			// Moves by endPos relative to the current position over 1 s while tilting 45 degrees
			// on x and back in two half-second yoyo loops.
			DOTween.Sequence().Append(this._tr.DOLocalMove(endPos, duration, false).SetRelative().SetEase(Ease.InOutQuad)).Insert(0f, this._tr.DORotate(new Vector3(45f, 0f, 0f), duration / 2f, RotateMode.Fast).SetEase(Ease.InQuad).SetLoops(2, LoopType.Yoyo)).SetLoops(1, LoopType.Yoyo);
		}

		public void DoEffectYoYo(Vector3 endPos, float duration)
		{
			this.isYoYoComplete = false;
			// Two yoyo loops go to endPos and back, so the item returns where it began after 2 ×
			// duration.
			this._tr.DOLocalMove(endPos, duration, false).SetLoops(2, LoopType.Yoyo).OnComplete(delegate
	   {
		   this.isYoYoComplete = true;
	   });
		}

		public void DoEffScale(float scale, float dur)
		{
			this._tr.DOScale(scale, dur);
		}

		public bool IsYoYoComplete
		{
			get
			{
				return this.isYoYoComplete;
			}
		}

		/// <summary>
		/// animToStartLine and animToTargetLine share one flag; setting either false stops line
		/// motion, and both getters report the same value.
		/// </summary>
		public bool animToStartLine
		{
			get
			{
				return this._animLine;
			}
			set
			{
				this._animLine = value;
				if (this._animLine)
				{
					this._toPosition = this._startPosition;
				}
			}
		}

		public bool animToTargetLine
		{
			get
			{
				return this._animLine;
			}
			set
			{
				this._animLine = value;
				if (this._animLine)
				{
					this._toPosition = this._targetPosition;
				}
			}
		}

		/// <summary>
		/// Turning on circle mode aims _toPosition at targetPosition, which RunAnimToAngle
		/// computes, so it must be called first.
		/// </summary>
		public bool animToCircle
		{
			get
			{
				return this._animCircleMotion;
			}
			set
			{
				this._animCircleMotion = value;
				if (this._animCircleMotion)
				{
					this._toPosition = this._targetPosition;
				}
			}
		}

		public bool animToRotation
		{
			get
			{
				return this._animRotation;
			}
			set
			{
				this._animRotation = value;
				if (this._animRotation)
				{
					this._toRot = this._targetRot;
				}
			}
		}

		/// <summary>
		/// Enabling restarts the toggle timer; disabling puts the scale back to the default at
		/// once.
		/// </summary>
		public void animScalePingPong(bool enable, float anim_speed)
		{
			this.anim_speedScale = anim_speed;
			this._animScalePingPong = enable;
			if (enable)
			{
				this._timeLeft = this.anim_speedScale;
				return;
			}
			this._tr.localScale = new Vector3(this._defaultScale, this._defaultScale, this._defaultScale);
		}

		public void ScaleObjToDefault(int iStep, float delay)
		{
			// The overloads differ only in the delay before the coroutine grows the item back to
			// the default scale.
			base.StartCoroutine(this._ScaleObjToDefault(iStep, delay));
		}

		public void ScaleObjToDefault(int iStep)
		{
			base.StartCoroutine(this._ScaleObjToDefault(iStep, 0f));
		}

		public void ScaleObjToDefault()
		{
			// Sets the default scale at once, without changing scaleTarget or the drag slots.
			this._tr.localScale = new Vector3(this._defaultScale, this._defaultScale, this._defaultScale);
		}

		public void ScaleObjDefaultTo(float To, int iStep)
		{
			base.StartCoroutine(this._ScaleObjDefaultTo(To, iStep));
		}

		public void ScaleObjCurrentTo(float To, int iStep)
		{
			base.StartCoroutine(this._ScaleObjCurrentTo(To, iStep));
		}

		public void ScaleObjToCurrentDef(int iStep)
		{
			base.StartCoroutine(this._ScaleObjToCurrentDef(iStep));
		}

		public void setTargetInversePos(Vector3 vPos)
		{
			// InverseTransformPoint converts the world point into this item's own local space, not
			// its parent's.
			this._targetPosition = this._tr.InverseTransformPoint(vPos);
		}

		public Vector3 setToStartPos()
		{
			// Clears freeze, so LateUpdate resumes the per-frame modes after the jump.
			this.freeze = false;
			this._tr.localPosition = this._startPosition;
			return this._tr.localPosition;
		}

		public Vector3 setToTargetPos()
		{
			this._tr = base.transform;
			this._tr.localPosition = this._targetPosition;
			return this._tr.localPosition;
		}

		public Vector3 setToTargetGPos()
		{
			this._tr = base.transform;
			// Uses targetPosition as a world position, unlike setToTargetPos, which uses it as a
			// local one.
			this._tr.position = this._targetPosition;
			return this._tr.position;
		}

		public Vector3 setToTargetLocPos()
		{
			this._tr.localPosition = this._targetPosition;
			return this._tr.localPosition;
		}

		public void setToStartLocalPos(bool textClear)
		{
			// Reparents to parentTransform before the jump, so the start position is read in that
			// parent's space.
			this._tr.SetParent(this.parentTransform);
			ISunText sunText = this._tr.GetComponent<ISunText>();
			if (sunText != null)
			{
				if (textClear)
				{
					sunText.text = string.Empty;
					base.GetComponent<ISunText>().ForceMeshUpdate();
				}
			}
			else
			{
				ISunText otherText = this._tr.GetComponent<ISunText>();
				if (otherText != null && textClear)
				{
					otherText.text = string.Empty;
					base.GetComponent<ISunText>().ForceMeshUpdate();
				}
			}


			// setToStartPos also clears freeze.
			this.setToStartPos();
		}

		public void setToTargetRot()
		{
			this._tr.localRotation = this._toRot;
			this._animRotation = false;
		}

		public void setRender(bool enable)
		{
			(base.gameObject.GetComponent("MeshRenderer") as MeshRenderer).enabled = enable;
		}

		private void f_Animation()
		{
			if (this._animLerp)
			{
				// Each frame covers the fraction anim_speedLerp × deltaTime of the remaining gap,
				// e.g. 7 × 1/60 ≈ 0.117, so the approach slows as it nears.
				this._tr.localPosition = Vector3.Lerp(this._tr.localPosition, this._toPosition, this.anim_speedLerp * Time.deltaTime);
				// A squared distance under 25 means within 5 units; the item snaps there and is
				// deselected 0.1 s later unless isPreventSelect is set.
				if ((this._tr.localPosition - this._toPosition).sqrMagnitude < 25f)
				{
					this._tr.localPosition = this._toPosition;
					this._animLerp = false;
					base.StartCoroutine(this._NoSelected());
					if (this.bReturnToStartPos)
					{
						this.setToStartLocalPos(true);
						return;
					}
				}
			}
			else if (this._animLine)
			{
				Vector3 localPosition = this._tr.localPosition;
				// Distance is measured in x and y only; z stays unchanged throughout line motion.
				float distance = Mathf.Sqrt((localPosition.x - this._toPosition.x) * (localPosition.x - this._toPosition.x) + (localPosition.y - this._toPosition.y) * (localPosition.y - this._toPosition.y));
				if (distance != 0f)
				{
					// Steps along the unit direction at anim_speedLine units per second, e.g. 850
					// × 1/60 ≈ 14 units per frame.
					float stepX = Time.deltaTime * (this.anim_speedLine * (this._toPosition.x - localPosition.x)) / distance;
					float stepY = Time.deltaTime * (this.anim_speedLine * (this._toPosition.y - localPosition.y)) / distance;
					this._tr.localPosition = new Vector3(localPosition.x + stepX, localPosition.y + stepY, localPosition.z);
				}
				// Snaps once less than 1.2 frames of travel remain, e.g. 850 × 1.2 / 60 = 17 units
				// at 60 fps, then fires the static end callback once and clears it.
				if (distance < this.anim_speedLine * 1.2f * Time.deltaTime)
				{
					this._tr.localPosition = this._toPosition;
					this._animLine = false;
					base.StartCoroutine(this._NoSelected());
					if (this.bReturnToStartPos)
					{
						this.setToStartLocalPos(true);
					}
					if (ItemAnim._OnEndAnim != null)
					{
						ItemAnim._OnEndAnim.Invoke();
						ItemAnim._OnEndAnim = null;
						return;
					}
				}
			}
			else if (this._animScalePingPong)
			{
				this._timeLeft -= Time.deltaTime;
				if (this._timeLeft < 0f)
				{
					// Toggles between the default scale and 1.1 times it each time the timer runs
					// out; any other current scale counts as enlarged.
					if (this._tr.localScale.x == this._defaultScale)
					{
						this._tr.localScale = new Vector3(this._defaultScale * 1.1f, this._defaultScale * 1.1f, this._defaultScale * 1.1f);
					}
					else
					{
						this._tr.localScale = new Vector3(this._defaultScale, this._defaultScale, this._defaultScale);
					}
					this._timeLeft = this.anim_speedScale;
				}
			}
			else if (this._animCircleMotion)
			{
				// Whole degrees are taken from the accumulator and the rest is kept: with speed
				// 100 at 60 fps, 1.667 gives a step of 1 and leaves 0.667.
				this._angleRemainder += this.anim_speedCircle * Time.deltaTime;
				int angleStep = (int)this._angleRemainder;
				this._angleRemainder -= (float)angleStep;
				this._angle += angleStep * this._sign;
				// Leaving the range resets the angle to 0 or 359 rather than wrapping by the
				// overshoot.
				if (this._angle > 359)
				{
					this._angle = 0;
				}
				else if (this._angle < 0)
				{
					this._angle = 359;
				}
				// Angles overshooting the target by less than half of stepAngleDef snap to it:
				// rising with target 90 and step 30, any angle from 91 to 104 becomes 90. Falling
				// toward 0, the target is treated as 360.
				int targetAngle = this._targrtAngle;
				if (this._sign == -1)
				{
					if (this._targrtAngle == 0)
					{
						targetAngle = 360;
					}
					if (this._angle < targetAngle && this._angle > targetAngle - this.stepAngleDef / 2)
					{
						this._angle = this._targrtAngle;
					}
				}
				else if (this._angle > targetAngle && this._angle < targetAngle + this.stepAngleDef / 2)
				{
					this._angle = this._targrtAngle;
				}
				this.fCircleMotion((float)this._angle);
				this.anglePrev = (float)this._angle;
				// Arrival needs an exact match, so an angle that leaves the snap window keeps
				// circling until it comes round again.
				if (this._angle == this._targrtAngle)
				{
					this._tr.localPosition = this._toPosition;
					this._animCircleMotion = false;
					// Arriving at angle 0 with choiceSingle marks the item selected and sets the
					// sliced sprite, when present, to white at 0.9 alpha.
					if (this._targrtAngle == 0 && this._choiceSingle)
					{
						this.isSelected = true;
						tk2dSlicedSprite sprite = this._tr.GetComponent<tk2dSlicedSprite>();
						if (sprite != null)
						{
							sprite.color = new Color(1f, 1f, 1f, 0.9f);
							return;
						}
					}
					else if (this._targrtAngle == 0)
					{
						return;
					}
				}
			}
			else if (this._animRotation)
			{
				this._tr.localRotation = Quaternion.Slerp(this._tr.localRotation, this._toRot, Time.deltaTime * this.anim_speedRot);
				// Only the y Euler angle is compared, against a threshold of 2.3 × anim_speedRot ×
				// deltaTime degrees.
				if (Mathf.Abs(this._tr.localRotation.eulerAngles.y - this._toRot.eulerAngles.y) < this.anim_speedRot * 2.3f * Time.deltaTime)
				{
					this._tr.localRotation = this._toRot;
					this._animRotation = false;
				}
			}
		}

		public Vector3 startPosition
		{
			get
			{
				return this._startPosition;
			}
			set
			{
				this._startPosition = value;
			}
		}

		public Vector3 targetPosition
		{
			get
			{
				return this._targetPosition;
			}
			set
			{
				this._targetPosition = value;
			}
		}

		public Quaternion targetRotation
		{
			get
			{
				return this._targetRot;
			}
			set
			{
				this._targetRot = value;
			}
		}

		public bool animToStart
		{
			get
			{
				return this._animLerp;
			}
			set
			{
				this._animLerp = value;
				if (this._animLerp)
				{
					this._toPosition = this._startPosition;
				}
			}
		}

		public bool animToTarget
		{
			get
			{
				return this._animLerp;
			}
			set
			{
				this._animLerp = value;
				if (this._animLerp)
				{
					this._toPosition = this._targetPosition;
				}
			}
		}

		/// <summary>
		/// Sets the target and starts lerp mode in one call, without going through the animToTarget
		/// setter.
		/// </summary>
		public void GOTargetLerp(Vector3 targetPosition, float speed)
		{
			this._targetPosition = targetPosition;
			this._toPosition = this._targetPosition;
			this.anim_speedLerp = speed;
			this._animLerp = true;
		}

		public float defaultScale
		{
			get
			{
				return this._defaultScale;
			}
			set
			{
				this._defaultScale = value;
			}
		}

		public void MoveToTransform(Transform targetTransform, float moveTime)
		{
			base.StartCoroutine(this.SmoothMovement(targetTransform, moveTime));
		}

		private IEnumerator SmoothMovement(Transform targetTransform, float moveTime)
		{
			// Aims 5 units toward negative z of the target, covers 1% of the remaining gap each
			// frame, and destroys the object once within 1 unit.
			Vector3 stt = targetTransform.position;
			stt.z += -5f;

			float sqrRemainingDistance = (this._tr.position - stt).sqrMagnitude;

			while (sqrRemainingDistance > 1f)
			{
				this._tr.position = Vector3.Lerp(this._tr.position, stt, 0.01f);
				sqrRemainingDistance = (this._tr.position - stt).sqrMagnitude;
				yield return null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}

		public void LerpToTransform(Transform targetTransform, float lerpTime)
		{
			base.StartCoroutine(this.LerpsMovement(targetTransform, lerpTime));
		}

		private IEnumerator LerpsMovement(Transform targetTransform, float lerpTime = 1f)
		{
			// A non-positive time becomes 1 s so that t stays finite.
			if ((double)lerpTime <= 0.0)
			{
				lerpTime = 1f;
			}
			
			float currentLerpTime = 0f;
			Vector3 startPos = base.transform.position;
			float sqrRemainingDistance = (base.transform.position - targetTransform.position).sqrMagnitude;

			while (sqrRemainingDistance > 0.5f)
			{
				currentLerpTime += Time.deltaTime;
				if (currentLerpTime > lerpTime)
				{
					currentLerpTime = lerpTime;
				}
				float t = currentLerpTime / lerpTime;
				// Smootherstep 6t⁵ − 15t⁴ + 10t³ starts and ends with zero speed; t = 0.5 maps to
				// 0.5, t = 0.25 to about 0.10.
				t = t * t * t * (t * (6f * t - 15f) + 10f);
				t = Mathf.Clamp01(t);
				// The target position is read every frame, so the item follows a moving target;
				// within about 0.71 units (squared 0.5) the object is destroyed.
				base.transform.position = Vector3.Lerp(startPos, targetTransform.position, t);
				sqrRemainingDistance = (base.transform.position - targetTransform.position).sqrMagnitude;
				yield return null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}

		public void MathMoveToPosition(Vector3 targetPos, float lerpTime)
		{
			base.StartCoroutine(this.MathMovement(targetPos, lerpTime));
		}

		public void MathMoveToTransform(Transform targetTransform, float lerpTime)
		{
			base.StartCoroutine(this.MathMovement(targetTransform.position, lerpTime));
		}

		private IEnumerator MathMovement(Vector3 targetPos, float lerpTime = 1f)
		{
			if ((double)lerpTime <= 0.0)
			{
				lerpTime = 1f;
			}
			float currentLerpTime = 0f;
			Vector3 startPos = base.transform.position;
			float sqrRemainingDistance = (base.transform.position - targetPos).sqrMagnitude;
			while (sqrRemainingDistance > 1f)
			{
				currentLerpTime += Time.deltaTime;
				if (currentLerpTime > lerpTime)
				{
					currentLerpTime = lerpTime;
				}
				// x and z move linearly while y eases in and out, so the path curves when the item
				// moves in both x and y; within 1 unit the object is destroyed.
				base.transform.position = new Vector3(this.Math_linearTween(currentLerpTime, startPos.x, targetPos.x - startPos.x, lerpTime), this.Math_easeInOutQuad(currentLerpTime, startPos.y, targetPos.y - startPos.y, lerpTime), this.Math_linearTween(currentLerpTime, startPos.z, targetPos.z - startPos.z, lerpTime));
				sqrRemainingDistance = (base.transform.position - targetPos).sqrMagnitude;
				yield return null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}

		private float Math_linearTween(float timeCurrent, float startValue, float changeValue, float duration)
		{
			float change = changeValue;
			float start = startValue;
			float time = timeCurrent;
			float total = duration;
			// Linear tween: change × time / duration + start, e.g. halfway through gives start +
			// change/2.
			return change * time / total + start;
		}

		private float Math_easeInOutQuad(float timeCurrent, float startValue, float changeValue, float duration)
		{
			float change = changeValue;
			float start = startValue;
			float time = timeCurrent;
			float total = duration;
			// Time is measured in half-durations; before the midpoint the curve is quadratic, e.g.
			// time 0.25 of duration 1 becomes 0.5 and gives start + 0.125 × change.
			time /= total / 2f;
			if (time < 1f)
			{
				return change / 2f * time * time + start;
			}
			time -= 1f;
			// Second half mirrors the first, reaching start + change when time equals duration.
			return -change / 2f * (time * (time - 2f) - 1f) + start;
		}

		private float Math_easeOutQuad(float timeCurrent, float startValue, float changeValue, float duration)
		{
			float change = changeValue;
			float start = startValue;
			float time = timeCurrent;
			float total = duration;
			time /= total;
			// Ease-out quadratic: at half the duration it gives start + 0.75 × change.
			return -change * time * (time - 2f) + start;
		}

		public double myRound(double value, int digits)
		{
			double factor = Math.Pow(10.0, (double)digits);

			// Rounds half away from zero: 1.25 with one digit gives floor(12.5 + 0.5) = 13, so
			// 1.3, and −1.25 gives −1.3.
			double rounded = Math.Floor(Math.Abs(value) * factor + 0.5);

			return Math.Sign(value) * rounded / factor;
		}

		private IEnumerator _NoSelected()
		{
			// The 0.1 s wait lets selection outlast the frame in which motion ended.
			yield return new WaitForSeconds(0.1f);
			if (!this.isPreventSelect)
			{
				this.isSelected = false;
			}
			yield break;
		}

		private IEnumerator _ScaleObjToDefault(int iStep, float Delay)
		{
			if (Delay > 0f)
			{
				yield return new WaitForSeconds(Delay);
			}
			// Ratio of the shrunken scale to the default; slot x values are divided by it to undo
			// setNewPosAnimItems.
			float fScale = this.scaleTarget / this._defaultScale;
			if (this.itemsDragPos != null)
			{
				this.setDefPosAnimItems(fScale);
			}

			// Grows in iStep steps 0.02 s apart: default 1, scaleTarget 0.8 and iStep 4 give 0.8,
			// 0.85, 0.9, 0.95, then 1.
			float shiftScale = (iStep == 0) ? 0f : ((this._defaultScale - this.scaleTarget) / (float)iStep);
			for (int i = 0; i < iStep; i++)
			{
				this._tr.localScale = new Vector3(this.scaleTarget + (float)i * shiftScale, this.scaleTarget + (float)i * shiftScale, this.scaleTarget + (float)i * shiftScale);
				yield return new WaitForSeconds(0.02f);
			}
			this._tr.localScale = new Vector3(this._defaultScale, this._defaultScale, this._defaultScale);
			// Resets scaleTarget so a repeat call starts from the default.
			this.scaleTarget = this._defaultScale;
			yield break;
		}

		private IEnumerator _ScaleObjDefaultTo(float To, int iStep)
		{
			// A negative step count is treated as zero, applying the new scale at once.
			if (iStep < 0)
			{
				iStep = 0;
			}
			this.scaleTarget = this._defaultScale * To;
			if (this.itemsDragPos != null)
			{
				// Multiplies the slot x values by the same factor as the scale, so the slots keep
				// their places relative to the item's size.
				this.setNewPosAnimItems(To);
			}

			float shiftScale = (iStep > 0) ? ((this._defaultScale - this.scaleTarget) / (float)iStep) : (this._defaultScale - this.scaleTarget);
			for (int i = 0; i < iStep; i++)
			{
				this._tr.localScale = new Vector3(this._defaultScale - (float)i * shiftScale, this._defaultScale - (float)i * shiftScale, this._defaultScale - (float)i * shiftScale);
				yield return new WaitForSeconds(0.02f);
			}
			this._tr.localScale = new Vector3(this.scaleTarget, this.scaleTarget, this.scaleTarget);
			yield break;
		}

		private IEnumerator _ScaleObjCurrentTo(float To, int iStep)
		{
			// Records the current x scale so _ScaleObjToCurrentDef can restore it later.
			this.currentDef = this._tr.localScale.x;
			float currentScale = this.currentDef;
			this.scaleTarget = currentScale * To;
			float shiftScale = (currentScale - this.scaleTarget) / (float)iStep;
			// With zero or negative iStep the loop is skipped and the target scale applies at
			// once.
			for (int i = 0; i < iStep; i++)
			{
				this._tr.localScale = new Vector3(currentScale - (float)i * shiftScale, currentScale - (float)i * shiftScale, currentScale - (float)i * shiftScale);
				yield return new WaitForSeconds(0.02f);
			}
			this._tr.localScale = new Vector3(this.scaleTarget, this.scaleTarget, this.scaleTarget);
			yield break;
		}

		private IEnumerator _ScaleObjToCurrentDef(int iStep)
		{
			float From = this._tr.localScale.x;
			// Moves from the present scale back to the recorded currentDef in iStep steps 0.02 s
			// apart.
			float shiftScale = (this.currentDef - From) / (float)iStep;
			for (int i = 0; i < iStep; i++)
			{
				this._tr.localScale = new Vector3(From + (float)i * shiftScale, From + (float)i * shiftScale, From + (float)i * shiftScale);
				yield return new WaitForSeconds(0.02f);
			}
			this._tr.localScale = new Vector3(this.currentDef, this.currentDef, this.currentDef);
			yield break;
		}

		private void setNewPosAnimItems(float fScale)
		{
			for (int i = 0; i < this.itemsDragPos.Length; i++)
			{
				// Only x is scaled; y stays as set by setDragPosY.
				this.itemsDragPos[i].x *= fScale;
			}
		}

		private void setDefPosAnimItems(float fScale)
		{
			for (int i = 0; i < this.itemsDragPos.Length; i++)
			{
				this.itemsDragPos[i].x /= fScale;
			}
		}

		public void setDragPosY(float posY)
		{
			// Puts every slot on one row height, used by animToNearestItemDrag and
			// returnToCurrDragPos.
			for (int i = 0; i < this.itemsDragPos.Length; i++)
			{
				this.itemsDragPos[i].y = posY;
			}
		}

		/// <summary>
		/// Static like the effect callback: shared by all items, fired once by the first line
		/// motion to finish and then cleared.
		/// </summary>
		public static event ItemAnim.AnimEnd _OnEndAnim;

		public void OnEndAnim(ItemAnim.AnimEnd callback)
		{
			ItemAnim._OnEndAnim += callback;
		}

		public int animToPrevItemDrag()
		{
			int result;
			// At the first slot it returns −1 and starts nothing; otherwise line mode moves only
			// in x, keeping the current y.
			if (this._selItem > 0)
			{
				this._selItem--;
				this._toPosition = new Vector3(this.itemsDragPos[this._selItem].x, this._tr.localPosition.y, this._tr.localPosition.z);
				this._animLine = true;
				result = this._selItem;
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public int animToNextItemDrag()
		{
			int result;
			// At the last slot it returns −1; otherwise it steps one slot right in x only.
			if (this._selItem < this.itemsDragPos.Length - 1)
			{
				this._selItem++;
				this._toPosition = new Vector3(this.itemsDragPos[this._selItem].x, this._tr.localPosition.y, this._tr.localPosition.z);
				this._animLine = true;
				result = this._selItem;
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public int animToNearestItemDrag()
		{
			int result;
			if (this.itemsDragPos.Length > 1)
			{
				// The search starts from the span between the first and last slots, and a slot
				// must be strictly closer than that, so a position farther than the span from
				// every slot keeps the old _selItem.
				float minDist = Mathf.Abs(this.itemsDragPos[this.itemsDragPos.Length - 1].x - this.itemsDragPos[0].x);
				float localPositionX = this._tr.localPosition.x;
				for (int i = 0; i < this.itemsDragPos.Length; i++)
				{
					if (Mathf.Abs(localPositionX - this.itemsDragPos[i].x) < minDist)
					{
						minDist = Mathf.Abs(localPositionX - this.itemsDragPos[i].x);
						this._selItem = i;
					}
				}
				// Unlike the prev/next steps, this also moves to the slot's y.
				this._toPosition = new Vector3(this.itemsDragPos[this._selItem].x, this.itemsDragPos[this._selItem].y, this._tr.localPosition.z);
				this._animLine = true;
				result = this._selItem;
			}
			else
			{
				// A single slot or none returns −1 without moving.
				result = -1;
			}
			return result;
		}

		public void CompleteAnimItemDrag()
		{
			this._animLine = false;
			// Ends line motion at once by placing the item on its destination.
			this._tr.localPosition = this._toPosition;
		}

		public void setToItemPos(int item)
		{
			// Ignored when there are fewer than two slots or the index is past the last one.
			if (this.itemsDragPos.Length >= 2 && item < this.itemsDragPos.Length)
			{
				this._selItem = item;
				base.transform.localPosition = new Vector3(this.itemsDragPos[this._selItem].x, this.itemsDragPos[this._selItem].y, this._tr.localPosition.z);
			}
		}

		public int returnToCurrDragPos()
		{
			// Starts line motion back to the selected slot, in both x and y.
			this._toPosition = new Vector3(this.itemsDragPos[this._selItem].x, this.itemsDragPos[this._selItem].y, this._tr.localPosition.z);
			this._animLine = true;
			return this._selItem;
		}

		public Color SetColorScore8(int i)
		{
			this.itemScore = i;
			Color[] colors = new Color[]
			{
				Cyvibex.Utils.ColorUtils.HexToColor("00bbd7", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("0360a2", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("3f008c", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("347900", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("f6ed00", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("ec4800", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("bf0036", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("b30206", "")
			};
			// Indexes past the table fall back to the first color; the result also tints the
			// required sliced sprite.
			if (i < colors.Length)
			{
				this.itemColor = colors[i];
			}
			else
			{
				this.itemColor = colors[0];
			}
			base.gameObject.GetComponent<tk2dSlicedSprite>().color = this.itemColor;
			return this.itemColor;
		}

		public void SetColorScore_8(int i, ItemAnim.ScoreObjType type = ItemAnim.ScoreObjType.Bubble, bool setColorDef = false, string scoreText = null)
		{
			// Color is reset first, so an index of 8 or more leaves itemColor at its default and
			// changes nothing else.
			this.itemColor = default(Color);
			if (i < 8 && i < this.scoreList.Count)
			{
				this.itemScore = this.scoreList[i];
				this.itemColor = this.GetColorPalette8(i, type);
				tk2dSlicedSprite component = base.gameObject.GetComponent<tk2dSlicedSprite>();
				// The sprite is swapped only when the atlas has a sprite of that name, so a
				// missing sprite keeps the current one.
				string spriteName = ((type == ItemAnim.ScoreObjType.Bubble) ? "8primitiv_" : "diamond_") + i.ToString();
				if (component.GetSpriteIdByName(spriteName) > -1)
				{
					component.SetSprite(spriteName);
				}
				ISunText label = base.gameObject.GetComponentInChildren<ISunText>();
				if (label != null)
				{
					label.color = this.itemColor;
					// The label gets the palette color and a faint white shadow; scoreText
					// replaces its text only when non-empty.
					label.SetShadow(new Color(1f, 1f, 1f, 0.33f), default(Vector2));
					if (!string.IsNullOrEmpty(scoreText))
					{
						label.text = scoreText;
					}
				}
				if (setColorDef)
				{
					this.idxColorDef = i;
				}
			}
		}

		public void SetTextScore_8(string text, Color color = default(Color))
		{
			ISunText label = base.gameObject.GetComponentInChildren<ISunText>();
			if (label != null && !string.IsNullOrEmpty(text))
			{
				label.text = text;
				// Leaving color at its default keeps the label's current color.
				if (color != default(Color))
				{
					label.color = color;
				}
			}
		}

		public Color GetColorPalette8(int i, ItemAnim.ScoreObjType type = ItemAnim.ScoreObjType.Bubble)
		{
			string[] colors = new string[]
			{
				"850E0E",
				"931a4c",
				"a35025",
				"bd6E2a",
				"1A6F2B",
				"37236F",
				"03557B",
				"078E8E"
			};
			string[] colors2 = new string[]
			{
				"351312",
				"5a102f",
				"743a1a",
				"955824",
				"245a2e",
				"281b4a",
				"002b3d",
				"025c5c"
			};
			// Bubble takes the first table and Gem the second; the index is not range-checked
			// here.
			if (type == ItemAnim.ScoreObjType.Bubble)
			{
				return Cyvibex.Utils.ColorUtils.HexToColor(colors[i], "");
			}
			return Cyvibex.Utils.ColorUtils.HexToColor(colors2[i], "");
		}

		public Color SetColorPallete12(int i)
		{
			Color[] colors = new Color[]
			{
				Cyvibex.Utils.ColorUtils.HexToColor("b6312c", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("fbcb3e", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("4b9cd4", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("e8cca4", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("cf4c78", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("7fb152", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("344a95", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("87603e", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("f38331", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("00b3c1", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("685185", ""),
				Cyvibex.Utils.ColorUtils.HexToColor("242122", "")
			};
			// Indexes past the table fall back to the first color; only itemColor is set, no
			// sprite is touched.
			if (i < colors.Length)
			{
				this.itemColor = colors[i];
			}
			else
			{
				this.itemColor = colors[0];
			}
			return this.itemColor;
		}

		public void setCircleMotion(int AngleSetPosObj, Vector2 vCentr, float x_radius, float y_radius, float anim_speed, int stepAngle, int iShift, bool choiceSingle, float scaleMin, tk2dSlicedSprite slicedSprite = null, float colorMin = -1f)
		{
			this.stepAngleDef = stepAngle;
			this._x_radius = x_radius;
			this._y_radius = y_radius;
			this.anim_speedCircle = anim_speed;
			this._choiceSingle = choiceSingle;
			this.shift = iShift;
			this._angle = AngleSetPosObj;
			this.preZoom = 1.2f;
			if (colorMin < 0f)
			{
				// A negative colorMin means shading follows the same rate as scaling.
				colorMin = scaleMin;
			}
			this.fScaleShiftAnle = scaleMin / 180f;
			this.fColorShiftAnle = colorMin / 180f;
			Vector2 pos = this.getPosByAngle((float)AngleSetPosObj);
			float x = pos.x;
			float y = pos.y;
			// Places the item at the ellipse point for the start angle, measured from vCentr.
			this._tr.localPosition = new Vector3(vCentr.x + x, vCentr.y + y, this._tr.localPosition.z);
			this.targetPosition = new Vector3(this._tr.localPosition.x, this._tr.localPosition.y, this._tr.localPosition.z);
			this.circlPosZ = this._tr.localPosition.z;
			int dist = this._angle;
			if (dist > 180)
			{
				dist = 360 - dist;
			}
			// Scale and depth follow the distance from angle 0 (angles over 180 count from 360):
			// with scaleMin 0.5, angle 90 or 270 gives 1.2 × (1 − 0.25) = 0.9, and z grows by 90.
			this._tr.localScale = new Vector3(this.preZoom * (1f - this.fScaleShiftAnle * (float)dist), this.preZoom * (1f - this.fScaleShiftAnle * (float)dist), 1f);
			this._tr.localPosition = new Vector3(this._tr.localPosition.x, this._tr.localPosition.y, this.circlPosZ + (float)dist);
			if (slicedSprite != null)
			{
				this._slicedSprite = slicedSprite;
				float shade = 1f - this.fColorShiftAnle * (float)dist;
				this._slicedSprite.color = new Color(shade, shade, shade, 1f);
			}
			this.canimX = x;
			this.canimY = y;
			// Resetting anglePrev and the stored offsets makes later moves relative to this start
			// point.
			this.anglePrev = -1f;
			this.canimXp = this.canimX;
			this.canimYp = this.canimY;
		}

		public void RunAnimToAngle(int dstAngle)
		{
			this.stepA = this.getDistPosCircle((float)dstAngle);
			int dist = dstAngle;
			if (dist > 180)
			{
				dist = 360 - dist;
			}
			// The target is the current position plus the step from the last drawn ellipse point
			// to dstAngle, with depth for that angle.
			this.targetPosition = new Vector3(this._tr.localPosition.x + this.stepA.x, this._tr.localPosition.y + this.stepA.y, this.circlPosZ + (float)dist);
			this._targrtAngle = dstAngle;
			this.animToCircle = true;
		}

		public Vector2 DragAnimToAngle(int angleA, int iSign)
		{
			// Jumps straight to angleA instead of stepping through degrees; iSign sets the
			// direction later frames in circle mode use.
			if (this._angle != angleA)
			{
				this.stepA = this.getDistPosCircle((float)angleA);
				int dist = angleA;
				if (dist > 180)
				{
					dist = 360 - dist;
				}
				this.targetPosition = new Vector3(this._tr.localPosition.x + this.stepA.x, this._tr.localPosition.y + this.stepA.y, this.circlPosZ + (float)dist);
				this._sign = iSign;
				this._angle = angleA;
				if (this._angle >= 360)
				{
					this._angle = 0;
				}
			}
			Vector2 result = Vector2.zero;
			// Returns the position change, or zero when the angle has already been drawn.
			if ((float)this._angle != this.anglePrev)
			{
				result = this.fCircleMotion((float)this._angle);
				this.anglePrev = (float)this._angle;
			}
			return result;
		}

		private Vector2 fCircleMotion(float iAngle)
		{
			// shift turns the ellipse, so that angle shift lands on the positive x axis.
			float rad = (iAngle - (float)this.shift) * Mathf.Deg2Rad;
			float x = this._x_radius * Mathf.Cos(rad);
			float y = this._y_radius * Mathf.Sin(rad);
			Vector2 result = new Vector2(x - this.canimX, y - this.canimY);
			this.canimX = x;
			this.canimY = y;
			this.canimXp = this.canimX;
			this.canimYp = this.canimY;
			int dist = (int)iAngle;
			if (dist > 180)
			{
				dist = 360 - dist;
			}
			this._tr.localScale = new Vector3(this.preZoom * (1f - this.fScaleShiftAnle * (float)dist), this.preZoom * (1f - this.fScaleShiftAnle * (float)dist), 1f);
			// Moves by the difference from the previous ellipse point and sets scale, depth and
			// shade for the angle in one pass.
			this._tr.localPosition = new Vector3(this._tr.localPosition.x + result.x, this._tr.localPosition.y + result.y, this.circlPosZ + (float)dist);
			if (this._slicedSprite != null)
			{
				float shade = 1f - this.fColorShiftAnle * (float)dist;
				this._slicedSprite.color = new Color(shade, shade, shade, 1f);
			}
			return result;
		}

		private Vector2 getDistPosCircle(float iAngle)
		{
			float rad = (iAngle - (float)this.shift) * Mathf.Deg2Rad;
			float x = this._x_radius * Mathf.Cos(rad);
			float y = this._y_radius * Mathf.Sin(rad);
			// Measured from the last drawn point, so it gives a move rather than a position.
			return new Vector2(x - this.canimXp, y - this.canimYp);
		}

		private Vector2 getPosByAngle(float iAngle)
		{
			float rad = (iAngle - (float)this.shift) * Mathf.Deg2Rad;
			float x = this._x_radius * Mathf.Cos(rad);
			float y = this._y_radius * Mathf.Sin(rad);
			return new Vector2(x, y);
		}

		public int Angle
		{
			get
			{
				return this._angle;
			}
			set
			{
				this._angle = value;
			}
		}

		public int angleSign
		{
			get
			{
				return this._sign;
			}
			set
			{
				this._sign = value;
			}
		}

		private void Awake()
		{
			this._tr = base.transform;
			// The initial x scale becomes the default for all three axes in later resets.
			this._defaultScale = base.gameObject.transform.localScale.x;
		}

		private void LateUpdate()
		{
			// freeze pauses every per-frame mode; setToStartPos clears it.
			if (!this.freeze)
			{
				this.f_Animation();
			}
		}

		public delegate void EffectEnd();

		public delegate void AnimEnd();

		/// <summary>
		/// Chooses the palette table and the sprite-name prefix in the score-coloring methods.
		/// </summary>
		public enum ScoreObjType
		{
			Bubble,
			Gem
		}
	}
}
