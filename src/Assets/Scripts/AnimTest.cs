/*
 * On Start, animates this object toward x = 1.5 (keeping its local y and z) with the effect picked
 * by NumEffect over duration seconds. DoTweenEffect runs a coroutine that builds DOTween tweens or
 * sequences of local move, scale, rotation, punch and shake for effect numbers 0 to 8. Apearence
 * chooses between an appear variant, which starts from scale 0.1 and grows, and a leave variant,
 * which shrinks or shakes. Effects 6 to 8 replace the given end position and loop forever in yoyo
 * mode. A zero duration snaps the object to endPos with no animation.
 */
using UnityEngine;

using System.Collections;

using DG.Tweening;


public class AnimTest : MonoBehaviour
{
	private Transform _tr;

	/// <summary>
	/// Default 6 selects the endless rocking effect; values outside 0 to 8 hit the default branch
	/// and do nothing.
	/// </summary>
	public int	 NumEffect  = 6;
	public float duration = 4;

	void Start()
	{
		// Cached because the coroutine and the OnComplete callbacks all animate the same
		// transform.
		_tr = transform;

		Vector3 endPos = new Vector3(1.5f, _tr.localPosition.y, _tr.localPosition.z);
		DoTweenEffect (endPos, NumEffect, duration);
	}
		
		
		
	public void DoTweenEffect(Vector3 endPos, int effectNum, float duration, bool Apearence = true)
	{
		StartCoroutine (eDoTweenEffect (endPos, effectNum, duration, Apearence));
	}


	// blink and moving
	IEnumerator eDoTweenEffect(Vector3 endPos, int effectNum, float duration, bool Apearence = true)
	{
		// Zero duration skips every effect, including 6 to 8, and places the object at endPos
		// immediately.
		if (duration == 0) {
			_tr.localPosition = endPos;
			yield break;
		}
				
		switch (effectNum) {
		// Move
		case 0:
			Sequence s0 = DOTween.Sequence ();
			if (Apearence) {
				// The move lasts duration / 1.9, so with duration 4 it finishes after about 2.1
				// seconds.
				_tr.DOLocalMove (endPos, duration / 1.9f)
					.SetEase (Ease.InOutQuad);
			}
			else {
				_tr.DOLocalMove (endPos, duration / 1.9f)
							.SetEase (Ease.OutQuad);
			}
			break;
						
		// Blink and show Scale
		case 1:
			Sequence s1 = DOTween.Sequence ();
			if (Apearence) 
			{
				// Shrinks to 0.1 and waits one frame so the object is small before it moves and
				// grows back.
				_tr.localScale = new Vector3 (0.1f, 0.1f, 1);

				yield return null;
				s1 = DOTween.Sequence ();
				s1.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InOutQuad));
				// The grow-to-1 tween starts at duration / 5 and runs a full duration, so with
				// duration 4 it starts at 0.8 s and ends at 4.8 s, after the move; only then does
				// the upward punch play.
				s1.Insert (duration / 5f, _tr.DOScale (new Vector3 (1f, 1f, 1), duration).SetEase (Ease.InQuart)
						.OnComplete(() => 
							{
								_tr.DOPunchPosition (new Vector3(0f, 10, 0), 0.3f, 10, 1);
							}));
				}
			else 
				{
					s1 = DOTween.Sequence ();
					s1.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InQuart));
					// Leaving plays a short punch at 0.05 s and shrinks to 0.1 from 0.4 s over
					// duration / 1.8, while the move eases in.
					s1.Insert (0.05f, _tr.DOPunchPosition (new Vector3 (0f, 10, 0), 0.3f, 10, 1));
					s1.Insert (0.4f, _tr.DOScale (new Vector3 (0.1f, 0.1f, 1), duration / 1.8f).SetEase (Ease.Linear));
				}
				break;
						
		case 2:
			Sequence s2 = DOTween.Sequence ();
			if (Apearence) 
				{
					_tr.localScale = new Vector3 (0.1f, 0.1f, 1);
					yield return null;

					s2 = DOTween.Sequence ();
					s2.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InOutQuad));
					s2.Insert (duration / 5f, _tr.DOScale (new Vector3 (1f, 1f, 1), duration).SetEase (Ease.InQuart)
						.OnComplete(()=>
						{
							_tr.DOShakeScale(0.3f, 0.2f, 20, 90 , true);
						}));
				}
				else 
				{
					// Flips the target's x sign, so the object leaves toward the opposite side;
					// 1.5 becomes -1.5.
					endPos.x = - endPos.x;	
					s2 = DOTween.Sequence ();
					// Shake comes first; the move starts at 0.2 s and the shrink at 0.4 s.
					s2.Append (_tr.DOShakeScale(0.3f, 0.2f, 20, 90 , true));
					s2.Insert (0.2f, _tr.DOLocalMove (endPos, duration).SetEase (Ease.InQuart));
					s2.Insert (0.4f, _tr.DOScale (new Vector3 (0.1f, 0.1f, 1), duration / 1.8f).SetEase (Ease.Linear));
				}
			break;
		case 3:
			Sequence s3 = DOTween.Sequence ();
			if (Apearence) {
				_tr.localScale = new Vector3 (0.1f, 0.1f, 1);
				yield return null;

				s3.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InOutQuad));
				s3.Insert (duration / 5f, _tr.DOScale (new Vector3 (1f, 1f, 1), duration).SetEase (Ease.InQuart));
			}
			else {
				// Leaving: the move eases in while the scale drops to 0.1 from 0.2 s over half the
				// duration.
				s3.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InQuart));
				s3.Insert (0.2f, _tr.DOScale (new Vector3 (0.1f, 0.1f, 1), duration / 2f).SetEase (Ease.Linear));
			}
			break;
						
		case 4:
			Sequence s4 = DOTween.Sequence ();
			if (Apearence) {
				_tr.localScale = new Vector3 (0.1f, 0.1f, 1);
				yield return null;
												
				s4.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InOutQuad));
				s4.Insert (duration / 5f, _tr.DOScale (new Vector3 (1f, 1f, 1), duration).SetEase (Ease.InQuart)
					.OnComplete(() =>
					{
						_tr.DOShakeScale(0.2f, 0.2f, 10, 90, true);						
					}));

			}
			else {							
				s4.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InQuart));
				s4.Insert (0.2f, _tr.DOScale (new Vector3 (0.1f, 0.1f, 1), duration / 2f).SetEase (Ease.Linear));
				// Unlike effect 3, the leave variant adds a short shake near the start.
				s4.Insert (0.05f, _tr.DOShakeScale (0.2f, 0.2f, 10, 90, true));
			}
			break;
						
		case 5:
			if (Apearence) {
				_tr.localScale = new Vector3 (0.1f, 0.1f, 1);
				yield return null;

				// s4 is declared in the case 4 section; all switch sections share one scope, so
				// this case and 6 to 8 depend on that declaration staying there.
				s4 = DOTween.Sequence ();
				s4.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.OutQuad)
						.OnComplete (()=>
									{
										_tr.DOShakeScale(0.3f, 0.2f, 20, 90 , true);
									}));
				// Spin and growth both start at one fifth of the duration and last four fifths;
				// with duration 4 they run from 0.8 s to 4 s, ending with the move.
				s4.Insert (duration *1/5f, _tr.DOLocalRotate (new Vector3 (0f, 0f, 360), duration *4/5f, RotateMode.FastBeyond360));
				s4.Insert (duration *1/5f, _tr.DOScale (new Vector3 (1f, 1f, 1), duration *4/5f).SetEase (Ease.InQuart));
			} else {
				s4 = DOTween.Sequence ();
				s4.Append (_tr.DOLocalMove (endPos, duration).SetEase (Ease.InQuart));
				s4.Insert (0f, _tr.DOShakeScale(0.2f, 0.2f, 20, 90 , true));
				s4.Insert (duration *1/5f, 
								_tr.DOScale (new Vector3 (0.1f, 0.1f, 1), duration *4/5f).SetEase (Ease.Linear));
				// The leave spin covers 200 degrees over the same window as the shrink.
				s4.Insert (duration *1/5f,
								_tr.DOLocalRotate (new Vector3 (0f, 0f, 200), duration*4/5f, RotateMode.FastBeyond360));
			}
			break;
						
		case 6:
			// Ignores the passed endPos and always targets x = 1.5 at the current y and z.
			endPos = new Vector3(1.5f, _tr.localPosition.y, _tr.localPosition.z);
			yield return null;

			s4 = DOTween.Sequence ();
			s4.Append (_tr.DOLocalMove (endPos, duration, false));
			// Four quarter-length rotations alternate between +10 and -10 degrees on z; with
			// duration 4 they start at 0, 1, 2 and 3 seconds.
			s4.Insert (0 * duration / 4, _tr.DOLocalRotate (new Vector3 (0, 0, 10), duration / 4, RotateMode.Fast));
			s4.Insert (1 * duration / 4, _tr.DOLocalRotate (new Vector3 (0, 0, -10), duration / 4, RotateMode.Fast));
			s4.Insert (2 * duration / 4, _tr.DOLocalRotate (new Vector3 (0, 0, 10), duration / 4, RotateMode.Fast));
			s4.Insert (3 * duration / 4, _tr.DOLocalRotate (new Vector3 (0, 0, -10), duration / 4, RotateMode.Fast));
			// A loop count of -1 repeats forever, playing forward then backward.
			s4.SetLoops (-1, LoopType.Yoyo);
			break;

		case 7:
			// Target angles are 344 and 360 degrees on x and y, with z read from localRotation.z.
			endPos = new Vector3 (344, 360, _tr.localRotation.z);
			yield return null;
			s4 = DOTween.Sequence ();
			s4.Append (_tr.DOLocalRotate (endPos, duration, RotateMode.FastBeyond360)
					   .SetEase (Ease.Linear));
			s4.SetLoops (-1, LoopType.Yoyo);
			break;

		case 8:
			// Moves only along y, to 10.55, while spinning to 300 degrees, both linear and
			// endlessly yoyoed.
			endPos = new Vector3 (_tr.localPosition.x, 10.55f, _tr.localPosition.z);
			yield return null;
			s4 = DOTween.Sequence ();
			s4.Append (_tr.DOLocalMove		 (endPos, duration, false).SetEase (Ease.Linear));
			s4.Insert (0, _tr.DOLocalRotate (new Vector3 (0, 0, 300), duration, RotateMode.Fast)
						.SetEase	 (Ease.Linear));
			s4.SetLoops (-1, LoopType.Yoyo);

			break;

		default:
			break;
		}
	}	
		
	void DoEffectSequence (Vector3 endPos)
	{
		var duration = 1f;
		Sequence s4 = DOTween.Sequence ();
		// SetRelative makes endPos an offset from the current position rather than a target.
		s4.Append (_tr.DOLocalMove (endPos, duration, false).SetRelative ().SetEase (Ease.InOutQuad));
		// Tilts 45 degrees on x over half the duration and back over the other half via two yoyo
		// loops.
		s4.Insert (0, _tr.DORotate (new Vector3 (45,0,0), duration/2, RotateMode.Fast).SetLoops(2 , LoopType.Yoyo).SetEase (Ease.InQuad));
		s4.SetLoops (1, LoopType.Yoyo);
	}
		
	void Update ()
	{
	}
}
