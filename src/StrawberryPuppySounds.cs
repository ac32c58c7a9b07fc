/*
 * Plays a randomly chosen bark clip whenever the puppy barks, through one AudioSource that Awake
 * adds; a new bark replaces the clip of one still playing.
 */
using UnityEngine;

/// <summary>
/// Class that handle the puppy specials sounds
/// </summary>
[AddComponentMenu("TorroVex/Puppy/StrawberryPuppySounds")]
[RequireComponent(typeof(StrawberryPuppy))]
public class StrawberryPuppySounds : MonoBehaviour
{
	#region Public members
	
	public AudioClip[]		randomSounds;
	public float	minRandomTime;
	public float	maxRandomTime;
	
	#endregion
	
	#region Protected methods
	
	protected AudioSource	audioSource;
	
	// Puppy sounds
	private void	OnPuppyBark()
	{
		// A random integer below 1000 reduced by the clip count picks the clip.
		audioSource.clip = randomSounds[Random.Range(0, 1000) % randomSounds.Length];
		SoundsManager.Instance.PlaySource(audioSource);
	}
	
	#endregion
	
	#region Unity loop
	
	void	Awake()
	{
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.volume = 1.0f;
		audioSource.loop = false;
		audioSource.playOnAwake = false;
	}
	
	#endregion
}
