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

	// The child at path ("a/b/c") under parent, made where missing, at its parent's origin.
	public static GameObject Child(Transform parent, string path)
	{
		foreach (string part in path.Split('/'))
		{
			Transform child = parent.FindChild(part);
			if (null == child)
			{
				child = new GameObject(part).transform;
				child.parent = parent;
				child.localPosition = Vector3.zero;
			}
			parent = child;
		}
		return parent.gameObject;
	}

	// A popup's UIClosePopup, with its Close button bound as the scene binds it.
	public static void ClosePopup(GameObject popup)
	{
		Child(popup.transform, "PopupElements/CloseButton").AddComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnCloseButtonRelease");
		popup.AddComponent<UIClosePopup>();
	}

	// The front popup closes on its Close button; shown again by show, it closes on the back key.
	public static void Closes(string popupName, Action show)
	{
		UIManager ui = UIManager.Instance;
		Assert.Equal(popupName, ui.FrontPopup.name);
		ui.FrontPopup.transform.FindChild("PopupElements/CloseButton").GetComponent<UIButton>().Release();
		Assert.False(ui.IsPopupInStack(popupName));
		show();
		Assert.Equal(popupName, ui.FrontPopup.name);
		OptionsScene.Back();
		Assert.False(ui.IsPopupInStack(popupName));
	}

	// The managers object as the first scene holds it, with its boosts; the scene's other inspector
	// values are set by beforeWake. Awake and Start have run after one frame.
	public static GameObject Managers()
	{
		return Managers(null);
	}

	public static GameObject Managers(Action<GameObject> beforeWake)
	{
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<StrawberryAchievements>();
		StrawberryDataLoader loader = managers.AddComponent<StrawberryDataLoader>();
		loader.configuration = (TextAsset)Resources.Load("config", typeof(TextAsset));
		loader.localization = (TextAsset)Resources.Load("localization", typeof(TextAsset));
		managers.AddComponent<StrawberryShopItemsManager>();
		StrawberryBoostsManager boosts = managers.AddComponent<StrawberryBoostsManager>();
		StrawberryBonus.Type[] types = { StrawberryBonus.Type.DoubleFruits, StrawberryBonus.Type.Butterfly, StrawberryBonus.Type.Rainbow, StrawberryBonus.Type.WateringCan };
		boosts.boosts = new StrawberryBoostsManager.BoostData[types.Length];
		for (int i = 0; i < types.Length; i++)
		{
			boosts.boosts[i] = new StrawberryBoostsManager.BoostData();
			boosts.boosts[i].type = types[i];
		}
		if (beforeWake != null)
			beforeWake(managers);
		managers.SetActive(true);
		Engine.Step();
		return managers;
	}
}
