// Stands in for the Spine runtime (Spine): AnimationState and TrackEntry: tracks of playing animations, their times, queued entries, and the Start/End/Complete/Event callbacks (no mixing, no pose).
using System;
using System.Collections.Generic;

namespace Spine
{
	public partial class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;

		readonly AnimationStateData data;
		readonly SkeletonData skeletonData;
		readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();
		readonly List<Event> firedEvents = new List<Event>();
		readonly Queue<(int kind, TrackEntry entry, Event e)> queue = new Queue<(int, TrackEntry, Event)>();
		bool draining;
		float timeScale = 1;

		const int StartKind = 0, EndKind = 1, CompleteKind = 2, EventKind = 3;

		public AnimationState(AnimationStateData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			this.data = data;
			skeletonData = data.skeletonData;
		}

		public AnimationStateData Data { get { return data; } }

		public float TimeScale
		{
			get { return timeScale; }
			set { timeScale = value; }
		}

		public ExposedList<TrackEntry> Tracks { get { return tracks; } }

		/// <summary>Advances every track's time by delta (scaled), starts queued entries whose delay has passed, ends entries past their track end.</summary>
		public void Update(float delta)
		{
			delta *= timeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks.Items[i];
				if (current == null)
				{
					continue;
				}
				current.animationLast = current.nextAnimationLast;
				current.trackLast = current.nextTrackLast;
				float currentDelta = delta * current.timeScale;
				if (current.delay > 0)
				{
					current.delay -= currentDelta;
					if (current.delay > 0)
					{
						continue;
					}
					currentDelta = -current.delay;
					current.delay = 0;
				}
				TrackEntry next = current.next;
				if (next != null)
				{
					float nextTime = current.trackLast - next.delay;
					if (nextTime >= 0)
					{
						next.delay = 0;
						next.trackTime = nextTime + delta * next.timeScale;
						current.trackTime += currentDelta;
						SetCurrent(i, next);
						continue;
					}
				}
				else if (current.trackLast >= current.trackEnd)
				{
					tracks.Items[i] = null;
					Enqueue(EndKind, current, null);
					continue;
				}
				current.trackTime += currentDelta;
			}
			Drain();
		}

		/// <summary>Fires the events keyed between each entry's last applied time and its time now, and Complete at the end of each loop (or once, for an entry that does not loop).</summary>
		public bool Apply(Skeleton skeleton)
		{
			// The skeleton argument is never used, so no bone or slot is posed. Spine's Apply
			// applies each track's timelines to the skeleton, while this stub only raises events
			// and Complete.
			bool applied = false;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks.Items[i];
				if (current == null || current.delay > 0)
				{
					continue;
				}
				applied = true;
				float animationLast = current.animationLast, animationTime = current.AnimationTime;
				current.animation.CollectEvents(animationLast, animationTime, current.loop, firedEvents);
				QueueEvents(current, animationTime);
				firedEvents.Clear();
				current.nextAnimationLast = animationTime;
				current.nextTrackLast = current.trackTime;
			}
			Drain();
			return applied;
		}

		void QueueEvents(TrackEntry entry, float animationTime)
		{
			float animationStart = entry.animationStart, animationEnd = entry.animationEnd;
			float duration = animationEnd - animationStart;
			float trackLastWrapped = duration == 0 ? 0 : entry.trackLast % duration;
			int i = 0, n = firedEvents.Count;
			for (; i < n; i++)
			{
				Event e = firedEvents[i];
				if (e.Time < trackLastWrapped)
				{
					break;
				}
				if (e.Time > animationEnd)
				{
					continue;
				}
				Enqueue(EventKind, entry, e);
			}
			bool complete;
			if (entry.loop)
			{
				complete = duration == 0 || trackLastWrapped > entry.trackTime % duration;
			}
			else
			{
				complete = animationTime >= animationEnd && entry.animationLast < animationEnd;
			}
			if (complete)
			{
				Enqueue(CompleteKind, entry, null);
			}
			for (; i < n; i++)
			{
				Event e = firedEvents[i];
				if (e.Time < animationStart)
				{
					continue;
				}
				Enqueue(EventKind, entry, e);
			}
		}

		public void ClearTracks()
		{
			bool wasDraining = draining;
			draining = true;
			for (int i = 0; i < tracks.Count; i++)
			{
				ClearTrack(i);
			}
			tracks.Clear();
			draining = wasDraining;
			Drain();
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= tracks.Count)
			{
				return;
			}
			TrackEntry current = tracks.Items[trackIndex];
			if (current == null)
			{
				return;
			}
			tracks.Items[trackIndex] = null;
			current.next = null;
			Enqueue(EndKind, current, null);
			Drain();
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = skeletonData.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			}
			return SetAnimation(trackIndex, animation, loop);
		}

		/// <summary>Sets the track's current animation, ending the entry that was there and discarding the ones queued after it.</summary>
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null)
			{
				throw new ArgumentNullException(nameof(animation));
			}
			TrackEntry current = ExpandToIndex(trackIndex);
			if (current != null)
			{
				current.next = null;
			}
			TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
			SetCurrent(trackIndex, entry);
			Drain();
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			Animation animation = skeletonData.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			}
			return AddAnimation(trackIndex, animation, loop, delay);
		}

		/// <summary>Queues an animation after the track's last entry; a delay &lt;= 0 starts it when that entry ends (its duration, or the end of its current loop).</summary>
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null)
			{
				throw new ArgumentNullException(nameof(animation));
			}
			TrackEntry last = ExpandToIndex(trackIndex);
			if (last != null)
			{
				while (last.next != null)
				{
					last = last.next;
				}
			}
			TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				Drain();
			}
			else
			{
				last.next = entry;
				if (delay <= 0)
				{
					// Spine also subtracts the mix duration between the two entries from this
					// delay, so the queued entry starts mixing before the last one ends. Mixes are
					// not modelled here, so it starts exactly at that end.
					float duration = last.animationEnd - last.animationStart;
					if (duration != 0)
					{
						if (last.loop)
						{
							delay += duration * (1 + (int)(last.trackTime / duration));
						}
						else
						{
							delay += Math.Max(duration, last.trackTime);
						}
					}
					else
					{
						delay = last.trackTime;
					}
				}
			}
			entry.delay = delay;
			return entry;
		}

		/// <summary>Sets an empty animation that ends the track once mixDuration has passed.</summary>
		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
			entry.MixDuration = mixDuration;
			entry.trackEnd = mixDuration;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= tracks.Count)
			{
				return null;
			}
			return tracks.Items[trackIndex];
		}

		TrackEntry ExpandToIndex(int index)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(index), "index must be >= 0.");
			}
			while (tracks.Count <= index)
			{
				tracks.Add(null);
			}
			return tracks.Items[index];
		}

		void SetCurrent(int index, TrackEntry entry)
		{
			TrackEntry from = ExpandToIndex(index);
			tracks.Items[index] = entry;
			if (from != null)
			{
				// The replaced entry ends at once here. In Spine it gets an Interrupt callback, is
				// kept as the entry being mixed from, and gets End only when that mix is done.
				Enqueue(EndKind, from, null);
			}
			Enqueue(StartKind, entry, null);
		}

		void Enqueue(int kind, TrackEntry entry, Event e)
		{
			queue.Enqueue((kind, entry, e));
		}

		/// <summary>Calls the listeners of the queued callbacks in order; callbacks raised by a listener are called after it.</summary>
		void Drain()
		{
			if (draining)
			{
				return;
			}
			draining = true;
			try
			{
				while (queue.Count > 0)
				{
					var item = queue.Dequeue();
					switch (item.kind)
					{
						case StartKind:
							// Spine calls the entry's own Start, End and Event listeners before
							// the state's. TrackEntry here has only Complete, and the Interrupt
							// and Dispose callbacks never happen.
							Start?.Invoke(item.entry);
							break;
						case EndKind:
							End?.Invoke(item.entry);
							break;
						case CompleteKind:
							item.entry.OnComplete();
							Complete?.Invoke(item.entry);
							break;
						case EventKind:
							Event?.Invoke(item.entry, item.e);
							break;
					}
				}
			}
			finally
			{
				draining = false;
			}
		}
	}

	/// <summary>The data an AnimationState plays from (mixes are not modelled).</summary>
	public partial class AnimationStateData
	{
		public SkeletonData skeletonData;

		public AnimationStateData(SkeletonData skeletonData)
		{
			if (skeletonData == null)
			{
				throw new ArgumentNullException(nameof(skeletonData));
			}
			this.skeletonData = skeletonData;
		}

		public SkeletonData SkeletonData { get { return skeletonData; } }
	}

	public partial class TrackEntry
	{
		/// <summary>Called when this entry completes a loop (or its animation, when it does not loop), before the state's Complete listeners.</summary>
		public event AnimationState.TrackEntryDelegate Complete;

		internal void OnComplete()
		{
			Complete?.Invoke(this);
		}

		public Animation animation;
		public TrackEntry next;
		public int trackIndex;
		public bool loop;
		public float delay, trackTime, trackLast = -1, nextTrackLast = -1, trackEnd = float.MaxValue, timeScale = 1;
		public float animationStart, animationEnd, animationLast = -1, nextAnimationLast = -1;

		public TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			this.trackIndex = trackIndex;
			this.animation = animation;
			this.loop = loop;
			animationEnd = animation.duration;
		}

		public int TrackIndex { get { return trackIndex; } }
		public Animation Animation { get { return animation; } }
		public TrackEntry Next { get { return next; } }
		public bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}
		public float Delay
		{
			get { return delay; }
			set { delay = value; }
		}
		public float TrackTime
		{
			get { return trackTime; }
			set { trackTime = value; }
		}
		public float TrackEnd
		{
			get { return trackEnd; }
			set { trackEnd = value; }
		}
		public float AnimationStart
		{
			get { return animationStart; }
			set { animationStart = value; }
		}
		public float AnimationEnd
		{
			get { return animationEnd; }
			set { animationEnd = value; }
		}
		public float AnimationLast
		{
			get { return animationLast; }
			set
			{
				animationLast = value;
				nextAnimationLast = value;
			}
		}
		public float TimeScale
		{
			get { return timeScale; }
			set { timeScale = value; }
		}
		/// <summary>Kept only: the stand-in does not mix poses.</summary>
		public float MixDuration { get; set; }

		/// <summary>The time in the animation: wraps for a loop, holds at the end otherwise.</summary>
		public float AnimationTime
		{
			get
			{
				if (loop)
				{
					float duration = animationEnd - animationStart;
					if (duration == 0)
					{
						return animationStart;
					}
					return (trackTime % duration) + animationStart;
				}
				return Math.Min(trackTime + animationStart, animationEnd);
			}
		}

		public bool IsComplete
		{
			get { return trackTime >= animationEnd - animationStart; }
		}

		public override string ToString()
		{
			return animation == null ? "<none>" : animation.name;
		}
	}
}
