/*
 * Shows the end-of-run reward screen. On enable it banks the run's fruits and coins into
 * persistent data at once. It then plays an entrance clip and, once the clip ends, counts the
 * on-screen numbers up from the old totals: fruits first, then coins, with pooled icons flying
 * from the reward rows to the total rows. When counting ends, or a touch skips it, the page
 * records achievements. It then slides in a cake or shop panel that pushes the rows panel aside,
 * with the page's buttons moved onto that panel. Button handlers quit the game and switch pages,
 * and they are ignored while a panel is sliding.
 */
using UnityEngine;
using DALTETEC.Math;
using TorroVex.Shop;

/// <summary>
/// Shows the rewards and cooltexts for the player after losing
/// </summary>
[AddComponentMenu("TorroVex/UI/UIRewardPage")]
public class UIRewardPage : MonoBehaviour
{
    /// <summary>
    /// Singletons cached in Awake. Their recipeToShowAfterReward, itemToShowAfterReward and
    /// boostToShowAfterReward decide which side panel, if any, slides in after counting.
    /// </summary>
    protected StrawberryRecipesManager recipesManager = null;
    protected StrawberryShopItemsManager shopManager = null;
    protected StrawberryBoostsManager boostsManager = null;
    /// <summary>
    /// Found by child path in Awake. The current fields show how much of the run's gain has been
    /// counted; the total fields show the saved total as it counts up.
    /// </summary>
    protected UITextField tfCurrentFruits;
    protected UITextField tfCurrentCoins;
    protected UITextField tfTotalFruits;
    protected UITextField tfTotalCoins;
    /// <summary>
    /// Every ParticleSystem under the page. Awake raises their sorting order above the popup
    /// background, and OnEnable plays them.
    /// </summary>
    protected ParticleSystem[] stars;

    /// <summary>
    /// localCurrentFruits and localCurrentCoins are the run's gains, which are the counting
    /// targets. The matching Delta fields count from 0 up to those targets.
    /// </summary>
    protected int localCurrentFruits = 0;
    protected int localFruitsDelta = 0;
    protected int localCurrentCoins = 0;
    protected int localCoinsDelta = 0;
    protected int localCurrentMeters = 0;

    /// <summary>
    /// Saved totals read before the run's gains are added. They are incremented in step with the
    /// deltas, so the display ends at old total plus run gain.
    /// </summary>
    protected int localTotalFruits = 0;
    protected int localTotalCoins = 0;

    /// <summary>
    /// Phase flags: fruits count first, then coins. The end-of-reward block in Update waits until
    /// all three are false.
    /// </summary>
    protected bool addingFruits = false;
    protected bool addingCoins = false;
    protected bool addingMeters = false;
    protected bool rewardEnded = false;

    /// <summary>
    /// A value of -1 means not running. startCountTimer is the time the entrance clip ends. The
    /// fruit and coin timers hold the scheduled time of the next one-unit increment.
    /// </summary>
    protected float startCountTimer = -1;
    protected float fruitCountTimer = -1;
    protected float coinsCountTimer = -1;
    protected float metersCountTimer = -1;

    /// <summary>
    /// Tint put on the current-gain counters once counting finishes or is skipped.
    /// </summary>
    protected Color finishCountColor = new Color(0.8784F, 0.5686F, 0.6867F);
    /// <summary>
    /// World positions captured once in Awake. Flying icons travel from a start to an end position.
    /// </summary>
    protected Vector3 startFruitPosition;
    protected Vector3 endFruitPosition;
    protected Vector3 startCoinsPosition;
    protected Vector3 endCoinsPosition;
    protected Vector3 endMetersPosition;

    /// <summary>
    /// Ten icons per kind, cloned in OnEnable and destroyed in OnDisable. At most ten of each kind
    /// fly at once; a spawn finds no free icon when all are busy and is skipped.
    /// </summary>
    protected AnimatedObject[] animatedFruits = new AnimatedObject[10];
    protected AnimatedObject[] animatedCoins = new AnimatedObject[10];

    protected SpriteRenderer fruitIcon;
    protected FruitType selectedFruitType;
    protected GameObject fruitIconPrefab;
    protected GameObject coinIconPrefab;
    protected Animation rewardAnim;
    protected string rewardAnimClip;
    protected Animation fruitsAnim;
    protected Animation coinsAnim;

    /// <summary>
    /// The first* positions are taken once in InitShift so ResetShift can restore the layout. The
    /// start* positions are retaken at the start of each shift. finalPanelPosition is where the
    /// sliding panel ends.
    /// </summary>
    protected Vector3 firstRowsPanelPosition;
    protected Vector3 firstCakePanelPosition;
    protected Vector3 firstShopPanelPosition;
    protected Vector3 startRowsPanelPosition;
    protected Vector3 startPanelPosition;
    protected Vector3 finalPanelPosition;
    /// <summary>
    /// X distance from each side panel to the rows panel. Sliding a panel by its offset puts it
    /// where the rows panel was.
    /// </summary>
    protected float cakeShiftOffsetX = 0;
    protected float shopShiftOffsetX = 0;
    protected bool shiftingPanels = false;
    /// <summary>
    /// shiftXChange is the offset of the panel currently sliding. shiftTime is the slide length in
    /// seconds after the start delay.
    /// </summary>
    protected float shiftXChange = 0;
    protected float shiftStartTime = -1f;
    protected float shiftTime = 0.5f;

    /// <summary>
    /// Parent of the play-again button, which is taken to hold all page buttons. OnEnable may
    /// re-parent it under a side panel so the buttons arrive with that panel.
    /// </summary>
    protected Transform buttonsParent;
    protected Transform shiftingPanel;
    /// <summary>
    /// Seconds per one-unit increment, set when counting starts.
    /// </summary>
    protected float fruitsCountDt;
    protected float coinsCountDt;

    /// <summary>
    /// Half-period of the button pulse: it grows for 0.3 s, then shrinks for 0.3 s.
    /// </summary>
    private const float blinkInterval = 0.3F;

    public UIButton inAppButton;
    public UIButton playAgainButton;
    public UIButton shopButton;
    public Transform btCookbookBlink;
    public Transform rowsPanel;
    public Transform cakePanel;
    public Transform cakePlaceholder;
    public Transform shopPanel;

    public Animation elementsAnimation;

    /// <summary>
    /// blinkTarget is the button that pulses; null stops pulsing. shopDestination picks both the
    /// shop panel's content and the shop tab opened by the shop button.
    /// </summary>
    private Transform blinkTarget = null;
    private UIShopPage.ShopType shopDestination = UIShopPage.ShopType.Dress;
    private float startBlinkTime = -1;
    /// <summary>
    /// The pulse starts at scale 1 with a change of +0.2. After each interval, startScale takes the
    /// reached scale and the change flips sign, so the scale runs 1 → 1.2 → 1 → 1.2.
    /// </summary>
    private float blinkScale = 1F;
    private float startScale = 1.0F;
    private float scaleChange = 0.2F;
    /// <summary>
    /// addingObjectsTimer is the scheduled time of the next icon spawn, in 0.15 s steps. textTimer
    /// is the next counter-text refresh, in 0.066 s steps.
    /// </summary>
    protected float addingObjectsTimer = -1;
    protected float textTimer = -1;

    /// <summary>
    /// One pooled flying icon with its renderer cached. A startAnimTime above 0 marks it as in
    /// flight; -1 marks it idle.
    /// </summary>
    public class AnimatedObject
    {
        public GameObject obj;
        public SpriteRenderer rndr;
        public float startAnimTime;
    }

    /// <summary>
    /// Jumps the display to its final values. The totals are reread from persistent data, which
    /// already hold the run's gains because OnEnable saved them. The touch handler in Update calls
    /// ResetReward right after this.
    /// </summary>
    private void CompleteReward()
    {
        localCoinsDelta = localCurrentCoins;
        localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        localFruitsDelta = localCurrentFruits;
        localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruitType);

        tfCurrentCoins.text = localCoinsDelta.ToString();
        tfCurrentFruits.text = localFruitsDelta.ToString();
        tfTotalCoins.text = localTotalCoins.ToString();
        tfTotalFruits.text = localTotalFruits.ToString();

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
    }

    /// <summary>
    /// Hides every pooled icon, clears the phase flags and timers, and zeroes the counted deltas.
    /// Text fields are left as they are. Because startCountTimer becomes -1, counting never
    /// resumes, and the end-of-reward block in Update can fire on the next frame.
    /// </summary>
    private void ResetReward()
    {
        for (int i = 0; i < animatedCoins.Length; i++)
        {
            if (null == animatedCoins[i].obj) continue;
            animatedCoins[i].obj.SetActive(false);
        }
        for (int i = 0; i < animatedFruits.Length; i++)
        {
            if (null == animatedFruits[i].obj) continue;
            animatedFruits[i].obj.SetActive(false);
        }

        addingCoins = false;
        addingFruits = false;
        addingMeters = false;

        addingObjectsTimer = -1f;
        textTimer = -1f;

        coinsCountTimer = -1;
        metersCountTimer = -1;
        fruitCountTimer = -1;
        startCountTimer = -1;

        localFruitsDelta = 0;
        localCoinsDelta = 0;
    }

    /// <summary>
    /// Returns the first icon whose object is inactive in the hierarchy, or null when all are busy.
    /// </summary>
    public static AnimatedObject GetFreeAnimatedObject(AnimatedObject[] objectsSet)
    {
        for (int i = 0; i < objectsSet.Length; i++)
        {
            if (!objectsSet[i].obj.activeInHierarchy)
            {
                return objectsSet[i];
            }
        }
        return null;
    }

    /// <summary>
    /// For each in-flight icon, elapsed time since its startAnimTime is clamped to 0..t. Position
    /// is eased from start to end, and alpha is eased from 1 down to 0. Z is set to 0. Once elapsed
    /// reaches t, the icon is hidden and marked idle. The count returned includes icons that
    /// finished on this call.
    /// </summary>
    public static int UpdateAnimatedObject(AnimatedObject[] objSet, Vector3 startPosition, Vector3 endPosition, float t)
    {
        int count = 0;

        for (int i = 0; i < objSet.Length; i++)
        {
            if (objSet[i].obj.activeInHierarchy && objSet[i].startAnimTime > 0)
            {
                ++count;
                // startAnimTime is the scheduled spawn time, which can be slightly before now. A
                // late spawn therefore begins partway along its path, keeping icons 0.15 s apart.
                float animTime = Mathf.Clamp(TimeManager.Instance.MasterSource.TotalTime - objSet[i].startAnimTime, 0, t);
                float newY = DALTETECEasing.EaseOutCubic(animTime, startPosition.y, endPosition.y - startPosition.y, t);
                float newX = DALTETECEasing.EaseOutCubic(animTime, startPosition.x, endPosition.x - startPosition.x, t);
                objSet[i].obj.transform.position = new Vector3(newX, newY);
                objSet[i].rndr.color = new Color(1F, 1F, 1F, DALTETECEasing.EaseInOutCubic(animTime, 1, -1, t));

                if (animTime >= t)
                {
                    objSet[i].obj.SetActive(false);
                    objSet[i].startAnimTime = -1f;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Does nothing without a target, with an inactive target, or when startBlinkTime is below 0.
    /// </summary>
    private void UpdateBlinkScale(float now)
    {
        if (null == blinkTarget ||
            !blinkTarget.gameObject.activeInHierarchy)
            return;

        if (startBlinkTime < 0) return;
        float animTime = Mathf.Clamp(now - startBlinkTime, 0, blinkInterval);
        blinkScale = DALTETECEasing.EaseOutSine(animTime, startScale, scaleChange, blinkInterval);
        if (animTime >= blinkInterval)
        {
            // The exact comparison works because scaleChange only ever holds 0.2F or -0.2F.
            scaleChange = scaleChange == 0.2F ? -0.2F : 0.2F;
            startScale = blinkScale;
            startBlinkTime = now;
        }
        else blinkTarget.localScale = Vector3.one * blinkScale;
    }

    /// <summary>
    /// Called from Awake. Example: rows panel at x=0 and cake panel at x=10 give
    /// cakeShiftOffsetX=-10. The cake panel then slides to 0 while the rows panel, drawn at panelX
    /// - 10, goes from 0 to -10.
    /// </summary>
    private void InitShift()
    {
        firstRowsPanelPosition = startRowsPanelPosition = rowsPanel.localPosition;
        firstCakePanelPosition = cakePanel.localPosition;
        firstShopPanelPosition = shopPanel.localPosition;

        cakeShiftOffsetX = startRowsPanelPosition.x - cakePanel.localPosition.x;
        shopShiftOffsetX = startRowsPanelPosition.x - shopPanel.localPosition.x;
    }

    /// <summary>
    /// Puts all three panels back where Awake found them and stops any slide. Called from OnDisable
    /// so the next showing starts from the original layout.
    /// </summary>
    private void ResetShift()
    {
        rowsPanel.localPosition = firstRowsPanelPosition;
        cakePanel.localPosition = firstCakePanelPosition;
        shopPanel.localPosition = firstShopPanelPosition;
        shiftingPanels = false;
    }

    /// <summary>
    /// The slide is scheduled one second ahead. UpdatePanelsShift holds the panel at its start
    /// during that delay, and the button handlers ignore presses because shiftingPanels is already
    /// true. The four buttons hidden by OnEnable are turned back on here, now parented under this
    /// panel. If the analytics manager exists, the popup is reported to it.
    /// </summary>
    private void StartCakePanelShift()
    {
        cakePanel.gameObject.SetActive(true);
        finalPanelPosition = cakePanel.localPosition + cakeShiftOffsetX * Vector3.right;
        startRowsPanelPosition = rowsPanel.localPosition;
        startPanelPosition = cakePanel.localPosition;
        shiftXChange = cakeShiftOffsetX;
        shiftingPanels = true;
        shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1;
        shiftingPanel = cakePanel;
        ((UITextField)cakePanel.FindChild("CakePopupElements/tfTitle").gameObject.GetComponent(typeof(UITextField))).text = recipesManager.recipeToShowAfterReward.GetTitle();
        ((UITextField)cakePanel.FindChild("CakePopupElements/tfDescription").gameObject.GetComponent(typeof(UITextField))).text = recipesManager.recipeToShowAfterReward.GetDescription();

        playAgainButton.gameObject.SetActive(true);
        shopButton.gameObject.SetActive(true);
        inAppButton.gameObject.SetActive(true);
        btCookbookBlink.gameObject.SetActive(true);

        recipesManager.recipeToShowAfterReward.OnShow();

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("cake_panel");
        }
    }

    /// <summary>
    /// Same scheduling as the cake shift. shopDestination, set in OnEnable, decides between the
    /// dress item and the boost, and which of the two art children is shown. Any other ShopType
    /// leaves the popup text and art unchanged.
    /// </summary>
    private void StartShopPanelShift()
    {
        shopPanel.gameObject.SetActive(true);
        finalPanelPosition = shopPanel.localPosition + shopShiftOffsetX * Vector3.right;
        startRowsPanelPosition = rowsPanel.localPosition;
        startPanelPosition = shopPanel.localPosition;
        shiftXChange = shopShiftOffsetX;
        shiftingPanels = true;
        shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1;
        shiftingPanel = shopPanel;

        switch (shopDestination)
        {
            case UIShopPage.ShopType.Dress:
            {
                ((UITextField)shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent(typeof(UITextField))).text = shopManager.itemToShowAfterReward.GetTitle();
                ((UITextField)shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent(typeof(UITextField))).text = shopManager.itemToShowAfterReward.GetDescription();
                shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(true);
                shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(false);

                shopManager.itemToShowAfterReward.OnShow();
            }
            break;
            case UIShopPage.ShopType.Boost:
            {
                ((UITextField)shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent(typeof(UITextField))).text = boostsManager.boostToShowAfterReward.GetTitle();
                ((UITextField)shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent(typeof(UITextField))).text = boostsManager.boostToShowAfterReward.GetDescription();
                shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(false);
                shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(true);

                boostsManager.boostToShowAfterReward.OnShow();
            }
            break;
        }

        playAgainButton.gameObject.SetActive(true);
        shopButton.gameObject.SetActive(true);
        inAppButton.gameObject.SetActive(true);
        btCookbookBlink.gameObject.SetActive(true);

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("shop_panel");
        }
    }

    /// <summary>
    /// Eases the panel's X from its start by shiftXChange over shiftTime. The rows panel is always
    /// drawn at panel X plus shiftXChange, so the two keep a fixed gap. A negative elapsed time
    /// during the start delay is clamped to 0. After shiftTime, both panels snap to their final X
    /// and the slide ends.
    /// </summary>
    private void UpdatePanelsShift(float now)
    {
        if (shiftingPanels)
        {
            float animTimer = now - shiftStartTime;
            if (animTimer < shiftTime)
            {
                float newX = DALTETECEasing.EaseInCubic(Mathf.Max(0, animTimer), startPanelPosition.x, shiftXChange, shiftTime);
                shiftingPanel.localPosition = new Vector3(newX, startPanelPosition.y, 0);
                rowsPanel.localPosition = new Vector3(newX + shiftXChange, startRowsPanelPosition.y, 0);
            }
            else
            {
                shiftingPanel.localPosition = new Vector3(finalPanelPosition.x, startPanelPosition.y, 0);
                rowsPanel.localPosition = new Vector3(finalPanelPosition.x + shiftXChange, startRowsPanelPosition.y, 0);
                shiftingPanels = false;
            }
        }
    }

    /// <summary>
    /// Moves the recipe manager's single cake under the placeholder at half scale and local origin,
    /// then shows it.
    /// </summary>
    private void SingleCakeLoaded()
    {
        UICake singleRecipe = recipesManager.GetSingleRecipe();
        float containerScale = 0.5F;

        singleRecipe.transform.parent = cakePlaceholder;
        singleRecipe.transform.localScale = Vector3.one * containerScale;
        singleRecipe.transform.localPosition = Vector3.zero;
        singleRecipe.Show();
    }

    /// <summary>
    /// Clears rewardEnded so the end-of-reward block can run again. It also hides both side panels
    /// so that only a shift brings them into view.
    /// </summary>
    private void OnShow(UIPage page)
    {
        rewardEnded = false;

        if (recipesManager.recipeToShowAfterReward.IsValid())
        {
            SingleCakeLoaded();
        }

        cakePanel.gameObject.SetActive(false);
        shopPanel.gameObject.SetActive(false);        
    }
    
    /// <summary>
    /// Runs only while this page is UIManager's active page. OnDisable has the same guard.
    /// </summary>
    private void OnEnable()
    {
        if (UIManager.Instance.ActivePage == null ||
            UIManager.Instance.ActivePage.gameObject != gameObject)
            return;

        shopDestination = UIShopPage.ShopType.Dress;
        Manager<UIDatas>.Get().wantedShopPage = shopDestination;

        // Puts the buttons back under the page, undoing any re-parent to a side panel from an
        // earlier showing.
        buttonsParent.parent = transform;
        buttonsParent.localPosition = Vector3.zero;

        selectedFruitType = Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit();
        // The selected character's fruit sprite is used on both the reward row and the total row.
        // Pool clones below copy the reward-row icon, so they show it too.
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
        fruitIconPrefab = transform.FindChild("RewardPopupElements/RewardRow1/FruitIcon").gameObject;
        transform.FindChild("RewardPopupElements/ScoreRow4/FruitIcon").GetComponent<SpriteRenderer>().sprite = fruitIcon.sprite;

        // Pools are rebuilt on each enable by cloning the row icons. Clones stay hidden until
        // spawned.
        for (int i = 0; i < animatedFruits.Length; i++)
        {
            animatedFruits[i] = new AnimatedObject();
            animatedFruits[i].obj = (GameObject)Instantiate(fruitIconPrefab);
            animatedFruits[i].rndr = animatedFruits[i].obj.GetComponent<SpriteRenderer>();
            animatedFruits[i].obj.SetActive(false);
            animatedFruits[i].obj.name = "AnimFruit_" + (i + 1);
            animatedFruits[i].startAnimTime = -1;
        }

        for (int i = 0; i < animatedCoins.Length; i++)
        {
            animatedCoins[i] = new AnimatedObject();
            animatedCoins[i].obj = (GameObject)Instantiate(coinIconPrefab);
            animatedCoins[i].rndr = animatedCoins[i].obj.GetComponent<SpriteRenderer>();
            animatedCoins[i].obj.SetActive(false);
            animatedCoins[i].obj.name = "AnimCoin_" + (i + 1);
            animatedCoins[i].startAnimTime = -1;
        }

        // Totals are read before the run's gains are added and saved with the gains included, so
        // the run is banked before any animation. Example: 120 saved coins and 30 collected store
        // 150, and the display then counts from 120 up to 150 in 30 steps.
        StrawberryPersistentData.Instance.Load();
        localCurrentMeters = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters());
        StrawberryPersistentData.Instance.SetBestMeters(localCurrentMeters);
        localCurrentFruits = StrawberryGame.Instance.player.GetFruits();
        localFruitsDelta = 0;
        localCurrentCoins = StrawberryGame.Instance.player.GetCoins();
        localCoinsDelta = 0;

        localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruitType);

        tfCurrentFruits.text = localFruitsDelta.ToString();
        tfCurrentCoins.text = localCoinsDelta.ToString();
        tfTotalFruits.text = localTotalFruits.ToString();
        tfTotalCoins.text = localTotalCoins.ToString();

        tfCurrentFruits.ApplyParameters();
        tfCurrentCoins.ApplyParameters();

        StrawberryPersistentData.Instance.SetFruitQuantity(selectedFruitType, localTotalFruits + localCurrentFruits);
        StrawberryPersistentData.Instance.SetTotalCoins(localTotalCoins + localCurrentCoins);
        StrawberryPersistentData.Instance.Save();

        foreach (ParticleSystem p in stars)
            p.Play();

        // The clip is restarted from its first frame at 1.2x speed, and Sample applies that frame
        // at once. Counting is scheduled for when it ends: a 1.5 s clip ends 1.25 s later, and
        // Update adds another 0.8 s.
        rewardAnim.Play(rewardAnimClip);
        rewardAnim[rewardAnimClip].speed = 1.2F;
        rewardAnim[rewardAnimClip].normalizedTime = 0;
        rewardAnim.Sample();

        startCountTimer = TimeManager.Instance.MasterSource.TotalTime + rewardAnim[rewardAnimClip].length/rewardAnim[rewardAnimClip].speed;
        
        StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
        // Scales are reset because a pulse from an earlier showing can leave them anywhere between
        // 1 and 1.2.
        btCookbookBlink.localScale = Vector3.one;
        shopButton.transform.localScale = Vector3.one;
        // Button layout follows the same priority as the end-of-reward block: doable recipe, then
        // buyable dress item, then buyable boost. A first-time tutorial comes before all three. In
        // the recipe and shop cases all buttons are hidden and moved onto the panel, and the
        // Start*PanelShift call turns them back on.
        if (null != tutorialManager &&
            tutorialManager.firstTimeTutorial)
        {
            playAgainButton.gameObject.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(true);
            blinkTarget = btCookbookBlink;           
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        else
        {
            if (recipesManager.recipeToShowAfterReward.IsValidAndDoable())
            {
                playAgainButton.gameObject.SetActive(false);
                shopButton.gameObject.SetActive(false);
                inAppButton.gameObject.SetActive(false);
                btCookbookBlink.gameObject.SetActive(false);
                buttonsParent.parent = cakePanel;
                buttonsParent.localPosition = new Vector3(0, buttonsParent.localPosition.y, buttonsParent.localPosition.z);
                blinkTarget = btCookbookBlink;
                startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
            }
            else if(shopManager.itemToShowAfterReward.IsValidAndBuyable())
            {
                playAgainButton.gameObject.SetActive(false);
                shopButton.gameObject.SetActive(false);
                inAppButton.gameObject.SetActive(false);
                btCookbookBlink.gameObject.SetActive(false);
                buttonsParent.parent = shopPanel;
                buttonsParent.localPosition = new Vector3(0, buttonsParent.localPosition.y, buttonsParent.localPosition.z);
                blinkTarget = shopButton.transform;
                shopDestination = UIShopPage.ShopType.Dress;
                startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
            }
            else if(boostsManager.boostToShowAfterReward.IsValidAndBuyable())
            {
                playAgainButton.gameObject.SetActive(false);
                shopButton.gameObject.SetActive(false);
                inAppButton.gameObject.SetActive(false);
                btCookbookBlink.gameObject.SetActive(false);
                buttonsParent.parent = shopPanel;
                buttonsParent.localPosition = new Vector3(0, buttonsParent.localPosition.y, buttonsParent.localPosition.z);
                blinkTarget = shopButton.transform;
                shopDestination = UIShopPage.ShopType.Boost;
                startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
            }
            else
            {
                playAgainButton.gameObject.SetActive(true);
                shopButton.gameObject.SetActive(true);
                inAppButton.gameObject.SetActive(true);
                btCookbookBlink.gameObject.SetActive(true);
                blinkTarget = null;
                startBlinkTime = -1;
            }
        }

        // Only when the analytics manager exists. It reports the menu, then a run summary. The
        // puppy skin id is sent only if that skin is owned; otherwise it is an empty string.
        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiMenu("reward");

            int lastRunCoinCount = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Coin);
            int lastRunFruitCount = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Fruit);
            string lastKillerName = StrawberryGame.Instance.player.GetLastKillingObstacle();
            string puppySkin = string.Empty;

            PuppySkin puppySkinItem = StrawberryShopItemsManager.Instance.GetSelectedPuppySkin();
            if (puppySkinItem.owned)
            {
                puppySkin = puppySkinItem.id;
            }

            int runSeconds = Mathf.RoundToInt(StrawberryGame.Instance.player.GetLastRunTime());

            StrawberryOmniataManager.Instance.TrackRun(
                StrawberryShopItemsManager.Instance.GetSelectedDress().id,
                localCurrentCoins,
                lastRunCoinCount,
                localCurrentMeters,
                localCurrentFruits,
                lastRunFruitCount,
                lastKillerName,
                puppySkin,
                runSeconds
                );
        }
    }
    
    /// <summary>
    /// Stops the entrance clip, clears counting and panel layout, and restores white counter
    /// colors. It then destroys the pooled icons, which OnEnable clones again.
    /// </summary>
    private void OnDisable()
    {
        if (UIManager.Instance.ActivePage == null ||
            UIManager.Instance.ActivePage.gameObject != gameObject)
            return;

        rewardAnim.Stop();
        ResetReward();
        ResetShift();
        tfCurrentFruits.color = Color.white;
        tfCurrentCoins.color = Color.white;

        for (int i = 0; i < animatedCoins.Length; i++)
        {
            if (null == animatedCoins[i].obj) continue;
            DestroyImmediate(animatedCoins[i].obj);
        }
        for (int i = 0; i < animatedFruits.Length; i++)
        {
            if (null == animatedFruits[i].obj) continue;
            DestroyImmediate(animatedFruits[i].obj);
        }
    }

    /// <summary>
    /// Each button handler ignores presses while a panel is sliding, including the one-second delay
    /// before the slide. This one keeps the single cake loaded and opens the cook lab with that
    /// recipe and its ingredients set.
    /// </summary>
    private void Signal_OnCakeButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        Manager<StrawberryRecipesManager>.Get().UpdateIngredients(recipesManager.GetSingleRecipe().GetIngredients());
        Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(recipesManager.GetSingleRecipe());
        Manager<UIManager>.Get().GoToPage("CookLabPage");
    }

    /// <summary>
    /// Unloads the single cake if one is loaded. It passes shopDestination on so the shop opens on
    /// the Dress or Boost tab this page chose.
    /// </summary>
    private void Signal_OnShopButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if (Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        Manager<UIDatas>.Get().wantedShopPage = shopDestination;
        Manager<UIManager>.Get().GoToPage("ShopPage");
    }

    private void Signal_OnInAppButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if (Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        // Sets the category on the first UIInAppPage under UIManager, inactive ones included,
        // before switching to it.
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Characters;
        Manager<UIManager>.Get().GoToPage("InAppPage");
    }

    private void Signal_OnPlayAgainButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        // The page switch happens before the new game is started.
        Manager<UIManager>.Get().GoToPage("IngamePage");
        Manager<StrawberryGame>.Get().StartGame(false);
    }

    private void Signal_OnCookLabButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        // A recipe already shown opens the cook lab the same way as the cake button. Otherwise the
        // cake is unloaded and the cook categories page opens.
        if (recipesManager.recipeToShowAfterReward.HasBeenShown())
        {
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
            Manager<StrawberryGame>.Get().QuitGame();
            Manager<StrawberryRecipesManager>.Get().UpdateIngredients(
                recipesManager.GetSingleRecipe().GetIngredients());
            Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(
                recipesManager.GetSingleRecipe());
            Manager<UIManager>.Get().GoToPage("CookLabPage");
        }
        else
        {
            if (Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
                Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
            Manager<StrawberryGame>.Get().QuitGame();
            Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
        }
    }

    private void Signal_OnHomeButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if (Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        Manager<UIManager>.Get().GoToPage("StartPage");
    }

    /// <summary>
    /// Every lookup here depends on the hierarchy paths. FindChild returns null for a missing path,
    /// and the chained call then throws.
    /// </summary>
    private void Awake()
    {
        recipesManager = StrawberryRecipesManager.Instance;
        shopManager = StrawberryShopItemsManager.Instance;
        boostsManager = StrawberryBoostsManager.Instance;
        tfCurrentFruits = (UITextField)transform.FindChild("RewardPopupElements/RewardRow1/tfCurrentFruits").GetComponent(typeof(UITextField));
        tfCurrentCoins = (UITextField)transform.FindChild("RewardPopupElements/RewardRow2/tfCurrentCoins").GetComponent(typeof(UITextField));
        tfTotalFruits = (UITextField)transform.FindChild("RewardPopupElements/ScoreRow4/tfTotalFruits").GetComponent(typeof(UITextField));
        tfTotalCoins = (UITextField)transform.FindChild("RewardPopupElements/ScoreRow5/tfTotalCoins").GetComponent(typeof(UITextField));
        stars = gameObject.GetComponentsInChildren<ParticleSystem>();
        fruitIcon = (SpriteRenderer)transform.FindChild("RewardPopupElements/RewardRow1/FruitIcon").GetComponent(typeof(SpriteRenderer));
        // selectedFruitType still holds its default value here. OnEnable sets the real type and
        // sprite.
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
        fruitIconPrefab = transform.FindChild("RewardPopupElements/RewardRow1/FruitIcon").gameObject;
        coinIconPrefab = transform.FindChild("RewardPopupElements/ScoreRow5/MoneyIcon").gameObject;
        startFruitPosition = transform.FindChild("RewardPopupElements/RewardRow1/FruitIcon").transform.position;
        endFruitPosition = transform.FindChild("RewardPopupElements/ScoreRow4/FruitIcon").transform.position;
        startCoinsPosition = transform.FindChild("RewardPopupElements/RewardRow2/MoneyIcon1").transform.position;
        endCoinsPosition = transform.FindChild("RewardPopupElements/ScoreRow5/MoneyIcon").transform.position;

        for (int i = 0; i < stars.Length; i++)
        {
            // One above the popup background so the stars draw over it.
            stars[i].renderer.sortingOrder = transform.FindChild("RewardPopupElements/RewardPopupBGDown").GetComponent<UINineSlice>().sortingOrder + 1;
        }

        rewardAnim = gameObject.GetComponentInChildren<Animation>();
        rewardAnimClip = "strawberry_reward_anim";

        // The total-row icons play "counter_inc" on each counter refresh in Update.
        fruitsAnim = transform.FindChild("RewardPopupElements/ScoreRow4/FruitIcon").animation;
        coinsAnim = transform.FindChild("RewardPopupElements/ScoreRow5/MoneyIcon").animation;

        // Must run after the inspector references are set, since InitShift reads the panel
        // positions.
        buttonsParent = playAgainButton.transform.parent;
        InitShift();        
    }

    /// <summary>
    /// Order per frame: panel slide, button pulse, count start, fruit phase, coin phase,
    /// end-of-reward check, touch skip.
    /// </summary>
    private void Update()
    {
        float now = TimeManager.Instance.MasterSource.TotalTime;
        UpdatePanelsShift(now);
        UpdateBlinkScale(now);
        // Counting starts 0.8 s after the entrance clip ends. Time per unit falls from 0.024 s for
        // 10 or fewer items to 0.008 s for 200 or more. Example: 105 fruits give InverseLerp 0.5,
        // so 0.016 s each, about 1.7 s in all.
        if (startCountTimer > 0 && now - startCountTimer > 0.8F)
        {
            startCountTimer = -1;
            addingFruits = true;
            fruitCountTimer = now;
            addingObjectsTimer = now;
            textTimer = now;

            fruitsCountDt = Mathf.Lerp(0.024F, 0.008F, Mathf.Clamp01(Mathf.InverseLerp(10F, 200F, localCurrentFruits)));
            coinsCountDt = Mathf.Lerp(0.024F, 0.008F, Mathf.Clamp01(Mathf.InverseLerp(10F, 200F, localCurrentCoins)));

            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
        }
        if (addingFruits)
        {
            // Catches up several units per frame. The timer advances from its own value, not from
            // now, so the rate does not depend on frame rate. With zero fruits the loop does
            // nothing and the phase ends at once.
            while (localFruitsDelta < localCurrentFruits && fruitCountTimer < now)
            {
                ++localTotalFruits;
                localFruitsDelta++;
                fruitCountTimer += fruitsCountDt;
            }
            // Hands over to the coin phase and restarts the spawn and text timers from now.
            if (localFruitsDelta == localCurrentFruits)
            {
                fruitCountTimer = -1;
                coinsCountTimer = now;

                addingObjectsTimer = now;
                textTimer = now;

                addingFruits = false;
                addingCoins = true;
                tfCurrentFruits.text = localFruitsDelta.ToString();
                tfTotalFruits.text = localTotalFruits.ToString();
                tfCurrentFruits.color = finishCountColor;
            }

            // fruits object animation
            {
                // Spawns one icon per 0.15 s elapsed, catching up after a long frame. When the
                // pool is full the spawn is skipped but the timer still advances, so no burst
                // follows.
                while (addingObjectsTimer <= now)
                {
                    AnimatedObject obj = GetFreeAnimatedObject(animatedFruits);
                    if (obj != null)
                    {
                        obj.obj.SetActive(true);
                        obj.obj.transform.position = startFruitPosition;
                        obj.startAnimTime = addingObjectsTimer;
                    }
                    addingObjectsTimer += 0.15F;
                }
            }

            // text animation
            if (textTimer < now)
            {
                // update dt while saving frame sync
                while (textTimer <= now)
                {
                    // Fixed 0.066 s steps keep refreshes on a steady grid. Ticks missed during a
                    // long frame are dropped, giving at most one refresh per frame.
                    textTimer += 0.066f;
                }

                tfCurrentFruits.text = localFruitsDelta.ToString();
                tfTotalFruits.text = localTotalFruits.ToString();
                // Restarts the pulse from its first frame at 1.25x on each refresh. StopAll halts
                // any other clip on that Animation.
                fruitsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState counterGrowAnim = fruitsAnim["counter_inc"];
                counterGrowAnim.speed = 1.25f;
                counterGrowAnim.normalizedTime = 0;
            }
        }

        // Runs every frame, outside the phase check, so icons still in flight finish after their
        // phase ends.
        UpdateAnimatedObject(animatedFruits, startFruitPosition, endFruitPosition, 0.5F);

        if (addingCoins)
        {
            while (localCoinsDelta < localCurrentCoins && coinsCountTimer < now)
            {
                localCoinsDelta++;
                ++localTotalCoins;
                coinsCountTimer += coinsCountDt;
            }
            // Ends counting. The accomplished sound plays, and both counters get the final color.
            if (localCoinsDelta == localCurrentCoins)
            {
                coinsCountTimer = -1;
                metersCountTimer = now;

                addingCoins = false;
                addingMeters = false;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardAccomplished();
                tfCurrentCoins.text = localCoinsDelta.ToString();
                tfTotalCoins.text = localTotalCoins.ToString();
                tfCurrentFruits.color = finishCountColor;
                tfCurrentFruits.ApplyParameters();
                tfCurrentCoins.color = finishCountColor;
                tfCurrentCoins.ApplyParameters();
            }

            // coins object animation 
            {
                while (addingObjectsTimer <= now)
                {
                    AnimatedObject obj = GetFreeAnimatedObject(animatedCoins);
                    if (obj != null)
                    {
                        obj.obj.SetActive(true);
                        obj.obj.transform.position = startCoinsPosition;
                        obj.startAnimTime = addingObjectsTimer;
                    }
                    addingObjectsTimer += 0.15F;
                }
            }

            // text animation
            if (textTimer < now)
            {
                // update dt while saving frame sync
                while (textTimer <= now)
                {
                    textTimer += 0.066f;
                }

                tfCurrentCoins.text = localCoinsDelta.ToString();
                tfTotalCoins.text = localTotalCoins.ToString();
                coinsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState counterGrowAnim = coinsAnim["counter_inc"];
                counterGrowAnim.speed = 1.25f;
                counterGrowAnim.normalizedTime = 0;
            }
        }

        UpdateAnimatedObject(animatedCoins, startCoinsPosition, endCoinsPosition, 0.5F);

        // Runs once per showing, after counting finishes or is skipped. Achievements get coins as
        // index 0 and fruits as index 1, only when above zero. If neither panel's condition holds,
        // no panel slides and the buttons stay as OnEnable left them.
        if (!rewardEnded &&
            startCountTimer < 0 && 
            !addingCoins && !addingFruits && !addingMeters)
        {
            if (StrawberryAchievements.Instance != null)
            {
                if (localCurrentCoins > 0) StrawberryAchievements.Instance.TrackEvent(
                    StrawberryAchievements.Event.GatherCurrency, 0, localCurrentCoins);
                if (localCurrentFruits > 0) StrawberryAchievements.Instance.TrackEvent(
                    StrawberryAchievements.Event.GatherCurrency, 1, localCurrentFruits);
            }

            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();

            if (recipesManager.recipeToShowAfterReward.IsValidAndDoable())
            {
                StartCakePanelShift();
            }
            else if (shopManager.itemToShowAfterReward.IsValidAndBuyable() ||
                boostsManager.boostToShowAfterReward.IsValidAndBuyable())
            {
                StartShopPanelShift();
            }
            rewardEnded = true;
        }

        // Only finger ids 0 to 3 are checked. A touch ending before the entrance clip reaches its
        // end returns from Update, so touches after it are not checked this frame.
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.fingerId < 0 || t.fingerId >= 4)
                continue;

            switch (t.phase)
            {
                case TouchPhase.Ended:
                    {
                        if (elementsAnimation["strawberry_reward_anim"].normalizedTime < 1.0F)
                            return;
                        tfCurrentFruits.color = finishCountColor;
                        tfCurrentFruits.ApplyParameters();
                        tfCurrentCoins.color = finishCountColor;
                        tfCurrentCoins.ApplyParameters();

                        CompleteReward();
                        ResetReward();
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Has no body, so when called it does nothing.
    /// </summary>
    private void OnAndroidBackButtonRelease()
    {
    }
}
