// Stands in for DOTween (DG.Tweening): Sequence, a timeline of nested tweens (appended after the previous one, joined
// with it, or inserted at a time); the sequence moves its nested tweens to their own positions as its position moves.
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed partial class Sequence : Tween
	{
		internal readonly List<Tween> sequencedTweens = new List<Tween>();
		internal float lastTweenInsertTime;
		// The timeline position the nested tweens were last moved to.
		float timelinePosition;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void DoInsert(Tween t, float atPosition)
		{
			DOTween.RemoveActive(t);
			atPosition += t.delay;
			lastTweenInsertTime = atPosition;
			t.isSequenced = true;
			t.creationLocked = true;
			t.sequenceParent = this;
			if (t.loops == -1)
			{
				// Infinite loops are not allowed inside a sequence.
				t.loops = 1;
			}
			t.autoKill = false;
			t.delay = 0;
			t.elapsedDelay = 0;
			t.sequencedPosition = atPosition;
			t.sequencedEndPosition = atPosition + t.duration * t.loops;
			if (t.sequencedEndPosition > duration)
			{
				duration = t.sequencedEndPosition;
			}
			sequencedTweens.Add(t);
		}

		internal override bool Startup()
		{
			if (sequencedTweens.Count == 0 && onComplete == null && onKill == null)
			{
				return false;
			}
			// Stable order by start time (List.Sort is not stable).
			List<Tween> ordered = new List<Tween>(sequencedTweens);
			sequencedTweens.Clear();
			foreach (Tween t in ordered)
			{
				int i = sequencedTweens.Count;
				while (i > 0 && sequencedTweens[i - 1].sequencedPosition > t.sequencedPosition)
				{
					i--;
				}
				sequencedTweens.Insert(i, t);
			}
			return true;
		}

		internal override bool ApplyTween(float applyPosition, int prevCompletedLoops, UpdateMode mode)
		{
			if (completedLoops < prevCompletedLoops)
			{
				// Went back to an earlier loop: rewind, then play forward from the start.
				MoveNested(0, mode);
			}
			else if (completedLoops > prevCompletedLoops)
			{
				// Finish each loop that was crossed (only the last two matter), rewinding for the next one unless it is a Yoyo.
				int first = completedLoops - prevCompletedLoops > 2 ? completedLoops - 2 : prevCompletedLoops;
				for (int loop = first; loop < completedLoops && active; loop++)
				{
					float loopEnd = loopType == LoopType.Yoyo && loop % 2 != 0 ? 0 : duration;
					MoveNested(loopEnd, mode);
					bool isLast = isComplete && loop == completedLoops - 1;
					if (!isLast && loopType != LoopType.Yoyo)
					{
						MoveNested(0, mode);
					}
				}
			}
			if (active && !isComplete)
			{
				MoveNested(applyPosition, mode);
			}
			return true;
		}

		// Moves the nested tweens from the current timeline position to 'to', in timeline order (reverse order going back).
		void MoveNested(float to, UpdateMode mode)
		{
			float from = timelinePosition;
			timelinePosition = to;
			if (to >= from)
			{
				for (int i = 0; i < sequencedTweens.Count && active; i++)
				{
					Tween t = sequencedTweens[i];
					if (to < t.sequencedPosition || from > t.sequencedEndPosition || !t.active || t.TargetDestroyed())
					{
						continue;
					}
					float local = to - t.sequencedPosition;
					if (local >= t.sequencedEndPosition - t.sequencedPosition)
					{
						// its whole length: the difference of the timeline's floats may fall short of it, and leave it unfinished
						local = t.duration * t.loops;
					}
					if (t.DoGoto(local, 0, mode))
					{
						// A nested tween that cannot run (its value could not be read) is left out.
						t.active = false;
					}
				}
			}
			else
			{
				for (int i = sequencedTweens.Count - 1; i >= 0 && active; i--)
				{
					Tween t = sequencedTweens[i];
					if (to > t.sequencedEndPosition || from < t.sequencedPosition || !t.startupDone || !t.active || t.TargetDestroyed())
					{
						continue;
					}
					float local = to - t.sequencedPosition;
					t.DoGoto(local < 0 ? 0 : local, 0, mode);
				}
			}
		}
	}
}
