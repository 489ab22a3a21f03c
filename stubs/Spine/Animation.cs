// Stands in for the Spine runtime (Spine): Animation (name, duration, its event keys) and Event (a fired key of an EventData).
using System;
using System.Collections.Generic;

namespace Spine
{
	public partial class Animation
	{
		public string name;
		public float duration;
		/// <summary>Event keys, sorted by time.</summary>
		internal readonly List<Event> eventKeys = new List<Event>();

		public Animation(string name, float duration)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}
			this.name = name;
			this.duration = duration;
		}

		public string Name { get { return name; } }
		public float Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		/// <summary>Adds the event keys in (lastTime, time] to firedEvents, as Spine's event timeline does (wrapping for loops).</summary>
		internal void CollectEvents(float lastTime, float time, bool loop, List<Event> firedEvents)
		{
			if (eventKeys.Count == 0)
			{
				return;
			}
			if (loop && duration != 0)
			{
				time %= duration;
				if (lastTime > 0)
				{
					lastTime %= duration;
				}
			}
			Collect(lastTime, time, firedEvents);
		}

		void Collect(float lastTime, float time, List<Event> firedEvents)
		{
			if (lastTime > time)
			{
				Collect(lastTime, float.MaxValue, firedEvents);
				lastTime = -1f;
			}
			else if (lastTime >= eventKeys[eventKeys.Count - 1].Time)
			{
				return;
			}
			if (time < eventKeys[0].Time)
			{
				return;
			}
			int frame = 0;
			if (lastTime >= eventKeys[0].Time)
			{
				while (frame < eventKeys.Count && eventKeys[frame].Time <= lastTime)
				{
					frame++;
				}
			}
			for (; frame < eventKeys.Count && time >= eventKeys[frame].Time; frame++)
			{
				firedEvents.Add(eventKeys[frame]);
			}
		}

		public override string ToString()
		{
			return name;
		}
	}

	public partial class Event
	{
		public Event(float time, EventData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			Time = time;
			Data = data;
		}

		public EventData Data { get; private set; }
		public float Time { get; private set; }
		public int Int { get; set; }
		public float Float { get; set; }
		public string String { get; set; }
		public float Volume { get; set; }
		public float Balance { get; set; }

		public override string ToString()
		{
			return Data.Name;
		}
	}
}
