// Tests of the reward screens (UIRewardPage, UIRewardPageWeb) and of the cake notifications that a run pushes.
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// What these tests add to the run's scene (RunScene): the pages the reward buttons lead to, the
/// boosts, a cake for the recipe offer, and a reward page with the children it looks up.
/// </summary>
static class RewardScene
{
	public static Transform Node(Transform root, string path)
	{
		return TestScene.Child(root, path).transform;
	}

	public static T Add<T>(Transform root, string path) where T : Component
	{
		return Node(root, path).gameObject.AddComponent<T>();
	}

	public static UIButton Button(Transform page, string path, string signal)
	{
		UIButton b = Add<UIButton>(page, path);
		b.onReleaseEvent.AddTarget(page.gameObject, signal);
		return b;
	}

	public static Transform Page(string name)
	{
		Transform page = Node(RunScene.UI.transform, name);
		page.gameObject.SetActive(false);
		if (page.GetComponent<UIPage>() == null)
		{
			page.gameObject.AddComponent<UIPage>();
		}
		return page;
	}

	/// <summary>
	/// The run's scene (RunScene) with the tutorials done and the wallet given, plus the pages the
	/// reward buttons lead to, the boosts the boosts manager lists and a cake for the recipe offer.
	/// </summary>
	public static void Build(int coins, int strawberries)
	{
		TestScene.Reset();
		EncryptedPlayerPrefs.SetInt("firstTimeTutorial", 1);
		EncryptedPlayerPrefs.SetInt("cooklabTutorialActive", 1);
		RunScene.Build();
		StrawberryPersistentData.Instance.SetTotalCoins(coins);
		StrawberryPersistentData.Instance.SetFruitQuantity(FruitType.Strawberry, strawberries);
		foreach (string name in new string[] { "ShopPage", "CookLabPage", "CookCategoriesPage" })
		{
			Page(name);
		}
		GameObject cake = new GameObject("cupcake_01");
		cake.SetActive(false);
		cake.AddComponent<UICake>().decorations = new UIDecorationPool[0];
		StrawberryRecipesManager.Instance.cakes = new UICake[] { cake.GetComponent<UICake>() };
	}

	/// <summary>
	/// A run through blocks of fruits and coins (and extraFruits more, as a pick-up sends them),
	/// then into obstacles; frames run until the reward page shows, once the save-me offer lapsed.
	/// </summary>
	public static void RunToReward(int extraFruits)
	{
		NeverendingBlockConf[] all = RunScene.Block.data.configurations;
		RunScene.Layout("Bonuses");
		Engine.Step();
		RunScene.Start();
		Engine.RunSeconds(2);
		StrawberryBonus.BonusHit hit = new StrawberryBonus.BonusHit();
		hit.type = StrawberryBonus.Type.Fruit;
		hit.increment = extraFruits;
		RunScene.Player.SendMessage("OnBonusHit", hit);
		RunScene.Block.data.configurations = all;
		RunScene.Layout("Obstacle");
		for (int i = 0; i < 1200 && RunScene.UI.ActivePageName != "RewardPage"; i++)
		{
			Engine.Step();
		}
	}

	public static UIButton FindButton(string path)
	{
		return RunScene.UI.transform.FindChild(path).GetComponent<UIButton>();
	}

	public static void Tap()
	{
		Engine.SetTouches(new Touch(0, Vector2.zero, Vector2.zero, TouchPhase.Began));
		Engine.Step();
		Engine.SetTouches(new Touch(0, Vector2.zero, Vector2.zero, TouchPhase.Ended));
		Engine.Step();
		Engine.SetTouches();
	}

	// The page's intro clip holds its end (as the tap-to-skip test of normalizedTime expects).
	static Animation Intro(Transform page, string clipName)
	{
		Animation anim = page.gameObject.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip();
		clip.name = clipName;
		clip.length = 2.4f;
		clip.wrapMode = WrapMode.ClampForever;
		anim.AddClip(clip, clipName);
		return anim;
	}

	public static UIRewardPage RewardPage()
	{
		Transform page = Page("RewardPage");
		Animation intro = Intro(page, "strawberry_reward_anim");
		foreach (string p in new string[] { "RewardRow1/tfCurrentFruits", "RewardRow2/tfCurrentCoins", "ScoreRow4/tfTotalFruits", "ScoreRow5/tfTotalCoins" })
		{
			Add<UITextField>(page, "RewardPopupElements/" + p);
		}
		Add<SpriteRenderer>(page, "RewardPopupElements/RewardRow1/FruitIcon");
		Add<SpriteRenderer>(page, "RewardPopupElements/RewardRow2/MoneyIcon1");
		foreach (string p in new string[] { "ScoreRow4/FruitIcon", "ScoreRow5/MoneyIcon" })
		{
			Add<SpriteRenderer>(page, "RewardPopupElements/" + p).gameObject.AddComponent<Animation>();
		}
		Add<UINineSlice>(page, "RewardPopupElements/RewardPopupBGDown");
		UIRewardPage rp = page.gameObject.AddComponent<UIRewardPage>();
		rp.elementsAnimation = intro;
		rp.rowsPanel = Node(page, "RewardPopupElements");
		rp.cakePanel = Node(page, "CakePanel");
		rp.cakePanel.localPosition = new Vector3(10, 0, 0);
		rp.cakePlaceholder = Node(page, "CakePanel/Placeholder");
		Add<UITextField>(rp.cakePanel, "CakePopupElements/tfTitle");
		Add<UITextField>(rp.cakePanel, "CakePopupElements/tfDescription");
		rp.shopPanel = Node(page, "ShopPanel");
		rp.shopPanel.localPosition = new Vector3(10, 0, 0);
		Add<UITextField>(rp.shopPanel, "ShopPopupElements/tfTitle");
		Add<UITextField>(rp.shopPanel, "ShopPopupElements/tfDescription");
		Node(rp.shopPanel, "ShopPopupElements/suitcase");
		Node(rp.shopPanel, "ShopPopupElements/boost_reward");
		rp.playAgainButton = Button(page, "Buttons/PlayAgain", "Signal_OnPlayAgainButtonRelease");
		rp.shopButton = Button(page, "Buttons/Shop", "Signal_OnShopButtonRelease");
		rp.inAppButton = Button(page, "Buttons/InApp", "Signal_OnInAppButtonRelease");
		rp.btCookbookBlink = Button(page, "Buttons/CookBook", "Signal_OnCookLabButtonRelease").transform;
		Button(page, "Buttons/Home", "Signal_OnHomeButtonRelease");
		Button(page, "CakePanel/Cake", "Signal_OnCakeButtonRelease");
		return rp;
	}

	public static UIRewardPageWeb WebPage()
	{
		Transform page = Page("RewardPage");
		Intro(page, "strawberry_reward_anim_web");
		UIRewardPageWeb rw = page.gameObject.AddComponent<UIRewardPageWeb>();
		rw.elementsAnimation = page.animation;
		rw.rowsPanel = Node(page, "RewardPopupElements");
		rw.totalScoreRow = Node(page, "RewardPopupElements/TotalScoreRow");
		Add<UINineSlice>(page, "RewardPopupElements/TotalScoreRow/BG");
		foreach (string row in new string[] { "RewardRow1", "RewardRow2", "RewardRow3", "TotalScoreRow" })
		{
			Node(page, "RewardPopupElements/" + row + "/BG").gameObject.AddComponent<Animation>();
			Add<ParticleSystem>(page, "RewardPopupElements/" + row + "/Poof").gameObject.AddComponent<ParticleSystemRenderer>();
		}
		Add<SpriteRenderer>(page, "RewardPopupElements/RewardRow3/FruitIcon");
		Add<SpriteRenderer>(page, "RewardPopupElements/RewardRow3/BonusBar/FruitIcon").gameObject.AddComponent<Animation>();
		rw.bonusBar = Add<UIBonusBar>(page, "RewardPopupElements/RewardRow3/BonusBar");
		Add<SpriteRenderer>(rw.bonusBar.transform, "Fill");
		for (int i = 1; i <= 4; i++)
		{
			Node(rw.bonusBar.transform, "Notches/Notch" + i + "/On");
		}
		rw.tfTotalScoreLabel = Add<UITextField>(rw.totalScoreRow, "tfLabel");
		rw.tfTotalScoreValue = Add<UITextField>(rw.totalScoreRow, "tfValue");
		rw.tfCurrentMeters = Add<UITextField>(rw.rowsPanel, "RewardRow1/tfMeters");
		rw.tfCurrentCoins = Add<UITextField>(rw.rowsPanel, "RewardRow2/tfCoins");
		rw.tfCurrentFruits = Add<UITextField>(rw.rowsPanel, "RewardRow3/tfFruits");
		rw.tfCurrentBonus = Add<UITextField>(rw.rowsPanel, "RewardRow3/tfBonus");
		rw.tfTotalPlayerCoins = Add<UITextField>(page, "tfPlayerCoins");
		rw.storePanel = Node(page, "StorePanel");
		rw.storePanel.localPosition = new Vector3(10, 0, 0);
		Add<UITextField>(rw.storePanel, "PopupElements/tfTitle");
		rw.shopPanel = Node(page, "ShopPanel");
		rw.shopPanel.localPosition = new Vector3(10, 0, 0);
		Add<UITextField>(rw.shopPanel, "ShopPopupElements/tfTitle");
		Add<UITextField>(rw.shopPanel, "ShopPopupElements/tfDescription");
		Node(rw.shopPanel, "ShopPopupElements/suitcase");
		Node(rw.shopPanel, "ShopPopupElements/boost_reward");
		rw.playAgainButton = Button(page, "Buttons/PlayAgain", "Signal_OnPlayAgainButtonRelease");
		rw.shopButton = Button(page, "Buttons/Shop", "Signal_OnShopButtonRelease");
		rw.submitButton = Button(page, "Buttons/Submit", "Signal_OnSubmitButtonRelease");
		GameObject api = new GameObject("NorronorAPI");
		api.tag = "NorronorAPI";
		api.AddComponent<NorronorAPIManager>();
		return rw;
	}
}

public class RewardTests
{
	// The offers are prepared by OnStartGame as the run starts; a key of games without a shop (or
	// boosts) visit set to 5 makes this game the one that offers.
	static UIRewardPage RunToReward(int coins, int strawberries, string offerSessionsKey)
	{
		RewardScene.Build(coins, strawberries);
		if (offerSessionsKey != null)
		{
			EncryptedPlayerPrefs.SetInt(offerSessionsKey, 5);
		}
		UIRewardPage page = RewardScene.RewardPage();
		RewardScene.RunToReward(0);
		Assert.Equal("RewardPage", RunScene.UI.ActivePageName);
		return page;
	}

	static string Text(string path)
	{
		return RunScene.UI.transform.FindChild("RewardPage/RewardPopupElements/" + path).GetComponent<UITextField>().text;
	}

	[Fact]
	public void RunIsBankedAtOnceAndCountedUp()
	{
		UIRewardPage page = RunToReward(100, 100, null);
		int coins = RunScene.Player.GetCoins();
		int fruits = RunScene.Player.GetFruits();
		Assert.True(coins > 0 && fruits > 0);
		Assert.Equal(100 + coins, StrawberryPersistentData.Instance.GetTotalCoins());
		Assert.Equal(100 + fruits, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry));
		Assert.Equal(Mathf.RoundToInt(RunScene.Player.GetMeters()), StrawberryPersistentData.Instance.GetBestMeters());
		Assert.True(StrawberryPersistentData.Instance.GetBestMeters() > 20);
		Assert.Equal("100", Text("ScoreRow5/tfTotalCoins"));
		// With no offer, every button shows at once.
		Assert.True(page.playAgainButton.gameObject.activeInHierarchy);
		Engine.RunSeconds(5);
		Assert.Equal(fruits.ToString(), Text("RewardRow1/tfCurrentFruits"));
		Assert.Equal((100 + fruits).ToString(), Text("ScoreRow4/tfTotalFruits"));
		Assert.Equal(coins.ToString(), Text("RewardRow2/tfCurrentCoins"));
		Assert.Equal((100 + coins).ToString(), Text("ScoreRow5/tfTotalCoins"));
	}

	[Fact]
	public void TapAfterTheIntroSkipsTheCount()
	{
		RunToReward(100, 100, null);
		RewardScene.Tap();
		Assert.Equal("100", Text("ScoreRow5/tfTotalCoins"));
		Engine.RunSeconds(2);
		RewardScene.Tap();
		Assert.Equal((100 + RunScene.Player.GetCoins()).ToString(), Text("ScoreRow5/tfTotalCoins"));
		Assert.Equal((100 + RunScene.Player.GetFruits()).ToString(), Text("ScoreRow4/tfTotalFruits"));
	}

	[Fact]
	public void OfferPanelSlidesInAfterTheCount()
	{
		// A recipe that lacked fruits before the run and is doable with the run's: the cake panel,
		// whose cake button takes the recipe to the cook lab.
		UIRewardPage page = RunToReward(100, 0, null);
		Assert.False(page.playAgainButton.gameObject.activeSelf);
		Engine.RunSeconds(6);
		Assert.True(page.cakePanel.gameObject.activeSelf);
		Assert.True(page.playAgainButton.gameObject.activeInHierarchy);
		Assert.Equal(0f, page.cakePanel.localPosition.x);
		int strawberries = StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry);
		RewardScene.FindButton("RewardPage/CakePanel/Cake").Release();
		Assert.Equal("CookLabPage", RunScene.UI.ActivePageName);
		Assert.Equal(strawberries - 5, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry));

		// A dress that the run's coins make affordable: the shop panel, whose Shop button (dead
		// while the panel slides) opens the dresses.
		page = RunToReward(490, 100, "swsh");
		Engine.RunSeconds(5);
		Assert.True(page.shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.activeSelf);
		RewardScene.FindButton("RewardPage/ShopPanel/Buttons/Shop").Release();
		Assert.Equal("RewardPage", RunScene.UI.ActivePageName);
		Engine.RunSeconds(2);
		RewardScene.FindButton("RewardPage/ShopPanel/Buttons/Shop").Release();
		Assert.Equal("ShopPage", RunScene.UI.ActivePageName);
		Assert.Equal(UIShopPage.ShopType.Dress, UIDatas.Get().wantedShopPage);

		// An affordable boost upgrade: the shop panel opens the boosts.
		page = RunToReward(600, 100, "swbo");
		Engine.RunSeconds(7);
		Assert.True(page.shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.activeSelf);
		RewardScene.FindButton("RewardPage/ShopPanel/Buttons/Shop").Release();
		Assert.Equal(UIShopPage.ShopType.Boost, UIDatas.Get().wantedShopPage);
	}

	[Fact]
	public void BoostOfferKeepsItsLimitsWhenSeveralBoostsAreAffordable()
	{
		// every boost affordable at each game start after inactivity: shown three times (its
		// limit), with four games between
		RewardScene.Build(1000, 0);
		EncryptedPlayerPrefs.SetInt("swbo", 5);
		StrawberryBoostsManager boosts = StrawberryBoostsManager.Instance;
		int shows = 0;
		for (int game = 0; game < 12; game++)
		{
			boosts.SendMessage("OnStartGame");
			if (boosts.boostToShowAfterReward.IsValid())
			{
				boosts.boostToShowAfterReward.OnShow();
				shows++;
			}
		}
		Assert.Equal(3, shows);
	}

	[Fact]
	public void ButtonsLeaveThePage()
	{
		RunToReward(100, 100, null);
		string[] buttons = { "Home", "Shop", "CookBook", "PlayAgain" };
		string[] pages = { "StartPage", "ShopPage", "CookCategoriesPage", "IngamePage" };
		for (int i = 0; i < buttons.Length; i++)
		{
			RunScene.UI.GoToPage("RewardPage");
			Engine.Step();
			RewardScene.FindButton("RewardPage/Buttons/" + buttons[i]).Release();
			Assert.Equal(pages[i], RunScene.UI.ActivePageName);
			Assert.Equal(i == 3, RunScene.Game.IsRunning());
		}
		// Play again starts a new run.
		RunScene.RunUntilRunning(600);
		Assert.True(RunScene.Game.IsRunning());
		Assert.Equal(0, RunScene.Player.GetCoins());
	}
}

public class WebRewardTests
{
	static UIRewardPageWeb RunToReward(int extraFruits)
	{
		RewardScene.Build(100, 100);
		UIRewardPageWeb page = RewardScene.WebPage();
		RewardScene.RunToReward(extraFruits);
		Assert.Equal("RewardPage", RunScene.UI.ActivePageName);
		return page;
	}

	[Fact]
	public void ScoreCountsUpAndIsSubmitted()
	{
		UIRewardPageWeb page = RunToReward(100);
		int meters = Mathf.RoundToInt(RunScene.Player.GetMeters());
		int coins = RunScene.Player.GetCoins();
		Assert.Equal(100 + coins, StrawberryPersistentData.Instance.GetTotalCoins());
		NorronorAPIManager api = GameObject.FindGameObjectWithTag("NorronorAPI").GetComponent<NorronorAPIManager>();
		page.submitButton.Release();
		Assert.Empty(api.savedHighscores);

		// Meters, then coins, then the fruits' bonus: over 100 fruits passes the 50 and 100 notches.
		Engine.RunSeconds(8);
		Assert.Equal((meters + coins + 100).ToString(), page.tfTotalScoreValue.text);
		Assert.Equal("100", page.tfCurrentBonus.text);
		Transform notches = page.bonusBar.transform.FindChild("Notches");
		Assert.True(notches.FindChild("Notch2/On").gameObject.activeSelf);
		Assert.False(notches.FindChild("Notch3/On").gameObject.activeSelf);
		page.submitButton.Release();
		Assert.Equal(new int[] { meters + coins + 100 }, api.savedHighscores.ToArray());
		Assert.False(page.submitButton.gameObject.activeSelf);
	}

	[Fact]
	public void FiftyFruitsEarnTheFirstBonus()
	{
		// The run picks up 18 fruits; 32 more make exactly the first threshold.
		UIRewardPageWeb page = RunToReward(32);
		Assert.Equal(50, RunScene.Player.GetFruits());
		int meters = Mathf.RoundToInt(RunScene.Player.GetMeters());
		Engine.RunSeconds(8);
		Assert.Equal("50", page.tfCurrentBonus.text);
		Assert.Equal((meters + RunScene.Player.GetCoins() + 50).ToString(), page.tfTotalScoreValue.text);
	}

	[Fact]
	public void StorePanelComesEveryThirdShowing()
	{
		UIRewardPageWeb page = RunToReward(0);
		for (int i = 1; i <= 3; i++)
		{
			Engine.RunSeconds(6);
			Assert.Equal(i == 3, page.storePanel.gameObject.activeSelf);
			RunScene.UI.GoToPage("StartPage");
			RunScene.UI.GoToPage("RewardPage");
			Engine.Step();
		}
		Assert.Equal(StrawberryDataLoader.Instance.GetLocaleString("web_get_now"), page.storePanel.FindChild("PopupElements/tfTitle").GetComponent<UITextField>().text);
	}
}

public class CakeNotificationTests
{
	// A run starts with the wallet given; the almost-available notice has its counter, fruit icon and cake placeholder.
	static UICakeAlmostAvail StartRun(int strawberries, int gamesWithoutCooking)
	{
		RewardScene.Build(100, strawberries);
		EncryptedPlayerPrefs.SetInt("swco", gamesWithoutCooking);
		Transform notice = RunScene.UI.transform.FindChild("NotifyCakeAlmostAvail");
		UICakeAlmostAvail almost = notice.gameObject.AddComponent<UICakeAlmostAvail>();
		almost.counter = RewardScene.Add<UITextField>(notice, "Counter");
		almost.fruitIcon = RewardScene.Add<SpriteRenderer>(notice, "FruitIcon");
		notice.GetComponent<UINotification>().cakePlaceholder = RewardScene.Node(notice, "Cake");
		RunScene.Layout("Empty");
		Engine.Step();
		RunScene.Start();
		return almost;
	}

	[Fact]
	public void AlmostAvailableNoticeShowsWhatIsMissingThenLeaves()
	{
		UICakeAlmostAvail almost = StartRun(2, 0);
		Engine.RunSeconds(0.6f);
		Assert.Equal("NotifyCakeAlmostAvail", RunScene.UI.FrontPopup.name);
		Assert.Equal("3", almost.counter.text);
		Transform cake = StrawberryRecipesManager.Instance.GetSingleRecipe().transform;
		Assert.Equal(almost.transform.FindChild("Cake"), cake.parent);

		// The clip ends: the notice leaves by itself, gives the cake back and does not come again.
		Engine.RunSeconds(2);
		Assert.Null(RunScene.UI.FrontPopup);
		Assert.NotEqual(almost.transform.FindChild("Cake"), cake.parent);
		Engine.RunSeconds(2);
		Assert.Null(RunScene.UI.FrontPopup);
		Assert.True(RunScene.Game.IsRunning());
	}

	[Fact]
	public void AvailableNoticeAfterGamesWithoutCookingClosesOnTap()
	{
		StartRun(10, 5);
		Engine.RunSeconds(0.6f);
		Assert.Equal("NotifyCakeAvail", RunScene.UI.FrontPopup.name);
		Engine.RunSeconds(0.3f);
		RewardScene.Tap();
		Engine.RunSeconds(0.3f);
		Assert.Null(RunScene.UI.FrontPopup);

		// With a recipe doable and no game without cooking, there is nothing to tell.
		StartRun(100, 0);
		Engine.RunSeconds(1);
		Assert.Null(RunScene.UI.FrontPopup);
	}
}
