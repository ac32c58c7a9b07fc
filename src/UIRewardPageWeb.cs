/*
 * Runs the end-of-run reward screen. When the page is enabled, it reads the run's meters, coins
 * and fruits, adds the coins to the stored total and plays the intro animation. Update then counts
 * the values up one unit at a time: meters first, then coins, then fruits, with fruits adding a
 * threshold bonus. Each phase's end arms the next through the adding flags and the timers, where
 * -1 means idle, and a tap after the intro jumps to the final numbers via CompleteReward. When
 * counting stops, a store or shop panel may slide in, and the button signals leave the page.
 */
using System;
using UnityEngine;
using DALTETEC.Math;

using TorroVex.Shop;

[AddComponentMenu("TorroVex/UI/UIRewardPageWeb")]
public class UIRewardPageWeb : MonoBehaviour
{
	#region Inspector properties
	/// <summary>
	/// Ascending fruit counts; reaching one makes that value the fruit bonus. NonSerialized keeps
	/// the Inspector from replacing these defaults.
	/// </summary>
	[NonSerialized]
	public int[] bonusThresholds = new int[] {50, 100, 150, 200};
	[NonSerialized]
	public int maxBonusThreshold = 200;
	protected int bonusAdder = 1;
	
	public UIButton playAgainButton;
	public UIButton shopButton;
	
	public Transform rowsPanel;
	
	public Transform storePanel;
	public Transform shopPanel;
	
	public UITextField tfTotalScoreLabel;
	
	public UITextField tfTotalScoreValue;
	public UITextField tfCurrentFruits;
	public UITextField tfCurrentMeters;
	public UITextField tfCurrentCoins;
	public UITextField tfCurrentBonus;
	
	public UIBonusBar bonusBar;
	
	public UIButton submitButton;
	
	public Animation elementsAnimation;
	
	public UITextField tfTotalPlayerCoins;
	
	public Transform totalScoreRow;
	    
	#endregion Inspector properties
	
	#region Internal Private Variables
	
	/// <summary>
	/// Counts reward showings: it goes up once per OnEnable and is reset to 0 when it equals the
	/// loader's configured count and the store panel is shown.
	/// </summary>
	protected int nextTimeToShowStorePanel;
	
	/// <summary>
	/// While counting, this is the index of the next threshold to reach (starts at 0). After
	/// CompleteReward, it is the highest threshold reached, or -1 if none.
	/// </summary>
	protected int thresholdIndex;
	
	#region references
	protected StrawberryRecipesManager recipesManager;
	protected StrawberryShopItemsManager shopManager;
	protected StrawberryBoostsManager boostsManager;
	#endregion references
		
	protected ParticleSystem[] stars;
		
	#region reward variables
	/// <summary>
	/// These are timers in TimeManager total time, where -1 means inactive. For the counters, the
	/// value is when the next unit is due, so each tick adds the per-unit delay instead of reading
	/// the clock again.
	/// </summary>
	protected float startCountTimer = -1f;
	protected float fruitCountTimer = -1f;
	protected float coinsCountTimer = -1f;
	protected float metersCountTimer = -1f;
	
	/// <summary>
	/// The "Current" fields hold the run's final values, and the "Delta" fields hold how far the
	/// animated count has got. A phase ends when its delta equals its current value.
	/// </summary>
	protected int localCurrentFruits, localFruitsDelta, localFruitsBonus;
	protected int localCurrentCoins, localCoinsDelta, localCurrentMeters, localMetersDelta;
	protected int localCoinsFromMeters, localCoinsFromMetersDelta;
	protected int localTotalFruits, localTotalCoins, localTotalScore, localTotalPlayerCoins;
	protected bool addingFruits, addingCoins, addingMeters;
	protected bool rewardEnded, rewardCompleted;
	
	/// <summary>
	/// A pooled flying sprite. An inactive obj is free, and a startAnimTime above 0 marks it as in
	/// flight.
	/// </summary>
	public class AnimatedObject {
		public GameObject obj;
		public SpriteRenderer rndr;
		public float startAnimTime;
	}
	protected const int animatedFruitsCount = 10;
	protected AnimatedObject[] animatedFruits = new AnimatedObject[animatedFruitsCount];
	protected const int animatedCoinsCount = 10;
	protected AnimatedObject[] animatedCoins = new AnimatedObject[animatedCoinsCount];

	protected Vector3 startFruitPosition;
	protected Vector3 endFruitPosition;
	protected SpriteRenderer fruitIcon;
	protected TorroVex.Shop.FruitType selectedFruitType;
	protected GameObject fruitIconPrefab;
	
	protected GameObject coinIconPrefab;
	
	protected Animation rewardAnim;
	protected string rewardAnimClip;
	
	protected Animation fruitsAnim;
	protected Animation coinsAnim;
	
	/// <summary>
	/// Applied to a counter's text once that counter has finished.
	/// </summary>
	protected Color finishCountColor = new Color(0.8784f, 0.5686f, 0.6867f);
	#endregion reward variables
	
	#region shift panels variables
	protected Vector3 firstRowsPanelPosition;
	protected Vector3 firstStorePanelPosition;
	protected Vector3 firstShopPanelPosition;
	
	/// <summary>
	/// These are snapshots taken when a slide starts. The rows panel is drawn at the sliding
	/// panel's x plus shiftXChange, so the two move together.
	/// </summary>
	protected Vector3 startRowsPanelPosition;
	protected Vector3 startPanelPosition;
	protected Vector3 finalPanelPosition;
	
	// expressed as offset from base X position
	protected float storeShiftOffsetX = 0f;
	protected float shopShiftOffsetX = 0f;
	
	protected bool shiftingPanels;
	/// <summary>
	/// shiftStartTime is set one second ahead, so a slide waits before moving. shiftTime is the
	/// slide's length in seconds.
	/// </summary>
	protected float shiftStartTime = -1f, shiftTime = 0.5f;
	protected float shiftXChange;
	
	protected Transform buttonsParent;
	protected Transform shiftingPanel;
	
	#endregion shift panels variables

	#region shop stuff variables
	/// <summary>
	/// The shop button pulses while a buyable item or boost is waiting. Each half-cycle lasts
	/// blinkInterval and changes the scale by scaleChange.
	/// </summary>
	private Transform blinkTarget;
	private const float blinkInterval = 0.3f;
	private float startBlinkTime = -1f;
	private float blinkScale = 1f;
	private float startScale = 1f, scaleChange = 0.2f;
	
	/// <summary>
	/// Dress or Boost. It is handed to UIDatas.wantedShopPage when the shop button is pressed.
	/// </summary>
	private UIShopPage.ShopType shopDestination;
	#endregion shop stuff variables
	
	#endregion Internal Private Variables
	
	#region Internal Protected Methods
	
	private void CompleteReward()
	{
		// A tap does nothing if the reward is already complete or the intro elements are still
		// animating.
		if(rewardCompleted || elementsAnimation.isPlaying) return;
		
		startCountTimer = -1f;
		
		coinsCountTimer = -1f;
		metersCountTimer = -1f;
		fruitCountTimer = -1f;
		
		addingCoins = false;
		addingFruits = false;
		addingMeters = false;
		
		StopAllCountingAnim();
		
		rewardCompleted = true;
		
		playAgainButton.gameObject.SetActive(true);
		
		// Deltas are set to their final values so the counting loops in Update find nothing left
		// to add.
		localCoinsDelta = localCurrentCoins;
		localFruitsDelta = localCurrentFruits;
		localFruitsBonus = 0;
		// Counts the thresholds met, starting from -1. For example, 120 fruits meets 50 and 100,
		// so the index goes -1 → 0 → 1 and the bonus becomes bonusThresholds[1] = 100.
		thresholdIndex = -1;
		tfCurrentBonus.text = "0";
		for(int i = 0; i < bonusThresholds.Length; i++)
		{
			if(localCurrentFruits >= bonusThresholds[i]) 
			{
				thresholdIndex++;
				bonusBar.UpdateNotch(thresholdIndex);
			}
		}
		if(thresholdIndex >= 0)
		{
			bonusBar.UpdateBar(localCurrentFruits);
			localFruitsBonus = bonusThresholds[thresholdIndex];
			tfCurrentBonus.text = localFruitsBonus.ToString();
		}
		
		localMetersDelta = localCurrentMeters;
		
		// The skipped total is computed in one step rather than counted. It is the player's coins
		// plus meters plus the fruit bonus.
		localTotalScore = StrawberryGame.Instance.player.GetCoins() + localCurrentMeters + localFruitsBonus;
		
		tfCurrentCoins.text = localCoinsDelta.ToString();
		tfCurrentFruits.gameObject.SetActive(false);
		tfCurrentFruits.text = localCurrentFruits.ToString();
		tfCurrentMeters.text = localMetersDelta.ToString();
		tfTotalScoreValue.text = localTotalScore.ToString();
		
		transform.FindChild("RewardPopupElements/TotalScoreRow/Poof").GetComponent<ParticleSystem>().Play();
		
		tfTotalPlayerCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		// Highscore submission becomes available only once the reward is complete, either here or
		// when fruit counting finishes in Update.
		submitButton.State = UIButton.StateType.NORMAL;
	}
	
	/// <summary>
	/// Rewinds each row's background animation to time 0, samples it so that pose is applied, then
	/// stops it. This leaves the row at rest.
	/// </summary>
	private void StopAllCountingAnim()
	{
		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Stop();

		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Stop();

		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Stop();
	}
	
	/// <summary>
	/// Hides in-flight fruit sprites, stops every timer and clears the deltas and bonus. The texts
	/// already shown are left as they are.
	/// </summary>
	private void ResetReward()
	{
		for(int i = 0; i < animatedFruits.Length; i++)
		{
			if(null == animatedFruits[i].obj) continue;
			animatedFruits[i].obj.SetActive(false);
		}
		
		addingCoins = false;
		addingFruits = false;
		addingMeters = false;
		
		addingObjectsTimer = -1f;
		textTimer = -1f;
		
		coinsCountTimer = -1f;
		metersCountTimer = -1f;
		fruitCountTimer = -1f;
		startCountTimer = -1f;
		
		localFruitsBonus = 0;
		localFruitsDelta = 0;
		localCoinsDelta = 0;
		localMetersDelta = 0;
	}
	
	/// <summary>
	/// Returns the first slot whose object is inactive, or null when all are busy. Every slot's obj
	/// must be set, as OnEnable does.
	/// </summary>
	public static AnimatedObject GetFreeAnimatedObject(AnimatedObject[] objectsSet)
	{
		for(int i = 0; i < objectsSet.Length; i++)
		{
			if(objectsSet[i].obj.activeInHierarchy == false)
			{
				return objectsSet[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Moves each in-flight object from startPosition to endPosition with an ease-out curve over t
	/// seconds, fading alpha from 1 to 0. When time t is reached, the object is deactivated and
	/// startAnimTime is reset to -1, which frees the slot. Returns how many objects were in flight.
	/// </summary>
	public static int UpdateAnimatedObject(AnimatedObject[] objSet, Vector3 startPosition, Vector3 endPosition, float t)
	{
		int count = 0;
		int nObjects = objSet.Length;
		for(int i = 0; i < nObjects; i++)
		{
			if(objSet[i].obj.activeInHierarchy && objSet[i].startAnimTime > 0f)
			{
				count++;
				// Clamping to [0, t] keeps an object dispatched at a just-passed tick at its start
				// pose, and holds finished objects at the end for their last frame.
				float animTime = Mathf.Clamp(TimeManager.Instance.MasterSource.TotalTime - objSet[i].startAnimTime, 0f, t);
				float y = DALTETECEasing.EaseOutCubic(animTime, startPosition.y, endPosition.y - startPosition.y, t);
				float x = DALTETECEasing.EaseOutCubic(animTime, startPosition.x, endPosition.x - startPosition.x, t);
				float a = DALTETECEasing.EaseInOutCubic(animTime, 1f, -1f, t);
				objSet[i].obj.transform.position = new Vector3(x, y);
				objSet[i].rndr.color = new Color(1f, 1f, 1f, a);
				if(animTime >= t) 
				{
					objSet[i].obj.SetActive(false);
					objSet[i].startAnimTime = -1f;
				}
			}
		}
		return count;
	}
	#endregion Internal Protected Methods
	
	#region Shop panels stuff
		
	/// <summary>
	/// Eases the scale by scaleChange over blinkInterval, then flips direction and starts from the
	/// reached scale. For example, 1.0 → 1.2 in 0.3 s, then 1.2 → 1.0. This does nothing until
	/// OnEnable sets startBlinkTime, or once the target is cleared or hidden.
	/// </summary>
	private void UpdateBlinkScale(float now)
	{
		if(null == blinkTarget || !blinkTarget.gameObject.activeInHierarchy) return;
		if(startBlinkTime < 0f) return;
		
		float t = Mathf.Clamp(now - startBlinkTime, 0f, blinkInterval);
		blinkScale = DALTETECEasing.EaseOutSine(t, startScale, scaleChange, blinkInterval);
		
		if(t >= blinkInterval)
		{
			// Exact float comparison works here because scaleChange only ever holds the literals
			// 0.2f and -0.2f.
			scaleChange = scaleChange == 0.2f ? -0.2f : 0.2f;
			startScale = blinkScale;
			startBlinkTime = now;
		}
		else blinkTarget.transform.localScale = Vector3.one * blinkScale;
	}
	
	/// <summary>
	/// Called once from Awake. It records the panels' starting positions for ResetShift. Each
	/// offset is the x distance that moves that panel onto the rows panel's starting x. For
	/// example, rows at 0 and store at 800 give -800.
	/// </summary>
	private void InitShift()
	{
		startRowsPanelPosition = firstRowsPanelPosition = rowsPanel.localPosition;
		firstStorePanelPosition = storePanel.localPosition;
		firstShopPanelPosition = shopPanel.localPosition;
		
		storeShiftOffsetX = startRowsPanelPosition.x - storePanel.localPosition.x;
		shopShiftOffsetX = startRowsPanelPosition.x - shopPanel.localPosition.x;
	}
	
	/// <summary>
	/// Puts all three panels back where Awake found them and cancels any slide. It is called from
	/// OnDisable.
	/// </summary>
	private void ResetShift()
	{
		rowsPanel.localPosition = firstRowsPanelPosition;
		storePanel.localPosition = firstStorePanelPosition;
		shopPanel.localPosition = firstShopPanelPosition;
		shiftingPanels = false;
	}
	
	private void StartStorePanelShift()
	{
		Debug.Log("@@ StartStorePanelShift");
		blinkTarget = null;
		
		// setting up panels
		buttonsParent.parent = storePanel;
		buttonsParent.localPosition = new Vector3(0f, buttonsParent.localPosition.y, 0f);
		totalScoreRow.parent = this.transform;
		storePanel.gameObject.SetActive(true);
		
		// The store panel ends at its start plus the offset, which is where the rows panel began.
		finalPanelPosition = storePanel.localPosition + storeShiftOffsetX * Vector3.right;
		startRowsPanelPosition = rowsPanel.localPosition;
		startPanelPosition = storePanel.localPosition;
		shiftXChange = storeShiftOffsetX;
		shiftingPanels = true;
		shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1f;
		shiftingPanel = storePanel;
		
		(storePanel.FindChild("PopupElements/tfTitle").gameObject.GetComponent<UITextField>()).text = StrawberryDataLoader.Instance.GetLocaleString("web_get_now");
		
		playAgainButton.gameObject.SetActive(true);
		shopButton.gameObject.SetActive(true);
	}
	
	private void StartShopPanelShift()
	{
		// The score row is lifted out of the rows panel so it does not slide off with it.
		totalScoreRow.parent = this.transform;
		Debug.Log("@@ StartShopPanelShift");
		shopPanel.gameObject.SetActive(true);
			
		finalPanelPosition = shopPanel.localPosition + shopShiftOffsetX * Vector3.right;
		startRowsPanelPosition = rowsPanel.localPosition;
		startPanelPosition = shopPanel.localPosition;
		shiftXChange = shopShiftOffsetX;
		shiftingPanels = true;
		shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1f;
		shiftingPanel = shopPanel;
			
		// Fills the panel from the item or boost chosen in OnEnable and shows the matching
		// picture, the suitcase or the boost icon.
		switch(shopDestination)
		{
		case UIShopPage.ShopType.Dress:
			(shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent<UITextField>()).text = shopManager.itemToShowAfterReward.GetTitle();
			(shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent<UITextField>()).text = shopManager.itemToShowAfterReward.GetDescription();
			shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(true);
			shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(false);
			
			shopManager.itemToShowAfterReward.OnShow();
			break;
		case UIShopPage.ShopType.Boost:
			(shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent<UITextField>()).text = boostsManager.boostToShowAfterReward.GetTitle();
			(shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent<UITextField>()).text = boostsManager.boostToShowAfterReward.GetDescription();
			shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(false);
			shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(true);
			
			boostsManager.boostToShowAfterReward.OnShow();
			break;
		}
		
		playAgainButton.gameObject.SetActive(true);
		shopButton.gameObject.SetActive(true);
		
		if(StrawberryOmniataManager.Instance != null)
			StrawberryOmniataManager.Instance.TrackUiPopup("shop_panel");
	}
	
	/// <summary>
	/// During the one-second lead-in, t is negative. Mathf.Max holds the panel at its start, and
	/// the rows panel stays where it began, because start x plus the offset equals the rows x.
	/// After shiftTime, both snap to their final x and the slide ends.
	/// </summary>
	private void UpdatePanelsShift(float now)
	{
		if(shiftingPanels)
		{
			float t = now - shiftStartTime;
			if(t < shiftTime)
			{
				float x = DALTETECEasing.EaseInCubic(Mathf.Max(0f, t), startPanelPosition.x, shiftXChange, shiftTime);
				shiftingPanel.localPosition = new Vector3(x, startPanelPosition.y, 0f);
				// The rows panel keeps the same distance from the moving panel. With the example
				// offset of -800, the store panel goes 800 → 0 while the rows panel goes 0 → -800.
				rowsPanel.localPosition = new Vector3(x + shiftXChange, startRowsPanelPosition.y, 0f);
			}
			else
			{
				shiftingPanel.localPosition = new Vector3(finalPanelPosition.x, startPanelPosition.y, 0f);
				rowsPanel.localPosition = new Vector3(finalPanelPosition.x + shiftXChange, startRowsPanelPosition.y, 0f);
				shiftingPanels = false;
			}
		}
	}
		
	#endregion Shop panels stuff
	
	#region Internal Private Methods
	
	/// <summary>
	/// Clears rewardEnded so Update's end-of-counting step can run again for this showing, and
	/// hides both panels.
	/// </summary>
	void OnShow(UIPage page)
	{
		rewardEnded = false;
		storePanel.gameObject.SetActive(false);
		shopPanel.gameObject.SetActive(false);
	}
	
	void OnEnable()
	{
		// Setup runs only when this page is UIManager's active page. OnDisable has the same guard.
		if(null == UIManager.Instance.ActivePage || UIManager.Instance.ActivePage.gameObject != gameObject) return;
		
		// Reverses any earlier slide, which moved this row to the page root.
		totalScoreRow.parent = transform.FindChild("RewardPopupElements");
		totalScoreRow.localPosition = new Vector3(0f, totalScoreRow.localPosition.y, 0f);

		transform.FindChild("RewardPopupElements/TotalScoreRow/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/TotalScoreRow/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/TotalScoreRow/BG").animation.Stop();

		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Stop();

		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Stop();

		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation["reward_rows_anim"].time = 0f;
		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Sample();
		transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Stop();

		// Counting starts with the first threshold as the next one to reach.
		thresholdIndex = 0;
		nextTimeToShowStorePanel++;
		
		rewardCompleted = false;
		localTotalPlayerCoins = StrawberryPersistentData.Instance.GetTotalCoins();
		
		submitButton.gameObject.SetActive(true);
		submitButton.State = UIButton.StateType.DISABLED;
		
		tfTotalScoreLabel.text = StrawberryDataLoader.Instance.GetLocaleString("web_totalscore");
		
		shopDestination = UIShopPage.ShopType.Dress;
		Manager<UIDatas>.Get().wantedShopPage = shopDestination;
		buttonsParent.parent = transform;
		buttonsParent.localPosition = Vector3.zero;
		
		// The row icon, the flying sprites and the bonus bar all use the selected character's
		// fruit sprite, and the bar is tinted with that fruit's color.
		selectedFruitType = Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit();
		fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
		fruitIconPrefab = transform.FindChild("RewardPopupElements/RewardRow3/FruitIcon").gameObject;

		transform.FindChild("RewardPopupElements/RewardRow3/BonusBar/FruitIcon").GetComponent<SpriteRenderer>().sprite = fruitIcon.sprite;
		bonusBar.ResetBar(Manager<UIDatas>.Get().GetFruitColor(selectedFruitType));
		
		// Builds a fresh pool of 10 clones of the row's fruit icon each time the page is shown.
		// OnDisable destroys them.
		for(int i = 0; i < animatedFruits.Length; i++)
		{
			animatedFruits[i] = new AnimatedObject();
			animatedFruits[i].obj = Instantiate(fruitIconPrefab) as GameObject;
			animatedFruits[i].rndr = animatedFruits[i].obj.GetComponent<SpriteRenderer>();
			animatedFruits[i].obj.SetActive(false);
			animatedFruits[i].obj.name = "AnimFruit_" + (i+1);
			animatedFruits[i].startAnimTime = -1f;
		}
		
		localTotalScore = 0;
		
		StrawberryPersistentData.Instance.Load();
		
		localCurrentMeters = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters());
		localMetersDelta = 0;

		StrawberryPersistentData.Instance.SetBestMeters(localCurrentMeters);
		
		localCurrentFruits = StrawberryGame.Instance.player.GetFruits();
		localFruitsDelta = 0;
		localFruitsBonus = 0;
		
		localCurrentCoins = StrawberryGame.Instance.player.GetCoins();
		localCoinsDelta = 0;

		// Rounds meters up to whole hundreds. For example, 250 m gives 2 + 1 = 3, and 200 m gives
		// 2 + 0 = 2.
		localCoinsFromMeters = (localCurrentMeters / 100) + ((localCurrentMeters % 100) > 0 ? 1 : 0);
		localCoinsFromMetersDelta = 0;
		
		tfTotalScoreValue.text = "0";
		tfCurrentFruits.text = localCurrentFruits.ToString();
		tfCurrentBonus.text = localFruitsBonus.ToString();
		tfCurrentMeters.text = localMetersDelta.ToString();
		tfCurrentCoins.text = localCoinsDelta.ToString();

		tfCurrentFruits.ApplyParameters();
		tfCurrentCoins.ApplyParameters();
		tfCurrentMeters.ApplyParameters();

		// The label shows the total read before this run's coins are added. The next line stores
		// the new total straight away, while the coin phase counts the label up toward it.
		tfTotalPlayerCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
		StrawberryPersistentData.Instance.SetTotalCoins(localTotalPlayerCoins + localCurrentCoins);

		for(int i = 0; i < stars.Length; i++)
		{
			stars[i].Play();
		}

		// The intro plays at 1.2x speed from frame 0. startCountTimer is the clip's scaled end
		// time, for example a 2.4 s clip ends 2.0 s from now. Counting begins 0.8 s after that, in
		// Update.
		rewardAnim.Play(rewardAnimClip);
		rewardAnim[rewardAnimClip].speed = 1.2f;
		rewardAnim[rewardAnimClip].normalizedTime = 0f;
		rewardAnim.Sample();
		startCountTimer = TimeManager.Instance.MasterSource.TotalTime + rewardAnim[rewardAnimClip].length / rewardAnim[rewardAnimClip].speed;
		
		shopButton.transform.localScale = Vector3.one;
		// A buyable dress item comes before a buyable boost. In either case both buttons are
		// hidden, moved under the shop panel and set to pulse. They are shown again when a panel
		// slides in or the reward is skipped.
		if(shopManager.itemToShowAfterReward.IsValidAndBuyable())
		{
			playAgainButton.gameObject.SetActive(false);
			shopButton.gameObject.SetActive(false);
			
			buttonsParent.parent = shopPanel;
			Vector3 pos = buttonsParent.localPosition; pos.x = 0f;
			buttonsParent.localPosition = pos;
			
			blinkTarget = shopButton.transform;
			shopDestination = UIShopPage.ShopType.Dress;
			
			startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
		}
		else if(boostsManager.boostToShowAfterReward.IsValidAndBuyable())
		{
			playAgainButton.gameObject.SetActive(false);
			shopButton.gameObject.SetActive(false);
			buttonsParent.parent = shopPanel;
			Vector3 pos = buttonsParent.localPosition; pos.x = 0f;
			buttonsParent.localPosition = pos;
			
			blinkTarget = shopButton.transform;
			shopDestination = UIShopPage.ShopType.Boost;
			
			startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
		}
		else 
		{
			playAgainButton.gameObject.SetActive(true);
			shopButton.gameObject.SetActive(true);
			blinkTarget = null;
			startBlinkTime = -1f;
		}
		
		// Analytics run only when the tracking manager exists. The skin id is sent as extra data
		// only if the player owns that skin.
		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiMenu("reward");
			
			int coinBonuses = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Coin);
			int fruitBonuses = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Fruit);
			string deathReason = StrawberryGame.Instance.player.GetLastKillingObstacle();
			string extraId = string.Empty;
			PuppySkin skin = StrawberryShopItemsManager.Instance.GetSelectedPuppySkin();
			if(skin.owned)
				extraId = skin.id;
			int duration = Mathf.RoundToInt(StrawberryGame.Instance.player.GetLastRunTime());
			StrawberryOmniataManager.Instance.TrackRun(StrawberryShopItemsManager.Instance.GetSelectedDress().id, localCurrentCoins, coinBonuses, localCurrentMeters, localCurrentFruits, fruitBonuses, deathReason, extraId, duration);
		}
	}
	
	/// <summary>
	/// Returns the page to its idle state: animations stopped, timers cleared, panels back in
	/// place, counters white and set to "0", and the fruit sprites destroyed.
	/// </summary>
	void OnDisable()
	{
		if(null == UIManager.Instance.ActivePage || UIManager.Instance.ActivePage.gameObject != gameObject) return;
		
		rewardAnim.Stop();
		ResetReward();
		ResetShift();
		
		tfCurrentFruits.gameObject.SetActive(true);
		
		tfCurrentFruits.color = Color.white;
		tfCurrentCoins.color = Color.white;
		tfCurrentMeters.color = Color.white;
		
		tfCurrentBonus.text = "0";
		tfCurrentFruits.text = "0";
		tfCurrentCoins.text = "0";
		tfCurrentMeters.text = "0";
		tfTotalScoreValue.text = "0";
		
		for(int i = 0; i < animatedFruits.Length; i++)
		{
			if(null == animatedFruits[i].obj) continue;
			GameObject.DestroyImmediate(animatedFruits[i].obj);
		}
	}

#region Signals
	/// <summary>
	/// The help popup is pushed on top without leaving the page, and, unlike the other buttons, it
	/// is not blocked during a slide.
	/// </summary>
	private void Signal_OnHelpButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIManager>.Get().PushPopup("HelpPopup");
	}
	
	/// <summary>
	/// Ignored while a panel is sliding. Otherwise it unloads any single loaded cake, quits the
	/// game and opens the shop on the stored destination.
	/// </summary>
	private void Signal_OnShopButtonRelease(UIButton button)
	{
		if(shiftingPanels) return;
		
		if(null != Manager<StrawberryRecipesManager>.Get().GetSingleRecipe())
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		Manager<StrawberryGame>.Get().QuitGame();
		
		Manager<UIDatas>.Get().wantedShopPage = shopDestination;
		Manager<UIManager>.Get().GoToPage("ShopPage");
	}
	
	/// <summary>
	/// The current game is quit before the in-game page opens, and a new game is started after it.
	/// </summary>
	private void Signal_OnPlayAgainButtonRelease(UIButton button)
	{
		if(shiftingPanels) return;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<StrawberryGame>.Get().QuitGame();
		
		Manager<UIManager>.Get().GoToPage("IngamePage");
		Manager<StrawberryGame>.Get().StartGame(false);
	}
	
	/// <summary>
	/// If the recipe to show has already been shown, its ingredients and recipe are loaded into the
	/// manager before the cook lab opens. Otherwise any loaded cake is unloaded and the categories
	/// page opens.
	/// </summary>
	private void Signal_OnCookLabButtonRelease(UIButton button)
	{
		if(shiftingPanels) return;
			
		if(recipesManager.recipeToShowAfterReward.HasBeenShown())
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
			Manager<StrawberryGame>.Get().QuitGame();
			
			Manager<StrawberryRecipesManager>.Get().UpdateIngredients(recipesManager.GetSingleRecipe().GetIngredients());
			Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(recipesManager.GetSingleRecipe());
			
			Manager<UIManager>.Get().GoToPage("CookLabPage");
		}
		else
		{
			if(null != Manager<StrawberryRecipesManager>.Get().GetSingleRecipe())
			{
				Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
			}

			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
			Manager<StrawberryGame>.Get().QuitGame();
			
			Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
		}

	}
	
	private void Signal_OnHomeButtonRelease(UIButton button)
	{
		if(shiftingPanels) return;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<StrawberryGame>.Get().QuitGame();
		
		Manager<UIManager>.Get().GoToPage("StartPage");
	
	}
	
	/// <summary>
	/// Sends the final total score to the object tagged for the highscore API, then hides the
	/// button so it can be pressed only once per showing.
	/// </summary>
	private void Signal_OnSubmitButtonRelease(UIButton button)
	{
		GameObject.FindGameObjectWithTag("NorronorAPI").GetComponent<NorronorAPIManager>().SaveHighscore(localTotalScore);
		
		submitButton.gameObject.SetActive(false);
	}
	
	#endregion Signals

	/// <summary>
	/// Caches the managers, the star particles, the fruit icon and the world positions of both
	/// fruit icons. The flying fruit travel between those positions. It also records the panel
	/// positions through InitShift.
	/// </summary>
	void Awake()
	{
		recipesManager = StrawberryRecipesManager.Instance;
		shopManager = StrawberryShopItemsManager.Instance;
		boostsManager = StrawberryBoostsManager.Instance;
		stars = gameObject.GetComponentsInChildren<ParticleSystem>();
		
		fruitIcon = transform.FindChild("RewardPopupElements/RewardRow3/FruitIcon").GetComponent<SpriteRenderer>();
		fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
		
		fruitIconPrefab = transform.FindChild("RewardPopupElements/RewardRow3/FruitIcon").gameObject;
		startFruitPosition = transform.FindChild("RewardPopupElements/RewardRow3/FruitIcon").transform.position;
		endFruitPosition = transform.FindChild("RewardPopupElements/RewardRow3/BonusBar/FruitIcon").transform.position;
		
		
		for(int i = 0; i < stars.Length; i++)
		{
			// The stars draw one step above the total score row's background.
			stars[i].renderer.sortingOrder = transform.FindChild("RewardPopupElements/TotalScoreRow/BG").GetComponent<UINineSlice>().sortingOrder + 1;
		}
		
		rewardAnim = gameObject.GetComponentInChildren<Animation>();
		rewardAnimClip = "strawberry_reward_anim_web";
		fruitsAnim = transform.FindChild("RewardPopupElements/RewardRow3/BonusBar/FruitIcon").animation;
		
		buttonsParent = playAgainButton.transform.parent;
		
		InitShift();
	}
	
	/// <summary>
	/// Seconds per counted unit, set when counting starts.
	/// </summary>
	protected float fruitsCountDt;
	protected float coinsCountDt;
	protected float metersCountDt;
	
	/// <summary>
	/// addingObjectsTimer is when the next flying fruit is due. textTimer limits counter text
	/// updates to one every 0.066 s.
	/// </summary>
	protected float addingObjectsTimer = -1f;
	protected float textTimer = -1f;
	
	/// <summary>
	/// Each frame, the slide and blink run first, then the counting phases, then the end-of-reward
	/// check, the flying fruit and the tap handling. Within a frame, blocks are checked in the
	/// order fruits, coins, meters, so a phase armed by a later block starts counting on the next
	/// frame.
	/// </summary>
	void Update()
	{
		float now = TimeManager.Instance.MasterSource.TotalTime;
		UpdatePanelsShift(now);
		UpdateBlinkScale(now);
		
		if(startCountTimer > 0f)
		{
			if(now - startCountTimer > 0.8f)
			{
				startCountTimer = -1f;
				
				addingMeters = true;
				
				metersCountTimer = now;
				fruitCountTimer = now;
				
				addingObjectsTimer = now;
				textTimer = now;
				
				// Delays shrink as amounts grow. For 105 fruits, InverseLerp gives 0.5, so the
				// delay is 0.016 s per fruit. At 10 or fewer fruits it is 0.024 s, and at 200 or
				// more it is 0.008 s. For 1050 meters it is 0.004 s per meter.
				fruitsCountDt = Mathf.Lerp(0.024f, 0.008f, Mathf.Clamp01(Mathf.InverseLerp(10f , 200f, (float)localCurrentFruits)));
				coinsCountDt = Mathf.Lerp(0.024f, 0.008f, Mathf.Clamp01(Mathf.InverseLerp(10f , 200f, (float)localCurrentCoins)));
				metersCountDt = Mathf.Lerp(0.006f, 0.002f, Mathf.Clamp01(Mathf.InverseLerp(100f , 2000f, (float)localCurrentMeters)));
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
			}
		}
		
		if(!rewardCompleted)
		{
			if(addingFruits)
			{
				// This is a loop, not an if, so several units are counted in one frame when the
				// delay is shorter than a frame. At 0.008 s and 60 fps, that is about two fruits
				// per frame.
				while(localFruitsDelta < localCurrentFruits && fruitCountTimer < now) 
				{
					if(!transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.isPlaying)
						transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Play();
					
					localFruitsDelta++;
					fruitCountTimer += fruitsCountDt;
					// A bonus is awarded when the count reaches a threshold, as when skipping. The
					// length check comes first, so the index is never read past the last
					// threshold.
					if(thresholdIndex < bonusThresholds.Length && localFruitsDelta >= bonusThresholds[thresholdIndex])
					{
						localFruitsBonus = bonusThresholds[thresholdIndex];
						bonusBar.UpdateNotch(thresholdIndex);
						thresholdIndex++;
						bonusAdder++;
					}
					// The bonus is shown as it grows, but it joins the total only when fruit
					// counting ends.
					tfCurrentBonus.text = localFruitsBonus.ToString();
					
					tfTotalScoreValue.text = (localTotalScore).ToString();
					
					bonusBar.UpdateBar(localFruitsDelta);
				}
				
				// This is also true at once when the run has 0 fruits, so the phase ends on its
				// first frame.
				if(localFruitsDelta == localCurrentFruits)
				{
					fruitCountTimer = -1f;
					addingObjectsTimer = now;
					textTimer = now;
					addingFruits = false;
					localTotalScore += localFruitsBonus;
					tfTotalScoreValue.text = localTotalScore.ToString();
					transform.FindChild("RewardPopupElements/RewardRow3/Poof").GetComponent<ParticleSystem>().renderer.sortingOrder = tfCurrentBonus.sortingOrder + 1;
					transform.FindChild("RewardPopupElements/RewardRow3/Poof").GetComponent<ParticleSystem>().Play();
					transform.FindChild("RewardPopupElements/TotalScoreRow/Poof").GetComponent<ParticleSystem>().renderer.sortingOrder = tfTotalScoreValue.sortingOrder + 1;
					transform.FindChild("RewardPopupElements/TotalScoreRow/Poof").GetComponent<ParticleSystem>().Play();
					
					transform.FindChild("RewardPopupElements/RewardRow3/BG").animation["reward_rows_anim"].time = 0f;
					transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Sample();
					transform.FindChild("RewardPopupElements/RewardRow3/BG").animation.Stop();
					
					rewardCompleted = true;
					// The fruit counter counts down the fruits still to add, so it reads 0 here
					// before it is hidden.
					tfCurrentFruits.text = (localCurrentFruits - localFruitsDelta).ToString();
					tfCurrentFruits.gameObject.SetActive(false);
					submitButton.State = UIButton.StateType.NORMAL;
					
					tfCurrentFruits.color = finishCountColor;
					tfCurrentFruits.ApplyParameters();
				}
				
				// Sends one fruit every 0.15 s. When all 10 are in flight, the tick is skipped,
				// but the timer still advances, so the loop always ends.
				while(addingObjectsTimer <= now)
				{
					AnimatedObject obj = GetFreeAnimatedObject(animatedFruits);
					if(obj != null)
					{
						obj.obj.SetActive(true);
						obj.obj.transform.position = startFruitPosition;
						obj.startAnimTime = addingObjectsTimer;
					}
					addingObjectsTimer += 0.15f;
				}
				
				// Ticks missed since textTimer are stepped past, not replayed, so each frame
				// updates the text at most once.
				if(textTimer < now)
				{
					while(textTimer <= now) textTimer += 0.066f;
					tfCurrentFruits.text = (localCurrentFruits - localFruitsDelta).ToString();
					fruitsAnim.Play("counter_inc", PlayMode.StopAll);
					AnimationState state = fruitsAnim["counter_inc"];
					state.speed = 1.25f;
					state.normalizedTime = 0f;
				}
			}
			
			if(addingCoins)
			{
				while(localCoinsDelta < localCurrentCoins && coinsCountTimer < now)
				{
					if(!transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.isPlaying)
						transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Play();
					
					localCoinsDelta++;
					// Each coin adds one point to the score and one to the displayed player coin
					// total.
					localTotalScore++;
					localTotalPlayerCoins++;
					coinsCountTimer += coinsCountDt;
				}
				
				// Coins done: fruit counting is armed from now, and the coin label switches to the
				// stored total.
				if(localCoinsDelta == localCurrentCoins)
				{
					coinsCountTimer = -1f;
					fruitCountTimer = now;
					addingCoins = false;
					addingFruits = true;
					transform.FindChild("RewardPopupElements/RewardRow2/Poof").GetComponent<ParticleSystem>().renderer.sortingOrder = tfCurrentCoins.sortingOrder;
					transform.FindChild("RewardPopupElements/RewardRow2/Poof").GetComponent<ParticleSystem>().Play();
					
					transform.FindChild("RewardPopupElements/RewardRow2/BG").animation["reward_rows_anim"].time = 0f;
					transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Sample();
					transform.FindChild("RewardPopupElements/RewardRow2/BG").animation.Stop();

					Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardAccomplished();
					
					tfCurrentCoins.text = localCoinsDelta.ToString();
					tfTotalScoreValue.text = (localTotalScore).ToString();
					tfTotalPlayerCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
					
					tfCurrentCoins.color = finishCountColor;
					tfCurrentCoins.ApplyParameters();
				}
				
				if(textTimer < now)
				{
					while(textTimer <= now) textTimer += 0.066f;
					tfCurrentCoins.text = localCoinsDelta.ToString();
					tfTotalScoreValue.text = (localTotalScore).ToString();
					tfTotalPlayerCoins.text = localTotalPlayerCoins.ToString();
				}
			}
			
			if(addingMeters)
			{
				// Each meter adds one point to the score. With 0 meters, the phase finishes at
				// once and arms coins.
				while(localMetersDelta < localCurrentMeters && metersCountTimer < now)
				{
					if(!transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.isPlaying)
						transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Play();
			
					localMetersDelta++;
					localCoinsFromMetersDelta++;
					localTotalScore++;
					
					metersCountTimer += metersCountDt;
				}
				
				if(localMetersDelta == localCurrentMeters)
				{
					addingObjectsTimer = now;
					textTimer = now;
					coinsCountTimer = now;
					metersCountTimer = -1f;
					addingMeters = false;
					addingCoins = true;
					
					transform.FindChild("RewardPopupElements/RewardRow1/Poof").GetComponent<ParticleSystem>().renderer.sortingOrder = tfCurrentMeters.sortingOrder + 1;
					transform.FindChild("RewardPopupElements/RewardRow1/Poof").GetComponent<ParticleSystem>().Play();
					
					transform.FindChild("RewardPopupElements/RewardRow1/BG").animation["reward_rows_anim"].time = 0f;
					transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Sample();
					transform.FindChild("RewardPopupElements/RewardRow1/BG").animation.Stop();
					
					tfCurrentMeters.text = localMetersDelta.ToString();
					tfTotalScoreValue.text = localTotalScore.ToString();
					
					tfCurrentMeters.color = finishCountColor;
					tfCurrentMeters.ApplyParameters();
				}
				
				if(textTimer < now)
				{
					while(textTimer <= now) textTimer += 0.066f;
					tfCurrentMeters.text = localMetersDelta.ToString();
					tfTotalScoreValue.text = localTotalScore.ToString();
				}
			}
			
		}
		
		// Runs once per showing after counting ends or is skipped. The store panel wins when the
		// showing counter equals the configured count. Otherwise the shop panel slides in if an
		// item or boost is buyable. OnShow clears rewardEnded.
		if(!rewardEnded && startCountTimer < 0f && !addingCoins && !addingFruits && !addingMeters)
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
			if(nextTimeToShowStorePanel == StrawberryDataLoader.Instance.GetTimesToShowStorePanel())
			{
				StartStorePanelShift();
				nextTimeToShowStorePanel = 0;
			}
			else if(
				shopManager.itemToShowAfterReward.IsValidAndBuyable() ||
				boostsManager.boostToShowAfterReward.IsValidAndBuyable()
			) StartShopPanelShift();
			
			rewardEnded = true;
		}
		
		// The flying fruit take 0.5 s to reach the bonus bar icon.
		UpdateAnimatedObject(animatedFruits, startFruitPosition, endFruitPosition, 0.5f);
		
		for (int i = 0; i < Input.touchCount; ++i) 
		{
			Touch touch = Input.GetTouch(i);
			// Only finger ids 0 to 3 are handled.
			if(touch.fingerId < 0 || touch.fingerId >= 4) continue;
			switch(touch.phase)
			{
			case TouchPhase.Began:
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
			case TouchPhase.Canceled:
				break;
			case TouchPhase.Ended:
				// While the intro animation is unfinished, a tap returns from Update entirely. Any
				// further touches this frame are ignored.
				if(elementsAnimation["strawberry_reward_anim"].normalizedTime < 1f) return;
				tfCurrentFruits.color = finishCountColor;
				tfCurrentFruits.ApplyParameters();
				tfCurrentCoins.color = finishCountColor;
				tfCurrentCoins.ApplyParameters();
				// The skip writes the final values first. ResetReward then stops the timers and
				// hides the flying fruit, which lets the end-of-reward check run.
				CompleteReward();
				ResetReward();
				
				break;
			}
		}
	}
	#endregion Internal Private Methods
}
