// Stand-in for the platform service: the rate-this-app prompt.
public class RateItManager
{
	private static RateItManager instance = new RateItManager();

	public int runsFinished = 0;

	public static RateItManager Instance
	{
		get { return instance; }
	}

	public void OnRunFinished()
	{
		runsFinished++;
	}
}
