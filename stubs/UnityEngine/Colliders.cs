// Stand-in for the Unity engine: 3D and 2D colliders, each taken as the world axis-aligned box around its shape; the character controller moves and is pushed out of solid boxes.
using System;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		bool m_IsTrigger;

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

		// The world axis-aligned box around the shape, from the transform's position, rotation and scale.
		public abstract Bounds bounds
		{
			get;
		}

		// The world box around a local box given by its center and half size before scale.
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

		public override Bounds bounds
		{
			get { return WorldBox(m_Center, m_Size * 0.5f); }
		}
	}

	public class SphereCollider : Collider
	{
		float m_Radius = 0.5f;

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
				return new Bounds(transform.position, new Vector3(r, r, r) * 2f);
			}
		}
	}

	// Upright (along y), as the game's capsules are.
	public class CapsuleCollider : Collider
	{
		Vector3 m_Center = Vector3.zero;
		float m_Radius = 0.5f;
		float m_Height = 2f;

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

		public override Bounds bounds
		{
			get { return WorldBox(m_Center, new Vector3(m_Radius, Mathf.Max(m_Height * 0.5f, m_Radius), m_Radius)); }
		}
	}

	public class CharacterController : Collider
	{
		Vector3 m_Center = Vector3.zero;
		float m_Radius = 0.5f;
		float m_Height = 2f;
		Vector3 m_Velocity;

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

		public Vector3 velocity
		{
			get { return m_Velocity; }
		}

		public override Bounds bounds
		{
			get { return WorldBox(m_Center, new Vector3(m_Radius, Mathf.Max(m_Height * 0.5f, m_Radius), m_Radius)); }
		}

		// Moves by motion, then out of every solid (non-trigger) collider it overlaps, along the
		// axis of least overlap.
		public void Move(Vector3 motion)
		{
			Transform t = transform;
			Vector3 start = t.position;
			t.position = start + motion;
			Collider[] all = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider c = all[i];
				if (c == this || c.isTrigger || c.transform == t || c.transform.IsChildOf(t))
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
			}
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? (t.position - start) / dt : Vector3.zero;
		}
	}

	// ---- 2D ----

	public abstract class Collider2D : Behaviour
	{
		// The shape's box in local space.
		internal abstract Bounds LocalBox
		{
			get;
		}

		// The world axis-aligned box around the shape (its z is the transform's).
		public Bounds bounds
		{
			get { return Renderer.TransformBounds(transform, LocalBox); }
		}

		public abstract bool OverlapPoint(Vector2 point);

		internal Vector2 ToLocal(Vector2 point)
		{
			Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return new Vector2(l.x, l.y);
		}
	}

	// The unit square around the object.
	public class BoxCollider2D : Collider2D
	{
		internal override Bounds LocalBox
		{
			get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 l = ToLocal(point);
			return Mathf.Abs(l.x) <= 0.5f && Mathf.Abs(l.y) <= 0.5f;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		// One path; a unit square until set.
		Vector2[] m_Points = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		internal override Bounds LocalBox
		{
			get
			{
				if (m_Points.Length == 0)
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Bounds b = new Bounds(m_Points[0], Vector3.zero);
				for (int i = 1; i < m_Points.Length; i++)
				{
					b.Encapsulate(m_Points[i]);
				}
				return b;
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 p = ToLocal(point);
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
