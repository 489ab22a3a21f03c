// Stands in for DOTween (DG.Tweening): TweenSettingsExtensions, the chained settings (SetEase, SetLoops, SetDelay,
// SetRelative, SetTarget, OnComplete, OnKill) and the Sequence building methods (Append, Join, Insert, AppendInterval).
namespace DG.Tweening
{
	public static partial class TweenSettingsExtensions
	{
		static bool CanSet(Tween t)
		{
			return t != null && t.active && !t.creationLocked;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeType = ease;
			}
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeType = ease;
				t.easeOvershootOrAmplitude = overshoot;
			}
			return t;
		}

		// loops: -1 for infinite; 0 counts as 1.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (CanSet(t))
			{
				if (loops < -1)
				{
					loops = 0;
				}
				else if (loops == 0)
				{
					loops = 1;
				}
				t.loops = loops;
				t.loopType = loopType;
			}
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (CanSet(t))
			{
				t.delay = delay < 0 ? 0 : delay;
				t.elapsedDelay = 0;
			}
			return t;
		}

		// The end value is taken as an offset from the start value.
		public static T SetRelative<T>(this T t) where T : Tween
		{
			if (CanSet(t))
			{
				t.isRelative = true;
			}
			return t;
		}

		// The tween's target, by which Kill/Complete/IsTweening find it.
		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t != null && t.active)
			{
				t.target = target;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onComplete = action;
			}
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
			{
				t.onKill = action;
			}
			return t;
		}

		// Adds the tween after the end of the sequence.
		public static Sequence Append(this Sequence s, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.DoInsert(t, s.duration);
			}
			return s;
		}

		// Adds the tween at the start time of the last tween added.
		public static Sequence Join(this Sequence s, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.DoInsert(t, s.lastTweenInsertTime);
			}
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (CanAdd(s, t))
			{
				s.DoInsert(t, atPosition);
			}
			return s;
		}

		/// <summary>
		/// DOTween also moves the last insert time to the interval's start; this stub does not, so
		/// a later Join starts with the earlier tween.
		/// </summary>
		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (CanSet(s))
			{
				s.duration += interval;
			}
			return s;
		}

		static bool CanAdd(Sequence s, Tween t)
		{
			return CanSet(s) && t != null && t.active && !t.isSequenced && !t.startupDone && t != s;
		}
	}
}
