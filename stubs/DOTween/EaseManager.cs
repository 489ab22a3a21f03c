// Stands in for DOTween (DG.Tweening): the easing equations (Robert Penner's, as DOTween uses them) for the eases the app names.
using System;

namespace DG.Tweening.Core
{
	/// <summary>
	/// Gives eased progress only for the eases this stub's Ease enum names, a subset of DOTween's,
	/// which also has InCubic, InOutQuart and the Circ curves; Tween.EasedProgress is its caller.
	/// </summary>
	internal static class EaseManager
	{
		const float PiOver2 = (float)(Math.PI * 0.5);
		const float TwoPi = (float)(Math.PI * 2);

		// Eased progress (0 at time 0, 1 at duration) of a tween 'time' seconds into a 'duration' seconds cycle.
		internal static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
		{
			if (duration <= 0)
			{
				return 1;
			}
			switch (ease)
			{
				case Ease.Linear:
					return time / duration;
				case Ease.InSine:
					return -(float)Math.Cos(time / duration * PiOver2) + 1;
				case Ease.OutSine:
					return (float)Math.Sin(time / duration * PiOver2);
				case Ease.InOutSine:
					return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1);
				case Ease.InQuad:
					time /= duration;
					return time * time;
				case Ease.OutQuad:
					time /= duration;
					return -time * (time - 2);
				case Ease.InOutQuad:
					time /= duration * 0.5f;
					if (time < 1)
					{
						return 0.5f * time * time;
					}
					time--;
					return -0.5f * (time * (time - 2) - 1);
				case Ease.OutCubic:
					time = time / duration - 1;
					return time * time * time + 1;
				case Ease.InQuart:
					time /= duration;
					return time * time * time * time;
				case Ease.OutQuart:
					time = time / duration - 1;
					return -(time * time * time * time - 1);
				case Ease.InExpo:
					return time == 0 ? 0 : (float)Math.Pow(2, 10 * (time / duration - 1));
				case Ease.OutElastic:
					return OutElastic(time, duration, overshootOrAmplitude, period);
				case Ease.InBack:
					time /= duration;
					return time * time * ((overshootOrAmplitude + 1) * time - overshootOrAmplitude);
				case Ease.OutBack:
					time = time / duration - 1;
					return time * time * ((overshootOrAmplitude + 1) * time + overshootOrAmplitude) + 1;
				case Ease.InOutBack:
					float s = overshootOrAmplitude * 1.525f;
					time /= duration * 0.5f;
					if (time < 1)
					{
						return 0.5f * (time * time * ((s + 1) * time - s));
					}
					time -= 2;
					return 0.5f * (time * time * ((s + 1) * time + s) + 2);
				case Ease.OutBounce:
					return OutBounce(time / duration);
				default:
					time /= duration;
					return -time * (time - 2);
			}
		}

		static float OutElastic(float time, float duration, float amplitude, float period)
		{
			if (time == 0)
			{
				return 0;
			}
			time /= duration;
			if (time >= 1)
			{
				return 1;
			}
			if (period == 0)
			{
				period = duration * 0.3f;
			}
			float s;
			if (amplitude < 1)
			{
				amplitude = 1;
				s = period / 4;
			}
			else
			{
				s = period / TwoPi * (float)Math.Asin(1 / amplitude);
			}
			return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) + 1;
		}

		static float OutBounce(float t)
		{
			if (t < 1 / 2.75f)
			{
				return 7.5625f * t * t;
			}
			if (t < 2 / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}
