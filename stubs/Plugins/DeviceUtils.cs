// Stand-in for the platform service: the device utilities (focus, version, bundle id).

public static class AndroidUtils
{
	// What the activity reports; a test may take the focus away.
	public static bool hasFocus = true;

	public static bool HasFocus()
	{
		return hasFocus;
	}

	public static string GetVersionName()
	{
		return "1.0";
	}
}

public static class iOSUtils
{
	// The application's package.
	public static string GetBundleIdentifier()
	{
		return "com.example.game";
	}
}
