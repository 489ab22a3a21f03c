// Stands in for Unity (UnityEngine): coroutines and their yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitUntil, ...), run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
	public partial class YieldInstruction
	{
	}

	public partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_done;
		internal Coroutines.Wait m_wait;
		internal int m_frame;
		internal float m_until;
		internal Coroutine m_waitFor;
		internal bool m_waitForIsNested;
		internal AsyncOperation m_operation;
		internal List<Coroutine> m_waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_routine = routine;
		}
	}

	public partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public partial class WaitForEndOfFrame : YieldInstruction
	{
	}

	public partial class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_waitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (m_waitUntil < 0f)
				{
					m_waitUntil = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup < m_waitUntil;
				if (!wait)
				{
					m_waitUntil = -1f;
				}
				return wait;
			}
		}
	}

	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_predicate(); }
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;

		public bool isDone
		{
			get { return IsDone(); }
		}

		// stand-ins of asynchronous work (web requests, ...) may compute it
		internal virtual bool IsDone()
		{
			return m_isDone;
		}
	}

	// The coroutine scheduler of the stand-in: which coroutines wait for what, resumed by FrameLoop phases.
	internal static class Coroutines
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Coroutine,
			Operation
		}

		internal enum Phase
		{
			FixedUpdate,
			Update,
			EndOfFrame
		}

		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			s_running.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			if (co.m_done)
			{
				return;
			}
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_done)
			{
				return;
			}
			if (!more)
			{
				Finish(co);
				return;
			}
			SetWait(co, co.m_routine.Current);
		}

		static void SetWait(Coroutine co, object y)
		{
			co.m_frame = FrameLoop.FrameCount;
			co.m_waitFor = null;
			co.m_waitForIsNested = false;
			co.m_operation = null;
			if (y is WaitForSeconds)
			{
				co.m_wait = Wait.Seconds;
				co.m_until = Time.time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				co.m_wait = Wait.EndOfFrame;
			}
			else if (y is WaitForFixedUpdate)
			{
				co.m_wait = Wait.FixedUpdate;
			}
			else if (y is Coroutine)
			{
				Coroutine other = (Coroutine)y;
				if (other.m_done)
				{
					co.m_wait = Wait.NextFrame;
				}
				else
				{
					WaitOn(co, other, false);
				}
			}
			else if (y is AsyncOperation)
			{
				co.m_wait = Wait.Operation;
				co.m_operation = (AsyncOperation)y;
			}
			else if (y is IEnumerator)
			{
				Coroutine child = new Coroutine(co.m_owner, (IEnumerator)y);
				s_running.Add(child);
				WaitOn(co, child, true);
				Advance(child);
			}
			else
			{
				co.m_wait = Wait.NextFrame;
			}
		}

		static void WaitOn(Coroutine co, Coroutine other, bool nested)
		{
			co.m_wait = Wait.Coroutine;
			co.m_waitFor = other;
			co.m_waitForIsNested = nested;
			if (other.m_waiters == null)
			{
				other.m_waiters = new List<Coroutine>();
			}
			other.m_waiters.Add(co);
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			if (co.m_waiters == null)
			{
				return;
			}
			List<Coroutine> waiters = co.m_waiters;
			co.m_waiters = null;
			foreach (Coroutine w in waiters)
			{
				if (!w.m_done && w.m_wait == Wait.Coroutine && w.m_waitFor == co)
				{
					Advance(w);
				}
			}
		}

		internal static void Stop(Coroutine co)
		{
			if (co.m_done)
			{
				return;
			}
			if (co.m_wait == Wait.Coroutine && co.m_waitForIsNested && co.m_waitFor != null)
			{
				Stop(co.m_waitFor);
			}
			Finish(co);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_running.ToArray())
			{
				if (co.m_owner == (object)owner && co.m_routine == routine)
				{
					Stop(co);
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			List<Coroutine> stopped = s_running.FindAll(c => !c.m_done && (object)c.m_owner == owner);
			foreach (Coroutine co in stopped)
			{
				co.m_done = true;
			}
			foreach (Coroutine co in stopped)
			{
				co.m_done = false;
				Finish(co);
			}
		}

		internal static void Run(Phase phase)
		{
			if (s_running.Count == 0)
			{
				return;
			}
			foreach (Coroutine co in s_running.ToArray())
			{
				if (!co.m_done && IsReady(co, phase))
				{
					Advance(co);
				}
			}
			s_running.RemoveAll(c => c.m_done);
		}

		static bool IsReady(Coroutine co, Phase phase)
		{
			switch (co.m_wait)
			{
				case Wait.NextFrame:
					return phase == Phase.Update && FrameLoop.FrameCount > co.m_frame;
				case Wait.Seconds:
					return phase == Phase.Update && FrameLoop.FrameCount > co.m_frame && Time.time >= co.m_until;
				case Wait.EndOfFrame:
					return phase == Phase.EndOfFrame;
				case Wait.FixedUpdate:
					// Resumes in the next frame's FixedUpdate phase, which the frame loop here
					// runs exactly once per frame; Unity can run several fixed steps in one frame,
					// or none.
					return phase == Phase.FixedUpdate && FrameLoop.FrameCount > co.m_frame;
				case Wait.Operation:
					return phase == Phase.Update && co.m_operation.isDone;
			}
			return false;
		}

		internal static void Clear()
		{
			s_running.Clear();
		}
	}
}
