// Stand-in for the Unity engine: Time, advanced by the driver (Engine.Step), not by the clock.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_Time;
		internal static double s_FixedTime;
		internal static double s_UnscaledTime;
		internal static double s_LevelLoadTime;
		internal static float s_DeltaTime;
		internal static float s_UnscaledDeltaTime;
		internal static float s_SmoothDeltaTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;

		internal static void ResetState()
		{
			s_Time = 0;
			s_FixedTime = 0;
			s_UnscaledTime = 0;
			s_LevelLoadTime = 0;
			s_DeltaTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_SmoothDeltaTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
		}

		internal static void BeginFrame(float dt)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			s_DeltaTime = dt * s_TimeScale;
			s_Time += s_DeltaTime;
			s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime * 0.8f + s_DeltaTime * 0.2f;
		}

		// Inside FixedUpdate time and deltaTime are the fixed step's, as in Unity.
		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
		}

		public static float fixedTime
		{
			get { return (float)s_FixedTime; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float unscaledTime
		{
			get { return (float)s_UnscaledTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_UnscaledTime; }
		}

		public static float smoothDeltaTime
		{
			get { return s_SmoothDeltaTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(s_Time - s_LevelLoadTime); }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}
	}
}
