/*
 * Plays the revive flash: it starts hidden, and when activated plays its animation at half speed
 * with a particle burst, lets an animation event trigger the game's revive, and hides itself once
 * the animation ends.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UISaveMeFlash")]
public class UISaveMeFlash : Manager<UISaveMeFlash>
{
	public ParticleSystem fx;
	

	#region Properties (ext.)
	public static UISaveMeFlash Instance
	{
		get { return Manager<UISaveMeFlash>.Get(); }
	}
	#endregion
	
	
	#region Animations events
	private void AnimEvent_OnSaveMe()
	{
		StrawberryGame.Instance.SaveMe();
	}
		
	#endregion

	#region MonoBehaviour common methods
	private void Awake()
	{
		base.Awake();
		
		gameObject.SetActive(false);

		SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
		ParticleSystemRenderer[] psrArray = fx.gameObject.GetComponentsInChildren<ParticleSystemRenderer>(true);

		foreach(ParticleSystemRenderer psr in psrArray)
		{
			// One above the sprite so the particles draw over the flash.
			psr.sortingOrder = sr.sortingOrder + 1;
		}
	}
	
	private void OnEnable()
	{
		animation.Play();
		animation[animation.clip.name].speed = 0.5f;
		// Applies the first frame at once so no stale pose shows before the next update.
		animation.Sample();
		fx.Play();
	}

	private void LateUpdate()
	{
		if(!animation.isPlaying)
		{
			gameObject.SetActive(false);
		}
	}
	

	
	#endregion
	
	
}
