// Replacement for the outside framework: GameObject helpers (DALTETEC.Core).
using UnityEngine;

namespace DALTETEC.Core
{
	public static class GameObjectExtensions
	{
		// The first T on the object itself or on one of its parents; null when there is none.
		public static T GetComponentInParents<T>(this GameObject gameObject) where T : Component
		{
			Transform current = gameObject.transform;
			while (current != null)
			{
				T component = current.GetComponent<T>();
				if (component != null)
					return component;
				current = current.parent;
			}
			return null;
		}
	}
}
