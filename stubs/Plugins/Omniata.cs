// Stand-in for the platform service: Omniata analytics, as the game's StrawberryOmniataManager wrapper reaches it.
using System.Collections.Generic;
using UnityEngine;

public class StrawberryOmniataManager : Manager<StrawberryOmniataManager>
{
	public class TrackedEvent
	{
		public string name;
		public object[] values;

		public TrackedEvent(string name, object[] values)
		{
			this.name = name;
			this.values = values;
		}
	}

	// Every event sent, in order: name is the Track method's name without "Track".
	public List<TrackedEvent> events = new List<TrackedEvent>();

	public void TrackUiMenu(string menu)
	{
		events.Add(new TrackedEvent("UiMenu", new object[] { menu }));
	}

	public void TrackUiPopup(string popup)
	{
		events.Add(new TrackedEvent("UiPopup", new object[] { popup }));
	}

	public void TrackRun(string dressId, int coins, int coinSpawns, int meters, int fruits, int fruitSpawns, string killerName, string puppySkinId, int runSeconds)
	{
		events.Add(new TrackedEvent("Run", new object[] { dressId, coins, coinSpawns, meters, fruits, fruitSpawns, killerName, puppySkinId, runSeconds }));
	}

	public void TrackSaveMe(int count, bool clicked, bool inAppPurchased)
	{
		events.Add(new TrackedEvent("SaveMe", new object[] { count, clicked, inAppPurchased }));
	}

	// currency is the game's CurrencyType, which this assembly cannot name.
	public void TrackVirtualPurchase(string itemId, object currency, int price, string extra)
	{
		events.Add(new TrackedEvent("VirtualPurchase", new object[] { itemId, currency, price, extra }));
	}

	// recipe is the game's RecipeTracking, which this assembly cannot name.
	public void TrackRecipe(object recipe)
	{
		events.Add(new TrackedEvent("Recipe", new object[] { recipe }));
	}
}
