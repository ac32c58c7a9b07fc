// Stand-in for the Unity engine: Time, advanced by the driver (Engine.Step), not by the clock.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_Time;
		internal static double s_FixedTime;
		internal static float s_DeltaTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;
		static float s_FixedDeltaTime = 0.02f;

		internal static void ResetState()
		{
			s_Time = 0;
			s_FixedTime = 0;
			s_DeltaTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_FixedDeltaTime = 0.02f;
		}

		internal static void BeginFrame(float dt)
		{
			s_FrameCount++;
			s_DeltaTime = dt;
			s_Time += s_DeltaTime;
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

		// No time scale: unscaled is the frame's step.
		public static float unscaledDeltaTime
		{
			get { return s_DeltaTime; }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}
	}
}
