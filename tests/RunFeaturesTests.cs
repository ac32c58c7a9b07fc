// Tests of the run's features: the boosts, the puppy, the pause popup, the in-game tutorial, the track's environments, butterflies and timed bonuses, the taken effect and the camera.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using TorroVex;

/// <summary>
/// What the feature tests share: the run's scene with one block layout and the boosts, frames run
/// until a condition holds, and small scene objects.
/// </summary>
static class RunFeatures
{
	public static void Scene(bool ingameTutorial, string layout)
	{
		TestScene.Reset();
		Engine.ThrowExceptions = true;
		RunScene.Build(ingameTutorial);
		RunScene.Layout(layout);
	}

	// The first frame (Awake/Start of the scene), then a run started from the in-game page.
	public static void Start()
	{
		Engine.Step();
		RunScene.Start();
	}

	public static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = Mathf.CeilToInt(seconds * 60.0f); i > 0 && !done(); i--)
			Engine.Step();
		return done();
	}

	public static GameObject Child(Transform parent, string path, Vector3 localPosition)
	{
		GameObject go = TestScene.Child(parent, path);
		go.transform.localPosition = localPosition;
		return go;
	}

	// A popup of the UI (inactive, found by name) with the text field the game's text popups fill.
	public static GameObject Popup(string popupName)
	{
		GameObject go = Child(RunScene.UI.transform, popupName, Vector3.zero);
		go.SetActive(false);
		go.AddComponent<UIPopup>();
		Child(go.transform, "PopupElements/CakeTexts/CakeText", Vector3.zero).AddComponent<UITextField>();
		return go;
	}

	public static StrawberryBlock NextBlock(StrawberryBlock block)
	{
		return (StrawberryBlock)block.nextBlocksInBranch[0];
	}

	public static StrawberryBlock ActiveBlock()
	{
		return (StrawberryBlock)RunScene.Player.GetActiveBlock();
	}

	public static float PlayerZ()
	{
		return RunScene.Player.transform.position.z;
	}
}

public class BoostTests
{
	static Material trailMaterial;

	/// <summary>
	/// A layer per boost ("BonusButterfly", "BonusRainbow", "BonusWateringCan": the boost in the
	/// middle lane at z 10) that a test shows on the block ahead, an "AirBonuses" layer of fruits
	/// 3 units up, and the pools and the player's watering-can trail that the boosts use.
	/// </summary>
	public static void Scene()
	{
		RunFeatures.Scene(false, "Empty");
		AddBoost(StrawberryBonus.Type.Butterfly, StrawberryObjects.BonusButterfly);
		AddBoost(StrawberryBonus.Type.Rainbow, StrawberryObjects.BonusFruit);
		AddBoost(StrawberryBonus.Type.WateringCan, StrawberryObjects.BonusWateringCan);
		Transform air = RunScene.AddLayer("AirBonuses");
		for (int i = 0; i < 4; i++)
			RunScene.AddBonus(air, StrawberryBonus.Type.Fruit, StrawberryObjects.BonusFruit, new Vector3(0, 3, 4 + 4 * i));

		// The butterfly the player rides: Start, Loop, and End once the player jumps off.
		StrawberryPoolObject big = RunScene.PoolPrefab(StrawberryObjects.BigButterfly);
		RuntimeAnimatorController c = new RuntimeAnimatorController();
		c.AddState("Start", 1.0f);
		c.AddState("Loop", 1.0f);
		c.AddState("End", 0.5f);
		c.AddExitTransition("Start", "Loop", 0.9f, 0.1f);
		c.AddTransition("Loop", "End", "PlayerJumpsOffTrigger", 0.1f);
		big.gameObject.AddComponent<Animator>().runtimeAnimatorController = c;
		RunFeatures.Child(big.transform, "Body", Vector3.zero).AddComponent<MeshRenderer>();
		big.gameObject.AddComponent<StrawberryBigButterfly>();
		RunScene.AddPoolObject(big);

		StrawberryPoolObject bridge = RunScene.PoolPrefab(StrawberryObjects.RainbowBridge);
		bridge.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		bridge.gameObject.AddComponent<StrawberryRainbowBridge>().fxSparkles = RunFeatures.Child(bridge.transform, "Sparkles", Vector3.zero).AddComponent<ParticleSystem>();
		RunScene.AddPoolObject(bridge);

		// The spring flower holds the player at its head while its clip plays; three coins pop
		// up ahead, in the path of the jump that follows.
		StrawberryPoolObject flower = RunScene.PoolPrefab(StrawberryObjects.SpringFlower);
		AnimationClip clip = new AnimationClip();
		clip.name = "spring";
		clip.length = 0.5f;
		flower.gameObject.AddComponent<Animation>().clip = clip;
		StrawberrySpringFlower spring = flower.gameObject.AddComponent<StrawberrySpringFlower>();
		spring.head = RunFeatures.Child(flower.transform, "Head", Vector3.zero).transform;
		spring.fx = RunFeatures.Child(flower.transform, "Fx", Vector3.zero).AddComponent<ParticleSystem>();
		GameObject coins = RunFeatures.Child(flower.transform, "Coins", Vector3.zero);
		coins.AddComponent<Rigidbody>().isKinematic = true;
		spring.placeholdersRoot = coins.GetComponent<Rigidbody>();
		for (int i = 0; i < 3; i++)
			RunFeatures.Child(coins.transform, "Coin" + i, new Vector3(0, 2.5f, 2 + 2 * i)).AddComponent<SpringFlowerCoin>().timeOffset = 0.1f * i;
		RunScene.AddPoolObject(flower);

		GameObject player = RunScene.Player.gameObject;
		player.SetActive(false);
		StrawberryWateringCanTrail trail = player.AddComponent<StrawberryWateringCanTrail>();
		trailMaterial = new Material();
		trail.trailMaterial = trailMaterial;
		GameObject pop = new GameObject("PopFlower");
		pop.SetActive(false);
		trail.flowers = new WateringCanPopObject[] { pop.AddComponent<WateringCanPopObject>() };
		player.SetActive(true);
	}

	static void AddBoost(StrawberryBonus.Type type, StrawberryObjects visual)
	{
		if (visual != StrawberryObjects.BonusFruit)
		{
			StrawberryPoolObject prefab = RunScene.PoolPrefab(visual);
			prefab.gameObject.AddComponent<StrawberryBonusGfx>();
			RunScene.AddPoolObject(prefab);
		}
		RunScene.AddBonus(RunScene.AddLayer("Bonus" + type), type, visual, new Vector3(0, 0.5f, 10));
	}

	// The boost's layer shown on the block after the player's, then run until the player takes it.
	public static void TakeBoost(StrawberryBonus.Type type)
	{
		StrawberryBlock block = RunFeatures.NextBlock(RunFeatures.ActiveBlock());
		block.ShowLayer(Array.IndexOf(block.data.layers, "Bonus" + type));
		StrawberryBonus bonus = Array.Find(block.GetBonuses(), delegate(StrawberryBonus b) { return b.type == type; });
		Assert.True(RunFeatures.RunUntil(delegate { return !bonus.gameObject.activeSelf; }, 5.0f));
	}

	static TrailRenderer Trail()
	{
		return RunScene.Player.GetComponentInChildren<TrailRenderer>();
	}

	[Fact]
	public void ButterflyCarriesThePlayerOverTheAirBonuses()
	{
		Scene();
		RunFeatures.Start();
		TakeBoost(StrawberryBonus.Type.Butterfly);

		GameObject butterfly = RunScene.Player.GetBigButterfly();
		Assert.True(RunScene.Character.IsOnButterfly());
		Assert.True(butterfly.activeInHierarchy);
		// The blocks ahead show their air fruits once the ride is under way.
		int airBlocks = 0;
		for (StrawberryBlock b = RunFeatures.ActiveBlock(); b != null; b = RunFeatures.NextBlock(b))
			airBlocks += b.HasAirBonuses() ? 1 : 0;
		Assert.True(airBlocks > 0);

		// The butterfly's clip lets the player jump on; the ride takes the air fruits.
		butterfly.SendMessage("PlayerJumpsOnButterflyEvent");
		Assert.True(RunFeatures.RunUntil(delegate { return !RunScene.Character.IsOnButterfly(); }, 20.0f));
		Assert.True(RunScene.Player.GetFruits() >= 4);
		Assert.Equal(StrawberryCharacter.State.RunningStraight, RunScene.Character.GetState());
		Assert.Null(RunScene.Player.GetBigButterfly());
		Assert.True(RunFeatures.RunUntil(delegate { return !butterfly.activeSelf; }, 2.0f));
	}

	/// <summary>
	/// A run quit (to the start page) in the middle of a boost ends it: nothing of it is left in the
	/// world or on the player, and the same boost in the next run gives what it gives in a first run.
	/// </summary>
	[Fact]
	public void QuittingMidBoostEndsItAndTheNextRunTakesItAfresh()
	{
		Scene();
		RunFeatures.Start();
		TakeBoost(StrawberryBonus.Type.WateringCan);
		StrawberrySpringFlower flower = (StrawberrySpringFlower)UnityEngine.Object.FindObjectOfType(typeof(StrawberrySpringFlower));
		RunScene.Game.QuitGame();
		Assert.False(RunScene.Character.IsWateringCanActive());
		Assert.False(flower.gameObject.activeSelf);
		Assert.NotSame(trailMaterial, Trail().sharedMaterial);

		RunScene.Start();
		TakeBoost(StrawberryBonus.Type.Butterfly);
		GameObject butterfly = RunScene.Player.GetBigButterfly();
		RunScene.Game.QuitGame();
		Assert.False(butterfly.activeSelf);

		RunScene.Start();
		TakeBoost(StrawberryBonus.Type.Rainbow);
		Engine.RunSeconds(1.0f);
		RunScene.Game.QuitGame();
		int fruits = RunScene.Player.GetFruits();
		Engine.RunSeconds(3.0f);
		Assert.Equal(fruits, RunScene.Player.GetFruits());
		Assert.Empty(Array.FindAll(UnityEngine.Object.FindObjectsOfType<StrawberryBonusGfx>(), delegate(StrawberryBonusGfx g) { return g.transform.position.y > 2.0f; }));
		RunScene.Start();
		TakeBoost(StrawberryBonus.Type.Rainbow);
		RunFeatures.RunUntil(delegate { return !RunScene.Character.IsOnRainbowBridge(); }, 10.0f);
		Assert.InRange(RunScene.Player.GetFruits(), 20, 34);
	}

	[Fact]
	public void RainbowBridgeCarriesThePlayerOverItsFruits()
	{
		Scene();
		RunFeatures.Start();
		TakeBoost(StrawberryBonus.Type.Rainbow);

		StrawberryRainbowBridge bridge = (StrawberryRainbowBridge)UnityEngine.Object.FindObjectOfType(typeof(StrawberryRainbowBridge));
		Assert.True(RunScene.Character.IsOnRainbowBridge());
		Assert.Equal(RunFeatures.PlayerZ(), bridge.transform.position.z, 1);
		float top = 0.0f;
		RunFeatures.RunUntil(delegate { top = Mathf.Max(top, RunScene.Player.transform.position.y); return !RunScene.Character.IsOnRainbowBridge(); }, 10.0f);
		Assert.False(RunScene.Character.IsOnRainbowBridge());
		Assert.True(top > 4.0f);
		// Every fruit on the bridge counts double.
		Assert.True(RunScene.Player.GetFruits() >= 20);
		Assert.Equal(0, RunScene.Player.GetFruits() % 2);
		Assert.True(RunFeatures.RunUntil(delegate { return !bridge.gameObject.activeSelf; }, 2.0f));
	}

	[Fact]
	public void WateringCanSpringsThePlayerOverFlowersAndCoins()
	{
		Scene();
		RunFeatures.Start();
		TakeBoost(StrawberryBonus.Type.WateringCan);

		StrawberrySpringFlower flower = (StrawberrySpringFlower)UnityEngine.Object.FindObjectOfType(typeof(StrawberrySpringFlower));
		Assert.True(RunScene.Character.IsWateringCanActive());
		Assert.Equal(0.0f, flower.transform.position.y);
		Assert.Same(trailMaterial, Trail().sharedMaterial);
		int flowers = 0;
		RunFeatures.RunUntil(delegate { flowers = Math.Max(flowers, UnityEngine.Object.FindObjectsOfType<WateringCanPopObject>().Length); return !RunScene.Character.IsWateringCanActive(); }, 5.0f);
		Assert.False(RunScene.Character.IsWateringCanActive());
		Assert.True(flowers > 3);
		Assert.Equal(3, RunScene.Player.GetCoins());
		Assert.False(flower.gameObject.activeSelf);
		Assert.NotSame(trailMaterial, Trail().sharedMaterial);
	}
}

public class PuppyTests
{
	/// <summary>
	/// Blocks of fruits and coins, and a puppy skin bought in the shop (the puppy runs only with an
	/// owned skin), its body standing on its feet.
	/// </summary>
	public static void Scene()
	{
		RunFeatures.Scene(false, "Bonuses");
		OwnedPuppy();
	}

	static void OwnedPuppy()
	{
		StrawberryPersistentData.Instance.SetTotalCoins(300);
		StrawberryShopItemsManager.Instance.BuySelectedPuppySkin();
		CharacterController body = RunScene.Puppy.GetComponent<CharacterController>();
		body.center = new Vector3(0, 0.5f, 0);
		body.height = 1.0f;
		body.radius = 0.3f;
		RunScene.Puppy.playerLocalTarget = new Vector3(1.2f, 0, 0.5f);
		RunScene.Puppy.transform.position = RunScene.Puppy.playerLocalTarget;
	}

	[Fact]
	public void PuppyFollowsBarksBeforeACoinAndDoublesTheCoinsAhead()
	{
		Scene();
		RunFeatures.Start();
		Assert.True(RunScene.Puppy.gameObject.activeInHierarchy);

		Assert.True(RunFeatures.RunUntil(delegate { return RunScene.Puppy.fxBark.isPlaying; }, 10.0f));
		Vector3 gap = RunScene.Puppy.transform.position - RunScene.Player.transform.position;
		Assert.True(gap.magnitude < 2.5f, gap.ToString());
		int coins = RunScene.Player.GetCoins();
		float z = RunFeatures.PlayerZ();
		// The bark comes about 20 units before a block's three coins, which count twice.
		RunFeatures.RunUntil(delegate { return RunFeatures.PlayerZ() > z + 26.0f; }, 5.0f);
		Assert.Equal(coins + 6, RunScene.Player.GetCoins());
	}

	/// <summary>
	/// What the puppy runs into is taken for the player, but for a butterfly, which only the player
	/// can ride.
	/// </summary>
	[Fact]
	public void PuppyTakesPickUpsForThePlayerButNoButterfly()
	{
		BoostTests.Scene();
		OwnedPuppy();
		RunFeatures.Start();
		StrawberryBlock block = RunFeatures.NextBlock(RunFeatures.ActiveBlock());
		block.ShowLayer(Array.IndexOf(block.data.layers, "BonusCoins"));
		block.ShowLayer(Array.IndexOf(block.data.layers, "BonusButterfly"));
		Collider puppy = RunScene.Puppy.GetComponent<Collider>();
		foreach (StrawberryBonus bonus in block.GetBonuses())
		{
			if (bonus.gameObject.activeInHierarchy)
				bonus.gameObject.SendMessage("OnTriggerEnter", puppy);
		}
		Assert.Equal(3, RunScene.Player.GetCoins());
		Assert.False(RunScene.Character.IsOnButterfly());
		Assert.True(Array.Exists(block.GetBonuses(), delegate(StrawberryBonus b) { return b.type == StrawberryBonus.Type.Butterfly && b.gameObject.activeSelf; }));
	}

	/// <summary>
	/// The running puppy turns towards its way at 90 degrees a second at most: a lane change of the
	/// player turns it over some frames, not at once.
	/// </summary>
	[Fact]
	public void ThePuppyTurnsAtNinetyDegreesASecondAtMost()
	{
		PuppyTests.Scene();
		RunFeatures.Start();
		Engine.RunSeconds(1.0f);
		Transform puppy = RunScene.Puppy.transform;

		float turned = 0.0f;
		float fastest = 0.0f;
		Vector3 facing = puppy.forward;
		RunScene.Swipe(Vector2.left);
		for (int i = 0; i < 90; i++)
		{
			Engine.Step();
			float step = (float)(Math.Acos(Mathf.Clamp(Vector3.Dot(facing, puppy.forward), -1.0f, 1.0f)) * 180.0 / Math.PI);
			float dt = TimeManager.Instance.MasterSource.DeltaTime;
			fastest = Mathf.Max(fastest, step / dt);
			turned += step;
			facing = puppy.forward;
		}
		Assert.True(turned > 5.0f, "turned " + turned);
		Assert.InRange(fastest, 0.0f, 91.0f);
	}
}

public class PauseTests
{
	static UIPausePopup pause;

	/// <summary>
	/// The pause popup (it holds the game clock while shown) with its buttons, and the warning
	/// popup that asks to confirm leaving the run; the run started, its cake notice come and gone.
	/// </summary>
	static void Running()
	{
		RunFeatures.Scene(false, "Empty");
		GameObject go = RunFeatures.Popup("PausePopup");
		go.GetComponent<UIPopup>().pauseGameTime = true;
		pause = go.AddComponent<UIPausePopup>();
		pause.cookbookButton = Button("CookbookButton", "Signal_OnCakesButtonRelease");
		pause.restartButton = Button("RestartButton", "Signal_OnRestartButtonRelease");
		pause.inAppButton = Button("InAppButton", "Signal_OnInAppButtonRelease");
		pause.shopButton = Button("ShopButton", "Signal_OnShopButtonRelease");
		pause.homeButton = Button("HomeButton", "Signal_OnHomeButtonRelease");
		pause.achievementsButton = Button("AchievementsButton", "Signal_OnAchievementsButtonRelease");
		Button("ResumeButton", "Signal_OnResumeButtonRelease");
		Button("HelpButton", "Signal_OnHelpButtonRelease");
		TestScene.ClosePopup(RunFeatures.Popup("HelpPopup"));
		GameObject warning = RunFeatures.Popup("WarningPopup");
		foreach (string buttonName in new string[] { "PopupElements/OkButton", "PopupElements/CancelButton", "BlockButton" })
			RunFeatures.Child(warning.transform, buttonName, Vector3.zero).AddComponent<UIButton>();
		warning.AddComponent<UIWarningPopup>();
		RunFeatures.Start();
		Engine.RunSeconds(1.0f);
		RunFeatures.RunUntil(delegate { return null == UIManager.Instance.FrontPopup; }, 3.0f);
	}

	static UIButton Button(string buttonName, string handler)
	{
		UIButton button = RunFeatures.Child(pause.transform, buttonName, Vector3.zero).AddComponent<UIButton>();
		button.onReleaseEvent.AddTarget(pause.gameObject, handler);
		return button;
	}

	static void Release(string buttonName)
	{
		pause.transform.FindChild(buttonName).GetComponent<UIButton>().Release();
	}

	static string Countdown()
	{
		UICountdown countdown = RunScene.IngamePage.GetCountdown();
		return countdown.gameObject.activeSelf ? countdown.transform.FindChild("tfCountdown").GetComponent<UITextField>().text : null;
	}

	[Fact]
	public void PauseHoldsTheRunAndResumeCountsDownBeforeItGoesOn()
	{
		Running();
		RunScene.IngamePage.pauseButton.Release();
		Assert.Same(pause.gameObject, UIManager.Instance.FrontPopup.gameObject);
		Engine.Step();
		float z = RunFeatures.PlayerZ();
		float time = TimeManager.time;
		Engine.RunSeconds(1.0f);
		Assert.Equal(z, RunFeatures.PlayerZ());
		Assert.Equal(time, TimeManager.time);

		Release("ResumeButton");
		Assert.Null(UIManager.Instance.FrontPopup);
		Assert.Equal("3", Countdown());
		Engine.RunSeconds(1.5f);
		Assert.Equal("2", Countdown());
		Assert.Equal(z, RunFeatures.PlayerZ());
		Engine.RunSeconds(1.6f);
		Assert.Null(Countdown());
		Engine.RunSeconds(0.5f);
		Assert.True(RunFeatures.PlayerZ() > z + 3.0f);

		// Home asks to confirm leaving the run; cancel keeps it paused, OK quits to the start page.
		RunScene.IngamePage.pauseButton.Release();
		Release("HomeButton");
		Assert.Equal("WarningPopup", UIManager.Instance.FrontPopup.name);
		Assert.True(UIManager.Instance.IsPopupInStack("PausePopup"));
		UIManager.Instance.FrontPopup.transform.FindChild("PopupElements/CancelButton").GetComponent<UIButton>().Release();
		Assert.Same(pause.gameObject, UIManager.Instance.FrontPopup.gameObject);
		Release("HomeButton");
		UIManager.Instance.FrontPopup.transform.FindChild("PopupElements/OkButton").GetComponent<UIButton>().Release();
		Assert.Null(UIManager.Instance.FrontPopup);
		Assert.Equal("StartPage", UIManager.Instance.ActivePageName);
		Assert.False(StrawberryGame.Instance.IsRunning());
		Assert.False(TimeManager.Instance.MasterSource.IsPaused);
	}

	/// <summary>
	/// The back key closes the help and cancels a confirmation, then resumes as the pause popup's
	/// button does; a pause asked for during the countdown holds the run again, and so does the
	/// countdown that follows it.
	/// </summary>
	[Fact]
	public void BackKeyResumesAndAPauseInTheCountdownStillHoldsTheRun()
	{
		Running();
		RunScene.IngamePage.pauseButton.Release();
		Release("HelpButton");
		TestScene.Closes("HelpPopup", delegate { Release("HelpButton"); });
		Release("HomeButton");
		OptionsScene.Back();
		Assert.Same(pause.gameObject, UIManager.Instance.FrontPopup.gameObject);
		OptionsScene.Back();
		Assert.Equal("3", Countdown());
		Engine.RunSeconds(1.5f);
		RunScene.IngamePage.pauseButton.Release();
		Release("ResumeButton");
		Engine.Step();
		float z = RunFeatures.PlayerZ();
		Engine.RunSeconds(1.0f);
		Assert.NotNull(Countdown());
		Assert.Equal(z, RunFeatures.PlayerZ());
		Engine.RunSeconds(2.5f);
		Assert.Null(Countdown());
		Assert.True(RunFeatures.PlayerZ() > z);
	}
}

public class TutorialTests
{
	// The swipe that the prompt's arrow points to, or zero while no prompt shows.
	static Vector2 Prompt()
	{
		GameObject arrow = GameObject.Find("Arrow(Clone)");
		if (null == arrow)
			return Vector2.zero;
		float angle = arrow.transform.eulerAngles.z * Mathf.Deg2Rad;
		return new Vector2(Mathf.Round(Mathf.Cos(angle)), Mathf.Round(Mathf.Sin(angle)));
	}

	static bool Frozen()
	{
		return TimeManager.Instance.MasterSource.TimeMultiplier < 0.0001f;
	}

	static readonly Vector2[] swipes = { Vector2.up, Vector2.up, -Vector2.up, -Vector2.up, Vector2.right, -Vector2.right, -Vector2.right, Vector2.right };

	static void Scene()
	{
		RunFeatures.Scene(true, "Empty");
		TestScene.ClosePopup(RunFeatures.Popup("BadCakePopup"));
		// (prefabs are assets, active; a clone is as its prefab)
		RunScene.TutorialManager.handPrefab.SetActive(true);
		RunScene.TutorialManager.arrowPrefab.SetActive(true);
	}

	// Each prompt stops the game until its swipe comes.
	static void Answer(int prompts)
	{
		for (int i = 0; i < prompts; i++)
		{
			Assert.True(RunFeatures.RunUntil(Frozen, 10.0f));
			Assert.Equal(swipes[i], Prompt());
			RunScene.Swipe(swipes[i]);
			Assert.False(Frozen());
		}
	}

	// A second after the last prompt, the good-luck popup, and the swipes are back.
	static void AssertTutorialEnds()
	{
		Assert.Equal(Vector2.zero, Prompt());
		Assert.True(RunFeatures.RunUntil(delegate { return UIManager.Instance.IsPopupInStack("BadCakePopup"); }, 3.0f));
		Assert.Equal(1, EncryptedPlayerPrefs.GetInt("ingameTutorialActive", 0));
		TestScene.Closes("BadCakePopup", UIRoot.Instance.ShowGoodLuckPopup);
		RunScene.Swipe(Vector2.right);
		Engine.RunSeconds(1.0f);
		Assert.Equal(1.2f, RunScene.Player.transform.position.x, 1);
	}

	[Fact]
	public void TutorialPromptsEachSwipeInOrderThenRunsTheNormalTrack()
	{
		Scene();
		RunFeatures.Start();
		Answer(swipes.Length);
		AssertTutorialEnds();
		// The blocks built after the tutorial's are the normal ones.
		float z = RunFeatures.PlayerZ();
		RunFeatures.RunUntil(delegate { return RunFeatures.PlayerZ() > z + 60.0f; }, 10.0f);
		for (StrawberryBlock block = RunFeatures.ActiveBlock(); block != null; block = RunFeatures.NextBlock(block))
			Assert.Same(RunScene.Block.data, block.data);
	}

	/// <summary>
	/// A prompt waits for its own swipe (another does nothing), and the tutorial ends as well for a
	/// player who has done the cook lab's tutorial before.
	/// </summary>
	[Fact]
	public void APromptTakesOnlyItsSwipeAndTheEndComesAfterTheCookLabTutorialToo()
	{
		Scene();
		EncryptedPlayerPrefs.SetInt("cooklabTutorialActive", 1);
		RunScene.TutorialManager.cooklabTutorialActive = false;
		RunFeatures.Start();
		Assert.True(RunFeatures.RunUntil(Frozen, 10.0f));
		RunScene.Swipe(Vector2.right);
		Engine.RunSeconds(0.5f);
		Assert.True(Frozen());
		Assert.Equal(0.0f, RunScene.Player.transform.position.x, 1);
		Answer(swipes.Length);
		AssertTutorialEnds();
	}
}

public class TrackFeaturesTests
{
	// Junction pieces for every environment, named after it ("Begin<env>", "Cap<env>", "End<env>").
	static void Junctions()
	{
		foreach (StrawberryEnvData env in RunScene.Environments)
		{
			env.junctionBegin = Piece("Begin" + env.id);
			env.junctionCap = Piece("Cap" + env.id);
			env.junctionEnd = Piece("End" + env.id);
		}
	}

	static GameObject Piece(string pieceName)
	{
		GameObject go = new GameObject(pieceName);
		go.SetActive(false);
		return go;
	}

	static StrawberryEnv Environment()
	{
		return RunScene.Track.GetRootBranchData().GetCurrentEnvironment();
	}

	[Fact]
	public void EnvironmentChangesEveryFewSecondsWithItsJunctionAhead()
	{
		RunFeatures.Scene(false, "Empty");
		Junctions();
		RunScene.Track.envChangeTimeMin = 2.0f;
		RunScene.Track.envChangeTimeMax = 3.0f;
		RunFeatures.Start();
		StrawberryEnv first = Environment();
		float start = TimeManager.time;
		Assert.True(RunFeatures.RunUntil(delegate { return Environment() != first; }, 4.0f));
		Assert.InRange(TimeManager.time - start, 2.0f, 3.1f);

		// The new environment begins at the start of the last block; its cap runs ahead of the player.
		StrawberryBlock last = RunFeatures.ActiveBlock();
		while (RunFeatures.NextBlock(last) != null)
			last = RunFeatures.NextBlock(last);
		Assert.Equal("Begin" + Environment() + "(Clone)", last.attachedJunction.name);
		Assert.True(last.attachedJunction.activeSelf);
		Assert.Equal(last.transform.position, last.attachedJunction.transform.position);
		GameObject cap = GameObject.Find("Cap" + Environment() + "(Clone)");
		Assert.True(cap.transform.position.z > RunFeatures.PlayerZ() + 15.0f);

		StrawberryEnv second = Environment();
		Assert.True(RunFeatures.RunUntil(delegate { return Environment() != second; }, 4.0f));
	}

	[Fact]
	public void AmbientButterfliesWaitOnTheGroundAheadAndFlyOffAsThePlayerComes()
	{
		RunFeatures.Scene(false, "Empty");
		RunScene.Track.butterfliesMinDelta = 50.0f;
		RunScene.Track.butterfliesMaxDelta = 50.0f;
		Array.Find(RunScene.WorldData.poolObjects, delegate(NeverendingPoolObject<StrawberryObjects> o) { return o.objectType == StrawberryObjects.Butterflies; })
			.GetComponent<StrawberryButterflies>().triggerDistance = 10.0f;
		RunFeatures.Start();
		Engine.Step();

		// The first swarm 50 units on (the next ones 50 apart, where the track is built).
		StrawberryButterflies butterflies = null;
		foreach (StrawberryButterflies b in UnityEngine.Object.FindObjectsOfType<StrawberryButterflies>())
			butterflies = (null == butterflies || b.transform.position.z < butterflies.transform.position.z) ? b : butterflies;
		Assert.Equal(50.0f, butterflies.transform.position.z, 1);
		Assert.Equal(0.0f, butterflies.transform.position.y, 2);
		Assert.Contains(butterflies.transform.position.x, new float[] { -1.2f, 0.0f, 1.2f });
		Animation flight = butterflies.GetComponent<Animation>();
		Assert.Equal(0.0f, flight["fly"].speed);

		Assert.True(RunFeatures.RunUntil(delegate { return flight["fly"].speed > 0.0f; }, 5.0f));
		Assert.InRange(RunFeatures.PlayerZ(), 38.0f, 41.0f);
		Assert.True(RunFeatures.RunUntil(delegate { return !butterflies.gameObject.activeSelf; }, 1.5f));
	}

	/// <summary>
	/// Butterfly-flagged blocks may come once their timed bonus is due (at 4 s, once at most),
	/// unless barred from these environments; returns how many came before and after 4 s in 20 s.
	/// </summary>
	static int[] TimedBonusBlocks(StrawberryEnv[] barred)
	{
		RunFeatures.Scene(false, "Empty");
		RunScene.AddConfiguration("Butterfly", (int)StrawberryBlockFlags.Butterfly, "Ground");
		StrawberryTrack.TimedBonus timed = new StrawberryTrack.TimedBonus();
		timed.bonusFlags = new StrawberryBlockFlags[] { StrawberryBlockFlags.Butterfly };
		timed.invalidEnvironments = barred;
		timed.showTimeMin = timed.showTimeMax = 4.0f;
		timed.maxCount = 1;
		RunScene.Track.timedBonuses = new StrawberryTrack.TimedBonus[] { timed };
		UnityEngine.Random.seed = 7;
		RunFeatures.Start();

		int[] counts = new int[2];
		StrawberryBlock last = null;
		RunFeatures.RunUntil(delegate
		{
			StrawberryBlock block = (StrawberryBlock)RunScene.Track.GetRootBranchData().GetLastBlock();
			if (block != last && 0 != (block.GetActiveCofiguration().flags & (int)StrawberryBlockFlags.Butterfly))
				counts[TimeManager.time < 4.0f ? 0 : 1]++;
			last = block;
			return false;
		}, 20.0f);
		return counts;
	}

	[Fact]
	public void TimedBonusBlockComesOnlyOnceItIsDue()
	{
		Assert.Equal(new int[] { 0, 1 }, TimedBonusBlocks(new StrawberryEnv[0]));
	}

	[Fact]
	public void TimedBonusBlockNeverComesInABarredEnvironment()
	{
		Assert.Equal(new int[] { 0, 0 }, TimedBonusBlocks((StrawberryEnv[])Enum.GetValues(typeof(StrawberryEnv))));
	}
}

public class RunLookTests
{
	/// <summary>
	/// Every taken bonus shows the effect in its own tint, also when the pooled effect is used again:
	/// the tint is not laid over the tint the effect had last time.
	/// </summary>
	[Fact]
	public void ATakenEffectUsedAgainShowsTheSameTint()
	{
		Color tint = new Color(0.5f, 0.8f, 0.25f, 1.0f);
		RunFeatures.Scene(false, "Bonuses");
		foreach (WorldFruitData fruit in RunScene.WorldData.fruitsData)
			fruit.fruitBonus.GetComponent<StrawberryBonusGfx>().fxColor = tint;
		foreach (NeverendingPoolObject<StrawberryObjects> prefab in RunScene.WorldData.poolObjects)
		{
			if (null != prefab.GetComponent<StrawberryBonusGfx>())
				prefab.GetComponent<StrawberryBonusGfx>().fxColor = tint;
		}
		RunFeatures.Start();

		// Each effect shown is checked, then handed back to its pool as its end would, so the next
		// taken bonus shows it again.
		int shown = 0;
		HashSet<StrawberryPoolObject> instances = new HashSet<StrawberryPoolObject>();
		RunFeatures.RunUntil(delegate
		{
			foreach (StrawberryPoolObject fx in UnityEngine.Object.FindObjectsOfType<StrawberryPoolObject>())
			{
				if (fx.objectType != StrawberryObjects.FxBonusTaken || !fx.IsUsed)
					continue;
				Color color = fx.GetComponent<ParticleSystem>().startColor;
				Assert.Equal(tint.r, color.r, 4);
				Assert.Equal(tint.g, color.g, 4);
				Assert.Equal(tint.b, color.b, 4);
				Assert.Equal(tint.a, color.a, 4);
				shown++;
				instances.Add(fx);
				fx.PoolCollection.Free(fx);
			}
			return shown >= 4;
		}, 20.0f);
		Assert.True(shown >= 4, shown + " effects shown");
		Assert.True(instances.Count < shown, "the effect is used again");
	}

	// A player camera of the run's scene whose screen is width by height (none: the engine's
	// 480x800), its inspector field of view fov, awake.
	static Camera PlayerCamera(int width, int height, float fov)
	{
		GameObject go = new GameObject("PlayerCamera");
		go.SetActive(false);
		Camera camera = go.AddComponent<Camera>();
		if (width > 0)
			camera.targetTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Default);
		camera.fieldOfView = fov;
		go.AddComponent<StrawberryCamera>().player = RunScene.Player;
		go.SetActive(true);
		return camera;
	}

	// The tangent of half the horizontal field of view.
	static float HalfWidth(Camera camera)
	{
		return Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * camera.pixelWidth / camera.pixelHeight;
	}

	/// <summary>
	/// The field of view is made for a 2:3 screen: on that screen it is the inspector's, and on any
	/// other the camera sees as wide as it would on a 2:3 one.
	/// </summary>
	[Fact]
	public void TheCameraSeesAsWideAsOnATwoByThreeScreen()
	{
		TestScene.Reset();
		RunScene.Build();
		float reference = Mathf.Tan(60.0f * 0.5f * Mathf.Deg2Rad) * 2.0f / 3.0f;

		Assert.Equal(60.0f, PlayerCamera(640, 960, 60.0f).fieldOfView, 3);
		Camera portrait = PlayerCamera(0, 0, 60.0f);
		Assert.Equal(reference, HalfWidth(portrait), 4);
		Assert.InRange(portrait.fieldOfView, 60.0f, 70.0f);
		Camera landscape = PlayerCamera(1024, 768, 60.0f);
		Assert.Equal(reference, HalfWidth(landscape), 4);
		Assert.InRange(landscape.fieldOfView, 25.0f, 35.0f);
		// Wide fields of view stay below 180 degrees.
		Assert.InRange(PlayerCamera(480, 800, 120.0f).fieldOfView, 120.0f, 180.0f);
	}
}
