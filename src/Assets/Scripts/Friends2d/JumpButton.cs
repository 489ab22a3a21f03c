/*
 * Sets a static jump flag from the space key or from mouse presses on this object, and animates
 * the child JumpButton's material alpha. The button pulses at start, brightens while pressed and
 * dims on release.
 */
using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
	public class JumpButton : MonoBehaviour
	{
		Transform jumpButton;
		Material jumpMat;
		public static bool isJump = false;
		void Start()
		{
			jumpButton = transform.Find("JumpButton");
			jumpMat = jumpButton.GetComponent<Renderer>().material;

			// The alpha swings between its current value and 0.2 over 1 s per leg, yoyo-looping
			// four times, then settles at 0.2.
			DOTween.ToAlpha(()=>jumpMat.color, x=> jumpMat.color = x, 0.2f, 1f).
			SetEase(Ease.InOutQuad).
			SetLoops(4, LoopType.Yoyo).
			OnComplete(() => {
				DOTween.ToAlpha(()=>jumpMat.color, x=> jumpMat.color = x, 0.2f, 0.5f); 
			});
		}

		/// <summary>
		/// Keyboard and mouse both write the same flag, so whichever event came last decides it.
		/// </summary>
		void Update()
		{
			if(Input.GetKeyDown(KeyCode.Space))
			{
				isJump = true;
			}
			else if(Input.GetKeyUp(KeyCode.Space))
			{
				isJump = false;
			}
		}

		void OnMouseDown()
		{
			DOTween.ToAlpha(() => jumpMat.color, x => jumpMat.color = x, 1f, 0.2f); 
			isJump = true;
		}

		void OnMouseUp()
		{
			DOTween.ToAlpha(() => jumpMat.color, x => jumpMat.color = x, 0.2f, 0.2f); 
			isJump = false;

		}
	}
}
