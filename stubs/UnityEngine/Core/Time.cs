// Stands in for Unity (UnityEngine): Time, following the frame loop's fixed frame time (timeScale scales deltaTime and time; realtimeSinceStartup counts unscaled frame time).
namespace UnityEngine
{
	public static partial class Time
	{
		static float s_timeScale = 1f;

		public static float deltaTime { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		public static float smoothDeltaTime
		{
			get { return deltaTime; }
		}

		public static float time { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static int frameCount
		{
			get { return FrameLoop.FrameCount; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame(float frameTime)
		{
			unscaledDeltaTime = frameTime;
			unscaledTime += frameTime;
			deltaTime = frameTime * s_timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			s_timeScale = 1f;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			time = 0f;
			unscaledTime = 0f;
		}
	}
}
