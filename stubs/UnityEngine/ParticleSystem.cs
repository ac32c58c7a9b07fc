// Stand-in for the Unity engine: ParticleSystem, which keeps its settings and play state and draws nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_Playing;

		float m_PlaybackSpeed = 1f;
		Color m_StartColor = Color.white;

		public bool isPlaying
		{
			get { return m_Playing; }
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
				all[i].m_Playing = true;
			}
		}

		public void Stop()
		{
			ParticleSystem[] all = Targets(true);
			for (int i = 0; i < all.Length; i++)
			{
				all[i].m_Playing = false;
			}
		}

		public void Clear()
		{
		}

		// Plays on awake, as by default in Unity.
		void OnEnable()
		{
			Play(false);
		}
	}
}
