// Stands in for DOTween (DG.Tweening): Tweener and TweenerCore, a tween of one value read by a getter and written by a
// setter; its plugin reads the start value when the tween starts (after its delay) and writes the eased value each frame.
using System;
using DG.Tweening.Plugins;

namespace DG.Tweening
{
	public abstract partial class Tweener : Tween
	{
	}
}

namespace DG.Tweening.Core
{
	public partial class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal DOGetter<T1> getter;
		internal DOSetter<T1> setter;
		internal T2 startValue;
		internal T2 endValue;
		internal T2 changeValue;
		internal TPlugOptions plugOptions;
		internal TweenPlugin<T1, T2, TPlugOptions> plugin;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration < 0 ? 0 : duration;
			this.plugin = plugin;
		}

		internal override bool Startup()
		{
			try
			{
				startValue = plugin.ConvertToStartValue(this, getter());
			}
			catch (Exception e)
			{
				DOTween.LogSafeModeError("reading the start value", e);
				return false;
			}
			if (isRelative)
			{
				plugin.SetRelativeEndValue(this);
			}
			plugin.SetChangeValue(this);
			return true;
		}

		internal override bool ApplyTween(float applyPosition, int prevCompletedLoops, UpdateMode mode)
		{
			try
			{
				plugin.EvaluateAndApply(this, applyPosition);
				return true;
			}
			catch (Exception e)
			{
				DOTween.LogSafeModeError("setting the value", e);
				return false;
			}
		}
	}
}
