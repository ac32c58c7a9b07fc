// Stand-in for the Unity engine: the legacy Animation component with its clips and states; states advance in time, fire their clips' events and end, but pose nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopAll = 4
	}

	// Calls the method functionName, without an argument, when the clip passes time.
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;

		public AnimationEvent()
		{
		}
	}

	public class AnimationClip : Object
	{
		float m_Length = 1f;
		WrapMode m_WrapMode = WrapMode.Default;
		List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public AnimationClip()
		{
		}

		// Seconds; settable here so that a test can give a clip its length.
		public float length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
		}

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
		}
	}

	// A class marked Serializable so that Instantiate gives a cloned Animation its own states.
	[Serializable]
	public sealed class AnimationState
	{
		internal string m_Name;
		internal AnimationClip m_Clip;
		internal bool m_Enabled;
		internal float m_Time;
		internal float m_Speed = 1f;

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public float speed
		{
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		public float length
		{
			get { return m_Clip != null ? m_Clip.length : 0f; }
		}

		public float normalizedTime
		{
			get
			{
				float l = length;
				return l > 0f ? m_Time / l : 0f;
			}
			set { m_Time = value * length; }
		}
	}

	// All its states are on one layer.
	public class Animation : Behaviour
	{
		AnimationClip m_Clip;
		List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		// Unlike Unity, which returns null for an unknown name, the state is made on demand
		// (with a one-second clip of that name when the component has no such clip).
		public AnimationState this[string name]
		{
			get { return GetState(name); }
		}

		AnimationState FindState(string name)
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				if (m_States[i].m_Name == name)
				{
					return m_States[i];
				}
			}
			return null;
		}

		AnimationState GetState(string name)
		{
			AnimationState s = FindState(name);
			if (s == null)
			{
				AnimationClip c = m_Clip;
				if (c == null || c.name != name)
				{
					c = new AnimationClip();
					c.name = name;
				}
				s = AddState(c, name);
			}
			return s;
		}

		AnimationState AddState(AnimationClip clip, string name)
		{
			AnimationState s = new AnimationState();
			s.m_Name = name;
			s.m_Clip = clip;
			m_States.Add(s);
			return s;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = FindState(newName);
			if (s == null)
			{
				AddState(clip, newName);
			}
			else
			{
				s.m_Clip = clip;
			}
		}

		public bool isPlaying
		{
			get
			{
				for (int i = 0; i < m_States.Count; i++)
				{
					if (m_States[i].m_Enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool Play()
		{
			if (m_Clip == null)
			{
				return false;
			}
			return Play(m_Clip.name);
		}

		// Stops the other states (they are all on one layer, so for either PlayMode).
		public bool Play(string animation)
		{
			AnimationState s = GetState(animation);
			for (int i = 0; i < m_States.Count; i++)
			{
				if (m_States[i] != s)
				{
					StopState(m_States[i]);
				}
			}
			s.m_Enabled = true;
			return true;
		}

		public bool Play(string animation, PlayMode mode)
		{
			return Play(animation);
		}

		static void StopState(AnimationState s)
		{
			s.m_Enabled = false;
			s.m_Time = 0f;
		}

		public void Stop()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				StopState(m_States[i]);
			}
		}

		public void Rewind()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				m_States[i].m_Time = 0f;
			}
		}

		// Would pose the object at the states' current times; there is no pose here.
		public void Sample()
		{
		}

		void OnEnable()
		{
			if (m_Clip != null)
			{
				Play();
			}
		}

		// Moves the playing states on; a state whose clip does not clamp forever stops and rewinds at its end.
		void Update()
		{
			float dt = Time.deltaTime;
			AnimationState[] states = m_States.ToArray();
			for (int i = 0; i < states.Length; i++)
			{
				AnimationState s = states[i];
				if (!s.m_Enabled)
				{
					continue;
				}
				float len = s.length;
				float from = s.m_Time;
				float to = from + dt * s.m_Speed;
				bool ends = s.m_Clip.wrapMode == WrapMode.Default && ((s.m_Speed > 0f && to >= len) || (s.m_Speed < 0f && to <= 0f));
				s.m_Time = to;
				FireEvents(s, from, ends ? Mathf.Clamp(to, 0f, len) : to);
				if (ends && s.m_Enabled)
				{
					StopState(s);
				}
			}
		}

		// The events whose time is in (from, to], or at 0 when the state starts there.
		void FireEvents(AnimationState s, float from, float to)
		{
			if (to <= from)
			{
				return;
			}
			AnimationEvent[] events = s.m_Clip.events;
			for (int i = 0; i < events.Length; i++)
			{
				float t = events[i].time;
				if (t <= to && (t > from || (from == 0f && t == 0f)))
				{
					gameObject.SendMessage(events[i].functionName, null, SendMessageOptions.RequireReceiver);
				}
			}
		}
	}
}
