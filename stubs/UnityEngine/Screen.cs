// Stand-in for the Unity engine: Screen, whose size is set through Engine.SetScreen.
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Screen
	{
		internal static int s_Width = 480;
		internal static int s_Height = 800;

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
			get { return 240f; }
		}

		static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

		public static ScreenOrientation orientation
		{
			get { return s_Orientation; }
			set { s_Orientation = value; }
		}

		public static int sleepTimeout { get; set; }

		public static bool fullScreen { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}
	}
}
