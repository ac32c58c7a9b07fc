// Tests of the start (managers, data, packs, achievements), languages, achievements, saving on pause and quit, ads and analytics.
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using TorroVex.Shop;
using UnityEngine;
using Xunit;

public class StartTests
{
	// A fresh engine and save folder, then the first scene's managers.
	public static StrawberryDataLoader Session()
	{
		TestScene.Reset();
		return Launch();
	}

	// The app is closed and launched again on the same save folder.
	public static StrawberryDataLoader Restart()
	{
		Engine.Reset();
		return Launch();
	}

	public static StrawberryDataLoader Launch()
	{
		Engine.SetInternetReachability(NetworkReachability.NotReachable);
		// The Play Games stand-in is the service: its steps stay across launches, its listeners do not.
		GPGManager.authenticationSucceededEvent = null;
		GPGManager.incrementAchievementSucceededEvent = null;
		GPGManager.userSignedOutEvent = null;
		PlayGameServices.authenticateCount = 0;
		TestScene.Managers();
		return StrawberryDataLoader.Instance;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	public static void WriteZip(params string[] namesAndTexts)
	{
		using (ZipFile zip = new ZipFile())
		{
			for (int i = 0; i < namesAndTexts.Length; i += 2)
			{
				zip.AddEntry(namesAndTexts[i], namesAndTexts[i + 1], Encoding.UTF8);
			}
			zip.Save(Path.Combine(Application.persistentDataPath, "config_v3.zip"));
		}
	}

	public static string Resource(string name)
	{
		return File.ReadAllText(Path.Combine(Engine.ResourcesPath, name));
	}

	[Fact]
	public void StartLoadsDataGivesPacksAndRegistersAchievements()
	{
		TestScene.Reset();
		PlayGameServices.achievementSteps.Clear();
		EncryptedPlayerPrefs.SetInt("pack_char_banana_owned", 1);
		StrawberryDataLoader loader = Launch();

		Assert.Equal(500, loader.GetItemFromId("dress_strawberry_02").price);
		Assert.Equal("Yes", loader.GetLocaleString("yes"));
		Assert.Equal(3, loader.GetBoost(StrawberryBonus.Type.Butterfly).upgradePrices.Length);
		// every pack but the free one is a store product
		string bundle = iOSUtils.GetBundleIdentifier() + ".";
		Assert.True(AndroidInAppPurchase.products[bundle + "coins_small"]);
		Assert.False(AndroidInAppPurchase.products.ContainsKey(bundle + "starter"));

		// the free pack and the owned one are given; a pack not owned is not
		Assert.True(((UnlockFruit)loader.GetItemFromId("unlock_strawberry")).unlocked);
		Assert.True(loader.GetDressFromId("dress_strawberry_01").equipped);
		Assert.True(((UnlockFruit)loader.GetItemFromId("unlock_banana")).unlocked);
		Assert.Equal(10, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Banana));
		Assert.False(((UnlockFruit)loader.GetItemFromId("unlock_blueberry")).unlocked);
		Assert.False(loader.GetItemFromId("puppy_blueberry").owned);

		Assert.True(PlayGameServices.initialized);
		Assert.Equal(1, PlayGameServices.authenticateCount);
		GPGManager.authenticationSucceededEvent("");
		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.Bake, 0);
		Assert.Equal(100, PlayGameServices.achievementSteps["CggI54XC8C0QAhAA"]);
	}

	[Fact]
	public void DownloadedZipIsUsedOnlyWhenWholeAndNewer()
	{
		// a zip without the two files: the embedded ones are used
		TestScene.Reset();
		WriteZip("readme.txt", "nothing here");
		StrawberryDataLoader loader = Launch();
		Assert.Equal(500, loader.GetItemFromId("dress_strawberry_02").price);
		Assert.Equal("Yes", loader.GetLocaleString("yes"));

		// a newer zip replaces them
		string config = Resource("config.xml").Replace("<config version=\"1\"", "<config version=\"2\"").Replace("currencyType=\"coins\" price=\"500\"", "currencyType=\"coins\" price=\"777\"");
		string localization = Resource("localization.xml").Replace("<localization version=\"1\"", "<localization version=\"2\"").Replace("[Yes]", "[Yes!]");
		TestScene.Reset();
		WriteZip("config.xml", config, "localization.xml", localization);
		loader = Launch();
		Assert.Equal(777, loader.GetItemFromId("dress_strawberry_02").price);
		Assert.Equal("Yes!", loader.GetLocaleString("yes"));

		// one of the same version does not
		TestScene.Reset();
		WriteZip("config.xml", config.Replace("version=\"2\"", "version=\"1\""), "localization.xml", localization.Replace("version=\"2\"", "version=\"1\""));
		loader = Launch();
		Assert.Equal(500, loader.GetItemFromId("dress_strawberry_02").price);
		Assert.Equal("Yes", loader.GetLocaleString("yes"));
	}

	[Fact]
	public void PushStartsAndProductsAreNamedWithoutAZipOrAnABTest()
	{
		// a first launch without a zip, then one with an invalid zip: push notifications start both times
		int inits = PushNotificationsManager.Instance.initCount;
		Session();
		TestScene.Reset();
		WriteZip("readme.txt", "nothing here");
		Launch();
		Assert.Equal(inits + 2, PushNotificationsManager.Instance.initCount);

		// a newer config without an abtest node: a product id still maps back to its name
		TestScene.Reset();
		WriteZip("config.xml", Resource("config.xml").Replace("<config version=\"1\"", "<config version=\"2\"").Replace("<abtest active=\"false\" groups=\"2\" suffix=\"__@\"/>", ""), "localization.xml", Resource("localization.xml"));
		Launch();
		Assert.Equal("coins_small", InAppUtils.GetProductNameFromId(InAppUtils.GetProductIdFromName("coins_small")));
	}
}

public class LanguageTests
{
	[Fact]
	public void FlagSwitchesBetweenForcedLanguageAndEnglish()
	{
		TestScene.Reset();
		StrawberryDataLoader.ForcedLang = "fr";
		StrawberryDataLoader loader = StartTests.Launch();

		GameObject ui = new GameObject("UI");
		ui.SetActive(false);
		ui.AddComponent<UIManager>();
		GameObject page = StartTests.Child(ui, "StartPage");
		page.AddComponent<UIPage>();
		UIStartPage startPage = page.AddComponent<UIStartPage>();
		UITextField yes = StartTests.Child(page, "tfYes").AddComponent<UITextField>();
		startPage.localizedTexts = new UIStartPage.LocalizedText[] { new UIStartPage.LocalizedText() };
		startPage.localizedTexts[0].textField = yes;
		startPage.localizedTexts[0].localeKey = "yes";
		GameObject flags = StartTests.Child(page, "FlagStates");
		SpriteRenderer en = StartTests.Child(flags, "en").AddComponent<SpriteRenderer>();
		SpriteRenderer fr = StartTests.Child(flags, "fr").AddComponent<SpriteRenderer>();
		GameObject flagButton = StartTests.Child(page, "LanguageButton");
		UIButton button = flagButton.AddComponent<UIButton>();
		flagButton.AddComponent<UILanguageSelector>().SelectorType = UILanguageSelector.Type.SWITCH;
		button.onReleaseEvent.AddTarget(flagButton, "OnFlagClick");
		ui.SetActive(true);
		Engine.Step();
		Assert.Equal("Oui", yes.text);

		// the forced language is taken at start; the flag offers English
		Assert.Equal("Oui", loader.GetLocaleString("yes"));
		Assert.Equal("fr", StrawberryDataLoader.CurrentLanguage);
		Assert.True(en.enabled);
		Assert.False(fr.enabled);

		button.Release();
		Assert.Equal("Yes", loader.GetLocaleString("yes"));
		Assert.Equal("Yes", yes.text);
		Assert.True(fr.enabled);
		Assert.False(en.enabled);

		button.Release();
		Assert.Equal("Oui", yes.text);
		Assert.Equal("fr", StrawberryDataLoader.CurrentLanguage);
		Assert.Equal(string.Empty, loader.GetLocaleString("no_such_key"));
	}
}

public class AchievementsTests
{
	[Fact]
	public void ProgressIsSavedAndSentToPlayGamesAfterSignIn()
	{
		PlayGameServices.achievementSteps.Clear();
		StartTests.Session();
		StrawberryPersistentData.Instance.SetTotalCoins(2000);

		// signed out: the puppy's progress is kept, nothing is sent
		StrawberryShopItemsManager.Instance.BuySelectedPuppySkin();
		Assert.Empty(PlayGameServices.achievementSteps);
		Engine.ApplicationPause(true);

		// next launch: the sign-in sends it (one puppy of one: 100 steps; of four: 25)
		StartTests.Restart();
		GPGManager.authenticationSucceededEvent("");
		Assert.Equal(100, PlayGameServices.achievementSteps["CggI54XC8C0QAhAI"]);
		Assert.Equal(25, PlayGameServices.achievementSteps["CggI54XC8C0QAhAO"]);
		Assert.Equal(2, PlayGameServices.achievementSteps.Count);

		// signed in: a dress bought is sent at once; with the starter pack's dress, counted at
		// start, that is two outfits (of two: 100; of ten: 20)
		StrawberryShopItemsManager.Instance.GetNextDress();
		StrawberryShopItemsManager.Instance.BuySelectedDress();
		Assert.Equal(100, PlayGameServices.achievementSteps["CggI54XC8C0QAhAF"]);
		Assert.Equal(20, PlayGameServices.achievementSteps["CggI54XC8C0QAhAK"]);
		Assert.Equal(4, PlayGameServices.achievementSteps.Count);

		// a later sign-in sends nothing twice
		GPGManager.incrementAchievementSucceededEvent("CggI54XC8C0QAhAI", true);
		GPGManager.authenticationSucceededEvent("");
		Assert.Equal(100, PlayGameServices.achievementSteps["CggI54XC8C0QAhAI"]);
		Assert.Equal(25, PlayGameServices.achievementSteps["CggI54XC8C0QAhAO"]);
	}

	[Fact]
	public void UnconfirmedStepsAreSentOnceAndNothingWhileSignedOut()
	{
		PlayGameServices.achievementSteps.Clear();
		StartTests.Session();
		GPGManager.authenticationSucceededEvent("");

		// two boosts of five taken before the service confirms the first: 40 steps in all
		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, 2);
		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, 2);
		Assert.Equal(40, PlayGameServices.achievementSteps["CggI54XC8C0QAhAD"]);

		// signed out: nothing is sent, and showing the achievements signs in first
		GPGManager.userSignedOutEvent();
		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, 2);
		Assert.Equal(40, PlayGameServices.achievementSteps["CggI54XC8C0QAhAD"]);
		StrawberryAchievements.Instance.ShowAchievements();
		Assert.Equal(2, PlayGameServices.authenticateCount);
	}
}

public class SaveTests
{
	[Fact]
	public void PurchasesSurviveARestartAfterPauseAndAfterQuit()
	{
		StrawberryDataLoader loader = StartTests.Session();
		StrawberryPersistentData.Instance.SetTotalCoins(1000);
		StrawberryShopItemsManager.Instance.BuySelectedPuppySkin();
		Engine.ApplicationPause(true);

		loader = StartTests.Restart();
		Assert.True(loader.GetItemFromId("puppy_strawberry").owned);
		Assert.True(loader.GetItemFromId("puppy_strawberry").equipped);
		Assert.Equal(700, StrawberryPersistentData.Instance.GetTotalCoins());

		StrawberryShopItemsManager.Instance.GetNextDress();
		StrawberryShopItemsManager.Instance.BuySelectedDress();
		Application.Quit();

		loader = StartTests.Restart();
		Assert.True(loader.GetDressFromId("dress_strawberry_02").owned);
		Assert.True(loader.GetDressFromId("dress_strawberry_02").equipped);
		Assert.False(loader.GetDressFromId("dress_strawberry_01").equipped);
		Assert.Equal(200, StrawberryPersistentData.Instance.GetTotalCoins());
	}
}

public class AdsAndAnalyticsTests
{
	// The managers with Chartboost switched on in a downloaded config (installed `daysAgo` days ago), and the UI
	// with the start page and the in-game page (its HUD as UIIngamePage looks it up) and the pause popup.
	static UIIngamePage Launch(int daysAgo, bool restart)
	{
		if (!restart)
		{
			TestScene.Reset();
			StartTests.WriteZip("config.xml", StartTests.Resource("config.xml").Replace("<config version=\"1\"", "<config version=\"2\"").Replace("enableChartboost=\"false\"", "enableChartboost=\"true\""),
				"localization.xml", StartTests.Resource("localization.xml").Replace("<localization version=\"1\"", "<localization version=\"2\""));
		}
		else
		{
			Engine.Reset();
		}
		if (daysAgo > 0)
		{
			EncryptedPlayerPrefs.SetUtcDate("fd", DateTime.UtcNow.AddDays(-daysAgo));
		}
		GameObject managers = TestScene.Managers();
		managers.AddComponent<StrawberryOmniataManager>();
		managers.AddComponent<UIDatas>();

		GameObject ui = new GameObject("UI");
		ui.SetActive(false);
		ui.AddComponent<UIManager>();
		StartTests.Child(ui, "StartPage").AddComponent<UIPage>();
		StartTests.Child(ui, "PausePopup").AddComponent<UIPopup>();
		GameObject page = StartTests.Child(ui, "IngamePage");
		page.SetActive(false);
		page.AddComponent<UIPage>();
		GameObject hud = StartTests.Child(page, "HUDTopRight");
		GameObject score = StartTests.Child(hud, "Score");
		score.AddComponent<Animation>();
		StartTests.Child(score, "tfScoreValue").AddComponent<UITextField>();
		StartTests.Child(score, "ScoreIcon").AddComponent<SpriteRenderer>();
		GameObject coins = StartTests.Child(hud, "Coins");
		coins.AddComponent<Animation>();
		StartTests.Child(coins, "tfCoinsValue").AddComponent<UITextField>();
		GameObject countdown = StartTests.Child(page, "Countdown");
		countdown.SetActive(false);
		countdown.AddComponent<UICountdown>();
		StartTests.Child(page, "Loading");
		UIIngamePage ingame = page.AddComponent<UIIngamePage>();
		ingame.pauseButton = StartTests.Child(page, "PauseButton").AddComponent<UIButton>();
		ingame.pauseButton.onReleaseEvent.AddTarget(page, "Signal_OnPauseRelease");
		ui.SetActive(true);
		return ingame;
	}

	[Fact]
	public void InterstitialsLockedInPlayAfterTheFirstWeekUnderTheDailyLimit()
	{
		ChartboostBinding.interstitialsLocked = false;
		ChartboostBinding.showInterstitialCount = 0;

		// first launch: no ads in the first days
		Launch(0, false);
		UIManager.Instance.GoToPage("IngamePage");
		Assert.False(ChartboostBinding.interstitialsLocked);

		// a month later: locked while playing, unlocked after
		Launch(30, true);
		UIManager.Instance.GoToPage("IngamePage");
		Assert.True(ChartboostBinding.interstitialsLocked);
		UIManager.Instance.GoToPage("StartPage");
		Assert.False(ChartboostBinding.interstitialsLocked);

		// leaving a run asks for an interstitial: the first of an install is skipped; the daily limit (2) ends the gating
		Assert.Equal(0, ChartboostBinding.showInterstitialCount);
		UIManager.Instance.GoToPage("IngamePage");
		UIManager.Instance.GoToPage("StartPage");
		Assert.Equal(1, ChartboostBinding.showInterstitialCount);
		UIManager.Instance.GoToPage("IngamePage");
		Assert.False(ChartboostBinding.interstitialsLocked);
		UIManager.Instance.GoToPage("StartPage");
		Assert.Equal(1, ChartboostBinding.showInterstitialCount);
		Engine.ApplicationPause(true);
		Launch(30, true);
		UIManager.Instance.GoToPage("IngamePage");
		Assert.False(ChartboostBinding.interstitialsLocked);
	}

	[Fact]
	public void AnalyticsCallsReachTheirStandIns()
	{
		UIIngamePage ingame = Launch(0, false);
		StrawberryOmniataManager omniata = StrawberryOmniataManager.Instance;
		UIManager.Instance.GoToPage("IngamePage");
		ingame.pauseButton.Release();
		StrawberryPersistentData.Instance.SetTotalCoins(1000);
		StrawberryShopItemsManager.Instance.BuySelectedPuppySkin();

		Assert.Equal("UiMenu", omniata.events[0].name);
		Assert.Equal("ingame", omniata.events[0].values[0]);
		Assert.Equal("PausePopup", UIManager.Instance.FrontPopup.name);
		Assert.Equal("UiPopup", omniata.events[1].name);
		Assert.Equal("pause", omniata.events[1].values[0]);
		Assert.Equal("VirtualPurchase", omniata.events[2].name);
		Assert.Equal(new object[] { "puppy_strawberry", CurrencyType.Coins, 300, "" }, omniata.events[2].values);

		GameObject appsFlyer = new GameObject("AppsFlyer");
		appsFlyer.SetActive(false);
		appsFlyer.AddComponent<StrawberryAppsFlyerManager>().mcDeveloperKey = "mc-key";
		appsFlyer.SetActive(true);
		Assert.Equal("mc-key", appsFlyer.GetComponent<AppsFlyerImplementation>().devKey);
		// the session begin asks for the install's conversion data once per install
		Engine.Step();
		Assert.Equal(new[] { "AppsFlyer.OnConversionDataLoaded" }, appsFlyer.GetComponent<AppsFlyerImplementation>().conversionDataRequests);
		Engine.ApplicationPause(true);
		Launch(0, true);
		appsFlyer = new GameObject("AppsFlyer");
		appsFlyer.AddComponent<StrawberryAppsFlyerManager>();
		Engine.Step();
		Assert.Empty(appsFlyer.GetComponent<AppsFlyerImplementation>().conversionDataRequests);
	}
}
