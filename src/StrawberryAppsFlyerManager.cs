/*
 * Adds an AppsFlyer implementation component to this object and initializes it with the mc
 * developer key and Apple app id. It requests conversion data only on the first session and
 * forwards in-app purchase amounts as events.
 */
using UnityEngine;

public class StrawberryAppsFlyerManager : Manager<StrawberryAppsFlyerManager>
{
	public string sbsDeveloperKey;

	public string mcDeveloperKey;

	public string sbsAppleAppId;

	public string mcAppleAppId;

	protected static StrawberryAppsFlyerManager instance = null;
	private AppsFlyerImplementation implementation;
	private string developerKey;
	private string appleAppId;

	private const string FIRST_SESSION_KEY = "kAppsFlyerFirstSession";
	private const string ID_INAPP_EVENT = "InAppPurchase";

	public static StrawberryAppsFlyerManager Instance
	{
		get
		{
			return Get();
		}
	}

	void Awake ()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
		Initialize();
	}

	void Start ()
	{
		OnSessionBegin();
	}

	private void Initialize()
	{
		SetKeys();
		// Keys are set first because implementation.Initialize reads them.
		SetImplementation();
		implementation.Initialize(developerKey, appleAppId);
	}

	private void SetKeys()
	{
		developerKey = mcDeveloperKey;
		appleAppId = mcAppleAppId;
	}

	private void SetImplementation()
	{
		implementation = gameObject.AddComponent<UnitySdkAppsFlyerImplementation>();
	}

	public void OnSessionBegin()
	{
		if (EncryptedPlayerPrefs.GetBool(FIRST_SESSION_KEY, true)) {
			// The callback is named by string, so renaming OnConversionDataLoaded breaks delivery;
			// the flag is cleared right after the request, whether or not data arrives.
			implementation.RequestConversionData(gameObject.name, "OnConversionDataLoaded");
			EncryptedPlayerPrefs.SetBool(FIRST_SESSION_KEY, false);
		}
	}

	public void OnConversionDataLoaded(string json)
	{
	}

	public void OnInAppDone(string dollarsExpense)
	{
		implementation.TrackEvent(ID_INAPP_EVENT, dollarsExpense);
	}
}
