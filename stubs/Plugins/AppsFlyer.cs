// Stand-in for the platform service: AppsFlyer install and event tracking.
using System.Collections.Generic;
using UnityEngine;

public abstract class AppsFlyerImplementation : MonoBehaviour
{
	public string devKey;
	public string appleAppId;
	// Conversion data requests as "objectName/method"; no install data comes back here.
	public List<string> conversionDataRequests = new List<string>();
	// Events sent, as "eventName=value".
	public List<string> trackedEvents = new List<string>();

	public virtual void Initialize(string devKey, string appleAppId)
	{
		this.devKey = devKey;
		this.appleAppId = appleAppId;
	}

	public virtual void RequestConversionData(string gameObjectName, string callbackMethod)
	{
		conversionDataRequests.Add(gameObjectName + "/" + callbackMethod);
	}

	public virtual void TrackEvent(string eventName, string value)
	{
		trackedEvents.Add(eventName + "=" + value);
	}
}

public class UnitySdkAppsFlyerImplementation : AppsFlyerImplementation
{
}
