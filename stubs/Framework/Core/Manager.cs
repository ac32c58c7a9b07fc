// Replacement for the outside framework: the singleton base of the managers; Get() finds the instance even before its Awake ran and when its object is inactive.
using UnityEngine;

public class Manager<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T registered;

	public static T Instance
	{
		get { return Get(); }
	}

	public static T Get()
	{
		if (registered != null)
			return registered;
		registered = Object.FindObjectOfType(typeof(T)) as T;
		if (registered == null)
		{
			foreach (T candidate in Resources.FindObjectsOfTypeAll<T>())
			{
				if (candidate != null)
				{
					registered = candidate;
					break;
				}
			}
		}
		return registered;
	}

	protected void Awake()
	{
		registered = this as T;
	}
}
