// Stand-in for the Unity engine: Gizmos, editor drawing that draws nothing.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static void DrawSphere(Vector3 center, float radius)
		{
		}
	}
}
