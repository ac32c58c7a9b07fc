// Replacement for the outside framework: plays the game's audio sources as the saved sound and music options allow.
using System.Collections.Generic;
using UnityEngine;

public class SoundsManager : Manager<SoundsManager>
{
	protected const string soundsActiveKey = "SoundsActive";
	protected const string musicActiveKey = "MusicActive";

	// Sources that count as music (follow MusicActive); every other source follows SoundsActive.
	public List<AudioSource> musicSources = new List<AudioSource>();

	protected List<AudioSource> musicToResume = new List<AudioSource>();

	public bool SoundsActive
	{
		get { return EncryptedPlayerPrefs.GetBool(soundsActiveKey, true); }
		set
		{
			EncryptedPlayerPrefs.SetBool(soundsActiveKey, value);
			EncryptedPlayerPrefs.Save();
		}
	}

	public bool MusicActive
	{
		get { return EncryptedPlayerPrefs.GetBool(musicActiveKey, true); }
		set
		{
			EncryptedPlayerPrefs.SetBool(musicActiveKey, value);
			EncryptedPlayerPrefs.Save();
			if (value)
			{
				foreach (AudioSource source in musicToResume)
				{
					if (source != null)
						source.Play();
				}
				musicToResume.Clear();
			}
			else
			{
				foreach (AudioSource source in musicSources)
				{
					if (source != null && source.isPlaying)
					{
						source.Stop();
						if (!musicToResume.Contains(source))
							musicToResume.Add(source);
					}
				}
			}
		}
	}

	public void PlaySource(AudioSource source)
	{
		if (null == source)
			return;
		if (musicSources.Contains(source))
		{
			if (MusicActive)
				source.Play();
			else if (!musicToResume.Contains(source))
				musicToResume.Add(source);
		}
		else if (SoundsActive)
			source.Play();
	}

	public void StopSource(AudioSource source)
	{
		if (null == source)
			return;
		source.Stop();
		musicToResume.Remove(source);
	}
}
