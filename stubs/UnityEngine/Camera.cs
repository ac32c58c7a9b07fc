// Stand-in for the Unity engine: Camera, whose screen/viewport/world conversions are plain maths on its transform, size and the screen; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		float m_FieldOfView = 60f;
		bool m_Orthographic;
		float m_OrthographicSize = 5f;
		float m_NearClipPlane = 0.3f;
		float m_FarClipPlane = 1000f;
		float m_Depth;
		int m_CullingMask = -1;
		Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		RenderTexture m_TargetTexture;
		// 0 means: from the pixel size.
		float m_Aspect;

		public static Camera main
		{
			get
			{
				Camera[] all = Object.FindObjectsOfType<Camera>();
				for (int i = 0; i < all.Length; i++)
				{
					if (all[i].enabled && all[i].gameObject.CompareTag("MainCamera"))
					{
						return all[i];
					}
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				Camera[] all = Object.FindObjectsOfType<Camera>();
				for (int i = 0; i < all.Length; i++)
				{
					if (all[i].enabled)
					{
						list.Add(all[i]);
					}
				}
				return list.ToArray();
			}
		}

		public float fieldOfView
		{
			get { return m_FieldOfView; }
			set { m_FieldOfView = value; }
		}

		public bool orthographic
		{
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		public bool isOrthoGraphic
		{
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		public float nearClipPlane
		{
			get { return m_NearClipPlane; }
			set { m_NearClipPlane = value; }
		}

		public float farClipPlane
		{
			get { return m_FarClipPlane; }
			set { m_FarClipPlane = value; }
		}

		public float depth
		{
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		public int cullingMask
		{
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}

		public Color backgroundColor
		{
			get { return m_BackgroundColor; }
			set { m_BackgroundColor = value; }
		}

		public CameraClearFlags clearFlags
		{
			get { return m_ClearFlags; }
			set { m_ClearFlags = value; }
		}

		public Rect rect
		{
			get { return m_Rect; }
			set { m_Rect = value; }
		}

		public RenderTexture targetTexture
		{
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		int TargetWidth
		{
			get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
		}

		int TargetHeight
		{
			get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
		}

		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight); }
			set
			{
				m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
			}
		}

		public int pixelWidth
		{
			get { return (int)(m_Rect.width * TargetWidth); }
		}

		public int pixelHeight
		{
			get { return (int)(m_Rect.height * TargetHeight); }
		}

		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
				{
					return m_Aspect;
				}
				return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
			}
			set { m_Aspect = value; }
		}

		public void ResetAspect()
		{
			m_Aspect = 0f;
		}

		// Half the height of the view at distance z in front of the camera.
		float HalfHeight(float z)
		{
			if (m_Orthographic)
			{
				return m_OrthographicSize;
			}
			return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * z;
		}

		// Camera space here: x right, y up, z forward along the camera's view (unscaled).
		Vector3 WorldToLocal(Vector3 position)
		{
			return Quaternion.Inverse(transform.rotation) * (position - transform.position);
		}

		Vector3 LocalToWorld(Vector3 local)
		{
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = WorldToLocal(position);
			float hh = HalfHeight(l.z);
			if (hh == 0f)
			{
				return new Vector3(0.5f, 0.5f, l.z);
			}
			return new Vector3(0.5f + l.x / (2f * hh * aspect), 0.5f + l.y / (2f * hh), l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z);
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
			return LocalToWorld(l);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float x = r.width != 0f ? (position.x - r.x) / r.width : 0f;
			float y = r.height != 0f ? (position.y - r.y) / r.height : 0f;
			return new Vector3(x, y, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			if (m_Orthographic)
			{
				return new Ray(onNear, transform.rotation * Vector3.forward);
			}
			return new Ray(onNear, onNear - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		// Draws nothing: tells the camera's scripts, and leaves a render target cleared to the background colour.
		public void Render()
		{
			gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
			if (m_TargetTexture != null)
			{
				m_TargetTexture.m_ClearColor = m_BackgroundColor;
			}
			gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
		}

		// Each frame, after the scripts' Update, an enabled camera "renders": its scripts get OnPreRender/OnPostRender.
		void LateUpdate()
		{
			Render();
		}
	}
}
