// Stand-in for the platform service: push notifications.
public class PushNotificationsManager
{
	private static PushNotificationsManager instance = new PushNotificationsManager();

	public int initCount = 0;

	public static PushNotificationsManager Instance
	{
		get { return instance; }
	}

	public void Init()
	{
		initCount++;
	}
}
