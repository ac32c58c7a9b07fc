// The game's start: sets a run going and ends it (StartGame/StartRunning/EndRunning/QuitGame messages), save-me, in-app grants, the player's camera and the game state.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TorroVex.Shop;

/// <summary>
/// Sits on its own GameObject: it has public StartGame/QuitGame methods, so it must not share an
/// object with the track, the player, the puppy or the camera, which receive messages of those names.
/// </summary>
[RequireComponent(typeof(StrawberryIngameSounds))]
[AddComponentMenu("TorroVex/StrawberryGame")]
public class StrawberryGame : Manager<StrawberryGame>
{
	[System.Flags]
	public enum StartGameFlags
	{
		None			= 0,
		WithStartScene	= 1 << 0,
		PlayTweening	= 1 << 1,
		FromSaveme		= 1 << 2
	}

	[System.Flags]
	public enum QuitGameFlags
	{
		None			= 0,
		ToSaveMe		= 1 << 0
	}

	public enum GameState
	{
		Offgame,
		Running
	}

	public StrawberryPlayer player;
	public StrawberryCamera playerCamera;

	public TargetEvent onQuitGame = new TargetEvent();

	protected GameState state = GameState.Offgame;
	protected bool starting;

	public static StrawberryGame Instance { get { return Manager<StrawberryGame>.Get(); } }

	#region Public methods

	public GameState GetState()
	{
		return state;
	}

	public bool IsRunning()
	{
		return GameState.Running == state;
	}

	/// <summary>
	/// Starts a new game; the start scene (the character's intro) is played when asked. The run
	/// begins once the player's dress and the puppy's skin are in place.
	/// </summary>
	public void StartGame(bool withStartScene)
	{
		if (starting || state != GameState.Offgame)
			return;

		StartCoroutine(StartGameWhenReady(withStartScene ? StartGameFlags.WithStartScene : StartGameFlags.None));
	}

	public void QuitGame()
	{
		if (starting)
		{
			StopAllCoroutines();
			starting = false;
		}
		if (state != GameState.Offgame)
			SendQuitGame(QuitGameFlags.None);
	}

	/// <summary>
	/// Continues the run after the player paid for a save-me: the run is quit towards save-me and
	/// started again from save-me, keeping meters, fruits, coins, environment and timers.
	/// </summary>
	public void SaveMe()
	{
		if (state != GameState.Running)
			return;

		SendQuitGame(QuitGameFlags.ToSaveMe);
		SendStartGame(StartGameFlags.FromSaveme);
	}

	public void GiveInApp(string packName)
	{
		GiveInApp(packName, true);
	}

	/// <summary>
	/// Grants a pack: a non-consumable pack is marked owned, its items and currencies are given.
	/// With refreshPages the shop and in-app pages, when shown, are brought up to date.
	/// </summary>
	public void GiveInApp(string packName, bool refreshPages)
	{
		Pack pack = StrawberryDataLoader.Instance.GetPack(packName);
		if (null == pack)
		{
			Debug.LogWarning("GiveInApp: unknown pack " + packName);
			return;
		}

		if (!pack.consumable)
			pack.owned = true;
		pack.GiveToPlayer();
		StrawberryPersistentData.Instance.Save();

		if (refreshPages)
			RefreshPages();
	}

	public void DisableCamera()
	{
		if (playerCamera != null)
			playerCamera.camera.enabled = false;
	}

	public void EnableCamera()
	{
		if (playerCamera != null)
			playerCamera.camera.enabled = true;
	}

	#endregion

	#region Protected methods

	protected IEnumerator StartGameWhenReady(StartGameFlags flags)
	{
		starting = true;
		// The run looks for the dress and the puppy skin, so a switch still loading is waited for.
		while (player.IsSwitchingDresses() || (player.puppy != null && player.puppy.IsSwitchingSkin()))
			yield return null;
		starting = false;

		EnableCamera();
		SendOnStartGame();
		SendStartGame(flags);
	}

	protected void SendOnStartGame()
	{
		MonoBehaviour[] managers = { StrawberryShopItemsManager.Instance, StrawberryBoostsManager.Instance, StrawberryRecipesManager.Instance, BonusesManager.Instance };
		List<GameObject> targets = new List<GameObject>();
		foreach (MonoBehaviour manager in managers)
		{
			if (manager != null && !targets.Contains(manager.gameObject))
				targets.Add(manager.gameObject);
		}

		foreach (GameObject target in targets)
			target.SendMessage("OnStartGame", SendMessageOptions.DontRequireReceiver);
	}

	protected void SendStartGame(StartGameFlags flags)
	{
		// The track builds its first blocks before the player looks for its block.
		StrawberryTrack track = StrawberryTrack.Instance;
		if (track != null)
			track.gameObject.SendMessage("StartGame", flags, SendMessageOptions.DontRequireReceiver);

		SendToRunners("StartGame", flags);
		state = GameState.Running;
		// The camera comes last: it reads the player's frame and the track's environment.
		SendToRunners("StartRunning", null);
	}

	protected void SendQuitGame(QuitGameFlags flags)
	{
		// The player reads its meters on QuitGame, before EndRunning resets its track data; the
		// track is torn down last, after everything placed on it was freed.
		SendToRunners("QuitGame", flags);
		onQuitGame.Send(flags);
		SendToRunners("EndRunning", null);

		StrawberryTrack track = StrawberryTrack.Instance;
		if (track != null)
			track.gameObject.SendMessage("QuitGame", flags, SendMessageOptions.DontRequireReceiver);

		state = GameState.Offgame;
	}

	/// <summary>
	/// The player's object (player, character, inputs, fx, sounds, watering-can trail), the puppy
	/// when it is shown, then the camera.
	/// </summary>
	protected void SendToRunners(string message, object argument)
	{
		player.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
		if (player.puppy != null && player.puppy.gameObject.activeInHierarchy)
			player.puppy.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
		if (playerCamera != null)
			playerCamera.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
	}

	protected void RefreshPages()
	{
		UIManager managerUI = UIManager.Instance;
		if (null == managerUI)
			return;

		foreach (UIShopPage shopPage in managerUI.GetComponentsInChildren<UIShopPage>())
		{
			UnlockFruit unlockFruit = StrawberryShopItemsManager.Instance.GetSelectedUnlockFruit();
			if (unlockFruit != null && unlockFruit.hasPack)
				shopPage.UpdateBuyInapp();
		}
		foreach (UIInAppPage inAppPage in managerUI.GetComponentsInChildren<UIInAppPage>())
		{
			inAppPage.UpdateInappButtons();
			inAppPage.UpdateCoins();
		}
	}

	#endregion

	#region Unity callbacks

	new void Awake()
	{
		base.Awake();

		if (null == player)
			player = (StrawberryPlayer)FindObjectOfType(typeof(StrawberryPlayer));
		if (null == playerCamera)
			playerCamera = (StrawberryCamera)FindObjectOfType(typeof(StrawberryCamera));

		// The managers a run uses and that hold no scene references are made here when the scene
		// has none.
		if (null == Manager<TimeManager>.Get())
			gameObject.AddComponent<TimeManager>();
		if (null == Manager<SoundsManager>.Get())
			gameObject.AddComponent<SoundsManager>();
		if (null == Manager<BonusesManager>.Get())
			gameObject.AddComponent<BonusesManager>();
		if (null == Manager<BonusesGfxManager>.Get())
			gameObject.AddComponent<BonusesGfxManager>();
	}

	#endregion
}
