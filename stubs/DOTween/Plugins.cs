// Stands in for DOTween (DG.Tweening.Plugins): the value plugins that turn a tween's eased progress into a float, Vector2,
// Vector3 (whole or one axis), Color (whole or alpha), rotation (Euler angles in a RotateMode) or a punch/shake path.
using System;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins
{
	internal abstract class TweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
	{
		internal abstract T2 ConvertToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 value);
		internal abstract void SetRelativeEndValue(TweenerCore<T1, T2, TPlugOptions> t);
		internal abstract void SetChangeValue(TweenerCore<T1, T2, TPlugOptions> t);
		internal abstract void EvaluateAndApply(TweenerCore<T1, T2, TPlugOptions> t, float elapsed);
	}

	// Component-wise arithmetic on the Unity value types.
	internal static class Vec
	{
		internal static Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		internal static Vector3 Sub(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		internal static Vector3 Mul(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}

		internal static Vector3 Round(Vector3 a)
		{
			return new Vector3((float)Math.Round(a.x), (float)Math.Round(a.y), (float)Math.Round(a.z));
		}

		internal static float Magnitude(Vector3 a)
		{
			return (float)Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
		}

		internal static Vector3 ClampMagnitude(Vector3 a, float max)
		{
			float m = Magnitude(a);
			return m > max && m > 0 ? Mul(a, max / m) : a;
		}

		internal static Vector2 Add(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		internal static Vector2 Sub(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		internal static Vector2 Mul(Vector2 a, float f)
		{
			return new Vector2(a.x * f, a.y * f);
		}

		internal static Color Add(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		internal static Color Sub(Color a, Color b)
		{
			return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
		}

		internal static Color Mul(Color a, float f)
		{
			return new Color(a.r * f, a.g * f, a.b * f, a.a * f);
		}
	}

	internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
	{
		internal static readonly FloatPlugin Instance = new FloatPlugin();

		internal override float ConvertToStartValue(TweenerCore<float, float, FloatOptions> t, float value)
		{
			return value;
		}

		internal override void SetRelativeEndValue(TweenerCore<float, float, FloatOptions> t)
		{
			t.endValue += t.startValue;
		}

		internal override void SetChangeValue(TweenerCore<float, float, FloatOptions> t)
		{
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void EvaluateAndApply(TweenerCore<float, float, FloatOptions> t, float elapsed)
		{
			float value = t.startValue + t.changeValue * t.IncrementalLoops + t.changeValue * t.EasedProgress(elapsed);
			t.setter(t.plugOptions.snapping ? (float)Math.Round(value) : value);
		}
	}

	internal sealed class Vector2Plugin : TweenPlugin<Vector2, Vector2, VectorOptions>
	{
		internal static readonly Vector2Plugin Instance = new Vector2Plugin();

		internal override Vector2 ConvertToStartValue(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 value)
		{
			return value;
		}

		internal override void SetRelativeEndValue(TweenerCore<Vector2, Vector2, VectorOptions> t)
		{
			t.endValue = Vec.Add(t.startValue, t.endValue);
		}

		internal override void SetChangeValue(TweenerCore<Vector2, Vector2, VectorOptions> t)
		{
			t.changeValue = Vec.Sub(t.endValue, t.startValue);
		}

		/// <summary>
		/// This stub never reads plugOptions.axisConstraint for Vector2 tweens, in SetChangeValue
		/// or here, so the whole vector is always set. DOTween's Vector2 plugin, like the Vector3
		/// one above, changes only the constrained axis and keeps the other one.
		/// </summary>
		internal override void EvaluateAndApply(TweenerCore<Vector2, Vector2, VectorOptions> t, float elapsed)
		{
			Vector2 start = Vec.Add(t.startValue, Vec.Mul(t.changeValue, t.IncrementalLoops));
			Vector2 value = Vec.Add(start, Vec.Mul(t.changeValue, t.EasedProgress(elapsed)));
			if (t.plugOptions.snapping)
			{
				value = new Vector2((float)Math.Round(value.x), (float)Math.Round(value.y));
			}
			t.setter(value);
		}
	}

	internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
	{
		internal static readonly Vector3Plugin Instance = new Vector3Plugin();

		internal override Vector3 ConvertToStartValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value)
		{
			return value;
		}

		internal override void SetRelativeEndValue(TweenerCore<Vector3, Vector3, VectorOptions> t)
		{
			t.endValue = Vec.Add(t.startValue, t.endValue);
		}

		internal override void SetChangeValue(TweenerCore<Vector3, Vector3, VectorOptions> t)
		{
			switch (t.plugOptions.axisConstraint)
			{
				case AxisConstraint.X:
					t.changeValue = new Vector3(t.endValue.x - t.startValue.x, 0, 0);
					break;
				case AxisConstraint.Y:
					t.changeValue = new Vector3(0, t.endValue.y - t.startValue.y, 0);
					break;
				case AxisConstraint.Z:
					t.changeValue = new Vector3(0, 0, t.endValue.z - t.startValue.z);
					break;
				default:
					t.changeValue = Vec.Sub(t.endValue, t.startValue);
					break;
			}
		}

		internal override void EvaluateAndApply(TweenerCore<Vector3, Vector3, VectorOptions> t, float elapsed)
		{
			Vector3 start = Vec.Add(t.startValue, Vec.Mul(t.changeValue, t.IncrementalLoops));
			Vector3 value = Vec.Add(start, Vec.Mul(t.changeValue, t.EasedProgress(elapsed)));
			if (t.plugOptions.snapping)
			{
				value = Vec.Round(value);
			}
			if (t.plugOptions.axisConstraint == AxisConstraint.None)
			{
				t.setter(value);
				return;
			}
			// A one-axis tween leaves the other axes as they are now.
			Vector3 current = t.getter();
			switch (t.plugOptions.axisConstraint)
			{
				case AxisConstraint.X:
					current.x = value.x;
					break;
				case AxisConstraint.Y:
					current.y = value.y;
					break;
				default:
					current.z = value.z;
					break;
			}
			t.setter(current);
		}
	}

	internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
	{
		internal static readonly ColorPlugin Instance = new ColorPlugin();

		internal override Color ConvertToStartValue(TweenerCore<Color, Color, ColorOptions> t, Color value)
		{
			return value;
		}

		internal override void SetRelativeEndValue(TweenerCore<Color, Color, ColorOptions> t)
		{
			t.endValue = Vec.Add(t.startValue, t.endValue);
		}

		internal override void SetChangeValue(TweenerCore<Color, Color, ColorOptions> t)
		{
			t.changeValue = Vec.Sub(t.endValue, t.startValue);
		}

		internal override void EvaluateAndApply(TweenerCore<Color, Color, ColorOptions> t, float elapsed)
		{
			Color start = Vec.Add(t.startValue, Vec.Mul(t.changeValue, t.IncrementalLoops));
			Color value = Vec.Add(start, Vec.Mul(t.changeValue, t.EasedProgress(elapsed)));
			if (!t.plugOptions.alphaOnly)
			{
				t.setter(value);
				return;
			}
			// An alpha tween leaves the colour channels as they are now.
			Color current = t.getter();
			current.a = value.a;
			t.setter(current);
		}
	}

	// Rotations: the start and end values are Euler angles; Fast takes the shortest way (within 360 degrees),
	// FastBeyond360 turns the full difference, LocalAxisAdd adds the angles to the start rotation.
	internal sealed class QuaternionPlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
	{
		internal static readonly QuaternionPlugin Instance = new QuaternionPlugin();

		internal override Vector3 ConvertToStartValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion value)
		{
			return value.eulerAngles;
		}

		internal override void SetRelativeEndValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
		{
			t.endValue = Vec.Add(t.startValue, t.endValue);
		}

		internal override void SetChangeValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
		{
			RotateMode mode = t.plugOptions.rotateMode;
			if (mode == RotateMode.Fast && !t.isRelative)
			{
				Vector3 change = Vec.Sub(t.endValue, t.startValue);
				t.changeValue = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
			}
			else if (mode == RotateMode.FastBeyond360 || t.isRelative)
			{
				t.changeValue = Vec.Sub(t.endValue, t.startValue);
			}
			else
			{
				t.changeValue = t.endValue;
			}
		}

		// The same turn as 'angle' degrees, in (-180, 180].
		static float Shortest(float angle)
		{
			angle %= 360;
			if (angle > 180)
			{
				angle -= 360;
			}
			else if (angle <= -180)
			{
				angle += 360;
			}
			return angle;
		}

		internal override void EvaluateAndApply(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float elapsed)
		{
			float eased = t.EasedProgress(elapsed);
			Vector3 start = Vec.Add(t.startValue, Vec.Mul(t.changeValue, t.IncrementalLoops));
			switch (t.plugOptions.rotateMode)
			{
				case RotateMode.LocalAxisAdd:
					// Turns about the object's own axes, from the start rotation.
					t.setter(Quaternion.Euler(start) * Quaternion.Euler(Vec.Mul(t.changeValue, eased)));
					break;
				default:
					t.setter(Quaternion.Euler(Vec.Add(start, Vec.Mul(t.changeValue, eased))));
					break;
			}
		}
	}

	// Punches and shakes: a path of offsets from the start value (the last one zero), each segment eased on its own.
	internal sealed class Vector3ArrayPlugin : TweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
	{
		internal static readonly Vector3ArrayPlugin Instance = new Vector3ArrayPlugin();

		internal override Vector3[] ConvertToStartValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 value)
		{
			return new Vector3[] { value };
		}

		internal override void SetRelativeEndValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
		{
		}

		internal override void SetChangeValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
		{
			t.changeValue = t.endValue;
		}

		internal override void EvaluateAndApply(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float elapsed)
		{
			Vector3 origin = t.startValue[0];
			Vector3[] offsets = t.endValue;
			float[] durations = t.plugOptions.durations;
			Vector3 offset = offsets[offsets.Length - 1];
			float segmentStart = 0;
			for (int i = 0; i < offsets.Length; i++)
			{
				float segmentEnd = segmentStart + durations[i];
				if (elapsed < segmentEnd || i == offsets.Length - 1)
				{
					Vector3 from = i == 0 ? new Vector3(0, 0, 0) : offsets[i - 1];
					float eased = elapsed >= segmentEnd ? 1 : Core.EaseManager.Evaluate(t.easeType, elapsed - segmentStart,
						durations[i], t.easeOvershootOrAmplitude, t.easePeriod);
					offset = Vec.Add(from, Vec.Mul(Vec.Sub(offsets[i], from), eased));
					break;
				}
				segmentStart = segmentEnd;
			}
			Vector3 value = Vec.Add(origin, offset);
			t.setter(t.plugOptions.snapping ? Vec.Round(value) : value);
		}
	}
}
