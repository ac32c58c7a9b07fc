/*
 * Plays the player's action sounds through four AudioSources that Awake adds to this object. Each
 * message handler maps to a sound type. PlayPlayerSound takes the first source that is not
 * playing, sets its clip and hands it to SoundsManager, so a sound that arrives while all four are
 * busy is dropped.
 */
using UnityEngine;

/// <summary>
/// Class that handle player special sounds
/// </summary>
[AddComponentMenu("TorroVex/Player/StrawberryPlayerSounds")]
public class StrawberryPlayerSounds : MonoBehaviour
{
	#region Public members
	
	#region AudioClips
	
	public AudioClip	crouch;
	public AudioClip	jump;
	public AudioClip	hit;
	public AudioClip	mushroomJump;
	/// <summary>
	/// Swipe clips, one picked at random for each left or right evade.
	/// </summary>
	public AudioClip[]	swipe = new AudioClip[4];
	
	#endregion
	
	#region Sounds types
	
	public enum	PlayerSoundsTypes
	{
		Crouch = 0,
		Swipe,
		Jump,
		Hit,
		Landing,
		MushroomJump
	};
	
	#endregion
	
	#endregion
	
	#region Protected members
	
	/// <summary>
	/// Filled in Awake; the array size is how many sounds can overlap.
	/// </summary>
	protected AudioSource[]		playerSources = new AudioSource[4];
	
	#endregion
	
	#region Messages
	
	private void	OnJump()
	{
		PlayPlayerSound(PlayerSoundsTypes.Jump);
	}
	
	private void	OnEvadeLeft()
	{
		PlayPlayerSound(PlayerSoundsTypes.Swipe);
	}
	
	private void	OnEvadeRight()
	{
		PlayPlayerSound(PlayerSoundsTypes.Swipe);
	}
	
	private void	OnEvadeDown()
	{
		PlayPlayerSound(PlayerSoundsTypes.Crouch);
	}
	
	private void	OnObstacleHit(Vector3 hitPoint)
	{
		PlayPlayerSound(PlayerSoundsTypes.Hit);
	}
	
	private void	OnJumpOnMushroom()
	{
		PlayPlayerSound(PlayerSoundsTypes.MushroomJump);
	}
	
	#endregion
	
	#region Play methods
	
	private void	PlayPlayerSound(PlayerSoundsTypes t)
	{
		// When every source is busy this is null and the request is skipped.
		AudioSource s = GetFreeAudioSource(playerSources);
		if (s != null)
		{
			switch (t)
			{
				case PlayerSoundsTypes.Crouch: 
					s.clip = crouch;
					break;
				case PlayerSoundsTypes.Swipe: 
					if (swipe != null)
					{
						// Random integer from 0 to 9999 reduced by the clip count; with four
						// clips, 7321 gives index 1.
						s.clip = swipe[Random.Range(0, 10000) % swipe.Length];
					}
					break;
				case PlayerSoundsTypes.Jump: 
					s.clip = jump;
					break;
				case PlayerSoundsTypes.Hit: 
					s.clip = hit;
					break;
				case PlayerSoundsTypes.MushroomJump:
					s.clip = mushroomJump;
					break;
			}
			
			// Play a level sound global
			SoundsManager.Instance.PlaySource(s);
		}
	}
	
	/// <summary>
	/// Returns the first idle source in array order, or null when all are playing.
	/// </summary>
	public AudioSource	GetFreeAudioSource(AudioSource[] sources)
	{
		foreach (AudioSource t in sources)
		{
			if (!t.isPlaying)
			{
				return t;
			}
		}
		
		return null;
	}
	
	#endregion
	
	#region Unity loop
	
	void	Awake()
	{
		for (int i = 0; i < playerSources.Length; i++)
		{
			// Each source is set up for one-shot use: full volume, no looping and not playing on
			// awake.
			playerSources[i] = gameObject.AddComponent<AudioSource>();
			playerSources[i].volume = 1.0f;
			playerSources[i].loop = false;
			playerSources[i].playOnAwake = false;
		}
	}
	
	#endregion
}
