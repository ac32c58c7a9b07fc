// The start: does the engine's part and no more. It points the engine stand-in at its data and save
// folders, puts the game's start objects in an empty scene with the references a scene hands them,
// and runs frames, printing what the game logs.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		Engine.DataPath = Path.Combine(AppContext.BaseDirectory, "save");
		Engine.Reset();

		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<StrawberryAchievements>();
		StrawberryDataLoader loader = managers.AddComponent<StrawberryDataLoader>();
		loader.configuration = (TextAsset)Resources.Load("config", typeof(TextAsset));
		loader.localization = (TextAsset)Resources.Load("localization", typeof(TextAsset));
		managers.AddComponent<StrawberryShopItemsManager>();
		managers.AddComponent<StrawberryBoostsManager>();
		managers.SetActive(true);

		new GameObject("Game").AddComponent<StrawberryGame>();

		Engine.RunSeconds(2f);
		Debug.Log("Coins: " + StrawberryPersistentData.Instance.GetTotalCoins());
	}
}
