// Stand-in for the Unity engine: Component and Behaviour, the parts attached to a GameObject.
using System;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_OnEnableCalled;

		internal override void OnCloned()
		{
			base.OnCloned();
			m_Awoken = false;
			m_Started = false;
			m_OnEnableCalled = false;
		}

		internal override string GetName()
		{
			return m_GameObject != null ? m_GameObject.m_Name : m_Name;
		}

		internal override void SetName(string value)
		{
			if (m_GameObject != null)
			{
				m_GameObject.m_Name = value;
			}
			else
			{
				m_Name = value;
			}
		}

		// Whether the engine treats the component as enabled (Behaviour overrides).
		internal virtual bool IsEnabled()
		{
			return true;
		}

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.m_Transform; }
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessageUpwards(methodName, null, options);
		}

		// Unity 4 shortcuts.
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy)
				{
					return;
				}
				if (value)
				{
					Engine.Enable(this);
				}
				else
				{
					Engine.Disable(this);
				}
			}
		}

		internal override bool IsEnabled()
		{
			return m_Enabled;
		}
	}
}
