// Stand-in for the Unity engine: audio clips, sources and the listener; a source "plays" for its clip's length and makes no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		float m_Length = 1f;
		int m_Frequency = 44100;
		int m_Channels = 1;

		public AudioClip()
		{
		}

		// Seconds; settable here so that a test can give a clip its length.
		public float length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		public int frequency
		{
			get { return m_Frequency; }
		}

		public int channels
		{
			get { return m_Channels; }
		}

		public int samples
		{
			get { return (int)(m_Length * m_Frequency); }
		}

		public bool isReadyToPlay
		{
			get { return true; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.m_Frequency = frequency;
			c.m_Channels = channels;
			c.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			return c;
		}
	}

	public class AudioListener : Behaviour
	{
		static float s_Volume = 1f;
		static bool s_Pause;

		public static float volume
		{
			get { return s_Volume; }
			set { s_Volume = value; }
		}

		public static bool pause
		{
			get { return s_Pause; }
			set { s_Pause = value; }
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f;
		float m_Pitch = 1f;
		bool m_Loop;
		bool m_PlayOnAwake = true;
		bool m_Mute;
		bool m_IgnoreListenerVolume;
		bool m_IgnoreListenerPause;
		int m_Priority = 128;

		bool m_Playing;
		bool m_Paused;
		float m_Time;
		float m_Delay;
		// Seconds left of the longest one-shot still playing.
		float m_OneShotLeft;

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

		public float pitch
		{
			get { return m_Pitch; }
			set { m_Pitch = value; }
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

		public bool mute
		{
			get { return m_Mute; }
			set { m_Mute = value; }
		}

		public bool ignoreListenerVolume
		{
			get { return m_IgnoreListenerVolume; }
			set { m_IgnoreListenerVolume = value; }
		}

		public bool ignoreListenerPause
		{
			get { return m_IgnoreListenerPause; }
			set { m_IgnoreListenerPause = value; }
		}

		public int priority
		{
			get { return m_Priority; }
			set { m_Priority = value; }
		}

		public bool isPlaying
		{
			get { return (m_Playing && !m_Paused) || m_OneShotLeft > 0f; }
		}

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public void Play()
		{
			Play(0UL);
		}

		// delay is in samples at 44.1 kHz, as Unity 4 takes it.
		public void Play(ulong delay)
		{
			if (m_Clip == null)
			{
				return;
			}
			m_Playing = true;
			m_Paused = false;
			m_Time = 0f;
			m_Delay = delay / 44100f;
		}

		public void PlayDelayed(float delay)
		{
			Play(0UL);
			m_Delay = delay;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				m_OneShotLeft = Mathf.Max(m_OneShotLeft, clip.length);
			}
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
			m_OneShotLeft = 0f;
		}

		public void Pause()
		{
			if (m_Playing)
			{
				m_Paused = true;
			}
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			PlayClipAtPoint(clip, position, 1f);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null)
			{
				return;
			}
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource s = go.AddComponent<AudioSource>();
			s.clip = clip;
			s.volume = volume;
			s.Play();
			Object.Destroy(go, clip.length);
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
			m_Paused = false;
			m_OneShotLeft = 0f;
		}

		// Sound runs on real time, at the source's pitch; it holds while AudioListener.pause is set.
		void Update()
		{
			if (AudioListener.pause && !m_IgnoreListenerPause)
			{
				return;
			}
			float dt = Time.unscaledDeltaTime * Mathf.Abs(m_Pitch);
			if (m_OneShotLeft > 0f)
			{
				m_OneShotLeft = Mathf.Max(0f, m_OneShotLeft - dt);
			}
			if (!m_Playing || m_Paused)
			{
				return;
			}
			if (m_Clip == null)
			{
				m_Playing = false;
				return;
			}
			if (m_Delay > 0f)
			{
				m_Delay -= Time.unscaledDeltaTime;
				return;
			}
			m_Time += dt;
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
