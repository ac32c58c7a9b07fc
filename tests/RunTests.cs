// Tests of a run: starting it, steering, collecting, and an obstacle hit with save-me.
using System.Reflection;
using UnityEngine;
using TorroVex;
using Xunit;

/// <summary>
/// Helpers for the run tests. A test builds a scene, drives the engine frame by frame with Until,
/// ToMeters and the Engine calls, and reads the player's body through Body.
/// </summary>
public static class Run
{
	/// <summary>
	/// A fresh run scene whose blocks show only these configurations; the first frame has run.
	/// </summary>
	public static void Scene(params string[] layout)
	{
		// The order matters. The scene is reset before the run scene is built, and the layout is
		// applied before the first Step, so that frame already sees the chosen blocks.
		// ThrowExceptions is set before the Step so it is in force for that frame too.
		TestScene.Reset();
		RunScene.Build();
		RunScene.Layout(layout);
		Engine.ThrowExceptions = true;
		Engine.Step();
	}

	/// <summary>
	/// Steps the engine until condition holds, for at most maxSeconds × 60 steps (10 s allows 600
	/// steps), then asserts condition once more. The condition is checked before each step, so a
	/// condition that is already true costs no frame.
	/// </summary>
	public static void Until(System.Func<bool> condition, float maxSeconds)
	{
		for (int i = 0; i < maxSeconds * 60.0f && !condition(); i++)
			Engine.Step();
		Assert.True(condition(), "not reached in " + maxSeconds + " s");
	}

	/// <summary>
	/// Waits up to 10 s of steps for the player's meter count to reach meters, and fails the test
	/// otherwise.
	/// </summary>
	public static void ToMeters(float meters)
	{
		Until(delegate() { return RunScene.Player.GetMeters() >= meters; }, 10.0f);
	}

	/// <summary>
	/// Read afresh on each access, so tests can compare lane (x) and height (y) after running
	/// frames.
	/// </summary>
	public static Vector3 Body
	{
		get { return RunScene.Player.rigidbody.position; }
	}

	/// <summary>
	/// A page's button handler, run as its button's release runs it (the page's own children are
	/// left to the tests of that page).
	/// </summary>
	public static void Release(System.Type page, string handler)
	{
		// The object stays inactive, and only the handler is invoked. Invoke passes one null
		// argument, so the handler must be a non-public instance method taking one parameter.
		// GetMethod returns null for a missing or public handler, and the call then throws.
		GameObject go = new GameObject(page.Name);
		go.SetActive(false);
		Component component = go.AddComponent(page);
		page.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, new object[] { null });
	}
}

public class StartRunTests
{
	[Fact]
	public void PlayFromTheShopRunsTheIntroThenRunsOnATrackBuiltAhead()
	{
		// An empty block followed by a block with bonuses.
		Run.Scene("Empty", "Bonuses");
		// The start page's play handler moves the UI to ShopPage, so a bare inactive page of that
		// name must exist under the UI first.
		GameObject shop = new GameObject("ShopPage");
		shop.SetActive(false);
		shop.AddComponent<UIPage>();
		shop.transform.parent = RunScene.UI.transform;
		Run.Release(typeof(UIStartPage), "Signal_OnPlayRelease");
		Assert.Equal("ShopPage", RunScene.UI.ActivePageName);
		Run.Release(typeof(UIShopPage), "Signal_OnPlayRelease");
		Assert.Equal("IngamePage", RunScene.UI.ActivePageName);
		Assert.Equal("StartPage", RunScene.UI.PreviousPageName);

		// After one second the run has started, but the character is still in its intro state and
		// has covered no distance.
		Engine.RunSeconds(1.0f);
		Assert.True(RunScene.Game.IsRunning());
		Assert.Equal(StrawberryCharacter.State.StartScene, RunScene.Character.GetState());
		Assert.Equal(0.0f, RunScene.Player.GetMeters(), 1);

		// The intro must end within 4 s. The run then goes on to 45 m, far enough to check that
		// blocks are kept ahead and recycled behind.
		Run.Until(delegate() { return RunScene.Character.GetState() == StrawberryCharacter.State.RunningStraight; }, 4.0f);
		Run.ToMeters(45.0f);
		StrawberryBranchData root = RunScene.Track.GetRootBranchData();
		// Example: if trackLenght were 100, the last block would have to end at least 80 m past
		// the player's track position.
		Assert.True(root.GetLastBlock().GetMaxEndTrackPosition() - RunScene.Player.GetTrackPosition() >= RunScene.Track.trackLenght - 20.0f);
		Assert.True(root.GetFirstBlock().GetBeginTrackPosition() > 0.0f, "blocks behind are recycled");
		Assert.False(RunScene.IngamePage.transform.FindChild("Loading").gameObject.activeSelf);
		// The opening environment is never FruitMeadow or Trunk.
		Assert.Contains(root.GetCurrentEnvironment(), new StrawberryEnv[] { StrawberryEnv.Forest, StrawberryEnv.Garden });
	}

	[Fact]
	public void PlayAgainFromTheRewardStartsAFreshRunElsewhere()
	{
		// With no steering the player runs into the obstacle, and the run ends on the reward page
		// within 10 s. deadAt keeps how far that run got.
		Run.Scene("Obstacle");
		RunScene.Start();
		StrawberryEnv firstEnv = RunScene.Track.GetRootBranchData().GetCurrentEnvironment();
		Run.Until(delegate() { return "RewardPage" == RunScene.UI.ActivePageName; }, 10.0f);
		float deadAt = RunScene.Player.GetMeters();

		Run.Release(typeof(UIRewardPage), "Signal_OnPlayAgainButtonRelease");
		Assert.Equal("IngamePage", RunScene.UI.ActivePageName);
		// The new run must start with no collision flag and a zeroed save-me counter, so nothing
		// carries over from the ended run.
		RunScene.RunUntilRunning(120);
		Assert.False(RunScene.Player.HasCollidedWithObstacle());
		Assert.Equal(0, RunScene.Player.GetSaveMeCounter());
		Engine.RunSeconds(0.5f);
		// Example: if the first run ended at 30 m, the new run must be between 1 m and 25 m after
		// half a second.
		Assert.InRange(RunScene.Player.GetMeters(), 1.0f, deadAt - 5.0f);
		// A restart picks a different opening environment from the first run's.
		Assert.NotEqual(firstEnv, RunScene.Track.GetRootBranchData().GetCurrentEnvironment());
	}
}

public class SteerTests
{
	[Fact]
	public void SwipesChangeLaneJumpAndDuck()
	{
		Run.Scene("Empty");
		RunScene.Start();
		Engine.RunSeconds(0.5f);

		// Lanes are 1.2 apart. A second left swipe in the left lane leaves x at -1.2, so the lanes
		// are bounded. Changing lanes does not leave the RunningStraight state.
		RunScene.Swipe(Vector2.left);
		Engine.RunSeconds(1.0f);
		Assert.Equal(-1.2f, Run.Body.x, 1);
		Assert.Equal(StrawberryCharacter.State.RunningStraight, RunScene.Character.GetState());
		RunScene.Swipe(Vector2.left);
		Engine.RunSeconds(1.0f);
		Assert.Equal(-1.2f, Run.Body.x, 1);
		RunScene.Swipe(Vector2.right);
		Engine.RunSeconds(1.0f);
		Assert.Equal(0.0f, Run.Body.x, 1);

		// A jump rises above 1.5 within 0.3 s and lands back at y 0 within the following second.
		RunScene.Swipe(Vector2.up);
		Engine.RunSeconds(0.3f);
		Assert.True(Run.Body.y > 1.5f);
		Engine.RunSeconds(1.0f);
		Assert.True(RunScene.Character.IsOnGround());
		Assert.Equal(0.0f, Run.Body.y, 1);

		CapsuleCollider capsule = RunScene.Player.GetComponent<CapsuleCollider>();
		// Ducking shrinks the capsule below 1.2 while the character is in EvadingDown, and
		// restores it above 1.5 once the character runs straight again.
		RunScene.Swipe(Vector2.down);
		Engine.RunSeconds(0.2f);
		Assert.Equal(StrawberryCharacter.State.EvadingDown, RunScene.Character.GetState());
		Assert.True(capsule.height < 1.2f);
		Engine.RunSeconds(1.0f);
		Assert.Equal(StrawberryCharacter.State.RunningStraight, RunScene.Character.GetState());
		Assert.True(capsule.height > 1.5f);
	}

	[Fact]
	public void AJumpSwipedJustBeforeLandingJumpsOnLandingButNotOneSwipedLongBefore()
	{
		Run.Scene("Empty");
		RunScene.Start();
		Engine.RunSeconds(0.5f);

		RunScene.Swipe(Vector2.up);
		// Falling and below 0.8 counts as "just before landing". A jump swiped here is kept and
		// runs once the character touches ground.
		Run.Until(delegate() { return RunScene.Player.rigidbody.velocity.y < 0.0f && Run.Body.y < 0.8f; }, 2.0f);
		RunScene.Swipe(Vector2.up);
		Engine.RunSeconds(0.3f);
		Assert.True(Run.Body.y > 1.0f, "the buffered jump runs once the character lands");

		// Falling has only just started at the top of the jump, which is far from the ground, so
		// this swipe counts as "long before" and is dropped.
		Run.Until(delegate() { return RunScene.Player.rigidbody.velocity.y < 0.0f; }, 2.0f);
		RunScene.Swipe(Vector2.up);
		// Waiting until landed and then 0.3 s more shows that no jump followed the early swipe.
		Run.Until(delegate() { return Run.Body.y < 0.05f; }, 2.0f);
		Engine.RunSeconds(0.3f);
		Assert.Equal(0.0f, Run.Body.y, 1);
	}
}

public class CollectTests
{
	[Fact]
	public void PickUpsRaiseTheRunsCountsAndTheHud()
	{
		Run.Scene("Bonuses");
		RunScene.Start();
		// The first block's bonuses are hidden; the second has fruits at 26, 28, 30 and coins at
		// 32, 34, 36.
		Run.ToMeters(20.0f);
		// 20 m is before the first fruit at 26.
		Assert.Equal(0, RunScene.Player.GetFruits());
		// 30.5 m is past the fruits at 26, 28 and 30, but short of the first coin at 32.
		Run.ToMeters(30.5f);
		Assert.Equal(3, RunScene.Player.GetFruits());
		Assert.Equal(0, RunScene.Player.GetCoins());
		// 37 m is past all three coins, at 32, 34 and 36.
		Run.ToMeters(37.0f);
		Assert.Equal(3, RunScene.Player.GetCoins());
		// The Score field shows the fruit count, and the Coins field shows the coin count.
		Assert.Equal("3", RunScene.IngamePage.transform.FindChild("HUDTopRight/Score/tfScoreValue").GetComponent<UITextField>().text);
		Assert.Equal("3", RunScene.IngamePage.transform.FindChild("HUDTopRight/Coins/tfCoinsValue").GetComponent<UITextField>().text);
	}

	[Fact]
	public void DoubledFruitsCountTwiceAndTheCoinMagnetPullsCoinsOnly()
	{
		Run.Scene("Bonuses");
		RunScene.Start();
		// Doubling starts at 21 m, before the fruits at 26. Each of the three fruits then counts
		// twice (3 × 2 = 6), while the coins stay at 3.
		Run.ToMeters(21.0f);
		RunScene.Track.StartDoublingFruits();
		Run.ToMeters(37.0f);
		Assert.Equal(6, RunScene.Player.GetFruits());
		Assert.Equal(3, RunScene.Player.GetCoins());

		// In the left lane nothing is on the way; the magnet brings the coins of the middle lane.
		RunScene.Swipe(Vector2.left);
		RunScene.Player.ActivateMagnetFor(StrawberryBonus.Type.Coin);
		Run.ToMeters(57.0f);
		// Staying at x -1.2 shows the player never moved back to the middle lane. The three extra
		// coins (3 → 6) therefore came by the magnet, and the fruits stay at 6 because the magnet
		// pulls coins only.
		Assert.Equal(-1.2f, Run.Body.x, 1);
		Assert.Equal(6, RunScene.Player.GetFruits());
		Assert.Equal(6, RunScene.Player.GetCoins());
	}

	[Fact]
	public void DoublingTakesMoreThan32FruitsAhead()
	{
		// The same setup as Run.Scene, done by hand so that extra fruits can be added to the block
		// before the first frame.
		TestScene.Reset();
		RunScene.Build();
		RunScene.Layout("Bonuses");
		// Fifteen fruits are placed at x -1.2 and z 1 to 15, off the middle lane the player runs
		// in. They add to the fruits the doubling covers without being collected, so the count is
		// still 3 × 2 = 6.
		for (int i = 0; i < 15; i++)
			RunScene.AddBonus(RunScene.Block.transform.FindChild("BonusFruits"), StrawberryBonus.Type.Fruit, StrawberryObjects.BonusFruit, new Vector3(-1.2f, 0.5f, 1 + i));
		Engine.ThrowExceptions = true;
		Engine.Step();
		RunScene.Start();
		Run.ToMeters(21.0f);
		RunScene.Track.StartDoublingFruits();
		Run.ToMeters(37.0f);
		Assert.Equal(6, RunScene.Player.GetFruits());
	}
}

public class ObstacleTests
{
	static void HitObstacle()
	{
		// Steps up to 5 s until the player collides, then checks that the character is in
		// ObstacleHit.
		Run.Until(delegate() { return RunScene.Player.HasCollidedWithObstacle(); }, 5.0f);
		Assert.Equal(StrawberryCharacter.State.ObstacleHit, RunScene.Character.GetState());
	}

	static void BuySaveMe()
	{
		// Presses buy on the save-me offer, waits up to 2 s for the collision flag to clear, and
		// then waits for the run to resume.
		RunScene.SaveMeBuyButton.Release();
		Run.Until(delegate() { return !RunScene.Player.HasCollidedWithObstacle(); }, 2.0f);
		RunScene.RunUntilRunning(60);
	}

	[Fact]
	public void AHitOffersSaveMeForCoinsUpToTheLimitThenTheRewardPage()
	{
		Run.Scene("Obstacle");
		// 350 coins pay both offers: 350 − 100 = 250, then 250 − 200 = 50.
		StrawberryPersistentData.Instance.SetTotalCoins(350);
		RunScene.Start();

		HitObstacle();
		// The meters at the hit, used to show that the run continues from there instead of
		// restarting.
		float meters = RunScene.Player.GetMeters();
		Assert.Equal("NotifySaveMe", RunScene.UI.FrontPopup.name);
		Assert.Equal("100", RunScene.SaveMePopup.GetComponent<UISaveMe>().tfSaveMePrice.text);
		BuySaveMe();
		Assert.Equal(250, StrawberryPersistentData.Instance.GetTotalCoins());
		Assert.Equal(1, RunScene.Player.GetSaveMeCounter());
		Engine.RunSeconds(0.5f);
		Assert.True(RunScene.Player.GetMeters() > meters, "the meters go on from the hit");

		HitObstacle();
		Assert.Equal("200", RunScene.SaveMePopup.GetComponent<UISaveMe>().tfSaveMePrice.text);
		BuySaveMe();
		Assert.Equal(50, StrawberryPersistentData.Instance.GetTotalCoins());

		// The limit (2) is reached: no offer, and the reward page once the character has been down 2 s.
		HitObstacle();
		Assert.False(RunScene.UI.IsPopupInStack("NotifySaveMe"));
		// 1.5 s after the third hit the run is still in game, and by 2.5 s the reward page is
		// shown.
		Engine.RunSeconds(1.5f);
		Assert.Equal("IngamePage", RunScene.UI.ActivePageName);
		Engine.RunSeconds(1.0f);
		Assert.Equal("RewardPage", RunScene.UI.ActivePageName);
	}

	[Fact]
	public void SaveMeTakesTheRunsCoinsWhenTheTotalIsShortElseOffersCoinsAndTheOfferRunsOut()
	{
		Run.Scene("Obstacle");
		StrawberryPersistentData.Instance.SetTotalCoins(50);
		RunScene.Start();
		HitObstacle();
		// The offer costs 100. The 60 coins of the run are taken first and the other 40 come from
		// the total, so the total goes 50 → 10 and the run's coins go 60 → 0.
		RunScene.Player.SetCoins(60);
		BuySaveMe();
		Assert.Equal(10, StrawberryPersistentData.Instance.GetTotalCoins());
		Assert.Equal(0, RunScene.Player.GetCoins());

		// Short of coins, the store opens on its coins, with the offer behind it; back goes to the run.
		HitObstacle();
		// With 10 coins in total and none in the run, this offer cannot be paid.
		RunScene.SaveMeBuyButton.Release();
		Engine.Run(2);
		Assert.True(RunScene.UI.IsPopupInStack("SaveMeInAppPopup"));
		Assert.Equal("InAppPage", RunScene.UI.ActivePageName);
		Assert.Equal(UIInAppPage.InAppCategories.Coins, UIManager.Instance.GetComponentInChildren<UIInAppPage>().currentCategory);
		// Opening the store spends no coins.
		Assert.Equal(10, StrawberryPersistentData.Instance.GetTotalCoins());
		OptionsScene.Back();
		Assert.Equal("IngamePage", RunScene.UI.ActivePageName);
		Assert.False(RunScene.UI.IsPopupInStack("SaveMeInAppPopup"));
		// After going back, the offer is gone, the character stays collided, and the run ends on
		// the reward page within 6 s.
		Run.Until(delegate() { return "RewardPage" == RunScene.UI.ActivePageName; }, 6.0f);
		Assert.True(RunScene.Player.HasCollidedWithObstacle());
	}
}
