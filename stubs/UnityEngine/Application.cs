// Stand-in for the Unity engine: Application (paths, platform, network, levels, quit, log callback).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public sealed class Application
	{
		internal static RuntimePlatform s_Platform = RuntimePlatform.Android;
		internal static NetworkReachability s_Reachability = NetworkReachability.NotReachable;
		internal static string s_LoadedLevelName = "";
		internal static LogCallback s_LogCallback;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static string persistentDataPath
		{
			get { return Engine.DataPath; }
		}

		public static string temporaryCachePath
		{
			get { return Engine.DataPath; }
		}

		public static RuntimePlatform platform
		{
			get { return s_Platform; }
		}

		public static NetworkReachability internetReachability
		{
			get { return s_Reachability; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isMobilePlatform
		{
			get { return s_Platform == RuntimePlatform.Android || s_Platform == RuntimePlatform.IPhonePlayer; }
		}

		public static int targetFrameRate { get; set; }

		public static bool runInBackground { get; set; }

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		// No scenes exist: a level is empty, but for what Engine.LevelLoader builds.
		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name, false);
		}

		public static void LoadLevel(int index)
		{
			Engine.LoadLevel(index.ToString(), false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Engine.LoadLevel(levelName, false);
		}

		public static void LoadLevelAdditive(string levelName)
		{
			Engine.LoadLevel(levelName, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Engine.LoadLevel(levelName, true);
		}

		public static void Quit()
		{
			Engine.SendToAll("OnApplicationQuit", null);
			Engine.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_LogCallback = handler;
		}
	}
}
