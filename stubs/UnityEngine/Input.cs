// Stand-in for the Unity engine: Input, whose touches, keys, mouse and tilt are set through Engine.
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
		Vector2 m_DeltaPosition;
		float m_DeltaTime;
		int m_TapCount;
		TouchPhase m_Phase;

		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			m_FingerId = fingerId;
			m_Position = position;
			m_DeltaPosition = deltaPosition;
			m_DeltaTime = 1f / 60f;
			m_TapCount = 1;
			m_Phase = phase;
		}

		public int fingerId { get { return m_FingerId; } set { m_FingerId = value; } }
		public Vector2 position { get { return m_Position; } set { m_Position = value; } }
		public Vector2 deltaPosition { get { return m_DeltaPosition; } set { m_DeltaPosition = value; } }
		public float deltaTime { get { return m_DeltaTime; } set { m_DeltaTime = value; } }
		public int tapCount { get { return m_TapCount; } set { m_TapCount = value; } }
		public TouchPhase phase { get { return m_Phase; } set { m_Phase = value; } }
	}

	public sealed class Input
	{
		internal static Touch[] s_Touches = new Touch[0];
		internal static HashSet<KeyCode> s_KeysSet = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysNow = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysBefore = new HashSet<KeyCode>();
		internal static Vector3 s_MousePosition;
		internal static bool s_MouseSet;
		static bool s_MouseNow;
		static bool s_MouseBefore;
		internal static Vector3 s_Acceleration;

		// At the start of a frame the keys and mouse set through Engine become this frame's.
		internal static void NextFrame()
		{
			HashSet<KeyCode> t = s_KeysBefore;
			s_KeysBefore = s_KeysNow;
			s_KeysNow = t;
			s_KeysNow.Clear();
			s_KeysNow.UnionWith(s_KeysSet);
			s_MouseBefore = s_MouseNow;
			s_MouseNow = s_MouseSet;
		}

		internal static void ResetState()
		{
			s_Touches = new Touch[0];
			s_KeysSet.Clear();
			s_KeysNow.Clear();
			s_KeysBefore.Clear();
			s_MousePosition = Vector3.zero;
			s_MouseSet = false;
			s_MouseNow = false;
			s_MouseBefore = false;
			s_Acceleration = Vector3.zero;
		}

		public static bool multiTouchEnabled { get; set; }

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static Vector3 acceleration
		{
			get { return s_Acceleration; }
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static bool GetKey(KeyCode key)
		{
			return s_KeysNow.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysNow.Contains(key) && !s_KeysBefore.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !s_KeysNow.Contains(key) && s_KeysBefore.Contains(key);
		}

		public static bool anyKey
		{
			get { return s_KeysNow.Count > 0 || s_MouseNow; }
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && s_MouseNow;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && s_MouseNow && !s_MouseBefore;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !s_MouseNow && s_MouseBefore;
		}

		// No axes are set up: every axis rests at 0.
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return 0f;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
