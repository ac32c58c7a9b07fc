// Stand-in for the platform service: push notifications.
public class PushNotificationsManager
{
	private static PushNotificationsManager instance = new PushNotificationsManager();

	public static PushNotificationsManager Instance
	{
		get { return instance; }
	}

	public void Init()
	{
	}
}
