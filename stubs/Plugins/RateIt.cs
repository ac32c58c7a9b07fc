// Stand-in for the platform service: the rate-this-app prompt.
public class RateItManager
{
	private static RateItManager instance = new RateItManager();

	public static RateItManager Instance
	{
		get { return instance; }
	}

	public void OnRunFinished()
	{
	}
}
