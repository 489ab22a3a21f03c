// Stands in for the Firebase SDK (Firebase): FirebaseApp's dependency check, DependencyStatus, FirebaseException.
// The stand-in services run inside this process, so their dependencies are always available.
using System;
using System.Threading.Tasks;
using Firebase.Extensions;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
	}

	public sealed partial class FirebaseApp
	{
		FirebaseApp()
		{
		}

		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			MainThreadDispatcher.Ensure();
			return Task.FromResult(DependencyStatus.Available);
		}
	}

	public partial class FirebaseException : Exception
	{
		public FirebaseException(int errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		public int ErrorCode { get; private set; }
	}
}
