// Stands in for Unity (UnityEngine.Assertions): Assert: a failed assertion is logged as Unity does by default (raiseExceptions off).
namespace UnityEngine.Assertions
{
	public static partial class Assert
	{
		public static void IsTrue(bool condition)
		{
			if (!condition)
			{
				Debug.Write(LogType.Assert, "Value was False\nExpected: True");
			}
		}
	}
}
