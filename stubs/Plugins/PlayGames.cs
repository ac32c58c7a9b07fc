// Stand-in for the platform service: Google Play Games achievements.
using System;
using System.Collections.Generic;

public class GPGAchievementMetadata
{
	public string achievementId;
	public int completedSteps;
}

public static class GPGManager
{
	// Plain delegates rather than events, so that a test can answer through them.
	public static Action<string> authenticationSucceededEvent;
	public static Action<string> authenticationFailedEvent;
	public static Action licenseCheckFailedEvent;
	public static Action userSignedOutEvent;
	public static Action<string, string> unlockAchievementFailedEvent;
	public static Action<string, bool> unlockAchievementSucceededEvent;
	public static Action<string, string> incrementAchievementFailedEvent;
	public static Action<string, bool> incrementAchievementSucceededEvent;
	public static Action<string, string> revealAchievementFailedEvent;
	public static Action<string> revealAchievementSucceededEvent;
}

// Nothing signs in by itself: a test answers authenticate through GPGManager.authenticationSucceededEvent.
public static class PlayGameServices
{
	public static bool initialized = false;
	public static int authenticateCount = 0;
	// Steps received per achievement id.
	public static Dictionary<string, int> achievementSteps = new Dictionary<string, int>();

	public static void init(string clientId, bool requestAppStateScope, bool requestCloudSaveScope, bool fetchMetadataAfterAuthentication)
	{
		initialized = true;
	}

	public static void authenticate()
	{
		authenticateCount++;
	}

	/// <summary>
	/// No achievements screen opens in this stub, unlike the plugin, which shows the native one.
	/// </summary>
	public static void showAchievements()
	{
	}

	/// <summary>
	/// Only adds to the stored count; unlike the plugin, nothing is sent and no success or failure
	/// event fires.
	/// </summary>
	public static void incrementAchievement(string achievementId, int numSteps)
	{
		int steps = 0;
		achievementSteps.TryGetValue(achievementId, out steps);
		achievementSteps[achievementId] = steps + numSteps;
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		List<GPGAchievementMetadata> list = new List<GPGAchievementMetadata>();
		foreach (KeyValuePair<string, int> pair in achievementSteps)
		{
			GPGAchievementMetadata metadata = new GPGAchievementMetadata();
			metadata.achievementId = pair.Key;
			metadata.completedSteps = pair.Value;
			list.Add(metadata);
		}
		return list;
	}
}
