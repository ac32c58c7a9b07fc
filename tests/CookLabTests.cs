// Tests of the cookbook and the cook lab and of the old cupcake prototype.
using System.IO;
using System.Linq;
using TorroVex.Shop;
using UnityEngine;
using Xunit;

public class CookLabTests
{
	static readonly Color White = Color.white;
	static readonly Color Red = new Color(1f, 0f, 0f, 1f);
	static readonly Color Blue = new Color(0f, 0f, 1f, 1f);

	Texture plainTex = new Texture2D(2, 2);
	Texture stripedTex = new Texture2D(2, 2);
	GameObject lab;
	UICake cake;

	// ---- building the scene ----

	internal static GameObject Obj(string name, Transform parent, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	// A GameObject at the end of a path of children, made as needed.
	internal static GameObject Path(Transform root, string path, float x, float y)
	{
		string[] names = path.Split('/');
		Transform t = root;
		for (int i = 0; i < names.Length; i++)
		{
			Transform child = t.FindChild(names[i]);
			t = child != null ? child : Obj(names[i], t, 0f, 0f).transform;
		}
		t.localPosition = new Vector3(x, y, 0f);
		return t.gameObject;
	}

	internal static UIButton Button(Transform root, string path, float x, float y)
	{
		GameObject go = Path(root, path, x, y);
		go.AddComponent<BoxCollider2D>();
		return go.AddComponent<UIButton>();
	}

	// The UI manager with its orthographic camera (10 units high, seen from z -10).
	internal static GameObject UI()
	{
		GameObject ui = new GameObject("UI");
		ui.SetActive(false);
		ui.AddComponent<UIManager>().uiLayers = -1;
		Camera cam = Obj("UICamera", ui.transform, 0f, 0f).AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 5f;
		cam.transform.localPosition = new Vector3(0f, 0f, -10f);
		return ui;
	}

	// ---- input through the UI camera ----

	internal static Vector2 OnScreen(Vector3 world)
	{
		return UIManager.Instance.UICamera.WorldToScreenPoint(world);
	}

	internal static void Touch(int finger, Vector3 world, TouchPhase phase)
	{
		Engine.SetTouches(new Touch(finger, OnScreen(world), Vector2.zero, phase));
		Engine.Step();
	}

	internal static void Tap(Vector3 world)
	{
		Touch(0, world, TouchPhase.Began);
		Touch(0, world, TouchPhase.Ended);
		Engine.SetTouches();
	}

	internal static void Drag(Vector3 from, Vector3 to)
	{
		Touch(0, from, TouchPhase.Began);
		Touch(0, to, TouchPhase.Moved);
		Touch(0, to, TouchPhase.Ended);
		Engine.SetTouches();
	}

	void TapButton(string path)
	{
		Tap(lab.transform.FindChild(path).position);
	}

	// A cake prefab: a Cake part with a Frosting part overlapping its top and drawn above it, and a
	// tray of candles beside it.
	UICake CakePrefab(string id, Transform prefabs, UIDecorationPool tray)
	{
		GameObject go = Obj(id, prefabs, 0f, 0f);
		UICakePart body = Part(go.transform, "Cake", UICakePart.Type.Cake, 0f, 0f, 1f, 1, new Color[] { White, Blue });
		body.GetComponent<PolygonCollider2D>().points = new Vector2[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
		UICakePart frosting = Part(go.transform, "Frosting", UICakePart.Type.Frosting, 0f, 1f, 1f, 2, new Color[] { White, Red, Blue });
		frosting.gameObject.AddComponent<UICakeTextures>().textures = new Texture[] { plainTex, stripedTex };
		UICake c = go.AddComponent<UICake>();
		c.decorations = new UIDecorationPool[] { tray };
		c.decorationsPlaceholder = new Transform[] { Obj("TrayPlace", go.transform, 2.5f, -1.5f).transform };
		c.decorationsColor = new Color[] { Red };
		return c;
	}

	static UICakePart Part(Transform cakeRoot, string name, UICakePart.Type type, float x, float y, float size, int order, Color[] colors)
	{
		GameObject go = Obj(name, cakeRoot, x, y);
		go.AddComponent<SpriteRenderer>().sortingOrder = order;
		UICakePart part = go.AddComponent<UICakePart>();
		part.type = type;
		go.AddComponent<UICakeColors>().colors = colors;
		return part;
	}

	UIDecorationPool TrayPrefab(Transform prefabs)
	{
		GameObject candle = Obj("Candle", prefabs, 0f, 0f);
		candle.AddComponent<SpriteRenderer>().sortingOrder = 5;
		Obj("flame", candle.transform, 0f, 0.3f).AddComponent<SpriteRenderer>();
		candle.AddComponent<UICandle>();
		GameObject tray = Obj("CandlesTray", prefabs, 0f, 0f);
		tray.AddComponent<BoxCollider2D>();
		UIDecorationPool pool = tray.AddComponent<UIDecorationPool>();
		pool.decoration = candle.GetComponent<UIDecoration>();
		return pool;
	}

	// The cook lab page with the children it looks up: the button strip at y -3, Sell at (2, -1.8),
	// Back at the top left, the cake placed at (0, 1).
	static GameObject LabPage(Transform ui)
	{
		GameObject page = Obj("CookLabPage", ui, 0f, 0f);
		page.SetActive(false);
		Transform t = page.transform;
		Path(t, "CakePlaceholder", 0f, 1f);
		Path(t, "Flash", 0f, 0f).AddComponent<SpriteRenderer>();
		Path(t, "CenterLayoutAnchor/Coins", 0f, -1f).AddComponent<Animation>();
		Path(t, "CenterLayoutAnchor/Coins/CoinsText", 0f, 0f).AddComponent<UITextField>();
		Path(t, "CenterLayoutAnchor/Coins/money_big", 0f, 0f);
		Path(t, "TopRightAnchor/CoinsElements/tfCoins", 0f, 0f).AddComponent<UITextField>();
		Path(t, "TopRightAnchor/CoinsElements/PlusButton", 0f, 0f);
		Path(t, "TopRightAnchor/CoinsElements/money", 0f, 0f).AddComponent<SpriteRenderer>();
		t.FindChild("TopRightAnchor").localPosition = new Vector3(2f, 4f, 0f);
		Path(t, "CenterAnchor/Rays", 0f, 0f).AddComponent<SpriteRenderer>();
		Path(t, "CenterAnchor/Glow", 0f, 0f).AddComponent<SpriteRenderer>();
		Path(t, "DownAnchor/AnimatedAnchor", 0f, 0f);
		t.FindChild("DownAnchor").localPosition = new Vector3(0f, -3f, 0f);
		// The buttons bound to the page's handlers as the scene binds them.
		Button(t, "DownAnchor/AnimatedAnchor/OkButton", -2.2f, 0f).onReleaseEvent.AddTarget(page, "Signal_OkRelease");
		Button(t, "DownAnchor/AnimatedAnchor/RestartButton", -1.1f, 0f).onReleaseEvent.AddTarget(page, "Signal_OnRestartRelease");
		Button(t, "DownAnchor/AnimatedAnchor/UnDoButton", 0f, 0f).onReleaseEvent.AddTarget(page, "Signal_OnUnDoRelease");
		Button(t, "DownAnchor/AnimatedAnchor/PhotoButton", 1.1f, 0f).onReleaseEvent.AddTarget(page, "Signal_PhotoButtonRelease");
		Button(t, "TopLeftAnchor/BackButton", 0f, 0f).onReleaseEvent.AddTarget(page, "Signal_OnBackButtonRelease");
		t.FindChild("TopLeftAnchor").localPosition = new Vector3(-2f, 4f, 0f);
		UIButton sell = Button(t, "btSell", 2.2f, -1.8f);
		sell.onReleaseEvent.AddTarget(page, "Signal_OnSellRelease");
		Path(t, "btSell/tfSell", 0f, 0f).AddComponent<UITextField>();

		UICookLabPage lab = page.AddComponent<UICookLabPage>();
		lab.plantRight = Path(t, "plantRight", 0f, 0f);
		lab.plantRightMirrored = Path(t, "plantRightMirrored", 0f, 0f);
		lab.title_photo = Path(t, "title_photo", 0f, 0f);
		lab.logo_photo = Path(t, "logo_photo", 0f, 0f);
		lab.animatedAnchor = t.FindChild("DownAnchor/AnimatedAnchor");
		lab.btSell = sell;
		lab.tfCakeText1 = Path(t, "tfCakeText1", 0f, 0f).AddComponent<UITextField>();
		lab.tfCakeText2 = Path(t, "tfCakeText2", 0f, 0f).AddComponent<UITextField>();
		page.AddComponent<UIPage>();
		return page;
	}

	// The game's objects, the UI with the start, cookbook (two recipe slots) and cook lab pages and
	// the two popups they push; the wallet holds 7 strawberries and 100 coins; the cookbook of
	// cupcakes is shown.
	public CookLabTests()
	{
		TestScene.Reset();
		EncryptedPlayerPrefs.SetInt("cooklabTutorialActive", 1);
		EncryptedPlayerPrefs.SetInt("ingameTutorialActive", 1);
		EncryptedPlayerPrefs.SetInt("firstTimeTutorial", 1);
		TestScene.Managers();
		StrawberryPersistentData.Instance.SetTotalCoins(100);
		StrawberryPersistentData.Instance.SetFruitQuantity(FruitType.Strawberry, 7);

		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		UIDecorationPool tray = TrayPrefab(prefabs.transform);

		GameObject game = new GameObject("Game");
		game.SetActive(false);
		game.AddComponent<StrawberryGame>();
		game.AddComponent<StrawberryTutorialManager>().handPrefab = Obj("Hand", prefabs.transform, 0f, 0f);
		game.AddComponent<UIDecorationsManager>();
		game.AddComponent<StrawberryOmniataManager>();
		game.AddComponent<StrawberryRecipesManager>().cakes = new UICake[] { CakePrefab("cupcake_01", prefabs.transform, tray), CakePrefab("cupcake_02", prefabs.transform, tray) };

		GameObject ui = UI();
		Obj("StartPage", ui.transform, 0f, 0f).AddComponent<UIPage>();
		GameObject book = Obj("CookBookPage", ui.transform, 0f, 0f);
		book.SetActive(false);
		book.AddComponent<UIPage>();
		book.AddComponent<UICookBook>().recipes = new UICookBookRecipe[]
		{
			Button(book.transform, "Recipe1", -1.5f, 0f).gameObject.AddComponent<UICookBookRecipe>(),
			Button(book.transform, "Recipe2", 1.5f, 0f).gameObject.AddComponent<UICookBookRecipe>()
		};
		lab = LabPage(ui.transform);

		GameObject warning = Obj("WarningPopup", ui.transform, 0f, 0f);
		warning.SetActive(false);
		warning.AddComponent<UIPopup>();
		Button(warning.transform, "PopupElements/OkButton", -1f, 0f);
		Button(warning.transform, "PopupElements/CancelButton", 1f, 0f);
		Button(warning.transform, "BlockButton", 0f, 3f);
		GameObject goToShop = Obj("GoToShopPopup", ui.transform, 0f, 0f);
		goToShop.SetActive(false);
		Button(goToShop.transform, "PopupElements/OkButton", -1f, 0f);
		Button(goToShop.transform, "PopupElements/CloseButton", 1f, 0f);
		Path(goToShop.transform, "PopupElements/CakeTexts/CakeText", 0f, 1f).AddComponent<UITextField>();
		goToShop.AddComponent<UIGoToShopPopup>();
		GameObject root = Obj("UIRoot", ui.transform, 0f, 0f);
		root.SetActive(false);
		root.AddComponent<UIRoot>();
		root.AddComponent<StrawberryInterfaceSounds>();

		game.SetActive(true);
		ui.SetActive(true);
		root.SetActive(true);
		Engine.ThrowExceptions = true;
		Engine.Step();
		UIManager.Instance.GoToPage("CookBookPage");
		Engine.Step();
	}

	// Where the cookbook shows a recipe (its slots are filled in the loader's recipe order).
	static Vector3 Slot(string id)
	{
		foreach (UICookBookRecipe slot in UIManager.Instance.ActivePage.GetComponentsInChildren<UICookBookRecipe>())
		{
			if (slot.cake.name == id)
				return slot.transform.position;
		}
		return Vector3.zero;
	}

	// Cupcake 1 chosen in the cookbook: the cook lab opens on it.
	void OpenLab()
	{
		Tap(Slot("cupcake_01"));
		cake = StrawberryRecipesManager.Instance.GetCurrentRecipe();
	}

	SpriteRenderer PartRenderer(string name)
	{
		return cake.transform.FindChild(name).GetComponent<SpriteRenderer>();
	}

	Vector3 TrayPosition()
	{
		return cake.GetComponentInChildren<UIDecorationPool>().transform.position;
	}

	int CandlesOnCake()
	{
		return cake.GetComponentsInChildren<UIDecoration>().Length;
	}

	static UICookLabPage Page()
	{
		return UIManager.Instance.ActivePage.GetComponent<UICookLabPage>();
	}

	[Fact]
	public void ChosenRecipeTakesItsFruitsAndOpensTheLab()
	{
		// Cupcake 2 needs 5 blueberries and the wallet has none: the fruit shop is offered, nothing is taken.
		Tap(Slot("cupcake_02"));
		Assert.Equal("GoToShopPopup", UIManager.Instance.FrontPopup.name);
		Assert.Equal("CookBookPage", UIManager.Instance.ActivePageName);
		Tap(UIManager.Instance.FrontPopup.transform.FindChild("PopupElements/CloseButton").position);
		Assert.Null(UIManager.Instance.FrontPopup);
		Assert.Equal(7, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry));

		// Cupcake 1 takes 5 of the 7 strawberries and the lab shows it with the wallet's coins.
		OpenLab();
		Assert.Equal("CookLabPage", UIManager.Instance.ActivePageName);
		Assert.Equal("cupcake_01", cake.name);
		Assert.Equal(2, StrawberryPersistentData.Instance.GetFruitQuantity(FruitType.Strawberry));
		Assert.Same(lab.transform.FindChild("CakePlaceholder"), cake.transform.parent);
		Assert.Equal("100", lab.transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>().text);
		Assert.True(cake.IsAlreadyShown());
		Assert.True(EncryptedPlayerPrefs.GetBool("cupcake_01_shown"));
	}

	[Fact]
	public void TapsRecolourDecorationsPlaceAndUndoAndResetRestore()
	{
		OpenLab();
		Vector3 overlap = cake.transform.TransformPoint(new Vector3(0f, 0.7f, 0f));
		Vector3 onCake = cake.transform.TransformPoint(new Vector3(0f, -0.5f, 0f));

		// A tap where the frosting overlaps the cake changes the frosting only (drawn on top): next colour and texture.
		Tap(overlap);
		Assert.Equal(Red, PartRenderer("Frosting").color);
		Assert.Same(stripedTex, PartRenderer("Frosting").material.GetTexture("_Tex"));
		Assert.Equal(White, PartRenderer("Cake").color);

		// A candle dragged from the tray onto the cake stays there, tinted; one dropped beside it goes back.
		Drag(TrayPosition(), onCake);
		Assert.Equal(1, CandlesOnCake());
		UIDecoration candle = cake.GetComponentInChildren<UIDecoration>();
		Assert.Equal(onCake.x, candle.transform.position.x, 3);
		Assert.Equal(Red, candle.GetComponent<SpriteRenderer>().color);
		Drag(TrayPosition(), new Vector3(-2.5f, -1f, 0f));
		Assert.Equal(1, CandlesOnCake());
		Assert.False(cake.IsADecorationTaken());

		// Undo takes the candle off, then puts the frosting back; with nothing left it does nothing.
		TapButton("DownAnchor/AnimatedAnchor/UnDoButton");
		Assert.Equal(0, CandlesOnCake());
		Assert.Equal(Red, PartRenderer("Frosting").color);
		TapButton("DownAnchor/AnimatedAnchor/UnDoButton");
		Assert.Equal(White, PartRenderer("Frosting").color);
		Assert.Same(plainTex, PartRenderer("Frosting").material.GetTexture("_Tex"));
		TapButton("DownAnchor/AnimatedAnchor/UnDoButton");
		Assert.Equal(White, PartRenderer("Frosting").color);

		// Reset asks first; while it asks, taps do not reach the cake; confirmed, the cake is as new.
		Tap(overlap);
		Tap(overlap);
		Drag(TrayPosition(), onCake);
		TapButton("DownAnchor/AnimatedAnchor/RestartButton");
		Assert.Equal("WarningPopup", UIManager.Instance.FrontPopup.name);
		Tap(overlap + new Vector3(0f, 0.3f, 0f));
		Assert.Equal(Blue, PartRenderer("Frosting").color);
		Tap(UIManager.Instance.FrontPopup.transform.FindChild("PopupElements/OkButton").position);
		Assert.Null(UIManager.Instance.FrontPopup);
		Assert.Equal(White, PartRenderer("Frosting").color);
		Assert.Equal(0, CandlesOnCake());
		Assert.False(cake.CanUndoAction());
		Tap(overlap);
		Assert.Equal(Red, PartRenderer("Frosting").color);
	}

	[Fact]
	public void OkPaysThePrizeOnceThenPhotoSavedAndSell()
	{
		OpenLab();
		Drag(TrayPosition(), cake.transform.TransformPoint(new Vector3(0f, -0.5f, 0f)));

		// OK is refused while a finger holds a decoration.
		Touch(0, TrayPosition(), TouchPhase.Began);
		Vector3 ok = lab.transform.FindChild("DownAnchor/AnimatedAnchor/OkButton").position;
		Engine.SetTouches(new Touch(0, OnScreen(TrayPosition()), Vector2.zero, TouchPhase.Stationary), new Touch(1, OnScreen(ok), Vector2.zero, TouchPhase.Began));
		Engine.Step();
		Engine.SetTouches(new Touch(0, OnScreen(TrayPosition()), Vector2.zero, TouchPhase.Stationary), new Touch(1, OnScreen(ok), Vector2.zero, TouchPhase.Ended));
		Engine.Step();
		Assert.Equal(100, StrawberryPersistentData.Instance.GetTotalCoins());
		Touch(0, new Vector3(-2.5f, -1f, 0f), TouchPhase.Ended);
		Engine.SetTouches();

		// OK pays the recipe's prize (50) at once and lights the candle; the strip then gives way to Photo and Sell.
		TapButton("DownAnchor/AnimatedAnchor/OkButton");
		Assert.Equal(150, StrawberryPersistentData.Instance.GetTotalCoins());
		Assert.True(cake.GetComponentInChildren<UIDecoration>().transform.FindChild("flame").gameObject.activeSelf);
		Engine.RunSeconds(0.6f);
		Assert.False(lab.transform.FindChild("DownAnchor/AnimatedAnchor/OkButton").gameObject.activeSelf);
		Assert.True(lab.transform.FindChild("btSell").gameObject.activeSelf);
		Assert.True(lab.transform.FindChild("DownAnchor/AnimatedAnchor/PhotoButton").gameObject.activeSelf);

		// A confirmed cake takes no more colour.
		Tap(cake.transform.TransformPoint(new Vector3(0f, 0.7f, 0f)));
		Assert.Equal(White, PartRenderer("Frosting").color);

		// The photo, taken before the sale, is written as a PNG into the gallery (the Android side stands in under persistentDataPath/Pictures).
		TapButton("DownAnchor/AnimatedAnchor/PhotoButton");
		Engine.Run(3);
		string[] photos = Directory.GetFiles(System.IO.Path.Combine(Application.persistentDataPath, "Pictures"), "*.png", SearchOption.AllDirectories);
		Assert.Single(photos);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(photos[0]).Take(4).ToArray());

		// Sell, still there, shows the saved total and the Back button, and pays nothing more.
		TapButton("btSell");
		Engine.RunSeconds(1.5f);
		Assert.True(lab.transform.FindChild("TopLeftAnchor/BackButton").gameObject.activeInHierarchy);
		Assert.False(lab.transform.FindChild("btSell").gameObject.activeSelf);
		Assert.Equal("150", lab.transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>().text);
		Assert.Equal(150, StrawberryPersistentData.Instance.GetTotalCoins());

		// Back reports the session and returns to the cookbook.
		TapButton("TopLeftAnchor/BackButton");
		Assert.Equal("CookBookPage", UIManager.Instance.ActivePageName);
		Assert.Equal(150, StrawberryPersistentData.Instance.GetTotalCoins());
		RecipeTracking tracking = (RecipeTracking)StrawberryOmniataManager.Instance.events.Last(e => e.name == "Recipe").values[0];
		Assert.Equal(1, tracking.NumDecorations);
		Assert.True(tracking.PhotoTaken);
	}
}

public class OldCupcakeTests
{
	static readonly Color White = Color.white;
	static readonly Color Red = new Color(1f, 0f, 0f, 1f);
	static readonly Color Blue = new Color(0f, 0f, 1f, 1f);
	static readonly Color Green = new Color(0f, 1f, 0f, 1f);

	Material material;
	GameObject piece;

	// The cupcake (a 4 x 4 drop area with its fruit, icing and paper one above the other) and a
	// movable piece at (2.5, 3), beside it.
	public OldCupcakeTests()
	{
		TestScene.Reset();
		GameObject ui = CookLabTests.UI();
		ui.SetActive(true);
		new GameObject("Time").AddComponent<TimeManager>();
		new GameObject("Movables").AddComponent<UIMovableManager>();

		GameObject cup = new GameObject("Cupcake");
		cup.SetActive(false);
		cup.AddComponent<SpriteRenderer>();
		cup.AddComponent<PolygonCollider2D>().points = new Vector2[] { new Vector2(-2f, -2f), new Vector2(2f, -2f), new Vector2(2f, 2f), new Vector2(-2f, 2f) };
		CookLabTests.Obj("CupFruit", cup.transform, 0f, 1f).AddComponent<BoxCollider2D>();
		CookLabTests.Obj("CupIcing", cup.transform, 0f, 0f).AddComponent<BoxCollider2D>();
		CookLabTests.Obj("CupPaper", cup.transform, 0f, -1f).AddComponent<BoxCollider2D>();
		UICakeOLD old = cup.AddComponent<UICakeOLD>();
		old.frostingColors = new Color[] { White, Red, Blue };
		old.paperColors = new Color[] { White, Green };
		cup.SetActive(true);
		material = cup.GetComponent<SpriteRenderer>().material;

		piece = new GameObject("Piece");
		piece.transform.position = new Vector3(2.5f, 3f, 0f);
		piece.AddComponent<UIMovableObject>();
		Engine.ThrowExceptions = true;
		Engine.Step();
	}

	[Fact]
	public void TapsCycleIcingAndPaperColoursButADragDoesNot()
	{
		Assert.Equal(White, material.GetColor("_Color0"));
		CookLabTests.Tap(new Vector3(0f, 0f, 0f));
		Assert.Equal(Red, material.GetColor("_Color0"));
		CookLabTests.Tap(new Vector3(0f, 0f, 0f));
		CookLabTests.Tap(new Vector3(0f, 0f, 0f));
		Assert.Equal(White, material.GetColor("_Color0"));
		CookLabTests.Tap(new Vector3(0f, -1f, 0f));
		Assert.Equal(Green, material.GetColor("_Color1"));
		Assert.Equal(White, material.GetColor("_Color0"));

		// A finger that moves, or a tap on the fruit, changes nothing.
		CookLabTests.Drag(new Vector3(0f, 0f, 0f), new Vector3(0.05f, 0f, 0f));
		CookLabTests.Tap(new Vector3(0f, 1f, 0f));
		Assert.Equal(White, material.GetColor("_Color0"));
		Assert.Equal(Green, material.GetColor("_Color1"));
	}

	[Fact]
	public void PieceDroppedOnTheCupcakeStaysElsewhereSlidesBack()
	{
		CookLabTests.Drag(new Vector3(2.3f, 3.2f, 0f), new Vector3(0.8f, 0.7f, 0f));
		Engine.RunSeconds(0.5f);
		Near(new Vector2(1f, 0.5f), piece.transform.position);

		CookLabTests.Drag(new Vector3(1f, 0.5f, 0f), new Vector3(-2.6f, -3f, 0f));
		Engine.RunSeconds(0.5f);
		Near(new Vector2(2.5f, 3f), piece.transform.position);
	}

	// Two fingers take a piece each, drag them off the cupcake and are lifted in the same frame.
	[Fact]
	public void TwoPiecesLetGoInTheSameFrameBothSlideBack()
	{
		GameObject other = new GameObject("Piece2");
		other.transform.position = new Vector3(-2.5f, 3f, 0f);
		other.AddComponent<UIMovableObject>();
		Engine.Step();
		Frame(At(0, 2.5f, 3f, TouchPhase.Began));
		Frame(At(0, 2.5f, 4f, TouchPhase.Moved), At(1, -2.5f, 3f, TouchPhase.Began));
		Frame(At(0, 2.5f, 4f, TouchPhase.Moved), At(1, -2.5f, 4f, TouchPhase.Moved));
		Frame(At(0, 2.5f, 4f, TouchPhase.Ended), At(1, -2.5f, 4f, TouchPhase.Ended));
		Frame();
		Engine.RunSeconds(0.5f);
		Near(new Vector2(2.5f, 3f), piece.transform.position);
		Near(new Vector2(-2.5f, 3f), other.transform.position);
	}

	static Touch At(int finger, float x, float y, TouchPhase phase)
	{
		return new Touch(finger, CookLabTests.OnScreen(new Vector3(x, y, 0f)), Vector2.zero, phase);
	}

	static void Frame(params Touch[] touches)
	{
		Engine.SetTouches(touches);
		Engine.Step();
	}

	static void Near(Vector2 expected, Vector3 actual)
	{
		Assert.True((expected - (Vector2)actual).magnitude < 0.001f, "expected " + expected + ", was " + actual);
	}
}
