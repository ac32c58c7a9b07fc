// Stand-in for the Unity engine: ParticleSystem, which keeps its settings and play state (a count of particles) and draws nothing.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1
	}

	// A Behaviour here (a Component in Unity) so that the frame loop advances its time.
	public class ParticleSystem : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_Time;
		int m_ParticleCount;
		float m_EmitCarry;

		float m_PlaybackSpeed = 1f;
		Color m_StartColor = Color.white;
		float m_StartSize = 1f;
		float m_StartSpeed = 5f;
		float m_StartLifetime = 5f;
		float m_StartDelay;
		float m_StartRotation;
		float m_Duration = 5f;
		bool m_Loop = true;
		bool m_PlayOnAwake = true;
		bool m_EnableEmission = true;
		float m_EmissionRate = 10f;
		int m_MaxParticles = 1000;
		float m_GravityModifier;
		ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;

		public bool isPlaying
		{
			get { return m_Playing && !m_Paused; }
		}

		public bool isPaused
		{
			get { return m_Paused; }
		}

		public bool isStopped
		{
			get { return !m_Playing && !m_Paused; }
		}

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public int particleCount
		{
			get { return m_ParticleCount; }
		}

		public float playbackSpeed
		{
			get { return m_PlaybackSpeed; }
			set { m_PlaybackSpeed = value; }
		}

		public Color startColor
		{
			get { return m_StartColor; }
			set { m_StartColor = value; }
		}

		public float startSize
		{
			get { return m_StartSize; }
			set { m_StartSize = value; }
		}

		public float startSpeed
		{
			get { return m_StartSpeed; }
			set { m_StartSpeed = value; }
		}

		public float startLifetime
		{
			get { return m_StartLifetime; }
			set { m_StartLifetime = value; }
		}

		public float startDelay
		{
			get { return m_StartDelay; }
			set { m_StartDelay = value; }
		}

		public float startRotation
		{
			get { return m_StartRotation; }
			set { m_StartRotation = value; }
		}

		public float duration
		{
			get { return m_Duration; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public bool enableEmission
		{
			get { return m_EnableEmission; }
			set { m_EnableEmission = value; }
		}

		public float emissionRate
		{
			get { return m_EmissionRate; }
			set { m_EmissionRate = value; }
		}

		public int maxParticles
		{
			get { return m_MaxParticles; }
			set { m_MaxParticles = value; }
		}

		public float gravityModifier
		{
			get { return m_GravityModifier; }
			set { m_GravityModifier = value; }
		}

		public ParticleSystemSimulationSpace simulationSpace
		{
			get { return m_SimulationSpace; }
			set { m_SimulationSpace = value; }
		}

		// Play/Stop/Clear/Pause act on the child systems too unless told otherwise, as in Unity.
		ParticleSystem[] Targets(bool withChildren)
		{
			if (!withChildren)
			{
				return new ParticleSystem[] { this };
			}
			return GetComponentsInChildren<ParticleSystem>();
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			ParticleSystem[] all = Targets(withChildren);
			for (int i = 0; i < all.Length; i++)
			{
				ParticleSystem ps = all[i];
				if (!ps.m_Playing)
				{
					ps.m_Time = 0f;
				}
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			ParticleSystem[] all = Targets(withChildren);
			for (int i = 0; i < all.Length; i++)
			{
				all[i].m_Playing = false;
				all[i].m_Paused = false;
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			ParticleSystem[] all = Targets(withChildren);
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i].m_Playing)
				{
					all[i].m_Paused = true;
				}
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			ParticleSystem[] all = Targets(withChildren);
			for (int i = 0; i < all.Length; i++)
			{
				all[i].m_ParticleCount = 0;
				all[i].m_EmitCarry = 0f;
			}
		}

		public void Emit(int count)
		{
			m_ParticleCount = Mathf.Min(m_MaxParticles, m_ParticleCount + count);
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			ParticleSystem[] all = Targets(withChildren);
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i].m_Playing || all[i].m_ParticleCount > 0)
				{
					return true;
				}
			}
			return false;
		}

		public void Simulate(float t)
		{
			Advance(t);
		}

		void OnEnable()
		{
			if (m_PlayOnAwake)
			{
				Play(false);
			}
		}

		void Update()
		{
			Advance(Time.deltaTime * m_PlaybackSpeed);
		}

		// Emits at the emission rate while it plays; a non-looping system stops emitting after its duration,
		// and its last particles die one lifetime later.
		void Advance(float dt)
		{
			if (!m_Playing || m_Paused || dt <= 0f)
			{
				return;
			}
			m_Time += dt;
			bool emitting = m_Loop || m_Time < m_Duration;
			if (emitting && m_EnableEmission)
			{
				m_EmitCarry += m_EmissionRate * dt;
				int n = (int)m_EmitCarry;
				m_EmitCarry -= n;
				Emit(n);
			}
			if (!m_Loop && m_Time >= m_Duration + m_StartLifetime)
			{
				m_Playing = false;
				m_ParticleCount = 0;
			}
		}
	}
}
