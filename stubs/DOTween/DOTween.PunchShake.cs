// Stands in for DOTween (DG.Tweening): the punch and shake paths: 'vibrato' moves a second away from the start value and
// back, each smaller than the one before (punch: along the punch vector, alternating; shake: in random directions).
using System;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static partial class DOTween
	{
		static readonly System.Random shakeRandom = new System.Random();

		// Durations of 'count' segments filling 'duration': growing ones (so the moves slow down) or equal ones.
		static float[] SegmentDurations(float duration, int count, bool growing)
		{
			float[] durations = new float[count];
			float sum = 0;
			for (int i = 0; i < count; i++)
			{
				durations[i] = growing ? duration * (i + 1) / count : duration / count;
				sum += durations[i];
			}
			for (int i = 0; i < count; i++)
			{
				durations[i] *= duration / sum;
			}
			return durations;
		}

		static int Iterations(int vibrato, float duration)
		{
			int count = (int)(vibrato * duration);
			return count < 2 ? 2 : count;
		}

		internal static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter,
			Vector3 direction, float duration, int vibrato, float elasticity)
		{
			elasticity = Math.Max(0, Math.Min(1, elasticity));
			float strength = Vec.Magnitude(direction);
			int count = Iterations(vibrato, duration);
			float decay = strength / count;
			Vector3[] offsets = new Vector3[count];
			for (int i = 0; i < count - 1; i++)
			{
				if (i == 0)
				{
					offsets[i] = direction;
				}
				else if (i % 2 != 0)
				{
					offsets[i] = Vec.Mul(Vec.ClampMagnitude(direction, strength * elasticity), -1);
				}
				else
				{
					offsets[i] = Vec.ClampMagnitude(direction, strength);
				}
				strength -= decay;
			}
			offsets[count - 1] = new Vector3(0, 0, 0);
			return PathTween(getter, setter, offsets, duration, SegmentDurations(duration, count, true));
		}

		// strength: the largest offset on each axis; the moves turn round roughly opposite each time, 'randomness' degrees off.
		internal static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter,
			float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
		{
			int count = Iterations(vibrato, duration);
			Vector3[] offsets = new Vector3[count];
			float magnitude = 1;
			float decay = 1f / count;
			double angle = shakeRandom.NextDouble() * 360;
			for (int i = 0; i < count - 1; i++)
			{
				if (i > 0)
				{
					angle = angle - 180 + (shakeRandom.NextDouble() * 2 - 1) * randomness;
				}
				double tilt = (shakeRandom.NextDouble() * 2 - 1) * randomness;
				double a = angle * Math.PI / 180;
				double b = tilt * Math.PI / 180;
				// A direction in the XY plane, tilted out of it about the Y axis.
				Vector3 direction = new Vector3((float)(Math.Cos(a) * Math.Cos(b)), (float)Math.Sin(a), (float)(Math.Cos(a) * Math.Sin(b)));
				offsets[i] = new Vector3(direction.x * strength.x * magnitude, direction.y * strength.y * magnitude, direction.z * strength.z * magnitude);
				if (fadeOut)
				{
					magnitude -= decay;
				}
			}
			offsets[count - 1] = new Vector3(0, 0, 0);
			return PathTween(getter, setter, offsets, duration, SegmentDurations(duration, count, fadeOut));
		}

		static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> PathTween(DOGetter<Vector3> getter, DOSetter<Vector3> setter,
			Vector3[] offsets, float duration, float[] durations)
		{
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = ApplyTo(getter, setter, offsets, duration, Vector3ArrayPlugin.Instance);
			t.plugOptions.durations = durations;
			return t;
		}
	}
}
