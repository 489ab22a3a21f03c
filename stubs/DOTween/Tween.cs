// Stands in for DOTween (DG.Tweening): Tween, the base of tweeners and sequences: delay, loops, ease, callbacks and the
// position of the tween on its timeline; DoGoto moves it there and fires the callbacks in DOTween's order.
using System;

namespace DG.Tweening
{
	internal enum UpdateMode
	{
		Update,
		Goto
	}

	public abstract partial class Tween
	{
		internal object target;
		internal float duration;
		internal float delay;
		internal float elapsedDelay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease easeType = DOTween.defaultEaseType;
		internal float easeOvershootOrAmplitude = 1.70158f;
		internal float easePeriod;
		internal bool isRelative;
		internal bool autoKill = true;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool startupDone;
		// Settings can no longer change once the tween has started or has been added to a sequence.
		internal bool creationLocked;
		internal int completedLoops;
		internal float position;

		internal bool isSequenced;
		internal Sequence sequenceParent;
		internal float sequencedPosition;
		internal float sequencedEndPosition;

		// Reads the start values (tweeners) or orders the nested tweens (sequences); false if the tween cannot run.
		internal abstract bool Startup();

		// Applies the tween at 'applyPosition' seconds into its cycle; false if that failed (the tween is then killed).
		internal abstract bool ApplyTween(float applyPosition, int prevCompletedLoops, UpdateMode mode);

		internal float FullDuration
		{
			get { return loops == -1 ? float.PositiveInfinity : duration * loops; }
		}

		internal float FullPosition
		{
			get { return completedLoops * duration + position; }
		}

		// True when the tween's target is a Unity object that has been destroyed.
		internal bool TargetDestroyed()
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return unityObject is not null && unityObject == null;
		}

		// Moves the tween to 'toPosition' seconds after 'toCompletedLoops' loops (the position may exceed a cycle),
		// applies it and fires its callbacks. Returns true if the tween must now be killed.
		internal bool DoGoto(float toPosition, int toCompletedLoops, UpdateMode mode)
		{
			if (!startupDone)
			{
				creationLocked = true;
				if (!Startup())
				{
					return true;
				}
				startupDone = true;
			}
			int prevCompletedLoops = completedLoops;
			bool wasComplete = isComplete;
			if (toPosition < 0)
			{
				toPosition = 0;
			}
			if (duration <= 0)
			{
				completedLoops = loops == -1 ? completedLoops + 1 : loops;
				position = 0;
				isComplete = loops != -1;
			}
			else
			{
				if (toPosition >= duration)
				{
					int extra = (int)(toPosition / duration);
					toCompletedLoops += extra;
					toPosition -= extra * duration;
					if (toPosition < 0)
					{
						toPosition = 0;
					}
				}
				if (loops != -1 && toCompletedLoops >= loops)
				{
					completedLoops = loops;
					position = duration;
					isComplete = true;
				}
				else
				{
					completedLoops = toCompletedLoops;
					position = toPosition;
					isComplete = false;
				}
			}
			bool inverse = loopType == LoopType.Yoyo && duration > 0
				&& (position < duration ? completedLoops % 2 != 0 : completedLoops % 2 == 0);
			if (!ApplyTween(inverse ? duration - position : position, prevCompletedLoops, mode))
			{
				return true;
			}
			if (!active)
			{
				return false;
			}
			if (isComplete && !wasComplete && onComplete != null)
			{
				DOTween.Fire(onComplete);
			}
			return isComplete && autoKill && active;
		}

		// Eased progress at 'elapsed' seconds into the cycle.
		internal float EasedProgress(float elapsed)
		{
			return Core.EaseManager.Evaluate(easeType, elapsed, duration, easeOvershootOrAmplitude, easePeriod);
		}

		// How many whole changes an Incremental loop has added so far.
		internal int IncrementalLoops
		{
			get
			{
				if (loopType != LoopType.Incremental)
				{
					return 0;
				}
				return isComplete ? completedLoops - 1 : completedLoops;
			}
		}
	}
}
