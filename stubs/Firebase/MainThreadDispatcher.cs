// Stands in for the Firebase SDK's main-thread dispatch: a hidden behaviour that the frame loop updates runs the
// queued continuations and database events each frame; while they run, `await` inside them resumes on this queue too.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Firebase.Extensions
{
	internal partial class MainThreadDispatcher : MonoBehaviour
	{
		static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
		static MainThreadDispatcher s_Instance;

		sealed class QueueContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				MainThreadDispatcher.Post(() => d(state));
			}
		}

		static readonly QueueContext s_Context = new QueueContext();

		// Called from the frame loop's thread (where callers register continuations and listeners).
		public static void Ensure()
		{
			if (s_Instance != null)
				return;
			GameObject go = new GameObject("[Firebase main thread]");
			DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<MainThreadDispatcher>();
		}

		// Any thread.
		public static void Post(Action action)
		{
			s_Queue.Enqueue(action);
		}

		void Update()
		{
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(s_Context);
			try
			{
				// Only what is queued now; what these actions queue runs next frame.
				int n = s_Queue.Count;
				Action action;
				while (n-- > 0 && s_Queue.TryDequeue(out action))
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						Console.WriteLine("[Firebase] main-thread callback threw: " + e);
					}
				}
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}
	}
}
