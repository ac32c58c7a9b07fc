// Stand-in for the Unity engine: ScriptableObject, a data object outside the scene.

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T so = (T)System.Activator.CreateInstance(typeof(T), true);
			Engine.CallCallback(so, "Awake");
			Engine.CallCallback(so, "OnEnable");
			return so;
		}
	}
}
