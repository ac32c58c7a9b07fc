// Stand-in for the Unity engine: plain physics on colliders taken as axis-aligned boxes: raycasts and overlap queries by layer mask, the fixed step, and the trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance)
		{
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
		}

		public Vector3 point
		{
			get { return m_Point; }
		}

		public Vector3 normal
		{
			get { return m_Normal; }
		}

		public float distance
		{
			get { return m_Distance; }
		}
	}

	public struct ContactPoint
	{
		Vector3 m_Point;
		Vector3 m_Normal;

		internal ContactPoint(Vector3 point, Vector3 normal)
		{
			m_Point = point;
			m_Normal = normal;
		}

		public Vector3 point
		{
			get { return m_Point; }
		}

		// Points from the other collider towards this one.
		public Vector3 normal
		{
			get { return m_Normal; }
		}
	}

	// What a receiver of OnCollisionEnter/Exit gets: the other side of the contact.
	public class Collision
	{
		internal Collider m_Collider;
		internal Rigidbody m_Rigidbody;
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts;

		public Collider collider
		{
			get { return m_Collider; }
		}

		public GameObject gameObject
		{
			get { return m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject; }
		}

		// The other side's velocity minus this side's.
		public Vector3 relativeVelocity
		{
			get { return m_RelativeVelocity; }
		}

		public ContactPoint[] contacts
		{
			get { return m_Contacts; }
		}
	}

	public static class Physics
	{
		static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);

		public static Vector3 gravity
		{
			get { return s_Gravity; }
		}

		// ---- raycasts ----

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(origin, direction, distance, layerMask, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(ray.origin, ray.direction, distance, layerMask, out hitInfo);
		}

		// The nearest collider of an active object on a layer of the mask whose box the ray enters within
		// distance (triggers too, as in Unity 4); a collider the ray starts inside is not hit, as in Unity.
		static bool Cast(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude == 0f)
			{
				return false;
			}
			Vector3 dir = direction.normalized;
			bool found = false;
			Collider[] all = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider c = all[i];
				if (((1 << c.gameObject.layer) & layerMask) == 0)
				{
					continue;
				}
				float t;
				Vector3 n;
				if (RayBox(origin, dir, c.bounds, out t, out n) && t <= distance && (!found || t < hitInfo.distance))
				{
					hitInfo = new RaycastHit(origin + dir * t, n, t);
					found = true;
				}
			}
			return found;
		}

		// Where a ray from outside enters a box (slab method), and the normal of the face it enters by.
		static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 min = box.min;
			Vector3 max = box.max;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			int axis = -1;
			float side = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(dir[i]) < 1e-8f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i];
				float t2 = (max[i] - origin[i]) / dir[i];
				float s = -1f;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
					s = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					axis = i;
					side = s;
				}
				if (t2 < tMax)
				{
					tMax = t2;
				}
				if (tMin > tMax)
				{
					return false;
				}
			}
			if (axis < 0 || tMin < 0f)
			{
				return false;
			}
			distance = tMin;
			normal[axis] = side;
			return true;
		}

		// The axis along which two overlapping boxes overlap least, how deep, and the sign that pushes a out of b.
		internal static void LeastOverlap(Bounds a, Bounds b, out int axis, out float depth, out float sign)
		{
			axis = 0;
			depth = float.PositiveInfinity;
			sign = 1f;
			Vector3 amin = a.min;
			Vector3 amax = a.max;
			Vector3 bmin = b.min;
			Vector3 bmax = b.max;
			for (int i = 0; i < 3; i++)
			{
				if (a.size[i] == 0f && b.size[i] == 0f)
				{
					continue;
				}
				float d = Mathf.Min(amax[i], bmax[i]) - Mathf.Max(amin[i], bmin[i]);
				if (d < depth)
				{
					depth = d;
					axis = i;
					sign = a.center[i] >= b.center[i] ? 1f : -1f;
				}
			}
			if (float.IsPositiveInfinity(depth))
			{
				depth = 0f;
			}
		}

		// ---- the fixed step ----

		// Called by the frame loop after the FixedUpdate calls of each fixed step.
		internal static void Step(float dt)
		{
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			for (int i = 0; i < bodies.Length; i++)
			{
				bodies[i].Integrate(dt);
			}
			Contacts.Step();
		}
	}

	// The overlapping pairs of the last step, and the messages sent when they begin and end.
	static class Contacts
	{
		class Pair
		{
			public Collider a;
			public Collider b;
			public Rigidbody bodyA;
			public Rigidbody bodyB;
			public bool trigger;
			public Bounds boundsA;
			public Bounds boundsB;
		}

		static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();

		static long Key(Component a, Component b)
		{
			long x = a.GetInstanceID();
			long y = b.GetInstanceID();
			return x < y ? (x << 32) ^ (y & 0xFFFFFFFFL) : (y << 32) ^ (x & 0xFFFFFFFFL);
		}

		static bool Moves(Rigidbody rb)
		{
			return rb != null && !rb.isKinematic;
		}

		// A pair counts when one side has a Rigidbody or is a CharacterController; a trigger on either side makes it
		// a trigger contact, otherwise it is a collision, which needs a non-kinematic Rigidbody, as in Unity.
		internal static void Step()
		{
			Collider[] list = Object.FindObjectsOfType<Collider>();
			int n = list.Length;
			Rigidbody[] rbs = new Rigidbody[n];
			Bounds[] boxes = new Bounds[n];
			for (int i = 0; i < n; i++)
			{
				rbs[i] = list[i].attachedRigidbody;
				boxes[i] = list[i].bounds;
			}
			Dictionary<long, Pair> current = new Dictionary<long, Pair>();
			for (int i = 0; i < n; i++)
			{
				bool movesI = rbs[i] != null || list[i] is CharacterController;
				for (int j = i + 1; j < n; j++)
				{
					bool movesJ = rbs[j] != null || list[j] is CharacterController;
					if (!movesI && !movesJ)
					{
						continue;
					}
					if ((rbs[i] != null && rbs[i] == rbs[j]) || list[i].gameObject == list[j].gameObject)
					{
						continue;
					}
					if (!boxes[i].Intersects(boxes[j]))
					{
						continue;
					}
					bool trigger = list[i].isTrigger || list[j].isTrigger;
					if (!trigger && !Moves(rbs[i]) && !Moves(rbs[j]))
					{
						continue;
					}
					Pair p = new Pair();
					p.a = list[i];
					p.b = list[j];
					p.bodyA = rbs[i];
					p.bodyB = rbs[j];
					p.trigger = trigger;
					p.boundsA = boxes[i];
					p.boundsB = boxes[j];
					current[Key(p.a, p.b)] = p;
					if (!trigger)
					{
						RestOn(rbs[i], boxes[i], list[j], rbs[j]);
						RestOn(rbs[j], boxes[j], list[i], rbs[i]);
					}
				}
			}
			s_Pairs = Diff(s_Pairs, current);
		}

		// The only contact response: a moving body that sinks into a collider without a Rigidbody from
		// above is put back on its top and stops falling, so that it rests on the ground.
		static void RestOn(Rigidbody rb, Bounds box, Collider other, Rigidbody otherRb)
		{
			if (!Moves(rb) || otherRb != null)
			{
				return;
			}
			int axis;
			float depth;
			float sign;
			Physics.LeastOverlap(box, other.bounds, out axis, out depth, out sign);
			if (axis != 1 || sign < 0f || depth <= 0f)
			{
				return;
			}
			rb.transform.position = rb.transform.position + Vector3.up * depth;
			Vector3 v = rb.velocity;
			if (v.y < 0f)
			{
				v.y = 0f;
				rb.velocity = v;
			}
		}

		static bool Alive(Collider c)
		{
			return c != null && c.gameObject.activeInHierarchy;
		}

		// Ends the pairs that no longer overlap (a pair whose collider was destroyed ends without a
		// message, as in Unity 4) and begins the new ones.
		static Dictionary<long, Pair> Diff(Dictionary<long, Pair> previous, Dictionary<long, Pair> current)
		{
			List<Pair> exits = new List<Pair>();
			List<Pair> enters = new List<Pair>();
			foreach (KeyValuePair<long, Pair> kv in previous)
			{
				Pair now;
				if (!current.TryGetValue(kv.Key, out now))
				{
					if (Alive(kv.Value.a) && Alive(kv.Value.b))
					{
						exits.Add(kv.Value);
					}
				}
				else if (now.trigger != kv.Value.trigger)
				{
					exits.Add(kv.Value);
					enters.Add(now);
				}
			}
			foreach (KeyValuePair<long, Pair> kv in current)
			{
				if (!previous.ContainsKey(kv.Key))
				{
					enters.Add(kv.Value);
				}
			}
			for (int i = 0; i < exits.Count; i++)
			{
				Send(exits[i], "Exit");
			}
			for (int i = 0; i < enters.Count; i++)
			{
				Send(enters[i], "Enter");
			}
			return current;
		}

		static void Send(Pair p, string phase)
		{
			if (p.trigger)
			{
				SendBoth(p.a, p.bodyA, "OnTrigger" + phase, p.b);
				SendBoth(p.b, p.bodyB, "OnTrigger" + phase, p.a);
				return;
			}
			SendBoth(p.a, p.bodyA, "OnCollision" + phase, MakeCollision(p, true));
			SendBoth(p.b, p.bodyB, "OnCollision" + phase, MakeCollision(p, false));
		}

		// To the collider's object, and to its Rigidbody's object when that is another one.
		static void SendBoth(Collider collider, Rigidbody body, string message, object arg)
		{
			if (collider == null)
			{
				return;
			}
			GameObject go = collider.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != go)
			{
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		static Vector3 VelocityOf(Collider collider, Rigidbody body)
		{
			if (body != null)
			{
				return body.velocity;
			}
			CharacterController cc = collider as CharacterController;
			return cc != null ? cc.velocity : Vector3.zero;
		}

		// The collision as seen from a (forA) or from b: the other side, the middle of the overlap, and the
		// normal out of the other side.
		static Collision MakeCollision(Pair p, bool forA)
		{
			Collider me = forA ? p.a : p.b;
			Collider other = forA ? p.b : p.a;
			Bounds meBox = forA ? p.boundsA : p.boundsB;
			Bounds otherBox = forA ? p.boundsB : p.boundsA;
			int axis;
			float depth;
			float sign;
			Physics.LeastOverlap(meBox, otherBox, out axis, out depth, out sign);
			Vector3 normal = Vector3.zero;
			normal[axis] = sign;
			Vector3 point = (Vector3.Max(meBox.min, otherBox.min) + Vector3.Min(meBox.max, otherBox.max)) * 0.5f;
			Collision c = new Collision();
			c.m_Collider = other;
			c.m_Rigidbody = forA ? p.bodyB : p.bodyA;
			c.m_RelativeVelocity = VelocityOf(other, forA ? p.bodyB : p.bodyA) - VelocityOf(me, forA ? p.bodyA : p.bodyB);
			c.m_Contacts = new ContactPoint[] { new ContactPoint(point, normal) };
			return c;
		}
	}

	// ---- 2D ----

	public static class Physics2D
	{
		// The enabled colliders of active objects on the mask's layers that hold the point, nearest z first.
		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask)
		{
			List<Collider2D> list = new List<Collider2D>();
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider2D c = all[i];
				if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0)
				{
					list.Add(c);
				}
			}
			list.Sort(CompareDepth);
			list.RemoveAll(delegate(Collider2D c) { return !c.OverlapPoint(point); });
			int n = Math.Min(list.Count, results.Length);
			for (int i = 0; i < n; i++)
			{
				results[i] = list[i];
			}
			return n;
		}

		static int CompareDepth(Collider2D a, Collider2D b)
		{
			return a.transform.position.z.CompareTo(b.transform.position.z);
		}
	}
}
