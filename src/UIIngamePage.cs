/*
 * Drives the in-game HUD. LateUpdate mirrors the player's fruit and coin counts into two labels,
 * plays a fast bump animation on each change, and shows the pause button once the in-game tutorial
 * is over. OnShow freezes both counter animations at their first frame and locks interstitials.
 * OnDisable unlocks interstitials, removes tutorial elements and resets the counters to 0 for the
 * next game.
 */
using UnityEngine;
using System.Globalization;

[AddComponentMenu("TorroVex/UI/UIIngamePage")]
public class UIIngamePage : MonoBehaviour 
{
	public UIButton pauseButton;

	private UITextField tfScore;
	private UITextField tfCoins;
	private SpriteRenderer fruitIcon;
	private UICountdown countdown;
	private GameObject loading;

	protected StrawberryTutorialManager tutorialManager;

	/// <summary>
	/// Caches the last shown values, so the labels and animations change only when the player's
	/// counts differ from them.
	/// </summary>
	protected int fruits;
	protected Animation fruitsAnim;
	protected int coins;
	protected Animation coinsAnim;
	
	public UICountdown GetCountdown()
	{
		return countdown;
	}

	private void Awake()
	{
		tfScore				= transform.FindChild("HUDTopRight/Score/tfScoreValue").GetComponent<UITextField>();
		tfCoins				= transform.FindChild("HUDTopRight/Coins/tfCoinsValue").GetComponent<UITextField>();
		fruitIcon			= transform.FindChild("HUDTopRight/Score/ScoreIcon").GetComponent<SpriteRenderer>();
		countdown			= transform.FindChild("Countdown").GetComponent<UICountdown>();

		tfCoins.text = "0";
		tfScore.text = "0";

		fruits = 0;
		coins = 0;

		fruitsAnim = tfScore.transform.parent.animation;
		coinsAnim = tfCoins.transform.parent.animation;
		loading = transform.FindChild("Loading").gameObject;
	}
		
	private void LateUpdate()
	{
		//look for the tutorial manager to find out when the tutorial is over
		if(tutorialManager != null && !tutorialManager.ingameTutorialActive && !(pauseButton.gameObject.activeInHierarchy))
		{
			pauseButton.gameObject.SetActive(true);
		}
		// get the fruits and coins
		int playerFruits = StrawberryGame.Instance.player.GetFruits(); 
		int playerCoins = StrawberryGame.Instance.player.GetCoins();		
		
		//fruits
		if(playerFruits != fruits)
		{
			fruits = playerFruits;
			tfScore.text = fruits.ToString(CultureInfo.InvariantCulture);
			
			// A drop to 0 updates the label but plays no animation.
			if (fruits > 0)
			{			
				// we play a fast increment animation
				fruitsAnim.Play("counter_inc", PlayMode.StopAll);
				AnimationState anim = fruitsAnim["counter_inc"];
				// Restarting at time 0 with speed 2.5 replays the bump from its start on every
				// change, even mid-animation.
				anim.speed = 2.5f;
				anim.normalizedTime = 0;
			}
		}
		
		//coins
		if(playerCoins != coins)
		{
			coins = playerCoins;
			tfCoins.text = coins.ToString(CultureInfo.InvariantCulture);
			
			if (coins > 0)
			{
				// we play a fast increment animation
				coinsAnim.Play("counter_inc", PlayMode.StopAll);
				AnimationState anim = coinsAnim["counter_inc"];
				anim.speed = 2.5f;
				anim.normalizedTime = 0;
			}
		}

		// The loading indicator is visible only while the game is in its Offgame state.
		loading.SetActive(StrawberryGame.GameState.Offgame == StrawberryGame.Instance.GetState());
	}

	private void OnShow(UIPage page)
	{
        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiMenu("ingame");
        }

		// Interstitials are locked during play; OnDisable unlocks them again and asks for one.
		if (StrawberryDataLoader.Instance.EnableChartboost() == true)
		{
			ChartboostBinding.LockInterstitials();
		}

		tutorialManager = Manager<StrawberryTutorialManager>.Get();

		// Without a tutorial manager the pause button keeps its current state.
		if(tutorialManager!=null)
		{
			pauseButton.gameObject.SetActive(!tutorialManager.ingameTutorialActive);
		}

		// disable loading
		loading.SetActive(false);

		// set fruit sprite
		fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit());

		// counters for fruit and coins
		fruitsAnim.Play("counter_inc", PlayMode.StopAll);
		// Speed 0 plus Sample pins each counter at the first frame of counter_inc until a count
		// changes.
		AnimationState anim = fruitsAnim["counter_inc"];
		anim.speed = 0.0f;
		anim.normalizedTime = 0;
		fruitsAnim.Sample();
		
		coinsAnim.Play("counter_inc", PlayMode.StopAll);
		anim = coinsAnim["counter_inc"];
		anim.speed = 0.0f;
		anim.normalizedTime = 0;
		coinsAnim.Sample();
		
	}
		
	private void OnDisable()
	{
		if (StrawberryDataLoader.Instance != null && StrawberryDataLoader.Instance.EnableChartboost() == true)
		{
			ChartboostBinding.UnlockInterstitials();
			StrawberryDataLoader.Instance.ShowChartboostInterstitial();
		}

		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();

		if(null != tutorialManager && tutorialManager.ingameTutorialActive == true)
		{
			tutorialManager.RemoveTutorialElements();
		}

		// Labels and caches go back to 0 together, so the next game's LateUpdate redraws only once
		// a count leaves 0.
		tfCoins.text = "0";
		tfScore.text = "0";

		fruits = 0;
		coins = 0;
	}
	void Signal_OnPauseRelease(UIButton button)
	{
		Manager<UIManager>.Get().PushPopup("PausePopup");
        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("pause");
        }
	}

	/// <summary>
	/// Pauses only when the pause button is visible, so the back key does nothing while the
	/// tutorial hides that button.
	/// </summary>
	private void OnAndroidBackButtonRelease()
	{
		if (pauseButton.gameObject.activeInHierarchy)
		{
			Signal_OnPauseRelease(pauseButton);
		}
	}
}
