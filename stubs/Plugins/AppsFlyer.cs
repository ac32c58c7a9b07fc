// Stand-in for the platform service: AppsFlyer install and event tracking.
using System.Collections.Generic;
using UnityEngine;

public abstract class AppsFlyerImplementation : MonoBehaviour
{
	public string devKey;
	// What is sent, in order: "object.method" of each conversion data request, "name value" of each event.
	public List<string> conversionDataRequests = new List<string>();
	public List<string> events = new List<string>();

	public virtual void Initialize(string devKey, string appleAppId)
	{
		this.devKey = devKey;
	}

	// No install data comes back here.
	public virtual void RequestConversionData(string gameObjectName, string callbackMethod)
	{
		conversionDataRequests.Add(gameObjectName + "." + callbackMethod);
	}

	public virtual void TrackEvent(string eventName, string value)
	{
		events.Add(eventName + " " + value);
	}
}

public class UnitySdkAppsFlyerImplementation : AppsFlyerImplementation
{
}
