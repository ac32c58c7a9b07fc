// Stand-in for the Unity engine: renderers and mesh filters that keep their values and draw nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material[] m_Materials = new Material[0];
		// Set once `material`/`materials` has given this renderer its own copies.
		bool m_MaterialsInstanced;
		int m_SortingOrder;
		int m_SortingLayerID;
		string m_SortingLayerName = "Default";
		bool m_CastShadows = true;
		bool m_ReceiveShadows = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isVisible
		{
			get { return m_Enabled && gameObject.activeInHierarchy; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public int sortingLayerID
		{
			get { return m_SortingLayerID; }
			set { m_SortingLayerID = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value; }
		}

		public bool castShadows
		{
			get { return m_CastShadows; }
			set { m_CastShadows = value; }
		}

		public bool receiveShadows
		{
			get { return m_ReceiveShadows; }
			set { m_ReceiveShadows = value; }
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
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				m_MaterialsInstanced = false;
			}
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
			set
			{
				sharedMaterial = value;
				m_MaterialsInstanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				m_MaterialsInstanced = true;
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
					m = new Material(Shader.Find("Diffuse"));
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

		// Local bounds of what it draws; false when it draws nothing measurable.
		internal virtual bool GetLocalBounds(out Bounds local)
		{
			local = new Bounds(Vector3.zero, Vector3.zero);
			return false;
		}

		// World axis-aligned box of what it draws.
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!GetLocalBounds(out local))
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return TransformBounds(transform, local);
			}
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

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override bool GetLocalBounds(out Bounds local)
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
			{
				local = mf.sharedMesh.bounds;
				return true;
			}
			return base.GetLocalBounds(out local);
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Mesh m_SharedMesh;
		Transform[] m_Bones = new Transform[0];
		Transform m_RootBone;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; }
		}

		public Transform[] bones
		{
			get { return m_Bones; }
			set { m_Bones = value; }
		}

		public Transform rootBone
		{
			get { return m_RootBone; }
			set { m_RootBone = value; }
		}

		internal override bool GetLocalBounds(out Bounds local)
		{
			if (m_SharedMesh != null)
			{
				local = m_SharedMesh.bounds;
				return true;
			}
			return base.GetLocalBounds(out local);
		}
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

		internal override bool GetLocalBounds(out Bounds local)
		{
			if (m_Sprite != null)
			{
				local = m_Sprite.bounds;
				return true;
			}
			return base.GetLocalBounds(out local);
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
		bool m_Autodestruct;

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

		public bool autodestruct
		{
			get { return m_Autodestruct; }
			set { m_Autodestruct = value; }
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		bool m_UseWorldSpace = true;
		float m_StartWidth = 1f;
		float m_EndWidth = 1f;
		Color m_StartColor = Color.white;
		Color m_EndColor = Color.white;

		public bool useWorldSpace
		{
			get { return m_UseWorldSpace; }
			set { m_UseWorldSpace = value; }
		}

		public void SetVertexCount(int count)
		{
			Array.Resize(ref m_Positions, Math.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			m_StartColor = start;
			m_EndColor = end;
		}
	}
}
