// Stands in for DOTween (DG.Tweening): ShortcutExtensions, the DO... tweens of Transforms (move, scale, rotate, punch,
// shake), Materials and AudioSources, and the DOKill/DOComplete/DOPause/DOPlay controls by target.
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static partial class ShortcutExtensions
	{
		static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
			Vector3 endValue, float duration, AxisConstraint axis, bool snapping)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.ApplyTo(getter, setter, endValue, duration, Vector3Plugin.Instance);
			t.plugOptions.axisConstraint = axis;
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0, 0, endValue), duration, AxisConstraint.Z, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0, 0, endValue), duration, AxisConstraint.Z, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration, AxisConstraint.None, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, false);
		}

		static TweenerCore<Quaternion, Vector3, QuaternionOptions> RotationTween(object target, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter,
			Vector3 endValue, float duration, RotateMode mode)
		{
			TweenerCore<Quaternion, Vector3, QuaternionOptions> t = DOTween.ApplyTo(getter, setter, endValue, duration, QuaternionPlugin.Instance);
			t.plugOptions.rotateMode = mode;
			t.target = target;
			return t;
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return RotationTween(target, () => target.rotation, x => target.rotation = x, endValue, duration, mode);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return RotationTween(target, () => target.localRotation, x => target.localRotation = x, endValue, duration, mode);
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
		{
			// A duration of zero or less gives null with no message here, and the same holds in
			// the shake methods below. DOTween also returns null in that case, but it first logs a
			// warning when its log priority is above zero.
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Punch(() => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity);
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity);
			t.target = target;
			return t;
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Punch(() => target.localRotation.eulerAngles,
				x => target.localRotation = Quaternion.Euler(x), punch, duration, vibrato, elasticity);
			t.target = target;
			return t;
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			return target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Shake(() => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, randomness, fadeOut);
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
		{
			return target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
		{
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Shake(() => target.localRotation.eulerAngles,
				x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, randomness, fadeOut);
			t.target = target;
			return t;
		}

		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
		{
			if (duration <= 0)
			{
				return null;
			}
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Shake(() => target.localScale, x => target.localScale = x, duration,
				new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
			t.target = target;
			return t;
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
		{
			TweenerCore<Color, Color, ColorOptions> t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
			t.target = target;
			return t;
		}

		// Fades the volume (kept within 0..1).
		public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
		{
			endValue = endValue < 0 ? 0 : endValue > 1 ? 1 : endValue;
			TweenerCore<float, float, FloatOptions> t = DOTween.To(() => target.volume, x => target.volume = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return DOTween.Complete(target, withCallbacks);
		}

		public static int DOPause(this Component target)
		{
			return DOTween.Pause(target);
		}

		public static int DOPlay(this Component target)
		{
			return DOTween.Play(target);
		}
	}
}
