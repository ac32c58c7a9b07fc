// Stand-in for the Unity engine: Input, whose touches and keys are set through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		int m_FingerId;
		Vector2 m_Position;
		TouchPhase m_Phase;

		// Unity's touches carry their move; the scripts here read only finger, position and phase.
		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			m_FingerId = fingerId;
			m_Position = position;
			m_Phase = phase;
		}

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public sealed class Input
	{
		internal static Touch[] s_Touches = new Touch[0];
		internal static HashSet<KeyCode> s_KeysSet = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysNow = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysBefore = new HashSet<KeyCode>();

		// At the start of a frame the keys set through Engine become this frame's.
		internal static void NextFrame()
		{
			HashSet<KeyCode> t = s_KeysBefore;
			s_KeysBefore = s_KeysNow;
			s_KeysNow = t;
			s_KeysNow.Clear();
			s_KeysNow.UnionWith(s_KeysSet);
		}

		internal static void ResetState()
		{
			s_Touches = new Touch[0];
			s_KeysSet.Clear();
			s_KeysNow.Clear();
			s_KeysBefore.Clear();
		}

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		// The device lies still.
		public static Vector3 acceleration
		{
			get { return Vector3.zero; }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysNow.Contains(key) && !s_KeysBefore.Contains(key);
		}

		// No axes are set up: every axis rests at 0.
		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}

	public enum KeyCode
	{
		Escape = 27,
		Keypad0 = 256,
		Keypad1 = 257
	}
}
