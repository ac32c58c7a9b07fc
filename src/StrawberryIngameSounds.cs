// The game's in-run music and the death jingle, on the StrawberryGame object.
using UnityEngine;

[AddComponentMenu("TorroVex/Sounds/StrawberryIngameSounds")]
public class StrawberryIngameSounds : MonoBehaviour
{
	public AudioClip ingameMusic;
	public AudioClip jingle;

	protected AudioSource musicSource;
	protected AudioSource jingleSource;

	protected float fadeFromVolume = 1.0f;
	protected float fadeToVolume = 1.0f;
	protected float fadeDuration;
	protected float fadeTime;
	protected bool fading;
	protected bool musicStarted;

	/// <summary>
	/// Moves the music volume to targetVolume over the given seconds (at once for 0).
	/// </summary>
	public void FadeIngameMusic(float targetVolume, float seconds)
	{
		if (seconds <= 0.0f)
		{
			musicSource.volume = targetVolume;
			fading = false;
			return;
		}

		fadeFromVolume = musicSource.volume;
		fadeToVolume = targetVolume;
		fadeDuration = seconds;
		fadeTime = 0.0f;
		fading = true;
	}

	/// <summary>
	/// The run is lost: the music stops and the jingle plays.
	/// </summary>
	public void PlayJingle()
	{
		fading = false;
		SoundsManager.Instance.StopSource(musicSource);
		jingleSource.clip = jingle;
		SoundsManager.Instance.PlaySource(jingleSource);
	}

	/// <summary>
	/// Registered on StrawberryGame.onQuitGame: the music stops; after a quit towards save-me the
	/// next frame finds the game running again and starts it anew.
	/// </summary>
	void IngameSounds_OnQuitGame(StrawberryGame.QuitGameFlags flags)
	{
		fading = false;
		musicStarted = false;
		SoundsManager.Instance.StopSource(musicSource);
	}

	void Awake()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.volume = 1.0f;
		musicSource.loop = true;
		musicSource.playOnAwake = false;

		jingleSource = gameObject.AddComponent<AudioSource>();
		jingleSource.volume = 1.0f;
		jingleSource.loop = false;
		jingleSource.playOnAwake = false;
	}

	void Start()
	{
		// The music follows the music option, not the sounds option.
		SoundsManager.Instance.musicSources.Add(musicSource);
		StrawberryGame.Instance.onQuitGame.AddTarget(gameObject, "IngameSounds_OnQuitGame");
	}

	void Update()
	{
		// Each run (a new game or a save-me resume) starts the music from the top at full volume.
		if (!musicStarted && StrawberryGame.Instance.IsRunning())
		{
			musicStarted = true;
			fading = false;
			musicSource.volume = 1.0f;
			musicSource.clip = ingameMusic;
			SoundsManager.Instance.StopSource(musicSource);
			SoundsManager.Instance.PlaySource(musicSource);
		}

		if (!fading)
			return;

		fadeTime += Time.deltaTime;
		float t = Mathf.Clamp01(fadeTime / fadeDuration);
		musicSource.volume = Mathf.Lerp(fadeFromVolume, fadeToVolume, t);
		if (t >= 1.0f)
			fading = false;
	}
}
