// Stand-in for the Unity engine: audio clips and sources; a source "plays" for its clip's length and makes no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		float m_Length = 1f;

		// Seconds.
		public float length
		{
			get { return m_Length; }
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f;
		bool m_Loop;
		bool m_PlayOnAwake = true;

		bool m_Playing;
		float m_Time;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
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

		public bool isPlaying
		{
			get { return m_Playing; }
		}

		public void Play()
		{
			if (m_Clip == null)
			{
				return;
			}
			m_Playing = true;
			m_Time = 0f;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Time = 0f;
		}

		void OnEnable()
		{
			if (m_PlayOnAwake && m_Clip != null)
			{
				Play();
			}
		}

		void OnDisable()
		{
			m_Playing = false;
		}

		// Sound runs on real time.
		void Update()
		{
			if (!m_Playing)
			{
				return;
			}
			if (m_Clip == null)
			{
				m_Playing = false;
				return;
			}
			m_Time += Time.unscaledDeltaTime;
			if (m_Time >= m_Clip.length)
			{
				if (m_Loop && m_Clip.length > 0f)
				{
					m_Time = m_Time % m_Clip.length;
				}
				else
				{
					m_Playing = false;
					m_Time = 0f;
				}
			}
		}
	}
}
