// Stand-in for the Unity engine: rigid bodies that integrate forces, velocity and gravity each fixed step (their only contact response, resting on a collider below, is in Physics.cs).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotation = 112
	}

	// A body of mass 1 (so an impulse is a velocity change, and a force an acceleration); nothing rotates it.
	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		bool m_UseGravity = true;
		bool m_IsKinematic;
		RigidbodyConstraints m_Constraints;

		// What the forces added since the last step will do in the next one.
		Vector3 m_Acceleration;
		Vector3 m_VelocityChange;
		bool m_HasMovePosition;
		Vector3 m_MovePosition;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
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

		public RigidbodyConstraints constraints
		{
			get { return m_Constraints; }
			set { m_Constraints = value; }
		}

		// The body is its transform: setting the position moves the transform at once.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.Acceleration)
			{
				m_Acceleration += force;
			}
			else
			{
				m_VelocityChange += force;
			}
		}

		// Takes effect in the next fixed step.
		public void MovePosition(Vector3 position)
		{
			m_HasMovePosition = true;
			m_MovePosition = position;
		}

		// One fixed step: a pending MovePosition, then (when not kinematic) the forces and gravity into the
		// velocity and the velocity into the position, on the axes that are not frozen.
		internal void Integrate(float dt)
		{
			Transform t = transform;
			if (m_HasMovePosition)
			{
				t.position = m_MovePosition;
				m_HasMovePosition = false;
			}
			Vector3 acc = m_Acceleration;
			Vector3 dv = m_VelocityChange;
			m_Acceleration = Vector3.zero;
			m_VelocityChange = Vector3.zero;
			if (m_IsKinematic)
			{
				return;
			}
			Vector3 v = m_Velocity + dv + acc * dt;
			if (m_UseGravity)
			{
				v += Physics.gravity * dt;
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
}
