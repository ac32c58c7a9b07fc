// Stand-in for the Unity engine: small statics about the device (SystemInfo, Handheld, Gizmos).
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return "00000000-0000-0000-0000-000000000000"; }
		}

		public static string deviceModel
		{
			get { return "Stand-in device"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return 1024; }
		}
	}

	public sealed class Handheld
	{
		public static void Vibrate()
		{
		}
	}

	// Editor drawing: nothing is drawn.
	public sealed class Gizmos
	{
		static Color s_Color = Color.white;

		public static Color color
		{
			get { return s_Color; }
			set { s_Color = value; }
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
