// Tests of the shop (characters, dresses, puppy skins, fruit boxes, boosts) and of the in-app store,
// through the pages and the objects they look up as the game's scene holds them.
using System;
using System.Collections.Generic;
using TorroVex.Shop;
using UnityEngine;
using Xunit;
using Scene = ShopTestScene;

// The scene the shop and the store live in: managers, the player with its puppy, the game, the UI
// with its pages and popups, and the additive scenes of the dresses, puppy skins and fruit boxes.
static class ShopTestScene
{
	/// <summary>
	/// Set by Build and replaced on each call. Tests read the pages and the player through these.
	/// </summary>
	public static UIShopPage shop;
	public static UIInAppPage inApp;
	public static StrawberryPlayer player;

	public static UIManager UI
	{
		get { return UIManager.Instance; }
	}

	/// <summary>
	/// The persistent coin total, which the shop and the store spend from.
	/// </summary>
	public static int Coins
	{
		get { return StrawberryPersistentData.Instance.GetTotalCoins(); }
		set { StrawberryPersistentData.Instance.SetTotalCoins(value); }
	}

	// A new install with a new store account
	public static void Start()
	{
		// The owned products and the purchase log are cleared before the reset, so no store state
		// from an earlier test reaches the new install.
		AndroidInAppPurchase.ownedProductsNames.Clear();
		AndroidInAppPurchase.purchases.Clear();
		TestScene.Reset();
		Build();
	}

	// What the scene set outside the engine is put back for the other tests
	public static void Clear()
	{
		Engine.LevelLoader = null;
		// Clear leaves the purchase log alone. Start clears it at the beginning of the next test.
		InAppUtils.TestPrices.Clear();
		AndroidInAppPurchase.TestPays = false;
		AndroidInAppPurchase.ownedProductsNames.Clear();
	}

	// A fresh process: the billing callbacks are set by UIRoot; the store account (owned products) is kept.
	public static void Build()
	{
		// The callbacks are nulled here so that the UIRoot built below sets them for this build
		// and not an earlier one.
		AndroidInAppPurchase.BeginProcessing = null;
		AndroidInAppPurchase.ProvideContent = null;
		AndroidInAppPurchase.RestoreContent = null;
		AndroidInAppPurchase.FinishTransaction = null;
		AndroidInAppPurchase.TestPays = false;
		// Restores are counted from this build onward.
		InAppPurchase.restoreCount = 0;
		// Additive scene loads made while the shop runs are served by LoadLevel.
		Engine.LevelLoader = LoadLevel;

		TestScene.Managers(delegate(GameObject managers)
		{
			// Shop data is set for dresses, puppy skins and fruit boxes. Each uses the values from
			// ShopData.
			managers.GetComponent<StrawberryShopItemsManager>().shopDatas = new StrawberryShopItemsManager.ShopDataPerItemType[] { ShopData(ItemType.Dress), ShopData(ItemType.PuppySkin), ShopData(ItemType.FruitBox) };
		});
		// the store knows every pack of the config
		foreach (KeyValuePair<string, bool> product in AndroidInAppPurchase.products)
		{
			// Every product gets the price text "0.99". The tests read it on the buy buttons and
			// in the store event.
			InAppUtils.TestPrices[product.Key] = "0.99";
		}

		// The player and the puppy are built inactive and wired to each other. They are activated
		// only at the end, once the UI and UIRoot exist.
		GameObject playerGo = new GameObject("Player");
		playerGo.SetActive(false);
		playerGo.tag = "Player";
		player = playerGo.AddComponent<StrawberryPlayer>();
		player.shadow = Child(playerGo, "Shadow").transform;
		playerGo.AddComponent<StrawberryPlayerFX>().footsTrail = Add<TrailRenderer>(playerGo, "Trail");
		GameObject puppyGo = new GameObject("Puppy");
		puppyGo.SetActive(false);
		puppyGo.tag = "Puppy";
		StrawberryPuppy puppy = puppyGo.AddComponent<StrawberryPuppy>();
		puppy.player = player;
		puppy.fxBark = Fx(puppyGo, "FxBark");
		puppy.shadow = Child(puppyGo, "Shadow").transform;
		player.puppy = puppy;
		new GameObject("Game").AddComponent<StrawberryGame>();
		new GameObject("AppsFlyer").AddComponent<StrawberryAppsFlyerManager>();
		// A tagged SceneLight object with a ShopLight child.
		Child(Tagged("SceneLight"), "ShopLight");

		GameObject ui = new GameObject("UI");
		// The UI stays inactive while its pages and popups are added. It is activated before
		// UIRoot is created.
		ui.SetActive(false);
		ui.AddComponent<UIManager>();
		// An orthographic camera of size 5 at z -10, looking at the plane z 0. Tap converts world
		// points on that plane to screen points.
		Camera cam = ui.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 5f;
		ui.transform.position = new Vector3(0f, 0f, -10f);
		ui.AddComponent<UIDatas>();
		// StartPage is the only page made active.
		Page(ui, "StartPage").SetActive(true);
		shop = BuildShopPage(Page(ui, "ShopPage"));
		inApp = BuildInAppPage(Page(ui, "InAppPage"));
		GameObject options = Page(ui, "OptionsPage");
		options.AddComponent<UIOptionsPage>();
		Add<UITextField>(options, "PopupElements/TutorialText");
		Add<UITextField>(options, "PopupElements/ForParentButton/buttonText");
		Button(options, "PopupElements/RestoreButton", options, "Signal_OnRestoreButtonRelease");
		Add<UITextField>(options, "PopupElements/RestoreButton/buttonText");
		// Each popup gets a CakeText, which PopupText reads. Every popup except LoadingPopup is
		// closed at once.
		foreach (string name in new string[] { "UnlockedPopup", "GoToInAppPopup", "BadCakePopup", "LoadingPopup" })
		{
			GameObject popup = Child(ui, name);
			popup.SetActive(false);
			popup.AddComponent<UIPopup>();
			Add<UITextField>(popup, "PopupElements/CakeTexts/CakeText");
			if (name != "LoadingPopup")
				TestScene.ClosePopup(popup);
		}
		// The popup's OK button sends its release to the popup object itself, which is how the
		// boost test opens the store.
		Button(ui, "GoToInAppPopup/PopupElements/OkButton", Child(ui, "GoToInAppPopup"), "Signal_OnGoToInAppRelease");
		ui.SetActive(true);
		GameObject root = new GameObject("UIRoot");
		root.AddComponent<StrawberryInterfaceSounds>();
		root.AddComponent<UIRoot>();

		playerGo.SetActive(true);
		puppyGo.SetActive(true);
		// Five frames let the new scene settle before tests use it.
		Engine.Run(5);
	}

	static StrawberryShopItemsManager.ShopDataPerItemType ShopData(ItemType type)
	{
		StrawberryShopItemsManager.ShopDataPerItemType data = new StrawberryShopItemsManager.ShopDataPerItemType();
		data.itemType = type;
		data.shopViewportPosition = new Vector3(0.5f, 0.5f, 10f);
		data.shopScaleFactor = 1f;
		data.scrollerScaleFactor = 1f;
		return data;
	}

	// The dress and puppy-skin scenes hold one object named by its item id; the boxes' scene one box per fruit.
	static void LoadLevel(string name)
	{
		// The boxes scene gets one active box for each fruit index from 0 to GetFruitsCount() − 1.
		// Any other name is looked up as an item id: a Dress gets a dress object, and anything
		// else gets a puppy skin.
		if (name == "strawberry_fruit_boxes")
		{
			for (int i = 0; i < ShopUtils.GetFruitsCount(); i++)
			{
				GameObject box = ShopItem("FruitBox", ItemType.FruitBox);
				box.AddComponent<StrawberryFruitBox>().fruitType = ShopUtils.GetFruitTypeByIndex(i);
				box.SetActive(true);
			}
			return;
		}
		IShopItem item = StrawberryDataLoader.Instance.GetItemFromId(name);
		if (item.type == ItemType.Dress)
		{
			GameObject dress = ShopItem("PlayerDress", ItemType.Dress);
			dress.AddComponent<StrawberryDress>().fruitType = item.fruitType;
			dress.SetActive(true);
		}
		else
		{
			GameObject skin = ShopItem("PuppySkin", ItemType.PuppySkin);
			skin.AddComponent<StrawberryPuppySkin>().fruitType = item.fruitType;
			skin.SetActive(true);
		}
	}

	/// <summary>
	/// The object is named and tagged with tag and stays inactive. The caller adds its own
	/// component and then activates it, so all components exist before activation.
	/// </summary>
	static GameObject ShopItem(string tag, ItemType type)
	{
		GameObject go = new GameObject(tag);
		go.SetActive(false);
		go.tag = tag;
		go.AddComponent<StrawberryShopItem>().type = type;
		go.AddComponent<Animator>();
		Child(go, "head");
		return go;
	}

	/// <summary>
	/// Builds the children the shop page finds by path, and wires the scroller, toggle and button
	/// events to the page's handlers.
	/// </summary>
	static UIShopPage BuildShopPage(GameObject page)
	{
		UIShopPage shopPage = page.AddComponent<UIShopPage>();
		Add<UIScroller>(page, "BoostPageElements/BoostScroller");
		UIScroller scroller = Add<UIScroller>(page, "ShopElementsDA/ElementsScroller");
		// Elements snap 2 units apart, so Tap(2, 0) lands on the element to the right of the shown
		// one. The scroll area spans x from -3 to 3 and y from -1 to 1, so that tap lies inside
		// it.
		scroller.mSnapSpace = new Vector2(2f, 0f);
		scroller.scrollArea = new Rect(-3f, -1f, 6f, 2f);
		scroller.xDragSets = UIScroller.DragActions.ClickEvent;
		scroller.onSnapXChangedEvent.AddTarget(page, "Signal_ElementsScrollerSnapXChanged");
		// Taps reach the page through the scroller's click event. This is the path by which Tap
		// selects an element.
		scroller.onClickEvent.AddTarget(page, "Signal_ScrollerOnClick");
		Add<SpriteRenderer>(page, "TopRightAnchor/FruitsElements/FruitIcon");
		Add<UITextField>(page, "TopRightAnchor/FruitsElements/tfFruits");
		Add<UITextField>(page, "TopRightAnchor/CoinsElements/tfCoins");
		Add<UITextField>(page, "TopCenterAnchor/tfItemName");
		Add<UITextField>(page, "TopCenterAnchor/tfItemAllChars");
		Button(page, "ShopElements/RightAnchor/RightButton", page, "Signal_OnRightRelease");
		Button(page, "ShopElements/LeftAnchor/LeftButton", page, "Signal_OnLeftRelease");
		Button(page, "ShopElements/CenterAnchor/BuyButton", page, "Signal_OnBuyRelease").gameObject.AddComponent<SpriteRenderer>();
		Add<UITextField>(page, "ShopElements/CenterAnchor/BuyButton/buttonText");
		Button(page, "ShopElements/CenterAnchor/DisabledBuyButton", page, "Signal_DisabledBuyButtonRelease");
		Button(page, "ShopElements/CenterAnchor/PlayButton", page, "Signal_OnPlayRelease");
		Button(page, "ShopElements/CenterAnchor/BuyAllCharsButton", page, "Signal_BuyAllCharsButtonRelease");
		Add<UITextField>(page, "ShopElements/CenterAnchor/BuyAllCharsButton/Text");
		Button(page, "ShopElements/CenterAnchor/BuyInAppCharButton", page, "Signal_BuyInAppCharButtonRelease");
		Add<UITextField>(page, "ShopElements/CenterAnchor/BuyInAppCharButton/Text");
		Fx(page, "ShopElements/CenterAnchor/FxUIStars/Stars");
		Fx(page, "ShopElements/CenterAnchor/ChangeButtonPoof");
		Child(page, "DownAnchor/ShopToggle_web");
		UIToggleButton toggle = Add<UIToggleButton>(page, "DownAnchor/ShopToggle");
		toggle.onChangeEvent.AddTarget(page, "Signal_OnChangePage");
		// Four tab buttons. The tests release index 1 for puppy skins, 2 for fruit boxes and 3 for
		// boosts.
		shopPage.buttonsInToggle = new UIButton[4];
		for (int i = 0; i < 4; i++)
		{
			shopPage.buttonsInToggle[i] = Add<UIButton>(page, "DownAnchor/ShopToggle/ShopButton" + (i + 1));
		}

		// A second BuyButton and BuyInAppCharButton pair, used for a locked character that also
		// has a coin price. It is wired to the same handlers as the single buttons.
		GameObject group = Child(page, "ShopElements/CenterAnchor/BuyButtonsGroup");
		Button(group, "BuyButton", page, "Signal_OnBuyRelease");
		Add<UITextField>(group, "BuyButton/Text");
		Button(group, "BuyInAppCharButton", page, "Signal_BuyInAppCharButtonRelease");
		Add<UITextField>(group, "BuyInAppCharButton/Text");
		shopPage.BuyButtonsGroup = group;
		shopPage.loadingWidget = Child(page, "Loading");
		shopPage.loadingWidget.AddComponent<Animator>();
		shopPage.newIcons = new GameObject[] { null, Child(page, "NewPuppies"), Child(page, "NewBoxes") };
		shopPage.newTagBigIcon = Child(page, "NewTagBig");
		shopPage.puppiesBaloon = Child(page, "PuppiesBaloon");
		shopPage.charIcon = Add<SpriteRenderer>(page, "PuppiesBaloon/CharIcon");
		shopPage.tfPuppiesAbility = Add<UITextField>(page, "PuppiesBaloon/tfAbility");
		shopPage.magnet = Child(page, "PuppiesBaloon/Magnet");
		shopPage.boxesBaloon = Child(page, "BoxesBaloon").transform;
		Add<SpriteRenderer>(page, "BoxesBaloon/FruitIcon");
		Add<UITextField>(page, "BoxesBaloon/FruitPrizeText");
		shopPage.iconNewClothes = Child(page, "IconNewClothes");
		// prefabs
		shopPage.newTagPrefab = new GameObject("NewTag");
		shopPage.comingSoonObj = new GameObject("ComingSoon");
		Add<UITextField>(shopPage.comingSoonObj, "ComingSoonText");
		// The boost panel prefab is kept inactive until its children exist. UIBoostObject is added
		// last, just before activation.
		GameObject boost = new GameObject("BoostObject");
		boost.SetActive(false);
		boost.AddComponent<UINineSlice>().height = 1.5f;
		Add<UITextField>(boost, "tfName");
		Add<UITextField>(boost, "tfDescription");
		Add<UITextField>(boost, "tfLevel");
		Add<UIButton>(boost, "UpgradeButton");
		Add<UITextField>(boost, "UpgradeButton/tfPrice");
		boost.AddComponent<UIBoostObject>();
		boost.SetActive(true);
		shopPage.boostObjectPrefab = boost;
		return shopPage;
	}

	public static UIInAppPage BuildInAppPage(GameObject page)
	{
		// Two store entries are configured: the blueberry character pack and a small coin pack.
		UIInAppPage inAppPage = page.AddComponent<UIInAppPage>();
		Child(page, "TopRightAnchor/CoinsElements/PlusButton");
		Add<UITextField>(page, "TopRightAnchor/CoinsElements/tfCoins");
		Add<UIScroller>(page, "InAppScrollerChars");
		Add<UIScroller>(page, "InAppScroller");
		UIToggleButton toggle = Add<UIToggleButton>(page, "InAppToggle");
		toggle.onChangeEvent.AddTarget(page, "Signal_OnChangeInAppSection");
		Add<UIButton>(page, "InAppToggle/InAppButton1");
		Add<UIButton>(page, "InAppToggle/InAppButton2");
		inAppPage.CharInAppButtonPrefab = InAppButtonPrefab("CharInAppButton");
		inAppPage.InAppButtonPrefab = InAppButtonPrefab("InAppButton");
		inAppPage.inApps = new UIInAppPage.InAppData[] { InApp("char_blueberry", UIInAppObject.InAppButtonType.Character, FruitType.Blueberry), InApp("coins_small", UIInAppObject.InAppButtonType.Small, FruitType.None) };
		return inAppPage;
	}

	static UIInAppPage.InAppData InApp(string id, UIInAppObject.InAppButtonType type, FruitType fruit)
	{
		UIInAppPage.InAppData data = new UIInAppPage.InAppData();
		data.id = id;
		data.buttonType = type;
		data.fruitType = fruit;
		return data;
	}

	/// <summary>
	/// Built the same way as the boost prefab: inactive while its children are added, with
	/// UIInAppObject added last.
	/// </summary>
	static GameObject InAppButtonPrefab(string name)
	{
		GameObject prefab = new GameObject(name);
		prefab.SetActive(false);
		prefab.AddComponent<UINineSlice>();
		Add<UIButton>(prefab, "BuyButton");
		Add<UITextField>(prefab, "BuyButton/tfCost");
		Child(prefab, "Check");
		Add<SpriteRenderer>(prefab, "Icon");
		Add<UITextField>(prefab, "Texts/tfDesc");
		prefab.AddComponent<UIInAppObject>();
		prefab.SetActive(true);
		return prefab;
	}

	public static GameObject Page(GameObject ui, string name)
	{
		// Every page is an inactive child of the UI carrying a UIPage.
		GameObject page = Child(ui, name);
		page.SetActive(false);
		page.AddComponent<UIPage>();
		return page;
	}

	static GameObject Tagged(string tag)
	{
		GameObject go = new GameObject(tag);
		go.tag = tag;
		return go;
	}

	// The children on the path, made when missing
	public static GameObject Child(GameObject parent, string path)
	{
		return TestScene.Child(parent.transform, path);
	}

	/// <summary>
	/// Adds T on the child at path, creating the children along the path if they are missing.
	/// </summary>
	static T Add<T>(GameObject parent, string path) where T : Component
	{
		return Child(parent, path).AddComponent<T>();
	}

	static ParticleSystem Fx(GameObject parent, string path)
	{
		GameObject go = Child(parent, path);
		// The renderer is added before the particle system on the same object.
		go.AddComponent<ParticleSystemRenderer>();
		return go.AddComponent<ParticleSystem>();
	}

	// A button whose release the scene sends to a handler
	static UIButton Button(GameObject parent, string path, GameObject target, string handler)
	{
		UIButton button = Add<UIButton>(parent, path);
		button.onReleaseEvent.AddTarget(target, handler);
		return button;
	}

	public static UIButton Find(string path)
	{
		// Paths are relative to the shop page.
		return shop.transform.FindChild(path).GetComponent<UIButton>();
	}

	public static string Text(string path)
	{
		return shop.transform.FindChild(path).GetComponent<UITextField>().text;
	}

	public static void OpenShop()
	{
		// Ten frames let the page and its item scenes settle.
		UI.GoToPage("ShopPage");
		Engine.Run(10);
	}

	// A touch that begins and ends at a point of the UI camera's plane (world units)
	public static void Tap(float x, float y)
	{
		// With the camera at the origin, x 2 maps to a point right of the screen centre. Began and
		// Ended follow on the same point with zero movement, then the touches are cleared and 30
		// frames let the scroller snap.
		Vector3 screen = UI.UICamera.WorldToScreenPoint(new Vector3(x, y, 0f));
		Engine.SetTouches(new Touch(0, new Vector2(screen.x, screen.y), Vector2.zero, TouchPhase.Began));
		Engine.Step();
		Engine.SetTouches(new Touch(0, new Vector2(screen.x, screen.y), Vector2.zero, TouchPhase.Ended));
		Engine.Step();
		Engine.SetTouches();
		Engine.Run(30);
	}

	public static string FrontPopup
	{
		// null when no popup is in front, otherwise the popup's name.
		get { return null == UI.FrontPopup ? null : UI.FrontPopup.name; }
	}

	public static string PopupText()
	{
		// Needs a popup in front that has a CakeText, as every popup built by Build does.
		return UI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>().text;
	}
}

// Each test starts a new install with the shop's scene.
public abstract class ShopTestBase : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test. The constructor therefore starts a fresh install
	/// before every test, and Dispose puts the shared settings back afterwards.
	/// </summary>
	protected ShopTestBase()
	{
		Scene.Start();
	}

	public void Dispose()
	{
		Scene.Clear();
	}
}

public class ShopTests : ShopTestBase
{
	[Fact]
	public void DressIsBrowsedBoughtAndSaved()
	{
		// 600 coins buy the 500-coin second dress and leave 100.
		Scene.Coins = 600;
		Scene.OpenShop();
		UIButton buy = Scene.Find("ShopElements/CenterAnchor/BuyButton");
		Assert.Equal("dress_strawberry_01", Scene.player.GetComponentInChildren<StrawberryShopItem>().id);
		// The first dress is already worn, so there is nothing to buy.
		Assert.False(buy.gameObject.activeSelf);

		Scene.Find("ShopElements/RightAnchor/RightButton").Release();
		Engine.Run(10);
		Assert.Equal("dress_strawberry_02", Scene.player.GetComponentInChildren<StrawberryShopItem>().id);
		Assert.True(buy.gameObject.activeSelf);
		Assert.Equal("500", Scene.Text("ShopElements/CenterAnchor/BuyButton/buttonText"));

		buy.Release();
		Engine.Run(10);
		Assert.Equal(100, Scene.Coins);
		Assert.Equal("100", Scene.Text("TopRightAnchor/CoinsElements/tfCoins"));
		Assert.True(Scene.Find("ShopElements/CenterAnchor/PlayButton").gameObject.activeSelf);
		Assert.Null(Scene.FrontPopup);

		// the app goes to the background, then starts again from its save
		Engine.ApplicationPause(true);
		// Only the engine is reset before the rebuild, not TestScene, so the saved coins and dress
		// state are read back.
		Engine.Reset();
		Scene.Build();
		Assert.Equal(100, Scene.Coins);
		Assert.True(StrawberryDataLoader.Instance.GetDressFromId("dress_strawberry_02").owned);
		Assert.True(StrawberryDataLoader.Instance.GetDressFromId("dress_strawberry_02").equipped);
		Assert.False(StrawberryDataLoader.Instance.GetDressFromId("dress_strawberry_01").equipped);
		Assert.Equal("dress_strawberry_02", Scene.player.GetComponentInChildren<StrawberryShopItem>().id);
	}

	[Fact]
	public void LockedCharacterNeedsItsUnlockPriceThenIsUnlockedWithItsPack()
	{
		// 999 is one coin short of the 1000 unlock price.
		Scene.Coins = 999;
		Scene.OpenShop();
		// blueberry, the second character, sits one snap step right of the shown one
		Scene.Tap(2f, 0f);
		StrawberryShopItemsManager items = StrawberryShopItemsManager.Instance;
		Assert.Equal(FruitType.Blueberry, items.GetSelectedCharacterFruit());
		Assert.Equal("dress_blueberry_01", Scene.player.GetComponentInChildren<StrawberryShopItem>().id);
		Assert.Equal("Blueberry", Scene.Text("TopCenterAnchor/tfItemName"));
		Assert.False(Scene.Find("ShopElements/CenterAnchor/PlayButton").gameObject.activeSelf);
		Assert.True(Scene.shop.BuyButtonsGroup.activeSelf);
		Assert.Equal("1000", Scene.Text("ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton/Text"));
		Assert.Equal("0.99", Scene.Text("ShopElements/CenterAnchor/BuyButtonsGroup/BuyInAppCharButton/Text"));
		UIButton buy = Scene.Find("ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton");

		buy.Release();
		// The shortfall opens GoToInAppPopup, and the coins are left untouched.
		Assert.Equal("GoToInAppPopup", Scene.FrontPopup);
		Assert.Equal("You need more coins.", Scene.PopupText());
		Assert.Equal(999, Scene.Coins);
		Assert.False(items.IsFruitUnlocked(FruitType.Blueberry));
		TestScene.Closes("GoToInAppPopup", buy.Release);

		// 1500 − 1000 leaves 500. The unlock also gives 10 blueberries, marks the char_blueberry
		// pack as owned and unlocks the blueberry puppy skin.
		Scene.Coins = 1500;
		buy.Release();
		Engine.Run(10);
		Assert.True(items.IsFruitUnlocked(FruitType.Blueberry));
		Assert.Equal(500, Scene.Coins);
		Assert.Equal(10, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Blueberry));
		Assert.True(StrawberryDataLoader.Instance.GetPack("char_blueberry").owned);
		Assert.False(StrawberryDataLoader.Instance.GetItemFromFruitype(FruitType.Blueberry, ItemType.PuppySkin).locked);
		Assert.True(Scene.Find("ShopElements/CenterAnchor/PlayButton").gameObject.activeSelf);
		Assert.False(Scene.shop.BuyButtonsGroup.activeSelf);
		TestScene.Closes("UnlockedPopup", UIRoot.Instance.ShowUnlockedItemsPopup);
	}

	// A character whose first dress is not in the config is unlocked all the same.
	[Fact]
	public void CharacterWithoutItsFirstDressIsStillUnlocked()
	{
		// The unlock is built straight from one XML element. Buying it costs its price (300 − 100
		// = 200) and gives firstAmount bananas (5), even though firstDress names no dress in the
		// config.
		UnlockFruit fruit = (UnlockFruit)ShopItemsFactory.Create(new DALTETEC.XML.XMLReader().read("<unlockfruit id=\"unlock_x\" fruitType=\"banana\" price=\"100\" firstAmount=\"5\" firstDress=\"dress_none\"/>").children[0]);
		int coins = 300;
		fruit.Buy(ref coins);
		fruit.CheckDressOwnership();
		Assert.True(fruit.unlocked);
		Assert.Equal(200, coins);
		Assert.Equal(5, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Banana));
	}

	/// <summary>
	/// Items that share materials, and materials that share a texture, set up for the shop one
	/// after the other and let go of in either order, leave them with their game look.
	/// </summary>
	[Fact]
	public void ItemsSharingMaterialsGiveThemBackTheirGameLook()
	{
		// The two materials share one texture, and both items render both materials, so every
		// set-up and release touches shared state.
		Color rimBody = new Color(0.9f, 0.6f, 0.3f, 1.0f);
		Color rimEyes = new Color(0.2f, 0.4f, 0.8f, 1.0f);
		Texture2D texture = new Texture2D(4, 4);
		texture.mipMapBias = 0.5f;
		Material body = new Material();
		body.mainTexture = texture;
		body.SetColor("_RimColor", rimBody);
		Material eyes = new Material();
		eyes.mainTexture = texture;
		eyes.SetColor("_RimColor", rimEyes);
		StrawberryShopItem[] items = new StrawberryShopItem[2];
		for (int i = 0; i < 2; i++)
		{
			items[i] = new GameObject("Dress").AddComponent<StrawberryShopItem>();
			Scene.Child(items[i].gameObject, "Body").AddComponent<MeshRenderer>().sharedMaterial = body;
			Scene.Child(items[i].gameObject, "Eyes").AddComponent<MeshRenderer>().sharedMaterial = eyes;
		}
		// Both release orders are tried. With last = 0, item 1 ends first and item 0 second; with
		// last = 1, the reverse.
		foreach (int last in new int[] { 0, 1 })
		{
			items[0].SetupForStartScene();
			items[1].SetupForStartScene();
			items[1 - last].EndStartScene();
			items[last].EndStartScene();
			Assert.Equal(rimBody, body.GetColor("_RimColor"));
			Assert.Equal(rimEyes, eyes.GetColor("_RimColor"));
			Assert.Equal(0.5f, texture.mipMapBias);
		}
	}
}

public class FruitBoxAndPuppyTests : ShopTestBase
{
	[Fact]
	public void PuppySkinAndFruitBoxesAreBoughtWithCoins()
	{
		// 500 coins pay for the 300-coin skin, leaving 200, and then two boxes at 100 each bring
		// the total to 0.
		Scene.Coins = 500;
		Scene.OpenShop();
		UIButton buy = Scene.Find("ShopElements/CenterAnchor/BuyButton");
		Scene.shop.buttonsInToggle[1].Release();
		Engine.Run(10);
		PuppySkin skin = (PuppySkin)StrawberryDataLoader.Instance.GetItemFromFruitype(FruitType.Strawberry, ItemType.PuppySkin);
		Assert.Equal("puppy_strawberry", Scene.player.puppy.GetComponentInChildren<StrawberryShopItem>().id);
		Assert.True(buy.gameObject.activeSelf);
		Assert.Equal("300", Scene.Text("ShopElements/CenterAnchor/BuyButton/buttonText"));

		buy.Release();
		Engine.Run(3);
		Assert.True(skin.owned);
		Assert.True(skin.equipped);
		Assert.Equal(200, Scene.Coins);
		// An owned skin hides its buy button.
		Assert.False(buy.gameObject.activeSelf);

		Scene.shop.buttonsInToggle[2].Release();
		Engine.Run(10);
		Assert.Equal("100", Scene.Text("ShopElements/CenterAnchor/BuyButton/buttonText"));
		// Boxes can be bought again, so the buy button stays active after a purchase.
		buy.Release();
		Engine.Run(3);
		buy.Release();
		Engine.Run(30);
		Assert.Equal(20, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry));
		Assert.Equal("20", Scene.Text("TopRightAnchor/FruitsElements/tfFruits"));
		Assert.Equal(0, Scene.Coins);
		Assert.True(buy.gameObject.activeSelf);
	}

	[Fact]
	public void LockedCharactersBoxCannotBeBought()
	{
		Scene.Coins = 500;
		Scene.OpenShop();
		// On the boxes tab, a tap moves to blueberry, a character that is still locked.
		Scene.shop.buttonsInToggle[2].Release();
		Engine.Run(10);
		Scene.Tap(2f, 0f);
		UIButton buy = Scene.Find("ShopElements/CenterAnchor/BuyButton");
		Assert.Equal(UIButton.StateType.DISABLED, buy.State);
		// Releasing the disabled button spends nothing and adds no fruit. The separate
		// DisabledBuyButton is what explains why.
		buy.Release();
		Engine.Run(3);
		Assert.Equal(500, Scene.Coins);
		Assert.Equal(0, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Blueberry));

		UIButton disabled = Scene.Find("ShopElements/CenterAnchor/DisabledBuyButton");
		disabled.Release();
		Assert.Equal("Unlock Blueberry first.", Scene.PopupText());
		TestScene.Closes("BadCakePopup", disabled.Release);
	}
}

public class BoostsTabTests : ShopTestBase
{
	[Fact]
	public void BoostIsUpgradedWithCoinsUntilItsLastLevel()
	{
		Scene.Coins = 1000;
		Scene.OpenShop();
		Scene.shop.buttonsInToggle[3].Release();
		Engine.Run(3);
		UIBoostObject[] panels = Scene.shop.GetComponentsInChildren<UIBoostObject>();
		// One panel for each boost.
		Assert.Equal(4, panels.Length);
		Transform panel = panels[0].transform;
		UIButton upgrade = panel.FindChild("UpgradeButton").GetComponent<UIButton>();
		StrawberryBoostsManager.BoostData boost = StrawberryBoostsManager.Instance.boosts[0];
		Assert.Equal("Double fruits", panel.FindChild("tfName").GetComponent<UITextField>().text);
		Assert.Equal("500", panel.FindChild("UpgradeButton/tfPrice").GetComponent<UITextField>().text);

		upgrade.Release();
		Assert.Equal(2, boost.GetLevel());
		Assert.Equal(500, Scene.Coins);
		// The saved value is one less than the level: level 2 is stored as 1.
		Assert.Equal(1, EncryptedPlayerPrefs.GetInt("boost_" + (int)StrawberryBonus.Type.DoubleFruits, 0));
		Assert.Equal("2", panel.FindChild("tfLevel").GetComponent<UITextField>().text);
		Assert.Equal("1000", panel.FindChild("UpgradeButton/tfPrice").GetComponent<UITextField>().text);
		Assert.Equal("500", Scene.Text("TopRightAnchor/CoinsElements/tfCoins"));

		// The next level costs 1000, but only 500 coins are left, so the store popup is shown and
		// nothing changes.
		upgrade.Release();
		Assert.Equal("GoToInAppPopup", Scene.FrontPopup);
		Assert.Equal(2, boost.GetLevel());
		Assert.Equal(500, Scene.Coins);
		Scene.UI.PopPopup();

		// 3000 covers the next two levels: 3000 − 1000 − 2000 = 0. At level 4 the upgrade button
		// hides.
		Scene.Coins = 3000;
		upgrade.Release();
		upgrade.Release();
		Assert.Equal(4, boost.GetLevel());
		Assert.Equal(0, Scene.Coins);
		Assert.False(upgrade.gameObject.activeSelf);

		// Another boost's upgrade offers the store, and OK opens it.
		panels[1].transform.FindChild("UpgradeButton").GetComponent<UIButton>().Release();
		Scene.UI.FrontPopup.transform.FindChild("PopupElements/OkButton").GetComponent<UIButton>().Release();
		Assert.Null(Scene.FrontPopup);
		Assert.Equal("InAppPage", Scene.UI.ActivePageName);
	}
}

public class InAppStoreTests : ShopTestBase
{
	static UIButton BuyButton(string scroller, string button)
	{
		// Finds the buy button of one entry under one of the store's scrollers.
		return Scene.inApp.transform.FindChild(scroller + "/" + button + "/BuyButton").GetComponent<UIButton>();
	}

	[Fact]
	public void PackIsGivenOnlyWhenTheStorePays()
	{
		Scene.UI.GoToPage("InAppPage");
		// 2.5 s of frames run before the buttons are read.
		Engine.RunSeconds(2.5f);
		UIButton character = BuyButton("InAppScrollerChars", "InAppButton1");
		Assert.Equal(UIButton.StateType.NORMAL, character.State);

		// The store does not pay yet. The purchase is still logged, but nothing is granted and no
		// store event is recorded.
		character.Release();
		Assert.Equal("char_blueberry", AndroidInAppPurchase.purchases[AndroidInAppPurchase.purchases.Count - 1]);
		Assert.Equal("BadCakePopup", Scene.FrontPopup);
		Assert.Equal("Purchase failed.", Scene.PopupText());
		Assert.False(StrawberryDataLoader.Instance.GetPack("char_blueberry").owned);
		Assert.False(StrawberryShopItemsManager.Instance.IsFruitUnlocked(FruitType.Blueberry));
		Scene.UI.PopPopup();
		List<string> appsFlyerEvents = StrawberryAppsFlyerManager.Instance.GetComponent<AppsFlyerImplementation>().events;
		Assert.Empty(appsFlyerEvents);

		// When the store pays, the pack is granted and one event carrying the test price is
		// recorded. The owned pack's button is then disabled.
		AndroidInAppPurchase.TestPays = true;
		character.Release();
		Assert.Equal("Purchase successful!", Scene.PopupText());
		Assert.Equal(new[] { "InAppPurchase 0.99" }, appsFlyerEvents);
		Assert.True(StrawberryDataLoader.Instance.GetPack("char_blueberry").owned);
		Assert.True(StrawberryShopItemsManager.Instance.IsFruitUnlocked(FruitType.Blueberry));
		Assert.Equal(UIButton.StateType.DISABLED, character.State);
		Scene.UI.PopPopup();

		// The second tab shows the coin packs, and buying the same pack twice brings the total to
		// 2000.
		Scene.inApp.transform.FindChild("InAppToggle/InAppButton2").GetComponent<UIButton>().Release();
		BuyButton("InAppScroller", "InAppButton2").Release();
		BuyButton("InAppScroller", "InAppButton2").Release();
		Assert.Equal(2000, Scene.Coins);
		Assert.Equal("2000", Scene.inApp.transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>().text);
		// saved: a restart reads it back
		Engine.Reset();
		Assert.Equal(2000, Scene.Coins);
	}

	[Fact]
	public void CharacterIsBoughtFromTheShopThroughTheStore()
	{
		Scene.OpenShop();
		// Two taps reach banana, a character with no coin price. Only the store button shows, and
		// the coin-and-store group stays hidden.
		Scene.Tap(2f, 0f);
		Scene.Tap(2f, 0f);
		Assert.Equal(FruitType.Banana, StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit());
		UIButton inApp = Scene.Find("ShopElements/CenterAnchor/BuyInAppCharButton");
		Assert.True(inApp.gameObject.activeSelf);
		Assert.False(Scene.shop.BuyButtonsGroup.activeSelf);
		Assert.Equal("0.99", Scene.Text("ShopElements/CenterAnchor/BuyInAppCharButton/Text"));

		inApp.Release();
		Assert.Equal("Purchase failed.", Scene.PopupText());
		Assert.False(StrawberryShopItemsManager.Instance.IsFruitUnlocked(FruitType.Banana));
		Scene.UI.PopPopup();

		AndroidInAppPurchase.TestPays = true;
		inApp.Release();
		Engine.Run(10);
		Assert.Equal("Purchase successful!", Scene.PopupText());
		Assert.True(StrawberryShopItemsManager.Instance.IsFruitUnlocked(FruitType.Banana));
		Assert.True(StrawberryDataLoader.Instance.GetPack("char_banana").owned);
		Assert.False(inApp.gameObject.activeSelf);
		Assert.True(Scene.Find("ShopElements/CenterAnchor/PlayButton").gameObject.activeSelf);
		// A store purchase spends no coins.
		Assert.Equal(0, Scene.Coins);
	}

	[Fact]
	public void PurchasesAreRestoredOnANewInstall()
	{
		AndroidInAppPurchase.TestPays = true;
		Scene.UI.GoToPage("InAppPage");
		Engine.RunSeconds(2.5f);
		// One paid purchase puts the pack on the store account.
		BuyButton("InAppScrollerChars", "InAppButton1").Release();

		// a new install: an empty save, the same store account
		TestScene.Reset();
		Scene.Build();
		Assert.True(StrawberryDataLoader.Instance.GetPack("char_blueberry").owned);
		Assert.True(StrawberryShopItemsManager.Instance.IsFruitUnlocked(FruitType.Blueberry));

		Scene.UI.GoToPage("OptionsPage");
		// A manual restore is counted once, keeps the pack owned, and records no store event and
		// shows no popup.
		Scene.UI.transform.FindChild("OptionsPage/PopupElements/RestoreButton").GetComponent<UIButton>().Release();
		Assert.Equal(1, InAppPurchase.restoreCount);
		Assert.True(StrawberryDataLoader.Instance.GetPack("char_blueberry").owned);
		Assert.Empty(StrawberryAppsFlyerManager.Instance.GetComponent<AppsFlyerImplementation>().events);
		Assert.Null(Scene.FrontPopup);
	}
}
