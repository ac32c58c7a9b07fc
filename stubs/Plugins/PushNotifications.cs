// Stand-in for the platform service: push notifications.
public class PushNotificationsManager
{
	private static PushNotificationsManager instance = new PushNotificationsManager();

	public static PushNotificationsManager Instance
	{
		get { return instance; }
	}

	// Times Init was called.
	public int initCount = 0;

	public void Init()
	{
		initCount++;
	}
}
