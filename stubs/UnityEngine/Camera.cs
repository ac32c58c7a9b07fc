// Stand-in for the Unity engine: Camera, whose screen/viewport/world conversions are plain maths on its transform, size and the screen; nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float m_FieldOfView = 60f;
		bool m_Orthographic;
		float m_OrthographicSize = 5f;
		float m_FarClipPlane = 1000f;
		Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		RenderTexture m_TargetTexture;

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

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		public float farClipPlane
		{
			get { return m_FarClipPlane; }
			set { m_FarClipPlane = value; }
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
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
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

		// Draws nothing: tells the camera's scripts, and leaves a render target cleared to the background colour.
		public void Render()
		{
			gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
			if (m_TargetTexture != null)
			{
				m_TargetTexture.m_ClearColor = m_BackgroundColor;
			}
		}

		// Each frame, after the scripts' Update, an enabled camera "renders": its scripts get OnPreRender.
		void LateUpdate()
		{
			Render();
		}
	}
}
