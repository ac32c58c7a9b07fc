// What every test starts from: a fresh engine and save folder, and the managers object that the
// game's first scene holds (achievements, data loader with its TextAssets, shop items and boosts).
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestScene
{
	public static void Reset()
	{
		Engine.Reset();
		Engine.ThrowExceptions = false;
		Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		StrawberryDataLoader.ForcedLang = null;
		StrawberryDataLoader.CurrentLanguage = "en";
	}

	// The managers object as the first scene holds it; Awake and Start have run after one frame.
	public static GameObject Managers()
	{
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<StrawberryAchievements>();
		StrawberryDataLoader loader = managers.AddComponent<StrawberryDataLoader>();
		loader.configuration = (TextAsset)Resources.Load("config", typeof(TextAsset));
		loader.localization = (TextAsset)Resources.Load("localization", typeof(TextAsset));
		managers.AddComponent<StrawberryShopItemsManager>();
		managers.AddComponent<StrawberryBoostsManager>();
		managers.SetActive(true);
		Engine.Step();
		return managers;
	}
}
