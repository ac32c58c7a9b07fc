/*
 * Holds the upgrade level of each configured boost, saved under "boost_" plus its type, and at
 * each game start decides which boost, if any, to offer after a reward. BoostData reads names,
 * prices and values from StrawberryDataLoader by level. BoostAfterReward counts how many
 * consecutive starts chose the same boost and limits how often it is shown. A count of starts
 * since the boosts category was last opened decides when an offer is made.
 */
using System;
using UnityEngine;

[AddComponentMenu("TorroVex/Managers/StrawberryBoostsManager")]
public class StrawberryBoostsManager : Manager<StrawberryBoostsManager>
{
	[Serializable]
	public class BoostData
	{
		public StrawberryBonus.Type type;
		
		protected StrawberryDataLoader.Boost data;
		protected int level;

		public string GetName()
		{
			return StrawberryDataLoader.Instance.GetLocaleString(data.name);
		}

		public string GetDescription()
		{
			return StrawberryDataLoader.Instance.GetLocaleString(data.desc);
		}

		public int GetLevel()
		{
			return level + 1;
		}

		public int GetCurrentPrice()
		{
			// Valid only while IsUpgradable is true; at the final level, level equals
			// upgradePrices.Length.
			return data.upgradePrices[level];
		}

		public float GetCurrentValue()
		{
			// level can reach upgradePrices.Length, so values needs one more entry than
			// upgradePrices.
			return data.values[level];
		}

		public bool IsUpgradable()
		{
			return level < data.upgradePrices.Length;
		}

		/// <summary>
		/// Callers check IsUpgradable and affordability first. The level is saved at once, and
		/// reaching the final level reports MaxOutBoost with the boost type as param.
		/// </summary>
		public void Upgrade(ref int currency)
		{
			currency -= GetCurrentPrice();
			level++;
			Save();

			if (level == data.upgradePrices.Length) {
				StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.MaxOutBoost, (int)type);	
			}
		}

		public void Load()
		{
			data = StrawberryDataLoader.Instance.GetBoost(type);
			level = EncryptedPlayerPrefs.GetInt("boost_" + (int)type, 0);
		}

		public void Save()
		{
			EncryptedPlayerPrefs.SetInt("boost_" + (int)type, level);
		}
	}

	public struct BoostAfterReward
	{
		private BoostData boost;
		private string title;
		private string description;
		private int counter;
		private int shownCounter;
		private int lastShownCounter;

		internal void Reset()
		{
			boost = null;
			title = null;
			description = null;
			counter = 0;
			shownCounter = 0;
			lastShownCounter = 0;
		}

		/// <summary>
		/// Picking the same boost type again extends the run, while a different type restarts at 1
		/// and clears the show history. Random.Range with ints excludes 5, so one of four title
		/// keys is used.
		/// </summary>
		internal void Reset (BoostData _boost, string _description)
		{
			if (boost != null && _boost.type == boost.type) {
				counter++;
			} else {
				counter = 1;
				shownCounter = 0;
				lastShownCounter = 0;
			}

			boost = _boost;
			title = StrawberryDataLoader.Instance.GetLocaleString("popup_cookenforcing_congratulation" + UnityEngine.Random.Range(1, 5));
			description = _description;
		}

		public BoostData GetBoost()
		{
			return boost;
		}

		public string GetTitle()
		{
			return title;
		}

		public string GetDescription()
		{
			return description;
		}

		public bool IsValid()
		{
			StrawberryDataLoader loader = StrawberryDataLoader.Instance;
			// Example: with sessionsInBetween 2 and the last show at counter 3, it becomes valid
			// again at counter 6; shownCounter below maxCount limits the total number of shows.
			return (boost != null) && (shownCounter < loader.boostEnforcingData.maxCount) && ((lastShownCounter == 0) || ((counter - lastShownCounter) > loader.boostEnforcingData.sessionsInBetween));
		}

		public bool IsValidAndBuyable()
		{
			return IsValid() && (boost.GetCurrentPrice() <= StrawberryPersistentData.Instance.GetTotalCoins());
		}

		public void OnShow()
		{
			shownCounter++;
			lastShownCounter = counter;
		}

		/// <summary>
		/// True from OnShow until the next Reset with a boost.
		/// </summary>
		public bool HasBeenShown()
		{
			return (lastShownCounter == counter);
		}
	}

	public BoostData[] boosts;

	[NonSerialized]
	public BoostAfterReward boostToShowAfterReward;

	protected const string kSessionsWithoutBoostsKey = "swbo";

	public static StrawberryBoostsManager Instance
	{
		get
		{
			return Get();
		}
	}

	public float GetBoostValue(StrawberryBonus.Type type)
	{
		foreach (BoostData boost in boosts) {
			if (boost.type == type) {
				return boost.GetCurrentValue();
			}
		}
		return 0f;
	}

	public void OnEnterBoostsCategory()
	{
		EncryptedPlayerPrefs.SetInt(kSessionsWithoutBoostsKey, 0);
	}

	new void Awake()
	{
		base.Awake();
		foreach (BoostData boost in boosts) {
			boost.Load();
		}
	}
	
	private void OnApplicationPause(bool paused)
	{
		if (paused) {
			foreach (BoostData boost in boosts) {
				boost.Save();
			}
		}
	}

	private void OnApplicationQuit()
	{
		foreach (BoostData boost in boosts) {
			boost.Save();
		}
	}

	private void OnStartGame()
	{
		// During the cooklab tutorial no boost is offered and the inactivity count is not
		// advanced.
		if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			boostToShowAfterReward.Reset();
			return;
		}

		// OnEnterBoostsCategory resets this to 0. Example: sessionsForInactivity 3 makes the
		// fourth start after visiting the category the first that can offer a boost.
		int sessionsWithoutBoosts = EncryptedPlayerPrefs.GetInt(kSessionsWithoutBoostsKey, 0) + 1;
		EncryptedPlayerPrefs.SetInt(kSessionsWithoutBoostsKey, sessionsWithoutBoosts);

		StrawberryDataLoader loader = StrawberryDataLoader.Instance;
		BoostData found = null;
		if (sessionsWithoutBoosts > loader.boostEnforcingData.sessionsForInactivity) {
			int currency = StrawberryPersistentData.Instance.GetTotalCoins();
			// The last affordable boost in array order is offered, and only it resets the offer.
			foreach (BoostData boost in boosts) {
				if (boost.IsUpgradable() && boost.GetCurrentPrice() <= currency) {
					found = boost;
				}
			}
		}

		if (found == null) {
			boostToShowAfterReward.Reset();
		} else {
			boostToShowAfterReward.Reset(found, StrawberryDataLoader.Instance.GetLocaleString("popup_boostenforcing_generic"));
		}
	}
}
