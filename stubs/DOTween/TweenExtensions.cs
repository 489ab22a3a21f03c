// Stands in for DOTween (DG.Tweening): TweenExtensions, the controls of one tween (Kill, Complete, Goto)
// and its state (IsActive, IsPlaying). Nested tweens are controlled by their sequence, so these ignore them.
namespace DG.Tweening
{
	public static partial class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.isSequenced)
			{
				return;
			}
			if (complete)
			{
				DOTween.Complete(t);
			}
			DOTween.Kill(t);
		}

		public static void Complete(this Tween t)
		{
			if (t != null)
			{
				DOTween.Complete(t);
			}
		}

		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (t != null)
			{
				DOTween.Goto(t, to < 0 ? 0 : to, andPlay);
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.isPlaying;
		}
	}
}
