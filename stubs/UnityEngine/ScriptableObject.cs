// Stand-in for the Unity engine: ScriptableObject, a data object outside the scene.

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(System.Type type)
		{
			ScriptableObject so = (ScriptableObject)System.Activator.CreateInstance(type, true);
			Engine.CallCallback(so, "Awake");
			Engine.CallCallback(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
