// Stand-in for the Unity engine: Application (paths, network, levels, quit).
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public sealed class Application
	{
		internal static NetworkReachability s_Reachability = NetworkReachability.NotReachable;

		public static string persistentDataPath
		{
			get { return Engine.DataPath; }
		}

		public static NetworkReachability internetReachability
		{
			get { return s_Reachability; }
		}

		// No scenes exist: a level is empty, but for what Engine.LevelLoader builds.
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			if (Engine.LevelLoader != null)
			{
				Engine.LevelLoader(levelName);
			}
			return new AsyncOperation();
		}

		public static void Quit()
		{
			Engine.SendToAll("OnApplicationQuit", null);
			Engine.QuitRequested = true;
		}
	}
}
