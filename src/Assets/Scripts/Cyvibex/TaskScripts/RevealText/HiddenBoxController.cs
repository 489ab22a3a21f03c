/*
 * Shows one puzzle box whose sprite colour tweens between the shared static activeColor and
 * disabledColor as On changes, plus a small dot marker shown while MustBeOn is set. Start creates
 * the marker and caches the sprite, so it must run before the On or MustBeOn setters take effect
 * on them and before Update. Setting On is passed down the ChildBox chain. Update drives the dot's
 * alpha by the chosen AnimationType after a two-second hold that ResetTime restarts.
 */
using UnityEngine;
using Cyvibex.TaskScripts.Common;
using DG.Tweening;

namespace Cyvibex.TaskScripts.RevealText {
    public class HiddenBoxController : MonoBehaviour {
		public enum AnimationType {
			Static,
			Wave,
			Random,
			Snake
		}

		public const float DefaultScale = 0.8f;
		public const float CheckedScale = 1f;
		public const float DotScale = 0.5f;

		public static Color activeColor;
		public static Color disabledColor;
		public static Color dotColor;
		public static Color minimapColor;

		public float animDuration = 1f;

		bool on = false;
		bool mustBeOn = false;

		/// <summary>
		/// Setting On re-runs the colour tween and passes the same value to ChildBox, so linked
		/// boxes switch together.
		/// </summary>
		public bool On {
			set {
				this.on = value;
				UpdateLabel();
				if (ChildBox != null) {
					ChildBox.On = on;
				}
			}
			get {
				return on;
			}
		}


		public bool MustBeOn {
			set {
				this.mustBeOn = value;
				UpdateLabel();
			}
			get {
				return mustBeOn;
			}
		}

		GameObject mark;
		float time = 0;
		public AnimationType Animation;

		private void UpdateLabel() {
			if (mark != null) {
				mark.SetActive(mustBeOn);
			}
			// The running tween is killed first so two tweens never write sprite.color at once;
			// switching on is instant, switching off fades over animDuration after a delay.
			if (tw != null && tw.IsActive())
				tw.Kill();
			tw = DOTween.To(() => sprite.color, (c) => sprite.color = c, on ? activeColor : disabledColor, on ? 0 : animDuration).SetDelay(on ? 0 : DefaultScale)
				.OnComplete(() => { });
		}

		public void Start() {
			sprite = GetComponent<tk2dSlicedSprite>();
			mark = TaskUtils.CreatePanel(gameObject.transform, new Vector3(), new Vector2(80, 80), 1f, CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red);
			mark.name = "mark";
			mark.GetComponent<tk2dSlicedSprite>().color = dotColor;
			mark.SetActive(mustBeOn);
			mark.transform.localScale = new Vector3(DotScale, DotScale, DotScale);
			mark.transform.localPosition = new Vector3(0, 0, -1);
		}

		public HiddenBoxController ChildBox;
		tk2dSlicedSprite sprite;

		public bool CheckedByHelper;

		public void AnimateScale() {
			
		}

		public int IndexX;

		public void Update() {
			if (!mark.activeSelf || Animation == AnimationType.Static)
				return;
			time += Time.deltaTime;
			tk2dSlicedSprite markSprite = mark.GetComponent<tk2dSlicedSprite>();
			float markAlpha = markSprite.color.a;
			// For two seconds after start or ResetTime the dot stays fully opaque before the
			// animation mode takes over.
			if (time >= 2) {
				float k;
				switch (Animation) {
					case AnimationType.Static:
						k = 0;
						break;
					case AnimationType.Wave:
						k = Mathf.Sin(Time.time * 2 + (transform.localPosition.x / markSprite.dimensions.x + transform.localPosition.y / markSprite.dimensions.y) / 2);
						break;
					case AnimationType.Random:
						// Noise shifted by 0.4 and scaled by 30 mostly saturates after clamping:
						// noise 0.45 gives 1.5 (clamped to 1), 0.38 gives -0.6 (clamped to 0).
						k = (Mathf.PerlinNoise(Time.time * 0.3f + (transform.localPosition.x / markSprite.dimensions.x) * 64, (transform.localPosition.y / markSprite.dimensions.y) * 64) - 0.4f) * 30;
						break;
					default:
					case AnimationType.Snake:
						// Lights boxes whose IndexX mod 5 matches the current whole second mod 5;
						// at Time.time 7.3 the value is 2, so columns 2, 7, 12 glow.
						k = Mathf.Floor(Time.time % 5) == (IndexX % 5) ? 1f : 0f;
						break;
				}
				if (Animation != AnimationType.Snake) {
					markAlpha = k;
				} else {
					// Snake eases toward its target at about 8 per second instead of jumping.
					markAlpha += (k - markAlpha) * Time.deltaTime * 8;
				}
			} else {
				markAlpha = 1;
			}
			// Rebuilt as white, replacing the dotColor set in Start once an animated mode runs.
			markSprite.color = new Color(1, 1, 1, Mathf.Clamp(markAlpha, 0, 1));
		}

		public void ResetTime() {
			time = 0;
		}

		DG.Tweening.Tween tw;
	}
}
