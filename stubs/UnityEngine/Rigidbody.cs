// Stand-in for the Unity engine: rigid bodies that integrate forces, velocity and gravity each fixed step (their only contact response, resting on a collider below, is in Physics.cs).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;
		float m_Mass = 1f;
		float m_Drag;
		float m_AngularDrag = 0.05f;
		bool m_UseGravity = true;
		bool m_IsKinematic;
		bool m_DetectCollisions = true;
		bool m_Sleeping;
		RigidbodyConstraints m_Constraints = RigidbodyConstraints.None;
		RigidbodyInterpolation m_Interpolation = RigidbodyInterpolation.None;
		CollisionDetectionMode m_CollisionDetectionMode = CollisionDetectionMode.Discrete;

		// What the forces added since the last step will do in the next one.
		Vector3 m_Acceleration;
		Vector3 m_VelocityChange;
		bool m_HasMovePosition;
		Vector3 m_MovePosition;
		bool m_HasMoveRotation;
		Quaternion m_MoveRotation;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}

		public float mass
		{
			get { return m_Mass; }
			set { m_Mass = value; }
		}

		public float drag
		{
			get { return m_Drag; }
			set { m_Drag = value; }
		}

		public float angularDrag
		{
			get { return m_AngularDrag; }
			set { m_AngularDrag = value; }
		}

		public bool useGravity
		{
			get { return m_UseGravity; }
			set { m_UseGravity = value; }
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public bool detectCollisions
		{
			get { return m_DetectCollisions; }
			set { m_DetectCollisions = value; }
		}

		public RigidbodyConstraints constraints
		{
			get { return m_Constraints; }
			set { m_Constraints = value; }
		}

		public bool freezeRotation
		{
			get { return (m_Constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set
			{
				if (value)
				{
					m_Constraints |= RigidbodyConstraints.FreezeRotation;
				}
				else
				{
					m_Constraints &= ~RigidbodyConstraints.FreezeRotation;
				}
			}
		}

		public RigidbodyInterpolation interpolation
		{
			get { return m_Interpolation; }
			set { m_Interpolation = value; }
		}

		public CollisionDetectionMode collisionDetectionMode
		{
			get { return m_CollisionDetectionMode; }
			set { m_CollisionDetectionMode = value; }
		}

		// The body is its transform: setting position or rotation moves the transform at once.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(float x, float y, float z)
		{
			AddForce(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			float m = m_Mass > 0f ? m_Mass : 1f;
			switch (mode)
			{
				case ForceMode.Force:
					m_Acceleration += force / m;
					break;
				case ForceMode.Acceleration:
					m_Acceleration += force;
					break;
				case ForceMode.Impulse:
					m_VelocityChange += force / m;
					break;
				case ForceMode.VelocityChange:
					m_VelocityChange += force;
					break;
			}
			m_Sleeping = false;
		}

		public void AddRelativeForce(Vector3 force)
		{
			AddForce(transform.TransformDirection(force), ForceMode.Force);
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode)
		{
			AddForce(transform.TransformDirection(force), mode);
		}

		// Takes effect in the next fixed step.
		public void MovePosition(Vector3 position)
		{
			m_HasMovePosition = true;
			m_MovePosition = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			m_HasMoveRotation = true;
			m_MoveRotation = rot;
		}

		public void Sleep()
		{
			m_Sleeping = true;
			m_Velocity = Vector3.zero;
		}

		public void WakeUp()
		{
			m_Sleeping = false;
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}

		// One fixed step: a pending MovePosition/MoveRotation, then (when not kinematic) the forces, gravity
		// and drag into the velocity and the velocity into the position, on the axes that are not frozen.
		internal void Integrate(float dt)
		{
			Transform t = transform;
			if (m_HasMovePosition)
			{
				t.position = m_MovePosition;
				m_HasMovePosition = false;
			}
			if (m_HasMoveRotation)
			{
				t.rotation = m_MoveRotation;
				m_HasMoveRotation = false;
			}
			Vector3 acc = m_Acceleration;
			Vector3 dv = m_VelocityChange;
			m_Acceleration = Vector3.zero;
			m_VelocityChange = Vector3.zero;
			if (m_IsKinematic)
			{
				return;
			}
			if (m_Sleeping && acc == Vector3.zero && dv == Vector3.zero)
			{
				return;
			}
			Vector3 v = m_Velocity + dv + acc * dt;
			if (m_UseGravity)
			{
				v += Physics.gravity * dt;
			}
			if (m_Drag > 0f)
			{
				v *= Mathf.Clamp01(1f - m_Drag * dt);
			}
			if ((m_Constraints & RigidbodyConstraints.FreezePositionX) != 0)
			{
				v.x = 0f;
			}
			if ((m_Constraints & RigidbodyConstraints.FreezePositionY) != 0)
			{
				v.y = 0f;
			}
			if ((m_Constraints & RigidbodyConstraints.FreezePositionZ) != 0)
			{
				v.z = 0f;
			}
			m_Velocity = v;
			t.position = t.position + v * dt;
		}
	}

	public class Rigidbody2D : Component
	{
		Vector2 m_Velocity;
		float m_AngularVelocity;
		float m_Mass = 1f;
		float m_Drag;
		float m_AngularDrag = 0.05f;
		float m_GravityScale = 1f;
		bool m_IsKinematic;
		bool m_FixedAngle;

		Vector2 m_Acceleration;
		Vector2 m_VelocityChange;
		bool m_HasMovePosition;
		Vector2 m_MovePosition;

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public float angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}

		public float mass
		{
			get { return m_Mass; }
			set { m_Mass = value; }
		}

		public float drag
		{
			get { return m_Drag; }
			set { m_Drag = value; }
		}

		public float angularDrag
		{
			get { return m_AngularDrag; }
			set { m_AngularDrag = value; }
		}

		public float gravityScale
		{
			get { return m_GravityScale; }
			set { m_GravityScale = value; }
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public bool fixedAngle
		{
			get { return m_FixedAngle; }
			set { m_FixedAngle = value; }
		}

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
		}

		public void AddForce(Vector2 force)
		{
			AddForce(force, ForceMode2D.Force);
		}

		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			float m = m_Mass > 0f ? m_Mass : 1f;
			if (mode == ForceMode2D.Force)
			{
				m_Acceleration += force / m;
			}
			else
			{
				m_VelocityChange += force / m;
			}
		}

		public void MovePosition(Vector2 position)
		{
			m_HasMovePosition = true;
			m_MovePosition = position;
		}

		internal void Integrate(float dt)
		{
			if (m_HasMovePosition)
			{
				position = m_MovePosition;
				m_HasMovePosition = false;
			}
			Vector2 acc = m_Acceleration;
			Vector2 dv = m_VelocityChange;
			m_Acceleration = Vector2.zero;
			m_VelocityChange = Vector2.zero;
			if (m_IsKinematic)
			{
				return;
			}
			Vector2 v = m_Velocity + dv + (acc + Physics2D.gravity * m_GravityScale) * dt;
			if (m_Drag > 0f)
			{
				v *= Mathf.Clamp01(1f - m_Drag * dt);
			}
			m_Velocity = v;
			position = position + v * dt;
		}
	}
}
