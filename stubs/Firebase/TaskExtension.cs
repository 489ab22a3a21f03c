// Stands in for the Firebase SDK (Firebase.Extensions): ContinueWithOnMainThread runs the continuation on the frame
// loop's thread, from the queue of MainThreadDispatcher.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
	public static partial class TaskExtension
	{
		public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
		{
			return ContinueWithOnMainThread(task, t => { continuation(t); return true; });
		}

		public static Task<TResult> ContinueWithOnMainThread<TResult>(this Task task, Func<Task, TResult> continuation)
		{
			MainThreadDispatcher.Ensure();
			TaskCompletionSource<TResult> tcs = new TaskCompletionSource<TResult>();
			task.ContinueWith(t => MainThreadDispatcher.Post(() =>
			{
				try
				{
					tcs.SetResult(continuation(t));
				}
				catch (Exception e)
				{
					Console.WriteLine("[Firebase.Extensions] continuation threw: " + e);
					tcs.SetException(e);
				}
			}), TaskContinuationOptions.ExecuteSynchronously);
			return tcs.Task;
		}

		public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
		{
			return ContinueWithOnMainThread<T, bool>(task, t => { continuation(t); return true; });
		}

		public static Task<TResult> ContinueWithOnMainThread<T, TResult>(this Task<T> task, Func<Task<T>, TResult> continuation)
		{
			return ContinueWithOnMainThread<TResult>((Task)task, t => continuation((Task<T>)t));
		}
	}
}
