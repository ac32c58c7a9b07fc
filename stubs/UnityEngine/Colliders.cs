// Stand-in for the Unity engine: 3D and 2D colliders, each taken as the world axis-aligned box around its shape; the character controller moves and is pushed out of solid boxes.
using System;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class Collider : Component
	{
		bool m_Enabled = true;
		bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}

		// The shape in local space: its center and half size before scale.
		internal virtual void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			center = Vector3.zero;
			halfSize = new Vector3(0.5f, 0.5f, 0.5f);
		}

		// The world axis-aligned box around the shape, from the transform's position, rotation and scale.
		public virtual Bounds bounds
		{
			get
			{
				Vector3 c;
				Vector3 h;
				GetLocalBox(out c, out h);
				return WorldBox(c, h);
			}
		}

		internal Bounds WorldBox(Vector3 center, Vector3 halfSize)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 e = new Vector3(Mathf.Abs(halfSize.x * s.x), Mathf.Abs(halfSize.y * s.y), Mathf.Abs(halfSize.z * s.z));
			Quaternion r = t.rotation;
			Vector3 ax = r * Vector3.right;
			Vector3 ay = r * Vector3.up;
			Vector3 az = r * Vector3.forward;
			Vector3 ext = new Vector3(
				Mathf.Abs(ax.x) * e.x + Mathf.Abs(ay.x) * e.y + Mathf.Abs(az.x) * e.z,
				Mathf.Abs(ax.y) * e.x + Mathf.Abs(ay.y) * e.y + Mathf.Abs(az.y) * e.z,
				Mathf.Abs(ax.z) * e.x + Mathf.Abs(ay.z) * e.y + Mathf.Abs(az.z) * e.z);
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			if (!Physics.RayBox(ray.origin, ray.direction, bounds, out t, out n) || t > distance)
			{
				return false;
			}
			hitInfo = new RaycastHit(this, ray.origin + ray.direction * t, n, t);
			return true;
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 m_Center = Vector3.zero;
		Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			center = m_Center;
			halfSize = m_Size * 0.5f;
		}
	}

	public class SphereCollider : Collider
	{
		Vector3 m_Center = Vector3.zero;
		float m_Radius = 0.5f;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		// A sphere scales with the largest axis of the scale, as in Unity.
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(m_Center), new Vector3(r, r, r) * 2f);
			}
		}

		internal override void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			center = m_Center;
			halfSize = new Vector3(m_Radius, m_Radius, m_Radius);
		}
	}

	public class CapsuleCollider : Collider
	{
		Vector3 m_Center = Vector3.zero;
		float m_Radius = 0.5f;
		float m_Height = 2f;
		// 0: x, 1: y, 2: z.
		int m_Direction = 1;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		public float height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public int direction
		{
			get { return m_Direction; }
			set { m_Direction = value; }
		}

		internal override void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			center = m_Center;
			halfSize = new Vector3(m_Radius, m_Radius, m_Radius);
			halfSize[m_Direction] = Mathf.Max(m_Height * 0.5f, m_Radius);
		}
	}

	public class MeshCollider : Collider
	{
		Mesh m_SharedMesh;
		bool m_Convex;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; }
		}

		public bool convex
		{
			get { return m_Convex; }
			set { m_Convex = value; }
		}

		// The mesh's bounds; a unit box when there is no mesh.
		internal override void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			if (m_SharedMesh != null)
			{
				Bounds b = m_SharedMesh.bounds;
				center = b.center;
				halfSize = b.extents;
				return;
			}
			base.GetLocalBox(out center, out halfSize);
		}
	}

	public class CharacterController : Collider
	{
		Vector3 m_Center = Vector3.zero;
		float m_Radius = 0.5f;
		float m_Height = 2f;
		float m_SlopeLimit = 45f;
		float m_StepOffset = 0.3f;
		float m_SkinWidth = 0.08f;
		bool m_IsGrounded;
		Vector3 m_Velocity;
		CollisionFlags m_CollisionFlags;
		bool m_DetectCollisions = true;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		public float height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public float slopeLimit
		{
			get { return m_SlopeLimit; }
			set { m_SlopeLimit = value; }
		}

		public float stepOffset
		{
			get { return m_StepOffset; }
			set { m_StepOffset = value; }
		}

		public float skinWidth
		{
			get { return m_SkinWidth; }
			set { m_SkinWidth = value; }
		}

		public bool detectCollisions
		{
			get { return m_DetectCollisions; }
			set { m_DetectCollisions = value; }
		}

		public bool isGrounded
		{
			get { return m_IsGrounded; }
		}

		public Vector3 velocity
		{
			get { return m_Velocity; }
		}

		public CollisionFlags collisionFlags
		{
			get { return m_CollisionFlags; }
		}

		internal override void GetLocalBox(out Vector3 center, out Vector3 halfSize)
		{
			center = m_Center;
			halfSize = new Vector3(m_Radius, Mathf.Max(m_Height * 0.5f, m_Radius), m_Radius);
		}

		// Moves by motion, then out of every solid (non-trigger) collider it overlaps, along the
		// axis of least overlap; being pushed up means it stands on something.
		public CollisionFlags Move(Vector3 motion)
		{
			Transform t = transform;
			Vector3 start = t.position;
			t.position = start + motion;
			CollisionFlags flags = CollisionFlags.None;
			Collider[] all = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider c = all[i];
				if (c == this || !c.enabled || c.isTrigger || c.transform == t || c.transform.IsChildOf(t))
				{
					continue;
				}
				Bounds me = bounds;
				Bounds other = c.bounds;
				if (!me.Intersects(other))
				{
					continue;
				}
				int axis;
				float depth;
				float sign;
				Physics.LeastOverlap(me, other, out axis, out depth, out sign);
				Vector3 push = Vector3.zero;
				push[axis] = depth * sign;
				t.position = t.position + push;
				if (axis == 1)
				{
					flags |= sign > 0f ? CollisionFlags.Below : CollisionFlags.Above;
				}
				else
				{
					flags |= CollisionFlags.Sides;
				}
			}
			m_CollisionFlags = flags;
			m_IsGrounded = (flags & CollisionFlags.Below) != 0;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? (t.position - start) / dt : Vector3.zero;
			return flags;
		}

		public bool SimpleMove(Vector3 speed)
		{
			Move((speed + Physics.gravity) * Time.deltaTime);
			return m_IsGrounded;
		}
	}

	// ---- 2D ----

	public class Collider2D : Behaviour
	{
		bool m_IsTrigger;

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody2D>(); }
		}

		internal virtual Bounds LocalBox
		{
			get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
		}

		// The world axis-aligned box around the shape (its z is the transform's).
		public Bounds bounds
		{
			get { return Renderer.TransformBounds(transform, LocalBox); }
		}

		public virtual bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}

		internal Vector2 ToLocal(Vector2 point)
		{
			Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return new Vector2(l.x, l.y);
		}
	}

	public class BoxCollider2D : Collider2D
	{
		Vector2 m_Center = Vector2.zero;
		Vector2 m_Size = new Vector2(1f, 1f);

		public Vector2 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector2 offset
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector2 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override Bounds LocalBox
		{
			get { return new Bounds(m_Center, new Vector3(m_Size.x, m_Size.y, 0f)); }
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 l = ToLocal(point) - m_Center;
			return Mathf.Abs(l.x) <= m_Size.x * 0.5f && Mathf.Abs(l.y) <= m_Size.y * 0.5f;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		Vector2 m_Center = Vector2.zero;
		float m_Radius = 0.5f;

		public Vector2 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector2 offset
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		internal override Bounds LocalBox
		{
			get { return new Bounds(m_Center, new Vector3(m_Radius * 2f, m_Radius * 2f, 0f)); }
		}

		public override bool OverlapPoint(Vector2 point)
		{
			return (ToLocal(point) - m_Center).sqrMagnitude <= m_Radius * m_Radius;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		// One path; a unit square until set.
		Vector2[] m_Points = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
		Vector2 m_Center = Vector2.zero;

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Vector2 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector2 offset
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public int pathCount
		{
			get { return 1; }
			set { }
		}

		public Vector2[] GetPath(int index)
		{
			return points;
		}

		public void SetPath(int index, Vector2[] points)
		{
			this.points = points;
		}

		public int GetTotalPointCount()
		{
			return m_Points.Length;
		}

		internal override Bounds LocalBox
		{
			get
			{
				if (m_Points.Length == 0)
				{
					return new Bounds(m_Center, Vector3.zero);
				}
				Bounds b = new Bounds(m_Points[0] + m_Center, Vector3.zero);
				for (int i = 1; i < m_Points.Length; i++)
				{
					b.Encapsulate(m_Points[i] + m_Center);
				}
				return b;
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 p = ToLocal(point) - m_Center;
			bool inside = false;
			for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
			{
				Vector2 a = m_Points[i];
				Vector2 b = m_Points[j];
				if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
				{
					inside = !inside;
				}
			}
			return inside;
		}
	}
}
