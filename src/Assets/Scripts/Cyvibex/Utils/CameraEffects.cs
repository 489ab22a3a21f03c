/*
 * Briefly blurs the main camera by raising its Blur component's iterations from 1 to 10, lowering
 * them back to 0, and then disabling it.
 */
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Cyvibex.Utils
{
	public class CameraEffects : CyvibexController
	{
		public void DoBlur(float duration) {
			StartCoroutine (DoBlurIe (duration));
		}

		private IEnumerator DoBlurIe(float duration) {
			Blur blurScript = mainCamera.GetComponent<Blur> ();
			blurScript.enabled = true;
			// Twenty waits of duration/20 each make the effect last about duration; for example, 2
			// s gives 0.1 s steps.
			float stepTime = duration / 2f / 10f;
			for (int blurIterations = 1; blurIterations <= 10; ++blurIterations) {
				yield return new WaitForSeconds (stepTime);
				blurScript.iterations = blurIterations;
			}
			for (int blurIterations = 9; blurIterations >= 0; --blurIterations) {
				yield return new WaitForSeconds (stepTime);
				blurScript.iterations = blurIterations;
			}                
			blurScript.enabled = false;
		}
	}
}
