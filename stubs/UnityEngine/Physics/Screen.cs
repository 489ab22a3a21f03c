// Stands in for Unity (UnityEngine): Screen (the device's screen: its size in pixels is set by the player with
// SetResolution, 1024x768 until then, on a 1024x768 display; orientation, fullScreen, the window on the desktop) and its types Resolution,
// DisplayInfo, RectInt, ScreenOrientation, DeviceOrientation.
namespace UnityEngine
{
	public static partial class Screen
	{
		static int s_Width = 1024;
		static int s_Height = 768;
		// the display the window is on: SetResolution sizes the window, not the display
		const int DisplayWidth = 1024;
		const int DisplayHeight = 768;
		static ScreenOrientation s_Orientation = ScreenOrientation.AutoRotation;
		static Vector2Int s_WindowPosition;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static float dpi
		{
			get { return 96f; }
		}

		public static bool fullScreen { get; set; } = true;

		// SleepTimeout.NeverSleep or SystemSetting, kept
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		// the whole screen: the stand-in's device has no notch
		public static Rect safeArea
		{
			get { return new Rect(0f, 0f, width, height); }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}

		// Set to AutoRotation, it reports the way the screen stands (portrait when taller than wide).
		public static ScreenOrientation orientation
		{
			get
			{
				if (s_Orientation == ScreenOrientation.AutoRotation)
					return s_Height >= s_Width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
				return s_Orientation;
			}
			set { s_Orientation = value; }
		}

		// The display is the device's screen.
		public static Resolution currentResolution
		{
			get { return new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = 60 }; }
		}

		public static DisplayInfo mainWindowDisplayInfo
		{
			get
			{
				return new DisplayInfo
				{
					name = "Screen",
					width = DisplayWidth,
					height = DisplayHeight,
					workArea = new RectInt(0, 0, DisplayWidth, DisplayHeight),
				};
			}
		}

		public static Vector2Int mainWindowPosition
		{
			get { return s_WindowPosition; }
		}

		public static void MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
		{
			s_WindowPosition = position;
		}
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6,
	}

	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }
	}

	public struct DisplayInfo
	{
		public string name;
		public int width;
		public int height;
		public RectInt workArea;
	}

	public struct RectInt
	{
		public int x { get; set; }

		public int y { get; set; }

		public int width { get; set; }

		public int height { get; set; }

		public RectInt(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
