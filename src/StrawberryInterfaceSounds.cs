// The screens' sounds (clicks, shop, reward count, notifications, cook lab), on the UIRoot object.
using UnityEngine;

/// <summary>
/// Plays the screens' sound effects through audio sources this component adds to itself in Awake,
/// so Awake must run before any Play call. Each one-shot Play method hands its clip to
/// PlayInterfaceSound, which looks for an idle source in the small pool and starts it through
/// SoundsManager. The reward clip uses a separate looping source, so a long count never holds a
/// pooled slot and PlayReward/StopReward act only on it.
/// </summary>
[AddComponentMenu("TorroVex/Sounds/StrawberryInterfaceSounds")]
public class StrawberryInterfaceSounds : MonoBehaviour
{
	#region Public members

	public AudioClip	click;
	public AudioClip	shopCash;
	public AudioClip	shopScrollerChange;
	public AudioClip	shopToggleCategory;
	/// <summary>
	/// Loops while a reward counter counts up, until StopReward.
	/// </summary>
	public AudioClip	reward;
	public AudioClip	rewardAccomplished;
	public AudioClip	rewardPanel;
	public AudioClip	recipeBranches;
	public AudioClip	notificationPopup;
	public AudioClip	popBerry;
	public AudioClip	swishTitle;
	public AudioClip	cakeCompleted;
	public AudioClip	photo;

	#endregion

	#region Protected members

	/// <summary>
	/// Up to four one-shot interface sounds may overlap; a request while all four are busy is
	/// dropped.
	/// </summary>
	protected AudioSource[]	interfaceSources = new AudioSource[4];
	protected AudioSource	rewardSource;

	#endregion

	#region Play methods

	public void PlayClick()
	{
		PlayInterfaceSound(click);
	}

	public void PlayShopCash()
	{
		PlayInterfaceSound(shopCash);
	}

	public void PlayShopScrollerChange()
	{
		PlayInterfaceSound(shopScrollerChange);
	}

	public void PlayShopToggleCategory()
	{
		PlayInterfaceSound(shopToggleCategory);
	}

	/// <summary>
	/// Starts the counting loop from the top.
	/// </summary>
	public void PlayReward()
	{
		SoundsManager.Instance.StopSource(rewardSource);
		rewardSource.clip = reward;
		SoundsManager.Instance.PlaySource(rewardSource);
	}

	public void StopReward()
	{
		SoundsManager.Instance.StopSource(rewardSource);
	}

	public void PlayRewardAccomplished()
	{
		PlayInterfaceSound(rewardAccomplished);
	}

	public void PlayRewardPanel()
	{
		PlayInterfaceSound(rewardPanel);
	}

	public void PlayRecipeBranches()
	{
		PlayInterfaceSound(recipeBranches);
	}

	public void PlayNotificationPopup()
	{
		PlayInterfaceSound(notificationPopup);
	}

	public void PlayPopBerry()
	{
		PlayInterfaceSound(popBerry);
	}

	public void PlaySwishTitle()
	{
		PlayInterfaceSound(swishTitle);
	}

	public void PlayCakeCompleted()
	{
		PlayInterfaceSound(cakeCompleted);
	}

	public void PlayPhoto()
	{
		PlayInterfaceSound(photo);
	}

	protected void PlayInterfaceSound(AudioClip clip)
	{
		// A null result means the clip is skipped outright; nothing queues it or retries later.
		AudioSource s = GetFreeAudioSource();
		if (s != null)
		{
			s.clip = clip;
			SoundsManager.Instance.PlaySource(s);
		}
	}

	protected AudioSource GetFreeAudioSource()
	{
		// Sources are checked in array order, so the first idle one is reused. A source that has
		// finished its clip reads as not playing, so it needs no release step.
		foreach (AudioSource s in interfaceSources)
		{
			if (!s.isPlaying)
			{
				return s;
			}
		}

		return null;
	}

	#endregion

	#region Unity loop

	void Awake()
	{
		for (int i = 0; i < interfaceSources.Length; i++)
		{
			// The array starts with four null entries; this loop fills every slot, which
			// GetFreeAudioSource relies on when it reads isPlaying.
			interfaceSources[i] = gameObject.AddComponent<AudioSource>();
			interfaceSources[i].volume = 1.0f;
			interfaceSources[i].loop = false;
			interfaceSources[i].playOnAwake = false;
		}

		rewardSource = gameObject.AddComponent<AudioSource>();
		rewardSource.volume = 1.0f;
		// Only this source loops, so the reward clip repeats until StopReward. The pooled sources
		// each play once and go idle.
		rewardSource.loop = true;
		rewardSource.playOnAwake = false;
	}

	#endregion
}
