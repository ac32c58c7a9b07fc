// Stand-in for the platform service: Chartboost interstitial ads.
public static class ChartboostBinding
{
	public static int showInterstitialCount = 0;
	public static bool interstitialsLocked = false;

	public static void ShowInterstitial()
	{
		showInterstitialCount++;
	}

	public static void LockInterstitials()
	{
		interstitialsLocked = true;
	}

	public static void UnlockInterstitials()
	{
		interstitialsLocked = false;
	}
}
