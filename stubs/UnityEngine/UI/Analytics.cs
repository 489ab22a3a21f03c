// Stands in for Unity (UnityEngine.Analytics): the analytics and performance reporting switches; they keep their values, nothing is sent.
namespace UnityEngine.Analytics
{
	public static partial class Analytics
	{
		public static bool initializeOnStartup { get; set; } = true;
		public static bool enabled { get; set; } = true;
		public static bool limitUserTracking { get; set; }
		public static bool deviceStatsEnabled { get; set; } = true;
	}

	public static partial class PerformanceReporting
	{
		public static bool enabled { get; set; } = true;
	}
}
