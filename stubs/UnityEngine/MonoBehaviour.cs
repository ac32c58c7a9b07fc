// Stand-in for the Unity engine: MonoBehaviour, the base of scripts (coroutines).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				// A null routine gives null here, unlike Unity, which throws
				// NullReferenceException.
				return null;
			}
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Engine.s_Coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}
}
