// Stand-in for the Unity engine: renderers that keep their values and draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material[] m_Materials = new Material[0];
		// Set once `material` has given this renderer its own copies.
		bool m_MaterialsInstanced;
		int m_SortingOrder;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
				m_MaterialsInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
		}

		// As in Unity, reading `material` gives the renderer its own copy of its materials the first time.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				Instance();
				return m_Materials[0];
			}
		}

		void Instance()
		{
			if (m_MaterialsInstanced)
			{
				return;
			}
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material m;
				if (m_Materials[i] == null)
				{
					m = new Material();
					m.name = "Default-Material (Instance)";
				}
				else
				{
					m = new Material(m_Materials[i]);
					m.name = m_Materials[i].name + " (Instance)";
				}
				m_Materials[i] = m;
			}
			m_MaterialsInstanced = true;
		}

		// A copy made by Instantiate shares the materials until it asks for its own, as in Unity.
		internal override void OnCloned()
		{
			base.OnCloned();
			m_MaterialsInstanced = false;
		}

		internal static Bounds TransformBounds(Transform t, Bounds local)
		{
			Vector3 min = local.min;
			Vector3 max = local.max;
			Bounds result = new Bounds(t.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				result.Encapsulate(t.TransformPoint(corner));
			}
			return result;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Color m_Color = Color.white;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		float m_Time = 5f;
		float m_StartWidth = 1f;
		float m_EndWidth = 1f;

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public float startWidth
		{
			get { return m_StartWidth; }
			set { m_StartWidth = value; }
		}

		public float endWidth
		{
			get { return m_EndWidth; }
			set { m_EndWidth = value; }
		}
	}
}
