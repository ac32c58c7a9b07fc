// Stand-in for the Unity engine: the Animator (Mecanim), keeping its parameters, its current and next state and their times; a controller may describe states and transitions.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0
	}

	public struct AnimatorStateInfo
	{
		int m_NameHash;
		float m_NormalizedTime;

		internal AnimatorStateInfo(int nameHash, float normalizedTime)
		{
			m_NameHash = nameHash;
			m_NormalizedTime = normalizedTime;
		}

		// The hash of the state's full path, e.g. "Base Layer.Idle"; 0 when there is no state.
		public int nameHash
		{
			get { return m_NameHash; }
		}

		// Whole part: the loops done; fraction: the progress in the current loop.
		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}

		public bool IsName(string name)
		{
			return m_NameHash != 0 && Animator.StringToHash(Animator.FullStateName(name)) == m_NameHash;
		}
	}

	// A clip's share in the blend of its layer.
	public struct AnimationInfo
	{
		float m_Weight;

		internal AnimationInfo(float weight)
		{
			m_Weight = weight;
		}

		public float weight
		{
			get { return m_Weight; }
		}
	}

	// Unity builds controllers in the editor; here a test or the start describes one with AddState/AddTransition.
	// Names are state names ("Idle") or full paths ("Base Layer.Idle"); the first state added is the default one.
	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			public int hash;
			public float length;
		}

		internal class Transition
		{
			public int from;
			public bool fromAny;
			public int to;
			public int parameter;
			public bool hasParameter;
			public bool value;
			public float exitTime;
			public float duration;
		}

		internal List<State> m_States = new List<State>();
		internal List<Transition> m_Transitions = new List<Transition>();

		public RuntimeAnimatorController()
		{
		}

		// length: the state's clip length in seconds.
		public void AddState(string name, float length)
		{
			State s = new State();
			s.hash = Animator.StringToHash(Animator.FullStateName(name));
			s.length = length;
			m_States.Add(s);
		}

		// When the trigger or bool parameter is set; from null means from any state. duration is in the
		// source state's normalized time, as Unity 4 takes it.
		public void AddTransition(string from, string to, string parameter, float duration)
		{
			AddTransition(from, to, parameter, true, duration);
		}

		// When the bool parameter has this value (a trigger counts as true while set).
		public void AddTransition(string from, string to, string parameter, bool value, float duration)
		{
			Transition t = NewTransition(from, to, duration);
			t.hasParameter = true;
			t.parameter = Animator.StringToHash(parameter);
			t.value = value;
			t.exitTime = -1f;
			m_Transitions.Add(t);
		}

		// When the source state reaches exitTime (normalized).
		public void AddExitTransition(string from, string to, float exitTime, float duration)
		{
			Transition t = NewTransition(from, to, duration);
			t.exitTime = exitTime;
			m_Transitions.Add(t);
		}

		Transition NewTransition(string from, string to, float duration)
		{
			Transition t = new Transition();
			t.fromAny = from == null;
			t.from = from == null ? 0 : Animator.StringToHash(Animator.FullStateName(from));
			t.to = Animator.StringToHash(Animator.FullStateName(to));
			t.duration = duration;
			return t;
		}

		internal State FindState(int hash)
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				if (m_States[i].hash == hash)
				{
					return m_States[i];
				}
			}
			return null;
		}
	}

	// One parameter value; a class marked Serializable so that Instantiate gives a cloned Animator its own.
	[Serializable]
	class AnimatorParameter
	{
		public int hash;
		public float value;
		public bool trigger;
	}

	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_Controller;
		List<AnimatorParameter> m_Parameters = new List<AnimatorParameter>();
		float m_Speed = 1f;
		AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
		bool m_Playback;

		// Layer 0's state machine: the current state, and the next one while a transition runs (times in seconds).
		int m_Current;
		float m_CurrentTime;
		bool m_InTransition;
		int m_Next;
		float m_NextTime;
		float m_TransitionTime;
		float m_TransitionDuration;

		public static int StringToHash(string name)
		{
			return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name));
		}

		// "Idle" is the state "Base Layer.Idle"; a name with a dot is already a full path.
		internal static string FullStateName(string name)
		{
			return name.IndexOf('.') < 0 ? "Base Layer." + name : name;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				Rebind();
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		public AnimatorCullingMode cullingMode
		{
			get { return m_CullingMode; }
			set { m_CullingMode = value; }
		}

		// No root motion is computed here.
		public Vector3 deltaPosition
		{
			get { return Vector3.zero; }
		}

		public Quaternion deltaRotation
		{
			get { return Quaternion.identity; }
		}

		// Only layer 0 has states here, and a weight would only blend poses, which there are none of.
		public void SetLayerWeight(int layerIndex, float weight)
		{
		}

		// ---- parameters ----

		AnimatorParameter Find(int id, bool create)
		{
			for (int i = 0; i < m_Parameters.Count; i++)
			{
				if (m_Parameters[i].hash == id)
				{
					return m_Parameters[i];
				}
			}
			if (!create)
			{
				return null;
			}
			AnimatorParameter p = new AnimatorParameter();
			p.hash = id;
			m_Parameters.Add(p);
			return p;
		}

		public void SetFloat(int id, float value)
		{
			Find(id, true).value = value;
		}

		public float GetFloat(int id)
		{
			AnimatorParameter p = Find(id, false);
			return p == null ? 0f : p.value;
		}

		public void SetBool(int id, bool value)
		{
			Find(id, true).value = value ? 1f : 0f;
		}

		public void SetTrigger(int id)
		{
			AnimatorParameter p = Find(id, true);
			p.value = 1f;
			p.trigger = true;
		}

		public void ResetTrigger(int id)
		{
			AnimatorParameter p = Find(id, true);
			p.value = 0f;
			p.trigger = true;
		}

		// ---- states ----

		float LengthOf(int hash)
		{
			if (m_Controller != null)
			{
				RuntimeAnimatorController.State s = m_Controller.FindState(hash);
				if (s != null && s.length > 0f)
				{
					return s.length;
				}
			}
			return 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (layerIndex != 0)
			{
				return new AnimatorStateInfo();
			}
			return new AnimatorStateInfo(m_Current, m_CurrentTime / LengthOf(m_Current));
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			if (layerIndex != 0 || !m_InTransition)
			{
				return new AnimatorStateInfo();
			}
			return new AnimatorStateInfo(m_Next, m_NextTime / LengthOf(m_Next));
		}

		float TransitionWeight
		{
			get { return m_TransitionDuration > 0f ? Mathf.Clamp01(m_TransitionTime / m_TransitionDuration) : 1f; }
		}

		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
		{
			if (layerIndex != 0 || m_Current == 0)
			{
				return new AnimationInfo[0];
			}
			float w = m_InTransition ? 1f - TransitionWeight : 1f;
			return new AnimationInfo[] { new AnimationInfo(w) };
		}

		public AnimationInfo[] GetNextAnimationClipState(int layerIndex)
		{
			if (layerIndex != 0 || !m_InTransition)
			{
				return new AnimationInfo[0];
			}
			return new AnimationInfo[] { new AnimationInfo(TransitionWeight) };
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Play(StringToHash(FullStateName(stateName)), layer, normalizedTime);
		}

		public void Play(int stateNameHash)
		{
			Play(stateNameHash, -1, float.NegativeInfinity);
		}

		// Only layer 0 (or -1, the first layer with the state) has states here.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (layer > 0)
			{
				return;
			}
			m_Current = stateNameHash;
			m_CurrentTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * LengthOf(stateNameHash);
			m_InTransition = false;
		}

		public void CrossFade(int stateNameHash, float transitionDuration)
		{
			CrossFade(stateNameHash, transitionDuration, -1, float.NegativeInfinity);
		}

		// transitionDuration is in the current state's normalized time, as in Unity 4.
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime)
		{
			if (layer > 0)
			{
				return;
			}
			float start = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * LengthOf(stateNameHash);
			StartTransition(stateNameHash, start, transitionDuration * LengthOf(m_Current));
		}

		void StartTransition(int to, float startTime, float seconds)
		{
			if (seconds <= 0f || m_Current == 0)
			{
				m_Current = to;
				m_CurrentTime = startTime;
				m_InTransition = false;
				return;
			}
			m_InTransition = true;
			m_Next = to;
			m_NextTime = startTime;
			m_TransitionTime = 0f;
			m_TransitionDuration = seconds;
		}

		// Back to the controller's default state, as when the object is enabled again.
		void Rebind()
		{
			m_InTransition = false;
			m_Current = 0;
			m_CurrentTime = 0f;
			if (m_Controller != null && m_Controller.m_States.Count > 0)
			{
				m_Current = m_Controller.m_States[0].hash;
			}
		}

		// ---- recording (no pose is recorded; playback holds the animator still) ----

		public void StartRecording(int frameCount)
		{
		}

		public void StopRecording()
		{
		}

		public void StartPlayback()
		{
			m_Playback = true;
		}

		public void StopPlayback()
		{
			m_Playback = false;
		}

		// ---- time ----

		public void Update(float deltaTime)
		{
			Advance(deltaTime * m_Speed);
		}

		void OnEnable()
		{
			if (m_Controller != null)
			{
				Rebind();
			}
		}

		void Update()
		{
			if (!m_Playback)
			{
				Advance(Time.deltaTime * m_Speed);
			}
		}

		void Advance(float dt)
		{
			if (m_InTransition)
			{
				m_CurrentTime += dt;
				m_NextTime += dt;
				m_TransitionTime += dt;
				if (m_TransitionTime >= m_TransitionDuration)
				{
					m_Current = m_Next;
					m_CurrentTime = m_NextTime;
					m_InTransition = false;
				}
			}
			else
			{
				m_CurrentTime += dt;
			}
			if (!m_InTransition)
			{
				CheckTransitions();
			}
		}

		// Takes the first of the controller's transitions out of the current state whose condition holds;
		// a trigger it uses is consumed.
		void CheckTransitions()
		{
			if (m_Controller == null)
			{
				return;
			}
			List<RuntimeAnimatorController.Transition> list = m_Controller.m_Transitions;
			for (int i = 0; i < list.Count; i++)
			{
				RuntimeAnimatorController.Transition t = list[i];
				if (t.fromAny ? t.to == m_Current : t.from != m_Current)
				{
					continue;
				}
				AnimatorParameter p = null;
				if (t.hasParameter)
				{
					p = Find(t.parameter, false);
					bool isSet = p != null && p.value != 0f;
					if (isSet != t.value)
					{
						continue;
					}
				}
				if (t.exitTime >= 0f && m_CurrentTime / LengthOf(m_Current) < t.exitTime)
				{
					continue;
				}
				if (p != null && p.trigger)
				{
					p.value = 0f;
				}
				StartTransition(t.to, 0f, t.duration * LengthOf(m_Current));
				return;
			}
		}
	}
}
