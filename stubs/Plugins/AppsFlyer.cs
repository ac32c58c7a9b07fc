// Stand-in for the platform service: AppsFlyer install and event tracking.
using UnityEngine;

public abstract class AppsFlyerImplementation : MonoBehaviour
{
	public string devKey;

	public virtual void Initialize(string devKey, string appleAppId)
	{
		this.devKey = devKey;
	}

	// No install data comes back here.
	public virtual void RequestConversionData(string gameObjectName, string callbackMethod)
	{
	}

	public virtual void TrackEvent(string eventName, string value)
	{
	}
}

public class UnitySdkAppsFlyerImplementation : AppsFlyerImplementation
{
}
