// Stand-in for the Unity engine: the legacy Animation component with its clips and states; states advance in time, fire their clips' events and end, but pose nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

		public AnimationEvent()
		{
		}

		// What the receiving method is called with: the parameter that was set, if any.
		internal object Argument
		{
			get
			{
				if (!string.IsNullOrEmpty(stringParameter))
				{
					return stringParameter;
				}
				if (objectReferenceParameter != null)
				{
					return objectReferenceParameter;
				}
				if (intParameter != 0)
				{
					return intParameter;
				}
				if (floatParameter != 0f)
				{
					return floatParameter;
				}
				return null;
			}
		}
	}

	public class AnimationClip : Object
	{
		float m_Length = 1f;
		float m_FrameRate = 60f;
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

		public float frameRate
		{
			get { return m_FrameRate; }
			set { m_FrameRate = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
			set { m_Events = new List<AnimationEvent>(value); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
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
		internal float m_Weight;
		internal WrapMode m_WrapMode = WrapMode.Default;
		internal int m_Layer;
		internal AnimationBlendMode m_BlendMode = AnimationBlendMode.Blend;

		public string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public AnimationClip clip
		{
			get { return m_Clip; }
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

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

		public float weight
		{
			get { return m_Weight; }
			set { m_Weight = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			set { m_Layer = value; }
		}

		public AnimationBlendMode blendMode
		{
			get { return m_BlendMode; }
			set { m_BlendMode = value; }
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

		public float normalizedSpeed
		{
			get
			{
				float l = length;
				return l > 0f ? m_Speed / l : 0f;
			}
			set { m_Speed = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		AnimationClip m_Clip;
		bool m_PlayAutomatically = true;
		WrapMode m_WrapMode = WrapMode.Default;
		bool m_AnimatePhysics;
		List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool playAutomatically
		{
			get { return m_PlayAutomatically; }
			set { m_PlayAutomatically = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public bool animatePhysics
		{
			get { return m_AnimatePhysics; }
			set { m_AnimatePhysics = value; }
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

		public void RemoveClip(string clipName)
		{
			AnimationState s = FindState(clipName);
			if (s != null)
			{
				m_States.Remove(s);
			}
		}

		public void RemoveClip(AnimationClip clip)
		{
			for (int i = m_States.Count - 1; i >= 0; i--)
			{
				if (m_States[i].m_Clip == clip)
				{
					m_States.RemoveAt(i);
				}
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = FindState(name);
			if (s != null)
			{
				return s.m_Clip;
			}
			return m_Clip != null && m_Clip.name == name ? m_Clip : null;
		}

		public int GetClipCount()
		{
			return m_States.Count;
		}

		public IEnumerator GetEnumerator()
		{
			return m_States.ToArray().GetEnumerator();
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

		public bool IsPlaying(string name)
		{
			AnimationState s = FindState(name);
			return s != null && s.m_Enabled;
		}

		public bool Play()
		{
			if (m_Clip == null)
			{
				return false;
			}
			return Play(m_Clip.name, PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			if (m_Clip == null)
			{
				return false;
			}
			return Play(m_Clip.name, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = GetState(animation);
			for (int i = 0; i < m_States.Count; i++)
			{
				AnimationState o = m_States[i];
				if (o != s && (mode == PlayMode.StopAll || o.m_Layer == s.m_Layer))
				{
					StopState(o);
				}
			}
			s.m_Enabled = true;
			s.m_Weight = 1f;
			return true;
		}

		public void CrossFade(string animation)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Play(animation, mode);
		}

		public void Blend(string animation)
		{
			Blend(animation, 1f, 0.3f);
		}

		public void Blend(string animation, float targetWeight)
		{
			Blend(animation, targetWeight, 0.3f);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = GetState(animation);
			s.m_Enabled = true;
			s.m_Weight = targetWeight;
		}

		static void StopState(AnimationState s)
		{
			s.m_Enabled = false;
			s.m_Time = 0f;
			s.m_Weight = 0f;
		}

		public void Stop()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				StopState(m_States[i]);
			}
		}

		public void Stop(string name)
		{
			AnimationState s = FindState(name);
			if (s != null)
			{
				StopState(s);
			}
		}

		public void Rewind()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				m_States[i].m_Time = 0f;
			}
		}

		public void Rewind(string name)
		{
			AnimationState s = FindState(name);
			if (s != null)
			{
				s.m_Time = 0f;
			}
		}

		// Would pose the object at the states' current times; there is no pose here.
		public void Sample()
		{
		}

		void OnEnable()
		{
			if (m_PlayAutomatically && m_Clip != null)
			{
				Play();
			}
		}

		void Update()
		{
			if (!m_AnimatePhysics)
			{
				Advance(Time.deltaTime);
			}
		}

		void FixedUpdate()
		{
			if (m_AnimatePhysics)
			{
				Advance(Time.deltaTime);
			}
		}

		WrapMode WrapOf(AnimationState s)
		{
			if (s.m_WrapMode != WrapMode.Default)
			{
				return s.m_WrapMode;
			}
			if (s.m_Clip != null && s.m_Clip.wrapMode != WrapMode.Default)
			{
				return s.m_Clip.wrapMode;
			}
			return m_WrapMode;
		}

		// Moves the playing states on; a Once (or Default) state stops and rewinds at its end.
		void Advance(float dt)
		{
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
				WrapMode wrap = WrapOf(s);
				bool ends = (wrap == WrapMode.Default || wrap == WrapMode.Once) && ((s.m_Speed > 0f && to >= len) || (s.m_Speed < 0f && to <= 0f));
				s.m_Time = to;
				FireEvents(s, from, ends ? Mathf.Clamp(to, 0f, len) : to, wrap);
				if (ends && s.m_Enabled)
				{
					StopState(s);
				}
			}
		}

		void FireEvents(AnimationState s, float from, float to, WrapMode wrap)
		{
			if (s.m_Clip == null || to <= from)
			{
				return;
			}
			AnimationEvent[] events = s.m_Clip.events;
			if (events.Length == 0)
			{
				return;
			}
			float len = s.m_Clip.length;
			bool loops = wrap == WrapMode.Loop || wrap == WrapMode.PingPong;
			for (int i = 0; i < events.Length; i++)
			{
				AnimationEvent e = events[i];
				// Every pass of the event's time in (from, to], counting the clip's loops.
				float first = e.time;
				if (loops && len > 0f)
				{
					first = e.time + Mathf.Floor((from - e.time) / len + 1f) * len;
				}
				for (float t = first; t <= to; t += len)
				{
					if (t > from || (from == 0f && t == 0f))
					{
						gameObject.SendMessage(e.functionName, e.Argument, e.messageOptions);
					}
					if (!loops || len <= 0f)
					{
						break;
					}
				}
			}
		}
	}
}
