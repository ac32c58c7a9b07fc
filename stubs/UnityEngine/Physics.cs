// Stand-in for the Unity engine: plain physics on colliders taken as axis-aligned boxes: raycasts and overlap queries by layer mask, the fixed step, and the trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		Collider m_Collider;
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;

		internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
		}

		public Vector3 point
		{
			get { return m_Point; }
			set { m_Point = value; }
		}

		public Vector3 normal
		{
			get { return m_Normal; }
			set { m_Normal = value; }
		}

		public float distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}

		public Collider collider
		{
			get { return m_Collider; }
		}

		public Rigidbody rigidbody
		{
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}

		public Transform transform
		{
			get { return m_Collider != null ? m_Collider.transform : null; }
		}
	}

	public struct ContactPoint
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		Collider m_ThisCollider;
		Collider m_OtherCollider;

		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			m_Point = point;
			m_Normal = normal;
			m_ThisCollider = thisCollider;
			m_OtherCollider = otherCollider;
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

		public Collider thisCollider
		{
			get { return m_ThisCollider; }
		}

		public Collider otherCollider
		{
			get { return m_OtherCollider; }
		}
	}

	// What a receiver of OnCollisionEnter/Stay/Exit gets: the other side of the contact.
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

		public Rigidbody rigidbody
		{
			get { return m_Rigidbody; }
		}

		public Transform transform
		{
			get { return m_Rigidbody != null ? m_Rigidbody.transform : m_Collider.transform; }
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
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
		static bool s_RaycastsHitTriggers = true;
		static bool[] s_IgnoredLayers = new bool[32 * 32];

		public static Vector3 gravity
		{
			get { return s_Gravity; }
			set { s_Gravity = value; }
		}

		// Unity 4's default: raycasts hit triggers too.
		public static bool raycastsHitTriggers
		{
			get { return s_RaycastsHitTriggers; }
			set { s_RaycastsHitTriggers = value; }
		}

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			IgnoreLayerCollision(layer1, layer2, true);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			s_IgnoredLayers[layer1 * 32 + layer2] = ignore;
			s_IgnoredLayers[layer2 * 32 + layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return s_IgnoredLayers[layer1 * 32 + layer2];
		}

		internal static bool LayersCollide(Component a, Component b)
		{
			return !s_IgnoredLayers[a.gameObject.layer * 32 + b.gameObject.layer];
		}

		// ---- raycasts ----

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			RaycastHit hit;
			return Cast(origin, direction, Mathf.Infinity, DefaultRaycastLayers, out hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance)
		{
			RaycastHit hit;
			return Cast(origin, direction, distance, DefaultRaycastLayers, out hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hit;
			return Cast(origin, direction, distance, layerMask, out hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return Cast(origin, direction, Mathf.Infinity, DefaultRaycastLayers, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return Cast(origin, direction, distance, DefaultRaycastLayers, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(origin, direction, distance, layerMask, out hitInfo);
		}

		public static bool Raycast(Ray ray)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers, out hit);
		}

		public static bool Raycast(Ray ray, float distance)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, distance, DefaultRaycastLayers, out hit);
		}

		public static bool Raycast(Ray ray, float distance, int layerMask)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, distance, layerMask, out hit);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Cast(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			return Cast(ray.origin, ray.direction, distance, DefaultRaycastLayers, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(ray.origin, ray.direction, distance, layerMask, out hitInfo);
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return CastAll(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			return CastAll(ray.origin, ray.direction, distance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			return CastAll(ray.origin, ray.direction, distance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
		{
			return CastAll(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance)
		{
			return CastAll(origin, direction, distance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return CastAll(origin, direction, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Linecast(start, end, out hitInfo, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			Vector3 d = end - start;
			return Cast(start, d, d.magnitude, layerMask, out hitInfo);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, AllLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			Collider[] all = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider c = all[i];
				if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.SqrDistance(position) <= radius * radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		static bool Cast(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			RaycastHit[] all = CastAll(origin, direction, distance, layerMask);
			if (all.Length == 0)
			{
				return false;
			}
			hitInfo = all[0];
			for (int i = 1; i < all.Length; i++)
			{
				if (all[i].distance < hitInfo.distance)
				{
					hitInfo = all[i];
				}
			}
			return true;
		}

		// Every enabled collider of an active object on a layer of the mask whose box the ray enters within
		// distance; a collider the ray starts inside is not hit, as in Unity.
		static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0f)
			{
				return hits.ToArray();
			}
			Vector3 dir = direction.normalized;
			Collider[] all = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider c = all[i];
				if (!c.enabled || (c.isTrigger && !s_RaycastsHitTriggers) || ((1 << c.gameObject.layer) & layerMask) == 0)
				{
					continue;
				}
				float t;
				Vector3 n;
				if (RayBox(origin, dir, c.bounds, out t, out n) && t <= distance)
				{
					hits.Add(new RaycastHit(c, origin + dir * t, n, t));
				}
			}
			return hits.ToArray();
		}

		// Where a ray from outside enters a box (slab method), and the normal of the face it enters by.
		internal static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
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
			Rigidbody2D[] bodies2D = Object.FindObjectsOfType<Rigidbody2D>();
			for (int i = 0; i < bodies2D.Length; i++)
			{
				bodies2D[i].Integrate(dt);
			}
			Contacts.Step3D();
			Contacts.Step2D();
		}
	}

	// The overlapping pairs of the last step, and the messages sent when they begin, go on and end.
	static class Contacts
	{
		class Pair
		{
			public Component a;
			public Component b;
			public Component bodyA;
			public Component bodyB;
			public bool trigger;
			public Bounds boundsA;
			public Bounds boundsB;
		}

		static Dictionary<long, Pair> s_Pairs3D = new Dictionary<long, Pair>();
		static Dictionary<long, Pair> s_Pairs2D = new Dictionary<long, Pair>();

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
		internal static void Step3D()
		{
			List<Collider> list = new List<Collider>();
			Collider[] found = Object.FindObjectsOfType<Collider>();
			for (int i = 0; i < found.Length; i++)
			{
				if (found[i].enabled)
				{
					list.Add(found[i]);
				}
			}
			int n = list.Count;
			Rigidbody[] rbs = new Rigidbody[n];
			Bounds[] boxes = new Bounds[n];
			bool[] active = new bool[n];
			for (int i = 0; i < n; i++)
			{
				rbs[i] = list[i].attachedRigidbody;
				if (rbs[i] != null && !rbs[i].detectCollisions)
				{
					continue;
				}
				boxes[i] = list[i].bounds;
				active[i] = true;
			}
			Dictionary<long, Pair> current = new Dictionary<long, Pair>();
			for (int i = 0; i < n; i++)
			{
				if (!active[i])
				{
					continue;
				}
				bool movesI = rbs[i] != null || list[i] is CharacterController;
				for (int j = i + 1; j < n; j++)
				{
					if (!active[j])
					{
						continue;
					}
					bool movesJ = rbs[j] != null || list[j] is CharacterController;
					if (!movesI && !movesJ)
					{
						continue;
					}
					if ((rbs[i] != null && rbs[i] == rbs[j]) || list[i].gameObject == list[j].gameObject)
					{
						continue;
					}
					if (!boxes[i].Intersects(boxes[j]) || !Physics.LayersCollide(list[i], list[j]))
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
			s_Pairs3D = Diff(s_Pairs3D, current, false);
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

		internal static void Step2D()
		{
			List<Collider2D> list = new List<Collider2D>();
			Collider2D[] found = Object.FindObjectsOfType<Collider2D>();
			for (int i = 0; i < found.Length; i++)
			{
				if (found[i].enabled)
				{
					list.Add(found[i]);
				}
			}
			int n = list.Count;
			Rigidbody2D[] rbs = new Rigidbody2D[n];
			Bounds[] boxes = new Bounds[n];
			for (int i = 0; i < n; i++)
			{
				rbs[i] = list[i].attachedRigidbody;
				Bounds b = list[i].bounds;
				// Depth does not matter in 2D.
				b.center = new Vector3(b.center.x, b.center.y, 0f);
				b.extents = new Vector3(b.extents.x, b.extents.y, 1f);
				boxes[i] = b;
			}
			Dictionary<long, Pair> current = new Dictionary<long, Pair>();
			for (int i = 0; i < n; i++)
			{
				for (int j = i + 1; j < n; j++)
				{
					if (rbs[i] == null && rbs[j] == null)
					{
						continue;
					}
					if (rbs[i] == rbs[j] || list[i].gameObject == list[j].gameObject)
					{
						continue;
					}
					if (!boxes[i].Intersects(boxes[j]) || !Physics.LayersCollide(list[i], list[j]))
					{
						continue;
					}
					bool trigger = list[i].isTrigger || list[j].isTrigger;
					if (!trigger && (rbs[i] == null || rbs[i].isKinematic) && (rbs[j] == null || rbs[j].isKinematic))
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
				}
			}
			s_Pairs2D = Diff(s_Pairs2D, current, true);
		}

		static bool Alive(Component c)
		{
			if (c == null || !c.gameObject.activeInHierarchy)
			{
				return false;
			}
			Collider c3 = c as Collider;
			if (c3 != null)
			{
				return c3.enabled;
			}
			Behaviour b = c as Behaviour;
			return b == null || b.enabled;
		}

		// Ends the pairs that no longer overlap (a pair whose collider was disabled or destroyed ends
		// without a message, as in Unity 4), begins the new ones and continues the others.
		static Dictionary<long, Pair> Diff(Dictionary<long, Pair> previous, Dictionary<long, Pair> current, bool is2D)
		{
			List<Pair> exits = new List<Pair>();
			List<Pair> enters = new List<Pair>();
			List<Pair> stays = new List<Pair>();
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
				else
				{
					stays.Add(now);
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
				Send(exits[i], "Exit", is2D);
			}
			for (int i = 0; i < enters.Count; i++)
			{
				Send(enters[i], "Enter", is2D);
			}
			for (int i = 0; i < stays.Count; i++)
			{
				Send(stays[i], "Stay", is2D);
			}
			return current;
		}

		static void Send(Pair p, string phase, bool is2D)
		{
			string suffix = is2D ? "2D" : "";
			if (p.trigger)
			{
				SendBoth(p.a, p.bodyA, "OnTrigger" + phase + suffix, p.b);
				SendBoth(p.b, p.bodyB, "OnTrigger" + phase + suffix, p.a);
				return;
			}
			if (is2D)
			{
				SendBoth(p.a, p.bodyA, "OnCollision" + phase + "2D", MakeCollision2D(p, true));
				SendBoth(p.b, p.bodyB, "OnCollision" + phase + "2D", MakeCollision2D(p, false));
			}
			else
			{
				SendBoth(p.a, p.bodyA, "OnCollision" + phase, MakeCollision(p, true));
				SendBoth(p.b, p.bodyB, "OnCollision" + phase, MakeCollision(p, false));
			}
		}

		// To the collider's object, and to its Rigidbody's object when that is another one.
		static void SendBoth(Component collider, Component body, string message, object arg)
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

		static Vector3 VelocityOf(Component collider, Component body)
		{
			Rigidbody rb = body as Rigidbody;
			if (rb != null)
			{
				return rb.velocity;
			}
			Rigidbody2D rb2 = body as Rigidbody2D;
			if (rb2 != null)
			{
				return rb2.velocity;
			}
			CharacterController cc = collider as CharacterController;
			return cc != null ? cc.velocity : Vector3.zero;
		}

		// The contact as seen from a (forA) or from b: the middle of the overlap, and the normal out of the other side.
		static void Contact(Pair p, bool forA, out Vector3 point, out Vector3 normal)
		{
			Bounds me = forA ? p.boundsA : p.boundsB;
			Bounds other = forA ? p.boundsB : p.boundsA;
			int axis;
			float depth;
			float sign;
			Physics.LeastOverlap(me, other, out axis, out depth, out sign);
			normal = Vector3.zero;
			normal[axis] = sign;
			Vector3 min = Vector3.Max(me.min, other.min);
			Vector3 max = Vector3.Min(me.max, other.max);
			point = (min + max) * 0.5f;
		}

		static Collision MakeCollision(Pair p, bool forA)
		{
			Collider me = (Collider)(forA ? p.a : p.b);
			Collider other = (Collider)(forA ? p.b : p.a);
			Vector3 point;
			Vector3 normal;
			Contact(p, forA, out point, out normal);
			Collision c = new Collision();
			c.m_Collider = other;
			c.m_Rigidbody = (Rigidbody)(forA ? p.bodyB : p.bodyA);
			c.m_RelativeVelocity = VelocityOf(other, forA ? p.bodyB : p.bodyA) - VelocityOf(me, forA ? p.bodyA : p.bodyB);
			c.m_Contacts = new ContactPoint[] { new ContactPoint(point, normal, me, other) };
			return c;
		}

		static Collision2D MakeCollision2D(Pair p, bool forA)
		{
			Collider2D me = (Collider2D)(forA ? p.a : p.b);
			Collider2D other = (Collider2D)(forA ? p.b : p.a);
			Vector3 point;
			Vector3 normal;
			Contact(p, forA, out point, out normal);
			Collision2D c = new Collision2D();
			c.m_Collider = other;
			c.m_Rigidbody = (Rigidbody2D)(forA ? p.bodyB : p.bodyA);
			c.m_RelativeVelocity = VelocityOf(other, forA ? p.bodyB : p.bodyA) - VelocityOf(me, forA ? p.bodyA : p.bodyB);
			c.m_Contacts = new ContactPoint2D[] { new ContactPoint2D(point, normal, me, other) };
			return c;
		}
	}

	// ---- 2D ----

	public struct RaycastHit2D
	{
		Collider2D m_Collider;
		Vector2 m_Point;
		Vector2 m_Normal;
		float m_Fraction;
		float m_Distance;

		internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
		{
			m_Collider = collider;
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
			m_Fraction = fraction;
		}

		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public Rigidbody2D rigidbody
		{
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}

		public Transform transform
		{
			get { return m_Collider != null ? m_Collider.transform : null; }
		}

		public Vector2 point
		{
			get { return m_Point; }
		}

		public Vector2 normal
		{
			get { return m_Normal; }
		}

		public float fraction
		{
			get { return m_Fraction; }
		}

		public float distance
		{
			get { return m_Distance; }
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.m_Collider != null;
		}
	}

	public struct ContactPoint2D
	{
		Vector2 m_Point;
		Vector2 m_Normal;
		Collider2D m_Collider;
		Collider2D m_OtherCollider;

		internal ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
		{
			m_Point = point;
			m_Normal = normal;
			m_Collider = collider;
			m_OtherCollider = otherCollider;
		}

		public Vector2 point
		{
			get { return m_Point; }
		}

		public Vector2 normal
		{
			get { return m_Normal; }
		}

		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public Collider2D otherCollider
		{
			get { return m_OtherCollider; }
		}
	}

	public class Collision2D
	{
		internal Collider2D m_Collider;
		internal Rigidbody2D m_Rigidbody;
		internal Vector2 m_RelativeVelocity;
		internal ContactPoint2D[] m_Contacts;

		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public Rigidbody2D rigidbody
		{
			get { return m_Rigidbody; }
		}

		public Transform transform
		{
			get { return m_Rigidbody != null ? m_Rigidbody.transform : m_Collider.transform; }
		}

		public GameObject gameObject
		{
			get { return m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject; }
		}

		public Vector2 relativeVelocity
		{
			get { return m_RelativeVelocity; }
		}

		public ContactPoint2D[] contacts
		{
			get { return m_Contacts; }
		}
	}

	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static Vector2 s_Gravity = new Vector2(0f, -9.81f);
		static bool s_RaycastsHitTriggers = true;

		public static Vector2 gravity
		{
			get { return s_Gravity; }
			set { s_Gravity = value; }
		}

		public static bool raycastsHitTriggers
		{
			get { return s_RaycastsHitTriggers; }
			set { s_RaycastsHitTriggers = value; }
		}

		// The enabled colliders of active objects on the mask's layers and within the depth range, nearest z first.
		static List<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
		{
			List<Collider2D> result = new List<Collider2D>();
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>();
			for (int i = 0; i < all.Length; i++)
			{
				Collider2D c = all[i];
				float z = c.transform.position.z;
				if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && z >= minDepth && z <= maxDepth)
				{
					result.Add(c);
				}
			}
			result.Sort(CompareDepth);
			return result;
		}

		static int CompareDepth(Collider2D a, Collider2D b)
		{
			return a.transform.position.z.CompareTo(b.transform.position.z);
		}

		static Collider2D First(List<Collider2D> list)
		{
			return list.Count > 0 ? list[0] : null;
		}

		static int Fill(List<Collider2D> list, Collider2D[] results)
		{
			int n = Math.Min(list.Count, results.Length);
			for (int i = 0; i < n; i++)
			{
				results[i] = list[i];
			}
			return n;
		}

		// -- points --

		static List<Collider2D> AtPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
		{
			List<Collider2D> list = Candidates(layerMask, minDepth, maxDepth);
			list.RemoveAll(delegate(Collider2D c) { return !c.OverlapPoint(point); });
			return list;
		}

		public static Collider2D OverlapPoint(Vector2 point)
		{
			return First(AtPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity));
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask)
		{
			return First(AtPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity));
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
		{
			return First(AtPoint(point, layerMask, minDepth, maxDepth));
		}

		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			return AtPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity).ToArray();
		}

		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
		{
			return AtPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity).ToArray();
		}

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
		{
			return Fill(AtPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity), results);
		}

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask)
		{
			return Fill(AtPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity), results);
		}

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask, float minDepth, float maxDepth)
		{
			return Fill(AtPoint(point, layerMask, minDepth, maxDepth), results);
		}

		// -- circles (against the boxes) --

		static List<Collider2D> InCircle(Vector2 point, float radius, int layerMask)
		{
			List<Collider2D> list = Candidates(layerMask, float.NegativeInfinity, float.PositiveInfinity);
			list.RemoveAll(delegate(Collider2D c)
			{
				Bounds b = c.bounds;
				float dx = Mathf.Max(0f, Mathf.Max(b.min.x - point.x, point.x - b.max.x));
				float dy = Mathf.Max(0f, Mathf.Max(b.min.y - point.y, point.y - b.max.y));
				return dx * dx + dy * dy > radius * radius;
			});
			return list;
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius)
		{
			return First(InCircle(point, radius, DefaultRaycastLayers));
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
		{
			return First(InCircle(point, radius, layerMask));
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			return InCircle(point, radius, DefaultRaycastLayers).ToArray();
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
		{
			return InCircle(point, radius, layerMask).ToArray();
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
		{
			return Fill(InCircle(point, radius, DefaultRaycastLayers), results);
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
		{
			return Fill(InCircle(point, radius, layerMask), results);
		}

		// -- areas --

		static List<Collider2D> InArea(Vector2 pointA, Vector2 pointB, int layerMask)
		{
			float x0 = Mathf.Min(pointA.x, pointB.x);
			float x1 = Mathf.Max(pointA.x, pointB.x);
			float y0 = Mathf.Min(pointA.y, pointB.y);
			float y1 = Mathf.Max(pointA.y, pointB.y);
			List<Collider2D> list = Candidates(layerMask, float.NegativeInfinity, float.PositiveInfinity);
			list.RemoveAll(delegate(Collider2D c)
			{
				Bounds b = c.bounds;
				return b.max.x < x0 || b.min.x > x1 || b.max.y < y0 || b.min.y > y1;
			});
			return list;
		}

		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB)
		{
			return First(InArea(pointA, pointB, DefaultRaycastLayers));
		}

		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask)
		{
			return First(InArea(pointA, pointB, layerMask));
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
		{
			return InArea(pointA, pointB, DefaultRaycastLayers).ToArray();
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
		{
			return InArea(pointA, pointB, layerMask).ToArray();
		}

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results)
		{
			return Fill(InArea(pointA, pointB, DefaultRaycastLayers), results);
		}

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask)
		{
			return Fill(InArea(pointA, pointB, layerMask), results);
		}

		// -- rays (against the boxes; a ray starting inside a collider hits it at once, as in Unity) --

		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			if (direction.sqrMagnitude == 0f)
			{
				return hits;
			}
			Vector2 dir = direction.normalized;
			List<Collider2D> list = Candidates(layerMask, float.NegativeInfinity, float.PositiveInfinity);
			for (int i = 0; i < list.Count; i++)
			{
				Collider2D c = list[i];
				if (c.isTrigger && !s_RaycastsHitTriggers)
				{
					continue;
				}
				Bounds b = c.bounds;
				Bounds flat = new Bounds(new Vector3(b.center.x, b.center.y, 0f), new Vector3(b.size.x, b.size.y, 0f));
				float t;
				Vector3 n;
				if (flat.Contains(new Vector3(origin.x, origin.y, 0f)))
				{
					t = 0f;
					n = -dir;
				}
				else if (!Physics.RayBox(new Vector3(origin.x, origin.y, 0f), new Vector3(dir.x, dir.y, 0f), flat, out t, out n))
				{
					continue;
				}
				if (t <= distance)
				{
					float fraction = float.IsInfinity(distance) ? 0f : (distance > 0f ? t / distance : 0f);
					hits.Add(new RaycastHit2D(c, origin + dir * t, n, t, fraction));
				}
			}
			hits.Sort(CompareDistance);
			return hits;
		}

		static int CompareDistance(RaycastHit2D a, RaycastHit2D b)
		{
			return a.distance.CompareTo(b.distance);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			return Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
		{
			return Raycast(origin, direction, distance, DefaultRaycastLayers);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
		{
			return Cast(origin, direction, Mathf.Infinity, DefaultRaycastLayers).ToArray();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			return Cast(origin, direction, distance, layerMask).ToArray();
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end)
		{
			return Linecast(start, end, DefaultRaycastLayers);
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
		{
			Vector2 d = end - start;
			return Raycast(start, d, d.magnitude, layerMask);
		}
	}
}
