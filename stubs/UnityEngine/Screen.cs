// Stand-in for the Unity engine: Screen, a portrait screen of a fixed size.
namespace UnityEngine
{
	public sealed class Screen
	{
		public static int width
		{
			get { return 480; }
		}

		public static int height
		{
			get { return 800; }
		}
	}
}
