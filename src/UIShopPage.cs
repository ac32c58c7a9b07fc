/*
 * Runs a shop screen with four categories: characters (dresses), puppy skins, fruit boxes and
 * boosts. A toggle button switches between them, and each category is laid out on a scroller.
 * Items in the character, puppy and fruit categories sit on one horizontal scroller, where item
 * index i is stored as snap position -i. The characters scroller also has a positive snap of 1 for
 * an "all characters" item. A snap change is only recorded when it happens; Update applies it
 * through OnSnapXChanged once the scroller has settled, and the shop manager then changes the
 * selection. Heavier switches (dress, character, puppy skin, reset on exit) run as coroutines
 * hosted on the shop manager. While any of them runs, the inCoroutine flag and the frame counter
 * make the input handlers return early, and LateUpdate disables the toggle and can show a loading
 * widget. Buying costs coins or an in-app pack; buying a fruit box also plays a counting animation
 * with a pool of flying fruit sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TorroVex.Shop;



[AddComponentMenu("TorroVex/UI/UIShopPage")]


public class UIShopPage : MonoBehaviour
{
	// FRUITS ANIMATION
	protected List<UIBoostObject> boostsUIObjects = new List<UIBoostObject>();
	
	/// <summary>
	/// Time at which the next flying fruit sprite spawns during a box purchase; it advances by 0.1
	/// per spawn, so at most ten fruits spawn per second.
	/// </summary>
	protected float			addingFruitsTimer = -1.0f;
	/// <summary>
	/// Time of the next step of the fruit counter; each step adds up to 20 fruits and moves this
	/// timer 0.02 forward.
	/// </summary>
	protected float			fruitsCountTimer  = -1.0f;
	/// <summary>
	/// Fixed pool of ten fruit sprites, cloned from FruitIcon in OnEnable and destroyed in
	/// OnDisable, so no new objects are made during a purchase animation.
	/// </summary>
	protected UIRewardPage.AnimatedObject[] animatedFruits = new UIRewardPage.AnimatedObject[10];
	
	/// <summary>
	/// Character snap held just before the scroller moved onto the "all characters" item at a
	/// positive snap. Character snaps are 0 or below, so the value 1 means nothing is saved, and
	/// Update tests for 1 to choose which object to track.
	/// </summary>
	protected int			prevCharacterScrollerSnapXBeforeAllChars = 1;
	protected float         lastUpdateShopUIPuppyTime = -1.0f;
	protected float         lastUpdateShopUIBoxTime = -1.0f;
	
    /// <summary>
    /// EncryptedPlayerPrefs key of a bitmask with one bit per fruit type index; a set bit makes the
    /// new-clothes icon blink for that fruit's character.
    /// </summary>
    public const string  kNewDressesFlags = "ndf";
	
    /// <summary>
    /// These references are looked up by child path or tag in Awake, so renaming a child in the
    /// hierarchy breaks Awake for the whole page.
    /// </summary>
    protected UIToggleButton    toggleButton;
    protected GameObject        shopPageElements;
    protected GameObject        shopPageDAElements;
    protected GameObject        boostPagesElements;
    protected GameObject        fruitsElements;
    protected SpriteRenderer    fruitIcon;
    protected UITextField       tfCoins;
    protected UITextField       tfFruits;
    protected UITextField       tfBuyButton;
    protected UITextField       tfItemName;
    protected UITextField       tfAllCharsName;
    protected UITextField       tfBuyAllChars;
    protected UIButton          btRight;
    protected UIButton          btLeft;
    protected UIButton          btBuyItem;
    protected UIButton          btDisabledBuyItem;
    protected UIButton          btPlay;
    protected UIButton          btBuyAllChars;
    protected UIButton          btBuyInAppChar;
    protected ParticleSystem[]  buyAllCharsFx;
    protected UIScroller        boostScroller;
    protected UIScroller        elementsScroller;
    /// <summary>
    /// Scroll offset and velocity saved by UpdateCharactersScroller and restored by
    /// InitScrollerForCharacters(true), so a rebuilt character list does not jump back to the
    /// start.
    /// </summary>
    protected Vector2           scrollerPrevOffset;
    protected Vector2           scrollerPrevOffsetVel;
    
    /// <summary>
    /// Category the scroller was last built for, set by the InitScroller methods; handlers,
    /// SetBuyButton, UpdateShopUIElements and Update all branch on it.
    /// </summary>
    protected ShopType              currentShopType;
    protected StrawberryShopItemsManager shopManager;
    protected StrawberryPlayer      playerRef;

    /// <summary>
    /// Character currently on show; it is set to null while the characters scroller is rebuilt and
    /// then read back from the shop manager. UpdateCharactersScroller needs it to be non-null.
    /// </summary>
    protected StrawberryDress       selectedDress;
    protected StrawberryPuppy       puppyRef;
    protected StrawberryFruitBox    selectedFruitBox;
    
    /// <summary>
    /// Id of the last owned dress chosen on an unlocked fruit; OnEnable clears it and the
    /// characters tab fills it on first entry.
    /// </summary>
    protected string                prevDressId;
    protected bool                  puppyWasDisabledOrNotOwned;
    protected string                prevSkinId;
    /// <summary>
    /// True for the whole run of each ChangeX or ResetAll coroutine that this page starts; input
    /// handlers and category switches wait on it.
    /// </summary>
    protected bool                  inCoroutine = false;
    /// <summary>
    /// Counts up while coroutines run and down while idle, updated in LateUpdate. Handlers accept
    /// input only at -2 or below, which means after two idle frames.
    /// </summary>
    protected int                   inCoroutineFrameCounter;
    
    /// <summary>
    /// Item lists fetched from the shop manager; list index i matches scroller element i and
    /// tagsOnScroller[i].
    /// </summary>
    protected List<StrawberryFruitBox>      boxes;
    protected List<StrawberryPuppySkin>     puppies;
    protected List<StrawberryDress>         chars;
    
    protected ParticleSystem        changeButtonPoof;

    /// <summary>
    /// localCurrentFruit is the count of fruits still to add in the purchase animation, and
    /// localTotalFruits is the count shown in the fruit label while it runs.
    /// </summary>
    protected int localCurrentFruit = 0;
    protected int localTotalFruits  = 0;
    protected bool addingFruit = false;
    
    /// <summary>
    /// The flying fruits travel from the cloned fruit box, set in UpdateFruitBoxTransform, to the
    /// FruitIcon in the top bar, set in OnEnable.
    /// </summary>
    protected Vector3 startFruitsPosition;
    protected Vector3 endFruitsPosition;
    
    /// <summary>
    /// Last snap applied for each category; OnSnapXChanged returns early when the new snap equals
    /// the stored one.
    /// </summary>
    protected int prevCharacterScrollerSnapX;
    protected int prevFruitScrollerSnapX;
    
    /// <summary>
    /// Set when the scroller snap changes or a tap eases it to another item, and cleared once
    /// Update has applied the change. While it is set, buying, the more-coins button and taps on
    /// the scroller are ignored.
    /// </summary>
    protected bool waitForScrollerToStop;
    protected int newScrollerSnapX;
    
    /// <summary>
    /// Once Play is pressed, scroller signals are ignored and OnDisable leaves the game camera
    /// disabled.
    /// </summary>
    protected bool                 playBtnPressed;
    
    [System.NonSerialized]
    public TorroVex.Shop.FruitType wantedFruitType;
	
    /// <summary>
    /// One slot per scroller item, holding its tag ("new" or "coming soon") or null; it is rebuilt
    /// with each item list and repositioned every frame.
    /// </summary>
    protected TagObject[]   tagsOnScroller;
	
    protected Transform sceneLight;
    /// <summary>
    /// First child of the SceneLight object. Awake saves its rotation; the fruit category sets the
    /// rotation to identity and the other categories restore the saved one.
    /// </summary>
    protected Transform shopLight;
    protected Quaternion shopLightPrevLocalRot;
	
    public GameObject	boostObjectPrefab;
    /// <summary>
    /// Indexed by SetupWantedShopPage: 0 characters, 1 puppies, 2 fruit boxes, 3 boosts.
    /// </summary>
    public UIButton[]	buttonsInToggle;
    public GameObject	loadingWidget;
    /// <summary>
    /// Index 1 marks new puppy skins and index 2 marks new fruit boxes; slots may be null and are
    /// then skipped.
    /// </summary>
    public GameObject[]	newIcons;
    public GameObject	newTagBigIcon;
    public GameObject	puppiesBaloon;
    public GameObject	comingSoonObj;
    public SpriteRenderer charIcon;
    public Transform	boxesBaloon;
    public GameObject	iconNewClothes;
    public UITextField	tfPuppiesAbility;
    public GameObject	magnet;
    public GameObject	BuyButtonsGroup;
#region COMING SOON
    public GameObject	newTagPrefab;
#endregion
	
    private int prevPuppiesScrollerSnapX;
    
    /// <summary>
    /// Blink state of the new-clothes icon: the on/off flag, the time of the last toggle, and the
    /// count of times it has been shown, which paces the pauses.
    /// </summary>
    protected bool	 newClothesIconBlink;
    protected float  newClothesIconBlinkTimer;
    protected int	 newClothesCounter;
	
    /// <summary>
    /// Steps to the next or previous dress of the selected character. It clears that character's
    /// new-dress bit if the icon was blinking, and hides the navigation and buy buttons while
    /// SwitchDress loads. Afterwards it restores the buttons and the buy state. An owned dress is
    /// remembered as prevDressId if its fruit is unlocked, and the scroller is rebuilt around it;
    /// an unowned dress is only placed in the shop pose for preview.
    /// </summary>
    private IEnumerator ChangeDress(bool isNext)
    {
        inCoroutine = true;
        
        var dress = isNext ? shopManager.GetNextDress() : shopManager.GetPrevDress();

        if (newClothesIconBlink)
        {
            newClothesIconBlink = false;
            iconNewClothes.SetActive(false);

            // turn off flag

            int flags = EncryptedPlayerPrefs.GetInt(UIShopPage.kNewDressesFlags, 0);
            // For a fruit index of 2 the mask is 0x04, so only bit 2 is cleared and the flags of
            // other characters stay as they were.
            flags &= ~(0x01 << (int)shopManager.GetSelectedCharacterFruit());

            EncryptedPlayerPrefs.SetInt(UIShopPage.kNewDressesFlags, flags);
        }

        this.btRight.gameObject.SetActive(false);
        this.btLeft.gameObject.SetActive(false);
        this.btPlay.gameObject.SetActive(false);
        this.SetBuyButton(false, 0);

        this.BuyButtonsGroup.SetActive(false);
            
        // Hosted on the shop manager, so InCoroutines() also reports it and other handlers stay
        // blocked until the dress has switched.
        yield return shopManager.StartCoroutine(playerRef.SwitchDress(dress.id));

        // Arrows only show for an unlocked fruit, and Play only for an owned dress on an unlocked
        // fruit.
        this.btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        this.btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        this.btPlay.gameObject.SetActive(dress.owned && shopManager.IsSelectedFruitUnlocked());

        SetBuyButtonForDress();
        
        if (dress.owned)
        {
            if(shopManager.IsSelectedFruitUnlocked())
            {
                this.prevDressId = dress.id;
            }
            UpdateCharactersScroller();
        }
        else
        {
            var playerDress = this.playerRef.gameObject.GetComponentInChildren<StrawberryShopItem>();
            playerDress.PlaceInShop();
        }
        
        inCoroutine = false;
    }
    
    /// <summary>
    /// Reads the selected character's bit in the new-dress flags. If the bit is set, blinking
    /// starts from the current time; if not, any blinking in progress stops and the icon is hidden.
    /// </summary>
    private void CheckNewDressBlink()
    {
        int flags = EncryptedPlayerPrefs.GetInt(UIShopPage.kNewDressesFlags, 0);
        int mask = 0x01 << (int)shopManager.GetSelectedCharacterFruit();

        if ((flags & mask) == mask)
        {
            newClothesIconBlink = true;

            newClothesIconBlinkTimer = TimeManager.Instance.MasterSource.TotalTime;
        }
        else if (newClothesIconBlink)
        {
            newClothesIconBlink = false;
            iconNewClothes.SetActive(false);
        }
    }
    
    /// <summary>
    /// Applies the character already chosen by shopManager.CharacterChanged. It checks the
    /// new-dress flag, hides the controls while the dress loads, restores them afterwards, and
    /// always rebuilds the characters scroller.
    /// </summary>
    private IEnumerator ChangeCharacter()
    {
        inCoroutine = true;
        
        var dress = shopManager.GetSelectedDress();
        CheckNewDressBlink();
        
        this.btRight.gameObject.SetActive(false);
        this.btLeft.gameObject.SetActive(false);
        this.btPlay.gameObject.SetActive(false);
        this.SetBuyButton(false, 0);

        this.BuyButtonsGroup.SetActive(false);

        yield return shopManager.StartCoroutine(playerRef.SwitchDress(dress.id));
            
		this.btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
		this.btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        this.btPlay.gameObject.SetActive(dress.owned && shopManager.IsSelectedFruitUnlocked());
        
        if(dress.owned && shopManager.IsSelectedFruitUnlocked())
        {
            this.prevDressId = dress.id;
        }
        this.SetBuyButtonForDress();
        UpdateCharactersScroller();
        inCoroutine = false;
    }

    /// <summary>
    /// Runs when the shop closes and brings the player back to a usable state. A locked fruit falls
    /// back to the last selected fruit, and an unowned dress to the last selected dress, each
    /// reloading the dress. It then equips the selected dress, syncs the puppy skin to it, and
    /// enables or disables the puppy depending on whether that skin is owned.
    /// </summary>
    private IEnumerator ResetAll()
    {
        inCoroutine = true;
        
		if (!shopManager.IsSelectedFruitUnlocked())
		{
            shopManager.ResetShopToLastSelectedFruit();
            yield return shopManager.StartCoroutine(playerRef.SwitchDress(shopManager.GetSelectedDress().id));
        }
        else if (!shopManager.GetSelectedDress().owned)
        {
			shopManager.ResetShopToLastSelectedDress();
            yield return shopManager.StartCoroutine(playerRef.SwitchDress(shopManager.GetSelectedDress().id));
        }

		// per sapere se la skin selezionata è quella attualmente equippaggiata
		// serve a iniziare nel dressUp la shop con la skin corretta
        Dress selDress = shopManager.GetSelectedDress();
        if (!selDress.equipped)
        {
            // la skin cachata e quella del dress up sono diverse
            // metto l'atuale come quella caricata 
            selDress.Equip();
        }
        shopManager.UpdateSelPuppySkinFromDress();
        
        // fix playerpuppy on back
        PuppySkin currentPuppySkin = shopManager.GetSelectedPuppySkin();
        
        if (!currentPuppySkin.owned)
        {
            // disbilita il cucciolo
            yield return shopManager.StartCoroutine(playerRef.puppy.Disable());
        }
        else
        {
            // abilita un nuovo cucciolo
            yield return shopManager.StartCoroutine(playerRef.puppy.Enable(currentPuppySkin.id));
        }

        inCoroutine = false;
    }
    
    /// <summary>
    /// Enables the player's puppy with the selected skin and only then builds the puppy scroller.
    /// ChangeShopCategory uses it when the puppy was not active, so the puppy object exists before
    /// the scroller needs it.
    /// </summary>
    private IEnumerator ChangePuppySkin()
    {
        inCoroutine = true;
        
        var skin = shopManager.GetSelectedPuppySkin();

        this.SetBuyButton(false, 0);

        this.BuyButtonsGroup.SetActive(false);
        this.btPlay.gameObject.SetActive(false);

        yield return shopManager.StartCoroutine(playerRef.puppy.Enable(skin.id));
        this.InitScrollerForPuppies();
        inCoroutine = false;
    }
    
    /// <summary>
    /// Reloads the puppy with the newly selected skin after a scroll, or on entering the tab when
    /// the puppy is already active. It puts the puppy back in the shop pose if it was moved out,
    /// and shows the buy button with the skin price only when the skin is not owned.
    /// </summary>
    private IEnumerator ChangePlayerPuppySkinAfterScroller()
    {
        inCoroutine = true;
        
        var skin = shopManager.GetSelectedPuppySkin();

        this.SetBuyButton(false, 0);

        this.BuyButtonsGroup.SetActive(false);
        this.btPlay.gameObject.SetActive(false);

        yield return shopManager.StartCoroutine(playerRef.puppy.Enable(skin.id));
        
		var playerPuppySkin = this.playerRef.puppy.GetComponentInChildren<StrawberryShopItem>();
        if (!playerPuppySkin.IsInShop())
        {
			playerPuppySkin.GetComponent<StrawberryShopItem>().PlaceInShop();
        }
        this.SetBuyButton(skin.owned == false, skin.price);
        
        inCoroutine = false;
    }
    
    /// <summary>
    /// Polls at the end of each frame until no page or shop-manager coroutine is running, then does
    /// the same category switch as the idle path of Signal_OnChangePage.
    /// </summary>
    private IEnumerator ChangeShopCatAfterCoroutine(UIButton button)
    {
        while (inCoroutine || shopManager.InCoroutines())
        {
            yield return new WaitForEndOfFrame();
        }

        this.ClearScroller();
        this.ClearBoostScroller();
        this.ChangeShopCategory(button);
        waitForScrollerToStop = false;        
    }
    
    /// <summary>
    /// Waits as above and also until the shop manager has finished unloading assets, then picks the
    /// category requested on entry.
    /// </summary>
    private IEnumerator SetupWantedShopPageAfterCoroutine()
    {
        while (inCoroutine || shopManager.InCoroutines() || shopManager.IsUnloadingAssets())
        {
            yield return new WaitForEndOfFrame();
        }

        this.SetupWantedShopPage();
    }
    
    /// <summary>
    /// Opens the in-app page on its character category; it uses the first UIInAppPage under the UI
    /// manager, inactive ones included.
    /// </summary>
    private void Signal_BuyAllCharsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        
        UIInAppPage inAppPage = UIManager.Instance.GetComponentsInChildren<UIInAppPage>(true)[0];
        inAppPage.currentCategory = UIInAppPage.InAppCategories.Characters;
        UIManager.Instance.GoToPage("InAppPage");
    }
    
    /// <summary>
    /// Buys the pack that unlocks the selected fruit; MCUtilsBindings.IsMassiveTestBuild builds
    /// grant it directly instead of opening a store purchase.
    /// </summary>
    private void Signal_BuyInAppCharButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        
        Pack unlockedPack = shopManager.GetSelectedUnlockFruit().pack;

        if(MCUtilsBindings.IsMassiveTestBuild())
		{
			StrawberryGame.Instance.GiveInApp(unlockedPack.id);
		}
		else
		{
			InAppUtils.PurchaseProduct(unlockedPack.id);
		}
    }
    
    /// <summary>
    /// Public so it can be called after a pack purchase completes. It acts only when the pack is
    /// non-consumable and owned: it swaps the in-app button for Play with the poof effect and
    /// rebuilds the characters scroller.
    /// </summary>
    public void UpdateBuyInapp()
    {
        Pack unlockedPack = shopManager.GetSelectedUnlockFruit().pack;
        bool showPlayButton = !unlockedPack.consumable && unlockedPack.owned;
        
        if (showPlayButton)
        {
            btBuyInAppChar.gameObject.SetActive(false);
            btPlay.gameObject.SetActive(true);
            changeButtonPoof.gameObject.SetActive(true);
            changeButtonPoof.Play();
            UpdateCharactersScroller();
            waitForScrollerToStop = false;
            UpdateNewIconsOnToogleButtons();
        }
    }
	
    /// <summary>
    /// Explains why a disabled buy button cannot be used; the popup key is "popup_" plus the item's
    /// lower-case fruit type name plus "notowned". In the character category nothing is shown.
    /// </summary>
    private void Signal_DisabledBuyButtonRelease(UIButton button)
    {
        switch (currentShopType)
        {
        case ShopType.Fruit:
            Manager<UIRoot>.Get().ShowNotificationPopup("popup_" + selectedFruitBox.boxData.fruitType.ToString().ToLower() + "notowned");
            break;
        case ShopType.Puppy:
			Manager<UIRoot>.Get().ShowNotificationPopup("popup_" + shopManager.GetSelectedPuppy().fruitType.ToString().ToLower() + "notowned");
            break;
        }

    }

    /// <summary>
    /// Leaves the page only when no coroutine runs and two idle frames have passed since the last
    /// one.
    /// </summary>
    private void Signal_OnBackButtonRelease(UIButton button)
    {
        if (!inCoroutine && !(inCoroutineFrameCounter > -2) && !shopManager.InCoroutines())
        {
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
            UIManager.Instance.GoBack();
        }
    }
    
    private void Signal_OnMoreCoinsRelease(UIButton button)
    {
        if (inCoroutine || (inCoroutineFrameCounter > -2) || shopManager.InCoroutines() || waitForScrollerToStop)
            return;
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIInAppPage inAppPage = UIManager.Instance.GetComponentsInChildren<UIInAppPage>(true)[0];
        inAppPage.currentCategory = UIInAppPage.InAppCategories.Coins;
        UIManager.Instance.GoToPage("InAppPage");
    }
    
    /// <summary>
    /// Goes to the in-game page, then pops the page stack until StartPage sits right below it, so
    /// leaving the game returns to the start page rather than the shop.
    /// </summary>
    private void Signal_OnPlayRelease(UIButton button)
    {
        waitForScrollerToStop = false;
        playBtnPressed = true;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.GoToPage("IngamePage");
		
		while(!UIManager.Instance.PeekPreviousPageFromStack().name.Equals ("StartPage"))
		{
			UIManager.Instance.PopPreviousPageFromStack();
		}
		
        StrawberryGame.Instance.StartGame(true);
    }
    
    /// <summary>
    /// Runs the rest only when this page is the UI manager's active page; other activations just
    /// reset the dress and skin ids, the Play flag and the new-clothes icon. On real entry it hides
    /// all controls, disables the game camera, and calls OnEnterShop. It then opens the requested
    /// category, waiting for coroutines or asset unloading if needed, and builds the pool of flying
    /// fruits.
    /// </summary>
    private void OnEnable()
    {
        this.prevDressId = null;
        this.prevSkinId = null;
        
        playBtnPressed = false;
		
		iconNewClothes.SetActive(false);
        
        if (null == UIManager.Instance.ActivePage 
            || UIManager.Instance.ActivePage.gameObject != this.gameObject)
            return;

        boostPagesElements.SetActive(false);
        
        loadingWidget.SetActive(false);
        
        waitForScrollerToStop = false;
        
        if (!inCoroutine && !shopManager.InCoroutines() && !shopManager.IsUnloadingAssets())
        {
            // Setting -2 lets the handlers accept input at once instead of waiting two
            // LateUpdates, because nothing is busy.
            inCoroutineFrameCounter = -2;
        }
        
        StrawberryGame.Instance.DisableCamera();
        
        shopManager.OnEnterShop();
        
        this.btPlay.gameObject.SetActive(false);
        this.SetBuyButton(false, 0);
        this.BuyButtonsGroup.SetActive(false);
        this.btLeft.gameObject.SetActive(false);
        this.btRight.gameObject.SetActive(false);
        this.fruitsElements.SetActive(false);
        this.tfPuppiesAbility.gameObject.SetActive(false);
        this.magnet.SetActive(false);
        this.btBuyInAppChar.gameObject.SetActive(false);
        
        
        // Fills the coin and fruit counts for the selected character's fruit before any category
        // exists.
        this.UpdateShopUIElements(shopManager.GetSelectedCharacterFruit());
        
        if (inCoroutine || shopManager.InCoroutines() || shopManager.IsUnloadingAssets())
        {
            shopManager.StartCoroutine(SetupWantedShopPageAfterCoroutine());
        }
        else
        {
            SetupWantedShopPage();
        }
        
        
        addingFruit = false;

        // Flying fruits end at the top-bar fruit icon; its world position is read now because the
        // bar has just been laid out.
        endFruitsPosition = fruitsElements.transform.FindChild("FruitIcon").transform.position;

        for(int i = 0; i < newIcons.Length; i++)
        {
        	if(newIcons[i] != null)
	      	   	newIcons[i].SetActive(false);
		}
       	newTagBigIcon.SetActive (false);
        puppiesBaloon.SetActive(false);
        tfPuppiesAbility.gameObject.SetActive(false);

		boxesBaloon.gameObject.SetActive(false);
        magnet.SetActive(false);
		
		UpdateNewIconsOnToogleButtons();
		
		GameObject fruit = fruitsElements.transform.FindChild("FruitIcon").gameObject;
		// Makes ten clones of the fruit icon, each drawn 10 sorting orders above the original,
		// named AnimFruit_1 to AnimFruit_10, inactive, with startAnimTime set to -1.
		for(int i = 0; i < animatedFruits.Length; ++i)
		{
			animatedFruits[i] = new UIRewardPage.AnimatedObject();
			animatedFruits[i].obj  = Instantiate(fruit) as GameObject;
			animatedFruits[i].rndr = animatedFruits[i].obj.GetComponent<SpriteRenderer>();
			animatedFruits[i].rndr.sortingOrder += 10;
			animatedFruits[i].obj.SetActive(false);
			animatedFruits[i].obj.name = "AnimFruit_" + (i+1);
			animatedFruits[i].startAnimTime = -1;
		}
       
    }
    
    /// <summary>
    /// Does the same active-page check as OnEnable. On a real exit it hides the big all-characters
    /// model, clears both scrollers, destroys the fruit pool, resets the selection and removes the
    /// tags.
    /// </summary>
    private void OnDisable()
    {
        if (null == UIManager.Instance.ActivePage 
            || UIManager.Instance.ActivePage.gameObject != this.gameObject)
            return;

        if (shopManager != null && shopManager.GetAllCharsBig() != null)
            shopManager.GetAllCharsBig().gameObject.SetActive(false);
        
        ClearScroller();
        ClearBoostScroller();
        
        fruitsElements.SetActive(false);
		
		for(int i = 0; i < animatedFruits.Length; ++i)
		{
			if (null == animatedFruits[i].obj)
				continue;
			DestroyImmediate(animatedFruits[i].obj);
		}
		
        if (shopManager != null)
        {
            // Hosted on the shop manager because Unity stops coroutines on a behaviour that is
            // being disabled; OnExitShop is then called without waiting for it.
            shopManager.StartCoroutine(ResetAll());
            shopManager.OnExitShop();
        }
        
        // When the page closes because Play was pressed, the game camera stays disabled.
        if (false == playBtnPressed && StrawberryGame.Instance != null)
            StrawberryGame.Instance.EnableCamera();

        ClearTagNewArray();
    }
    
    /// <summary>
    /// Switches category at once when idle; otherwise defers the switch to
    /// ChangeShopCatAfterCoroutine instead of dropping the tap.
    /// </summary>
    private void Signal_OnChangePage(UIButton button)
    {
        if (!inCoroutine && !shopManager.InCoroutines())
        {
            this.ClearScroller();
            this.ClearBoostScroller();
            this.ChangeShopCategory(button);
            waitForScrollerToStop = false;
        }
        else
        {
            shopManager.StartCoroutine(ChangeShopCatAfterCoroutine(button));
        }
    }
    
    /// <summary>
    /// Only the character category reacts to the arrows; for puppies and fruit boxes the click
    /// sound plays and nothing else happens.
    /// </summary>
    private void Signal_OnRightRelease(UIButton button)
    {
        if (inCoroutine || (inCoroutineFrameCounter > -2) || shopManager.InCoroutines())
            return;
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        switch (currentShopType)
        {
        case ShopType.Dress:
            shopManager.StartCoroutine(ChangeDress(true));
            break;
        case ShopType.Puppy:            
            break;
        case ShopType.Fruit:
            break;
        }
    }
    
    private void Signal_OnLeftRelease(UIButton button)
    {
        if (inCoroutine || (inCoroutineFrameCounter > -2) || shopManager.InCoroutines())
            return;
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        switch (currentShopType)
        {
        case ShopType.Dress:
            shopManager.StartCoroutine(ChangeDress(false));
            break;
        case ShopType.Puppy:            
            break;
        case ShopType.Fruit:
            break;
        }
    }
    
    /// <summary>
    /// Charges coins for the current category's selected item, if the player has enough. A
    /// character costs its dress price, or the fruit unlock price while the fruit is locked. Buying
    /// it unlocks the fruit by granting its pack without a store purchase and shows the
    /// unlocked-items popup, then swaps the buy button for Play. A fruit box starts the counting
    /// animation; a puppy skin hides the pressed button. Any failed purchase shows the
    /// not-enough-coins popup and plays a click in place of the cash sound.
    /// </summary>
    private void Signal_OnBuyRelease(UIButton button)
    {
        if (inCoroutine || (inCoroutineFrameCounter > -2) || shopManager.InCoroutines() || waitForScrollerToStop)
            return;
        
        int coins = StrawberryPersistentData.Instance.GetTotalCoins();
        bool bought = false;
        switch (currentShopType)
        {
        case ShopType.Dress:
            int price = shopManager.IsSelectedFruitUnlocked() ? shopManager.GetSelectedDress().price : shopManager.GetSelectedUnlockFruit().price;
            
            if (coins >= price)
            {
    			bought = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
				// Read before BuySelectedDress so the unlock popup and pack grant still run after
				// the purchase changes the unlock state.
				bool unlockFruit = !shopManager.IsSelectedFruitUnlocked(); 
                if (!shopManager.GetSelectedDress().owned)
                {
                    shopManager.BuySelectedDress();
                }
				
				if(unlockFruit)
				{
					if(shopManager.GetSelectedUnlockFruit().hasPack)
					{
						Pack pack = shopManager.GetSelectedUnlockFruit().pack;
						StrawberryGame.Instance.GiveInApp(pack.id, false);
					}
					
					Manager<UIRoot>.Get().ShowUnlockedItemsPopup();
				}
                
                this.BuyButtonsGroup.SetActive(false);
                btBuyItem.gameObject.SetActive(false);
                btPlay.gameObject.SetActive(true);
                changeButtonPoof.gameObject.SetActive(true);
                changeButtonPoof.Play();
                this.UpdateCharactersScroller();
                waitForScrollerToStop = false;
                UpdateNewIconsOnToogleButtons();
            }
            else
            {
                chars = shopManager.GetCaractersList();
                Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
            }
            break;
        case ShopType.Puppy:
            if (coins >= shopManager.GetSelectedPuppySkin().price)
            {
                bought = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
                shopManager.BuySelectedPuppySkin();
                button.gameObject.SetActive(false);
                changeButtonPoof.gameObject.SetActive(true);
                changeButtonPoof.Play();
            }
            else
            {
                Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
            }
            break;
        case ShopType.Fruit:
            if (coins >= selectedFruitBox.boxData.price)
            {
                bought = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
                // Started before BuySelectedFruitBox, so the animation counts up from the quantity
                // read before the purchase is applied.
                StartFruitBoughtAnimation(selectedFruitBox.boxData.quantity);
                shopManager.BuySelectedFruitBox(selectedFruitBox);
                // The buy button is shown again with the same price, since fruit boxes can be
                // bought any number of times.
                this.SetBuyButton(true, selectedFruitBox.boxData.price);
            }
            else
            {
                Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
            }
            break;
        }

        this.tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();

		if(!bought)
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		}
    }
    
    /// <summary>
    /// Only records the new snap and marks the scroller as moving; Update applies it through
    /// OnSnapXChanged once the scroller has settled.
    /// </summary>
    private void Signal_ElementsScrollerSnapXChanged(UIScroller scroller)
    {
        if (inCoroutine || shopManager.InCoroutines() || playBtnPressed)
            return;
        
        waitForScrollerToStop = true;
        
        newScrollerSnapX = scroller.snapX;
    }

	public ShopType GetCurrentShopType()
	{
		return currentShopType;
	}
	
    /// <summary>
    /// A tag sprite drawn over a scroller item: the instance, its offset from the item's on-screen
    /// point, and its type. UpdateTagsOnScroller uses the type to decide whether a "new" tag should
    /// be removed.
    /// </summary>
    public class TagObject
    {
        public GameObject tagObj;
        public Vector3 offset;
        public TagTypes tagType;
        
        public TagObject(GameObject _tagObj, Vector3 _offset, TagTypes _tagType)
        {
            tagObj = _tagObj;
            offset = _offset;
            tagType = _tagType;
        }
    }	

	/// <summary>
	/// Shows the "new" marker on the puppy and fruit-box toggle buttons while the shop manager
	/// counts at least one new item of that kind.
	/// </summary>
	private void UpdateNewIconsOnToogleButtons()
	{
        if(newIcons[1] != null)
        	this.newIcons[1].SetActive(shopManager.GetNewPuppiesNumber() > 0);
		if(newIcons[2] != null)
        	this.newIcons[2].SetActive(shopManager.GetNewBoxesNumber() > 0);
	}
	
    
    /// <summary>
    /// Applies a settled snap change for the current category. For characters, a positive snap
    /// shows the all-characters offer: the player model is hidden, the big version is shown 0.66
    /// units above it, and only the buy-all button and its effects remain. Moving back to the snap
    /// held before the offer restores the controls without reloading. Any other character snap, or
    /// any puppy or fruit-box snap, updates the shop manager with the index -snap and loads that
    /// item.
    /// </summary>
    private void OnSnapXChanged()
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopScrollerChange();
        
        bool setupUI = true;
        switch (currentShopType)
        {
        case ShopType.Dress:
            // Example: previous snap -2, new snap 1. The offer opens and -2 is saved. A later snap
            // of -2 restores the old character; a snap of -3 selects index 3 and runs
            // ChangeCharacter.
            if (prevCharacterScrollerSnapX == newScrollerSnapX)
                return;
            
            if (newScrollerSnapX > 0)
            {
                setupUI = false;
                
                prevCharacterScrollerSnapXBeforeAllChars = prevCharacterScrollerSnapX;
                
                StrawberryShopItem playerDress = playerRef.gameObject.GetComponentInChildren<StrawberryShopItem>();
                playerDress.gameObject.SetActive(false);
                
                shopManager.GetAllCharsBig().transform.position = playerDress.transform.TransformPoint(Vector3.up * 0.66f);
                shopManager.GetAllCharsBig().gameObject.SetActive(true);
                
                this.tfItemName.gameObject.SetActive(false);
                this.tfAllCharsName.gameObject.SetActive(true);
                this.tfAllCharsName.text = StrawberryDataLoader.Instance.GetLocaleString("store_characters_allcharactersdesc");
                
                this.btLeft.gameObject.SetActive(false);
                this.btRight.gameObject.SetActive(false);
                this.btPlay.gameObject.SetActive(false);
                this.btDisabledBuyItem.gameObject.SetActive(false);
                this.btBuyItem.gameObject.SetActive(false);
                this.btBuyAllChars.gameObject.SetActive(true);
                this.BuyButtonsGroup.SetActive(false);
                
                foreach (ParticleSystem ps in this.buyAllCharsFx)
                {
                    ps.gameObject.SetActive(true);
                    ps.Play();
                }
            }
            else
            {                
                bool characterChanged = true;
                if (prevCharacterScrollerSnapX > 0)
                {
                    var playerDress = this.playerRef.gameObject.GetComponentsInChildren<StrawberryShopItem>(true)[0];
			        playerDress.gameObject.SetActive(true);
                    shopManager.GetAllCharsBig().gameObject.SetActive(false);
                    
                    if (newScrollerSnapX == prevCharacterScrollerSnapXBeforeAllChars)
                    {
                        characterChanged = false;

                        this.btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
                        this.btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
                        this.SetBuyButtonForDress();
                        this.btPlay.gameObject.SetActive(shopManager.GetSelectedDress().owned && shopManager.IsSelectedFruitUnlocked());
                    }
                    
                    prevCharacterScrollerSnapXBeforeAllChars = 1;
                }
                
                if (characterChanged)
                {
                    // Snap positions are negated indices, so snap -3 selects character 3.
                    shopManager.CharacterChanged(-newScrollerSnapX);
                    selectedDress = shopManager.GetSelectedCharacter();
                    
                    shopManager.StartCoroutine(ChangeCharacter());
                }
            }
            
            prevCharacterScrollerSnapX = newScrollerSnapX;
            
            break;
        case ShopType.Puppy:            
            if (prevPuppiesScrollerSnapX == newScrollerSnapX) 
                return;

            shopManager.PuppyChanged(-newScrollerSnapX);
            shopManager.StartCoroutine(ChangePlayerPuppySkinAfterScroller());
			prevPuppiesScrollerSnapX = newScrollerSnapX;
            
            break;
        case ShopType.Fruit:            
            if (prevFruitScrollerSnapX == newScrollerSnapX) 
                return;

            shopManager.BoxChanged(-newScrollerSnapX);
            UpdateFruitBoxTransform(shopManager.GetSelectedFruitBox().gameObject.GetComponent<StrawberryShopItem>());
            
            prevFruitScrollerSnapX = newScrollerSnapX;
            
            break;
        }
        
        // Skipped for the all-characters offer, which has already set its own label; in other
        // cases the labels follow the fruit of the item under the snap.
        if (setupUI)
        {
            TorroVex.Shop.FruitType currentFruit = TorroVex.Shop.ShopUtils.GetFruitTypeByIndex(-newScrollerSnapX);
            this.UpdateShopUIElements(currentFruit);
        }
    } 

    /// <summary>
    /// Picks the purchase controls for the selected dress. While the dress's fruit is locked, the
    /// price is the fruit unlock price. If the fruit is locked, not coming soon and sold as a pack,
    /// a buyable fruit shows the coin-and-in-app group, and an unbuyable one shows only the in-app
    /// button. A product unknown to the store shows "---" as its price. In every other case the
    /// standard buy button appears when the dress is unowned or its fruit is locked.
    /// </summary>
    private void SetBuyButtonForDress()
    {
        this.BuyButtonsGroup.SetActive(false);
        this.btBuyInAppChar.gameObject.SetActive(false);
        
        var selDress = this.shopManager.GetSelectedDress();
        int selDressPrice = shopManager.IsSelectedFruitUnlocked() ? selDress.price : this.shopManager.GetUnlockPrice();
        UnlockFruit selUnlockFruit = shopManager.GetSelectedUnlockFruit();
        
        bool isUnlockFruitLockedInApp = !selUnlockFruit.owned && !selUnlockFruit.comingSoon && selUnlockFruit.hasPack;
        
        bool hasBuyButton = (!selDress.owned || !shopManager.IsSelectedFruitUnlocked()) && !isUnlockFruitLockedInApp;
        
        if (isUnlockFruitLockedInApp)
        {
            if (selUnlockFruit.buyable)
            {
                hasBuyButton = false;

                this.BuyButtonsGroup.SetActive(true);
                
                UITextField coinPriceTextField = this.BuyButtonsGroup.transform.FindChild("BuyButton").GetComponentsInChildren<UITextField>(true)[0];       
                coinPriceTextField.text = selDressPrice.ToString();
                
                InAppUtils.Product product = InAppUtils.GetProductFromName(selUnlockFruit.pack.id);

                if (product != null)
                {
                    UITextField inAppPriceTextField = this.BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0];    
                    inAppPriceTextField.text = product.price;
                }
                else
                {
                    UITextField inAppPriceTextField = this.BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0];    
                    inAppPriceTextField.text = "---";
                }
            }
            else
            {
                btBuyInAppChar.gameObject.SetActive (isUnlockFruitLockedInApp);
                
                InAppUtils.Product product = InAppUtils.GetProductFromName(selUnlockFruit.pack.id);
                
                if (product != null)
                {
                    btBuyInAppChar.transform.GetComponentInChildren<UITextField>().text = product.price;
                }
                else
                {
                    btBuyInAppChar.transform.GetComponentInChildren<UITextField>().text = "---";
                }
            }
        }

        SetBuyButton(hasBuyButton, selDressPrice);
    }
    
    /// <summary>
    /// Always stops and hides the buy-all effects and button first. When active, the price goes
    /// into the button label, with "-" for a negative price. A coming-soon fruit hides the button;
    /// for fruit boxes and puppies a locked fruit shows it in the disabled state. Characters never
    /// take the disabled state, and their button also hides for an owned dress. The disabled copy
    /// is shown only when the button is shown and disabled; an inactive call hides both.
    /// </summary>
    private void SetBuyButton(bool active, int price = 0)
    {
        foreach (ParticleSystem ps in this.buyAllCharsFx)
        {
            ps.Stop();
            ps.Clear();
            ps.gameObject.SetActive(false);
        }
        
        this.btBuyAllChars.gameObject.SetActive(false);
        
        bool activeBuyItem      = active;
        bool activeDisabledItem = false;
        if (active)
        {
            tfBuyButton.text = (price >= 0) ? price.ToString() : "-";
            switch (currentShopType)
            {
            case ShopType.Fruit:
				BuyButtonsGroup.SetActive(false);
                this.btBuyInAppChar.gameObject.SetActive(false);
                activeBuyItem      = !shopManager.IsFruitComingSoon(this.selectedFruitBox.fruitType);
                activeDisabledItem = !shopManager.IsFruitUnlocked(this.selectedFruitBox.fruitType);
                break;
            case ShopType.Puppy:
				BuyButtonsGroup.SetActive(false);
                this.btBuyInAppChar.gameObject.SetActive(false);
                activeBuyItem      = !shopManager.IsFruitComingSoon(this.shopManager.GetSelectedPuppySkin().fruitType);
                activeDisabledItem = !shopManager.IsFruitUnlocked(this.shopManager.GetSelectedPuppySkin().fruitType);
                break;
            case ShopType.Dress:
                activeBuyItem = !shopManager.IsFruitComingSoon(this.shopManager.GetSelectedDress().fruitType) && !this.shopManager.GetSelectedDress().owned;
                break;
            default:
                activeDisabledItem = false;
                break;
            }
            
            this.btBuyItem.gameObject.SetActive(activeBuyItem);
            this.btBuyItem.State = (activeDisabledItem) ? UIButton.StateType.DISABLED : UIButton.StateType.NORMAL;
        }
        else
        {
            this.btBuyItem.gameObject.SetActive(activeBuyItem);
        }
        
        this.btDisabledBuyItem.gameObject.SetActive(activeBuyItem && activeDisabledItem);
    }

    /// <summary>
    /// Hides every category extra, then fills the coin count and the icon and quantity of the given
    /// fruit. Characters show a name from the "&lt;fruit&gt;_char" locale key, or the
    /// all-characters label when no character is selected. Fruit boxes show a balloon with the
    /// box's fruit and quantity. Puppies show a name from the "&lt;fruit&gt;_puppy" key, the
    /// balloon and character icon, and the ability text with the magnet unless the fruit is coming
    /// soon.
    /// </summary>
    private void UpdateShopUIElements(TorroVex.Shop.FruitType selectedFruit)
    {
        this.puppiesBaloon.SetActive(false);
        this.tfPuppiesAbility.gameObject.SetActive(false);
        this.boxesBaloon.gameObject.SetActive(false);
        this.magnet.SetActive(false);

        this.fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruit);
        this.tfFruits.text = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruit).ToString();
        this.tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
        
        this.tfItemName.gameObject.SetActive(false);
        this.tfAllCharsName.gameObject.SetActive(false);
        
        bool fruitNameActive = false;
        switch (this.currentShopType)
        {
        case ShopType.Boost:
            fruitNameActive = false;
            break;
        case ShopType.Dress:
            if (this.selectedDress != null)
            {
                this.tfItemName.text = StrawberryDataLoader.Instance.GetLocaleString(this.selectedDress.fruitType.ToString().ToLower() + "_char");
            }
            fruitNameActive = this.selectedDress != null;
            this.tfAllCharsName.gameObject.SetActive(!fruitNameActive);
            break;
        case ShopType.Fruit:
            fruitNameActive = false;
            if (this.selectedFruitBox != null)
            {
                this.boxesBaloon.gameObject.SetActive(true);
                this.boxesBaloon.FindChild("FruitIcon").GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(this.selectedFruitBox.boxData.fruitType);
                this.boxesBaloon.FindChild("FruitPrizeText").GetComponent<UITextField>().text = selectedFruitBox.boxData.quantity.ToString();
                this.tfAllCharsName.gameObject.SetActive(false);
            }
            break;
        case ShopType.Puppy:
            if (this.shopManager.GetSelectedPuppySkin() != null)
            {
                this.tfItemName.text =  StrawberryDataLoader.Instance.GetLocaleString(this.shopManager.GetSelectedPuppySkin().fruitType.ToString().ToLower() + "_puppy");
            }

            fruitNameActive = (this.shopManager.GetSelectedPuppySkin() != null);
            this.puppiesBaloon.SetActive(true);
                        
            this.tfPuppiesAbility.gameObject.SetActive(!shopManager.IsFruitComingSoon(this.shopManager.GetSelectedPuppySkin().fruitType) );
            this.magnet.SetActive(this.tfPuppiesAbility.gameObject.activeSelf);
            
            this.tfPuppiesAbility.text = StrawberryDataLoader.Instance.GetLocaleString("puppies_doubler_descr_"+shopManager.GetSelectedPuppySkin().fruitType.ToString().ToLower());
            this.charIcon.sprite = Manager<UIDatas>.Get().GetCharSpriteIcon(this.shopManager.GetSelectedPuppySkin().fruitType);
            tfAllCharsName.gameObject.SetActive(false);
            break;
        }
        
        this.tfItemName.gameObject.SetActive(fruitNameActive);
    }
    
    
    /// <summary>
    /// Selects the toggle button for the category other pages asked for, only while this page is
    /// active. It then sets the request back to characters, so a later plain entry opens the
    /// characters tab.
    /// </summary>
    private void SetupWantedShopPage()
    {
        Debug.Log("Manager<UIDatas>.Get().wantedShopPage: "+Manager<UIDatas>.Get().wantedShopPage);

        
        if (UIManager.Instance.ActivePage != null 
            && UIManager.Instance.ActivePage.gameObject == this.gameObject)
        { 
            switch (Manager<UIDatas>.Get().wantedShopPage)
            {
                case ShopType.Dress:
                this.toggleButton.firstActive = this.buttonsInToggle[0];
                break;
                case ShopType.Boost:
                this.toggleButton.firstActive = this.buttonsInToggle[3];
                break;
                case ShopType.Puppy:
                this.toggleButton.firstActive = this.buttonsInToggle[1];
                break;
                case ShopType.Fruit:
                this.toggleButton.firstActive = this.buttonsInToggle[2];
                break;
            }
            
            this.toggleButton.SetActiveButton(this.toggleButton.firstActive);
            Manager<UIDatas>.Get().wantedShopPage = ShopType.Dress;
        }
    }
    
    /// <summary>
    /// Switches the page by toggle button name: ShopButton1 characters, ShopButton2 puppies,
    /// ShopButton3 fruit boxes, ShopButton4 boosts. The name sets which element groups are visible,
    /// then the category's scroller is built. The page name is reported to the tracking manager
    /// when it exists, and the labels are refreshed for the fruit under the current snap.
    /// </summary>
    private void ChangeShopCategory(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopToggleCategory();
        
        string shopPage = string.Empty;
        
        this.boostPagesElements.SetActive(button.name.Equals("ShopButton4"));
        
        this.shopPageElements.SetActive(!button.name.Equals("ShopButton4"));
        this.shopPageDAElements.SetActive(shopPageElements.activeInHierarchy);
        
        this.fruitsElements.SetActive(button.name.Equals("ShopButton3"));
        
        this.btLeft.gameObject.SetActive(button.name.Equals("ShopButton1"));
        this.btRight.gameObject.SetActive(button.name.Equals("ShopButton1"));
		
		this.boostScroller.gameObject.SetActive(button.name.Equals("ShopButton4"));

		
        this.btPlay.gameObject.SetActive(false);
        
        switch (button.name)
        {
        case "ShopButton1":
            this.shopLight.localRotation = this.shopLightPrevLocalRot;
            shopPage = "shop_character";
            if(prevDressId == null)
            {
                prevDressId = shopManager.GetSelectedDress().id;
            }
            // Indices are set to the selected fruit before the scroller is built, because the
            // build reads the selected character and its fruit.
            this.shopManager.SetIndicesToSelectedFruit();
            this.InitScrollerForCharacters();
            this.SetBuyButtonForDress();
            
            break;
        case "ShopButton2":
            this.shopLight.localRotation = this.shopLightPrevLocalRot;
            this.shopManager.GetAllCharsBig().gameObject.SetActive(false);
                
            shopPage = "shop_puppy";
            // When the puppy is already shown, the skin reload and the scroller build run
            // together; otherwise ChangePuppySkin enables the puppy first and then builds the
            // scroller itself.
            if (this.playerRef.puppy.gameObject.activeInHierarchy)
            {
                shopManager.StartCoroutine (ChangePlayerPuppySkinAfterScroller ());
                this.InitScrollerForPuppies();
            }
            else
            {
                shopManager.StartCoroutine(ChangePuppySkin());
            }
            break;
        case "ShopButton3":
            this.shopLight.localRotation = Quaternion.identity;
            this.shopManager.GetAllCharsBig().gameObject.SetActive(false);
            
            shopPage = "shop_fruit";
            this.InitScrollerForFruits();
            this.SetBuyButton(true, this.selectedFruitBox.boxData.price);
            break;
        case "ShopButton4":
            this.shopLight.localRotation = this.shopLightPrevLocalRot;
            this.shopManager.GetAllCharsBig().gameObject.SetActive(false);
            
            shopPage = "shop_boost";
            StrawberryBoostsManager.Instance.OnEnterBoostsCategory();
            
            this.InitBoostsScroller();
            break;
        }
        
        if (StrawberryOmniataManager.Instance != null) 
            StrawberryOmniataManager.Instance.TrackUiMenu(shopPage);
        
        this.UpdateShopUIElements(TorroVex.Shop.ShopUtils.GetFruitTypeByIndex(-elementsScroller.snapX));
    }
    
    /// <summary>
    /// Destroys the tag at the fruit's index, if there is one, and refreshes the puppy tab's "new"
    /// marker.
    /// </summary>
    private void DestroyTagByFruit(TorroVex.Shop.FruitType fruitType)
    {
        int index = TorroVex.Shop.ShopUtils.GetIndexFromFruitType(fruitType);
        
        if (this.tagsOnScroller != null 
            && this.tagsOnScroller[index] != null)
        {
            if (this.tagsOnScroller[index] != null) 
                DestroyImmediate(this.tagsOnScroller[index].tagObj);
            
            this.tagsOnScroller[index] = null;
        }
        
        this.newIcons[1].SetActive(shopManager.GetNewPuppiesNumber() > 0);
    }
    
    /// <summary>
    /// Creates a tag from its prefab and stores it at the item's slot. The offset is added every
    /// frame to the item's projected point: (-0.4, 1.1, -2) for "new" (Vector3.left times 0.4 gives
    /// x -0.4, forward times -2 gives z -2), and (0, 0.2, -2) for "coming soon". A "coming soon"
    /// tag also gets its localized text.
    /// </summary>
    private void AddTag(TagTypes tt, int index)
    {
        TagObject tagSprite = null;
        Vector3 offset = Vector3.zero;
        
        float offsetX = 0;
        float offsetY = 1.1f;
        float offsetZ = -2.0f;
        
        switch (tt)
        {
        case TagTypes.tagNew:
            offsetX = 0.4f;
            offsetY = 1.1f;
            offset = (Vector3.left * offsetX) + (Vector3.up * offsetY) + (Vector3.forward * offsetZ);
            tagSprite = new TagObject((Instantiate(this.newTagPrefab) as GameObject), offset, TagTypes.tagNew);
            break;
        case TagTypes.tagComingSoon:
            offsetX = 0;
            offsetY = 0.2f;
            offset = (Vector3.left * offsetX) + (Vector3.up * offsetY) + (Vector3.forward * offsetZ);
            tagSprite = new TagObject((Instantiate(this.comingSoonObj) as GameObject), offset, TagTypes.tagComingSoon);
            UITextField tfComingSoon = tagSprite.tagObj.transform.FindChild("ComingSoonText").GetComponent<UITextField>();
            tfComingSoon.text = StrawberryDataLoader.Instance.GetLocaleString ("shop_coming_soon");
            tfComingSoon.UpdateText();
            break;
        }

        tagSprite.tagObj.SetActive(true);
        
        this.tagsOnScroller[index] = tagSprite;
    }
    
    /// <summary>
    /// Stacks one panel per boost downward in the boost scroller. The spacing is the panel's
    /// nine-slice height minus 0.3, scaled by the UI width scaling. For example, a height of 1.3 at
    /// scale 1 gives a spacing of 1.0, so panel 2 sits at y -2. The area gets 0.2 of padding at
    /// each end, and the snap range is 0 to count minus 1.
    /// </summary>
    private void InitBoostsScroller()
    {
		float newHeight =1f;
        
        this.currentShopType = ShopType.Boost;
        
        var boosts = StrawberryBoostsManager.Instance.boosts;

        float panelSpacing = this.boostObjectPrefab.GetComponent<UINineSlice>().height - 0.3f;
        panelSpacing *= UIManager.Instance.GetScaling(boostScroller.transform.lossyScale, UILayoutAndScaling.ScalingType.WIDTH).y;
        this.boostScroller.BeginAddElements();

        for (int i = 0, l = boosts.Length; i < l; ++i)
        {
            var boostPanel = GameObject.Instantiate(this.boostObjectPrefab) as GameObject;
            var uiBoost = boostPanel.GetComponent<UIBoostObject>();
            
            uiBoost.InitBoostUI(boosts[i], this.boostsUIObjects);
            
            boostPanel.transform.position = this.boostScroller.transform.TransformPoint(new Vector3(0, (i) * -panelSpacing*newHeight, 0));
            this.boostScroller.AddElement(boostPanel.transform);
            this.boostsUIObjects.Add(uiBoost);
        }

        this.boostScroller.EndAddElements();
        
        Rect totalArea = this.boostScroller.TotalArea;
        totalArea.yMin -= 0.2f;
        totalArea.yMax += 0.2f;
        this.boostScroller.TotalArea = totalArea;
        
        this.boostScroller.snapStartYInterval = 0;
        this.boostScroller.snapEndYInterval = (boosts.Length - 1);
        this.boostScroller.snapY = 0;
    }
    
    /// <summary>
    /// Builds the characters scroller, but skips the build when it already holds characters, unless
    /// updatingScroller asks for a rebuild. The all-characters item is added first only when the
    /// "purchase_all_chars" pack is not owned, and coming-soon characters get a tag. The snap range
    /// runs from -(count-1) up to 0, or up to 1 with the offer. Example: five characters without
    /// the pack give snaps -4 to 1. The selected character's index, negated, becomes the starting
    /// snap.
    /// </summary>
    private void InitScrollerForCharacters(bool updatingScroller)
    {
        if (this.elementsScroller.NumberOfElements > 0 && this.currentShopType == ShopType.Dress && !updatingScroller)
        {
            return;
        }
        
        this.currentShopType = ShopType.Dress;
        
        this.SetBuyButtonForDress();
        
        this.btPlay.gameObject.SetActive(this.shopManager.GetSelectedDress().owned && shopManager.IsSelectedFruitUnlocked());
        
        if (this.btPlay.gameObject.activeInHierarchy)
        {
            this.btDisabledBuyItem.gameObject.SetActive(false);
        }
        
        // Nulled during the build so UpdateShopUIElements and Update never see the stale
        // character; it is read back from the shop manager after EndAddElements.
        selectedDress = null;
        chars = shopManager.GetCaractersList();

        this.elementsScroller.snapStartXInterval = 0;
        this.elementsScroller.snapEndXInterval = 0;
        
        this.ClearTagNewArray();
        this.tagsOnScroller = new TagObject[chars.Count];
        
        this.elementsScroller.BeginAddElements();
        
        bool hasBoughtAllChars = StrawberryDataLoader.Instance.GetPack("purchase_all_chars").owned;
        if (!hasBoughtAllChars)
        {
            Transform allCharsSmall = this.shopManager.GetAllCharsSmall();
            allCharsSmall.transform.position = this.elementsScroller.transform.TransformPoint(
                new Vector3(-this.elementsScroller.snapSpace.x, this.elementsScroller.ScrollArea.center.y, 0));
            allCharsSmall.gameObject.SetActive(true);
            this.elementsScroller.AddElement(allCharsSmall);
        }
        
        for (int i = 0; i < chars.Count; ++i)
        {
            chars [i].gameObject.SetActive(true);
            chars [i].GetComponent<StrawberryShopItem>().AttachToScroller(this.elementsScroller, i);
            if (shopManager.IsFruitComingSoon(chars [i].fruitType))
            {
                AddTag(TagTypes.tagComingSoon, i);
            }
            else
            {
                this.tagsOnScroller[i] = null;
            }
        }

        this.elementsScroller.EndAddElements();
        
        selectedDress = shopManager.GetSelectedCharacter();
        this.elementsScroller.snapStartXInterval = -chars.Count + 1;
        this.elementsScroller.snapEndXInterval = (hasBoughtAllChars) ? 0 : 1;
        int selIndex = -TorroVex.Shop.ShopUtils.GetIndexFromFruitType(shopManager.GetSelectedCharacterFruit());
        this.elementsScroller.snapX = selIndex;
        this.prevCharacterScrollerSnapX = selIndex;
        this.prevCharacterScrollerSnapXBeforeAllChars = 1;

		// On a rebuild the saved offset and velocity are put back, so an ongoing scroll continues
		// where it was.
		if (updatingScroller)
		{
		    this.elementsScroller.Offset = scrollerPrevOffset;
		    this.elementsScroller.OffsetVelocity = scrollerPrevOffsetVel;
		}

        this.btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        this.btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        
        StrawberryShopItem playerDress = this.playerRef.transform.GetComponentInChildren<StrawberryShopItem>();
        playerDress.PlaceInShop();
        
        CheckNewDressBlink();
    }
    
    /// <summary>
    /// Plain entry point that builds the characters scroller only if it does not already show
    /// characters.
    /// </summary>
    private void InitScrollerForCharacters()
    {
        InitScrollerForCharacters(false);
    }
	/// <summary>
	/// Rebuilds the characters scroller after the player's dress changed. The selected dress is
	/// detached and unparented, and the scroll state is saved before clearing. The player's current
	/// dress is cloned, tagged "PlayerDressUI" and given the same item id. The shop manager then
	/// updates its list from the selected dress before the scroller is rebuilt with the saved
	/// offset.
	/// </summary>
	private void UpdateCharactersScroller()
	{
	    var originalDress = this.selectedDress.GetComponent<StrawberryShopItem>();
	    if (originalDress.IsInScroller())
	    {
	        originalDress.DetachFromScroller();
	    }
	    this.selectedDress.transform.parent = null;
		
	    scrollerPrevOffset = this.elementsScroller.Offset;
	    scrollerPrevOffsetVel = this.elementsScroller.OffsetVelocity;
	        
	    this.ClearScroller();
		
	    StrawberryDress playerDress = this.playerRef.transform.GetComponentInChildren<StrawberryDress>();
	    StrawberryDress clonedDress = (StrawberryDress)Instantiate(playerDress);
	    clonedDress.gameObject.tag = "PlayerDressUI";
	    clonedDress.gameObject.GetComponent<StrawberryShopItem>().id = playerDress.gameObject.GetComponent<StrawberryShopItem>().id;
	    
	    this.shopManager.UpdateCharactersList(this.selectedDress);
	    this.InitScrollerForCharacters(true);
	}
    /// <summary>
    /// Builds the puppy scroller unless it already shows puppies. unlockedPupps is filled by the
    /// shop manager using the same indices as the list. A non-null entry whose fruit type is None
    /// is removed from the shop with no tag; any other non-null entry gets a "new" tag. Empty
    /// entries get "coming soon" only for a coming-soon fruit. The snap range is -(count-1) to 0,
    /// starting at the selected skin's index, negated.
    /// </summary>
    private void InitScrollerForPuppies()
    {
        if (this.elementsScroller.NumberOfElements > 0 && this.currentShopType == ShopType.Puppy)
        {
            return;
        }

        this.currentShopType = ShopType.Puppy;
        
        puppies = shopManager.GetPuppiesList();
        
        TorroVex.Shop.IShopItem[] unlockedPupps = new TorroVex.Shop.IShopItem[puppies.Count];
        shopManager.GetUnlockedItemsByType(TorroVex.Shop.ItemType.PuppySkin, ref unlockedPupps);
        
        this.ClearTagNewArray();
        this.tagsOnScroller = new TagObject[puppies.Count];
        
        this.elementsScroller.snapStartXInterval = 0;
        this.elementsScroller.snapEndXInterval = 0;
        
        this.elementsScroller.BeginAddElements();
        
        for (int i = 0; i < puppies.Count; ++i)
        {
            puppies [i].gameObject.SetActive(true);
            puppies [i].GetComponent<StrawberryShopItem>().AttachToScroller(this.elementsScroller, i);
                        
            if (unlockedPupps [i] != null)
            {
                if (unlockedPupps[i].fruitType == TorroVex.Shop.FruitType.None)
                {
                    unlockedPupps[i].OnRemovedFromShop();
                    this.tagsOnScroller[i] = null;
                }
                else
                {
                    AddTag(TagTypes.tagNew, i);
                }
            }
            else if (shopManager.IsFruitComingSoon(puppies[i].fruitType))
            {
                AddTag(TagTypes.tagComingSoon, i);
            }
            else
                this.tagsOnScroller[i] = null;
        }
        
        this.elementsScroller.EndAddElements();
        
        this.elementsScroller.snapStartXInterval = -puppies.Count + 1;
        this.elementsScroller.snapEndXInterval = 0;
        int puppySkinIndex = -shopManager.GetPuppySkinIndex();
        this.elementsScroller.snapX = puppySkinIndex;
        this.prevPuppiesScrollerSnapX = puppySkinIndex;
        
        this.SetBuyButton(!shopManager.GetSelectedPuppySkin().owned, shopManager.GetSelectedPuppySkin().price);
        this.UpdatePuppyTransform();
        UpdateShopUIElements(TorroVex.Shop.ShopUtils.GetFruitTypeByIndex(-elementsScroller.snapX));
    }
    
    /// <summary>
    /// Puts the object tagged "PuppySkin" into its shop pose; nothing happens if no such object
    /// exists.
    /// </summary>
    private void UpdatePuppyTransform()
    {
        GameObject puppySkin = GameObject.FindGameObjectWithTag("PuppySkin");
        if(puppySkin != null)
        	puppySkin.GetComponent<StrawberryShopItem>().PlaceInShop();
    }
    
    /// <summary>
    /// Builds the fruit-box scroller unless it already shows boxes. It starts on wantedFruitType
    /// after the cookbook page, otherwise on the selected character's fruit. The box of that fruit
    /// is cloned as the selected box, which also sets the buy button. Tags follow the same rules as
    /// for puppies, and the scroller eases to the starting snap.
    /// </summary>
    private void InitScrollerForFruits()
    {
        if (this.elementsScroller.NumberOfElements > 0 && this.currentShopType == ShopType.Fruit)
        {
            return;
        }
        
        TorroVex.Shop.FruitType fruitType = 
            Manager<UIManager>.Get().PreviousPageName.Equals("CookBookPage") ? wantedFruitType : shopManager.GetSelectedCharacterFruit();

        this.currentShopType = ShopType.Fruit;
        
        this.elementsScroller.snapStartXInterval = 0;
        this.elementsScroller.snapEndXInterval = 0;
        
        this.elementsScroller.BeginAddElements();
        
        boxes = shopManager.GetFruitBoxes();
        
        TorroVex.Shop.IShopItem[] unlockedBoxes = new TorroVex.Shop.IShopItem[boxes.Count];
        shopManager.GetUnlockedItemsByType(TorroVex.Shop.ItemType.FruitBox, ref unlockedBoxes);
        
        this.ClearTagNewArray();
        this.tagsOnScroller = new TagObject[boxes.Count];
        
        for (int i = 0; i < boxes.Count; ++i)
        {
            boxes [i].gameObject.SetActive(true);
            StrawberryShopItem box = boxes [i].GetComponent<StrawberryShopItem>();
            box.AttachToScroller(this.elementsScroller, i);
            
            if (box.GetComponent<StrawberryFruitBox>().fruitType == fruitType)
            {
                this.UpdateFruitBoxTransform(box);
            }

            if (unlockedBoxes [i] != null)
            {
                if (unlockedBoxes[i].fruitType == TorroVex.Shop.FruitType.None)
                {
                    unlockedBoxes[i].OnRemovedFromShop();
                    this.tagsOnScroller[i] = null;
                }
                else
                {
                    AddTag(TagTypes.tagNew, i);
                }
            }
            else if (shopManager.IsFruitComingSoon(boxes [i].fruitType))
            {
                AddTag(TagTypes.tagComingSoon, i);
            }
            else
                this.tagsOnScroller[i] = null;
        }
        
        this.elementsScroller.EndAddElements();
        
        this.elementsScroller.snapStartXInterval = -boxes.Count + 1;
        this.elementsScroller.snapEndXInterval = 0;
        this.elementsScroller.snapX = -TorroVex.Shop.ShopUtils.GetIndexFromFruitType(fruitType);

        this.prevFruitScrollerSnapX = this.elementsScroller.snapX;
        this.elementsScroller.easeToSnapX(elementsScroller.snapX);
    }
    
    /// <summary>
    /// Replaces the selected box with a fresh clone of the given box in the shop pose. The previous
    /// clone is destroyed, and the clone receives the source box's data and its price on the buy
    /// button. The source's data is marked as removed from the shop, and the clone's position
    /// becomes the start point of the flying fruits.
    /// </summary>
    private void UpdateFruitBoxTransform(StrawberryShopItem box)
    {
        if (this.selectedFruitBox != null)
        {
            DestroyImmediate(this.selectedFruitBox.gameObject);
            this.selectedFruitBox = null;
        }

        StrawberryShopItem newBox = box.Clone();
        newBox.PlaceInShop();
        this.selectedFruitBox = newBox.GetComponent<StrawberryFruitBox>();
		this.selectedFruitBox.boxData = box.GetComponent<StrawberryFruitBox>().boxData;
        this.SetBuyButton(true, this.selectedFruitBox.boxData.price);
        box.GetComponent<StrawberryFruitBox>().boxData.OnRemovedFromShop();
		startFruitsPosition = newBox.transform.position;
    }
    
    /// <summary>
    /// Returns early for an empty scroller. Otherwise it removes tags and empties the scroller for
    /// the current category, then zeroes the offset and velocity so the next list starts at rest.
    /// Characters: the small all-characters item is unparented and hidden, and the player's dress
    /// leaves its shop pose. Puppies: the puppy leaves its shop pose. Fruit boxes: the cloned
    /// selected box is destroyed. In each case the listed items are detached and hidden, not
    /// destroyed.
    /// </summary>
    private void ClearScroller()
    {
        if (this.elementsScroller.NumberOfElements == 0)
        {
            return;
        }

        this.ClearTagNewArray();
        switch (currentShopType)
        {
        case ShopType.Dress:
            if (this.shopManager.GetAllCharsSmall() != null)
            {
                this.shopManager.GetAllCharsSmall().transform.parent = null;
                this.shopManager.GetAllCharsSmall().gameObject.SetActive(false);
            }
                
            // A positive last snap means the all-characters offer hid the player's dress, so it is
            // shown again before the dress leaves its shop pose.
            if (this.prevCharacterScrollerSnapX > 0)
            {
                var playerDress = this.playerRef.gameObject.GetComponentsInChildren<StrawberryShopItem>(true)[0];
                playerDress.gameObject.SetActive(true);
            }
            
            if (this.playerRef != null)
            {
                StrawberryShopItem playerDress = this.playerRef.GetComponentInChildren<StrawberryShopItem>();
                if (playerDress != null && playerDress.IsInShop())
                {
                    playerDress.RemoveFromShop();
                }
            }
            
            if (this.elementsScroller != null)
            {
                var dress = this.elementsScroller.gameObject.GetComponentsInChildren<StrawberryShopItem>(true);
                foreach (StrawberryShopItem sDress in dress)
                {
                    if (null == sDress)
                        continue;
                    
                    if (sDress.IsInScroller())
                        sDress.DetachFromScroller();
                    
                    sDress.gameObject.SetActive(false);
                }
            }
            
            break;
        case ShopType.Puppy:
            if (this.puppyRef != null)
            {
                StrawberryShopItem playerPuppy = this.puppyRef.GetComponentInChildren<StrawberryShopItem>();
                if (playerPuppy != null && playerPuppy.IsInShop())
                    playerPuppy.RemoveFromShop();
            }
            
            if (this.elementsScroller != null)
            {
                var puppy = this.elementsScroller.gameObject.GetComponentsInChildren<StrawberryShopItem>();
                foreach (StrawberryShopItem sPuppy in puppy)
                {
                    if (null == sPuppy)
                        continue;
                    
                    sPuppy.DetachFromScroller();
                    
                    sPuppy.gameObject.SetActive(false);
                }
            }
            
            break;
        case ShopType.Fruit:
            if (this.shopManager != null)
            {
                var boxs = this.shopManager.GetFruitBoxes();
                foreach (StrawberryFruitBox sBox in boxs)
                {
                    if (null == sBox)
                        continue;
                    
                    StrawberryShopItem box = sBox.GetComponent<StrawberryShopItem>();
                    box.DetachFromScroller();
                    
                    sBox.gameObject.SetActive(false);
                }
            }
            
            if (this.selectedFruitBox != null)
            {
                DestroyImmediate(this.selectedFruitBox.gameObject);
                this.selectedFruitBox = null;
            }
            
            break;
        }
        
        if (this.elementsScroller != null)
        {
            this.elementsScroller.Offset = Vector2.zero;
            this.elementsScroller.OffsetVelocity = Vector2.zero;
            this.elementsScroller.UpdateScroller(0.0f, false);
        }
    }

    /// <summary>
    /// Destroys every boost panel and resets the boost scroller's snap range and motion; it does
    /// nothing when the scroller is empty.
    /// </summary>
    private void ClearBoostScroller()
    {
        if (this.boostScroller.NumberOfElements == 0)
        {
            return;
        }
        
        for (int i = 0; i < this.boostsUIObjects.Count; ++i)
        {
            var boost = this.boostsUIObjects[i];
            DestroyImmediate(boost.gameObject);
            this.boostsUIObjects[i] = null;
        }
        this.boostsUIObjects.Clear();
        
        this.boostScroller.snapStartYInterval = 0;
        this.boostScroller.snapEndYInterval = 0;
        this.boostScroller.Offset = Vector2.zero;
        this.boostScroller.OffsetVelocity = Vector2.zero;
        this.boostScroller.UpdateScroller(0.0f, false);
    }
    
    /// <summary>
    /// Destroys every tag object and nulls its slot, but keeps the array and its length.
    /// </summary>
    private void ClearTagNewArray()
    {
        if (this.tagsOnScroller != null)
        {
            for (int i = 0; i < this.tagsOnScroller.Length; ++i)
            {
                if (this.tagsOnScroller[i] != null)
                    DestroyImmediate(this.tagsOnScroller[i].tagObj);
                
                this.tagsOnScroller[i] = null;
            }
        }
    }
	
	/// <summary>
	/// Prepares a fruit-box purchase animation: it loads the current quantity into the counter and
	/// gives every pooled sprite the box's fruit sprite. Update then adds fruitsNumber to the
	/// counter over time.
	/// </summary>
	private void StartFruitBoughtAnimation(int fruitsNumber)
	{
		localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruitBox.boxData.fruitType);
		for(int i = 0; i < animatedFruits.Length; ++i)
			animatedFruits[i].obj.GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitBox.fruitType);
        localCurrentFruit = fruitsNumber;
        addingFruit = false;
	}
    
    /// <summary>
    /// Counts the bought fruits into the label and throws sprites toward the fruit icon, both on
    /// fixed clocks. The first frame sets both timers to the current time and starts the reward
    /// sound. After that, each 0.02 s adds up to 20 fruits, and each 0.1 s takes a free sprite from
    /// the pool; none is taken if all are busy. Example: 50 fruits over 100, next frame 0.05 s
    /// later: steps give 120, 140 and then 150, and the counting stops. The animated objects update
    /// every frame, so sprites still in flight finish after the counting ends.
    /// </summary>
    private void UpdateBuyingFruitAnimation()
    {
        if (localCurrentFruit > 0)
        {
			float totalTime = TimeManager.Instance.MasterSource.TotalTime;
			
            if (!addingFruit)
            {
                fruitsCountTimer  = totalTime;
                addingFruitsTimer = totalTime;
                addingFruit = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
            }
            
            while (localCurrentFruit > 0 && fruitsCountTimer < totalTime)
            {
                localTotalFruits += Mathf.Min(20, localCurrentFruit);
                localCurrentFruit = Mathf.Max(0, localCurrentFruit - 20);
                fruitsCountTimer += 0.02f;
            }
            
            if(localCurrentFruit == 0)
            {
                addingFruit = false;
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
                this.SetBuyButton(true, this.selectedFruitBox.boxData.price);
            }
            
            tfFruits.text = localTotalFruits.ToString();
            
            while (addingFruitsTimer < totalTime)
            {
				UIRewardPage.AnimatedObject obj = UIRewardPage.GetFreeAnimatedObject(animatedFruits);
				if(obj != null)
				{
					obj.obj.SetActive(true);
					obj.obj.transform.position = startFruitsPosition;
					obj.startAnimTime = addingFruitsTimer;
				}
				addingFruitsTimer += 0.1f;
            }
        }
        
		UIRewardPage.UpdateAnimatedObject(animatedFruits, startFruitsPosition, endFruitsPosition, 0.5f);
    }
    
    
    /// <summary>
    /// Finds every child element by fixed path, the player by the "Player" tag and the light by the
    /// "SceneLight" tag. It sets particle sorting orders: the stars draw at 16, and the poof draws
    /// one above the buy button's sprite, for example 13 when the button's sprite is at 12. The web
    /// variant of the toggle is hidden.
    /// </summary>
    private void Awake()
    {
        shopManager = Manager<StrawberryShopItemsManager>.Get();
        
        shopPageElements = base.transform.FindChild("ShopElements").gameObject;
        shopPageDAElements = base.transform.FindChild("ShopElementsDA").gameObject;
        boostPagesElements = base.transform.FindChild("BoostPageElements").gameObject;
        
        fruitsElements  = base.transform.FindChild("TopRightAnchor/FruitsElements").gameObject;
        
        fruitIcon       = this.fruitsElements.transform.FindChild("FruitIcon").GetComponent<SpriteRenderer>();

        tfFruits        = base.transform.FindChild("TopRightAnchor/FruitsElements/tfFruits").GetComponent<UITextField>();
        tfCoins         = base.transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>();
        
        tfItemName      = base.transform.FindChild("TopCenterAnchor/tfItemName").GetComponent<UITextField>();
        tfAllCharsName  = base.transform.FindChild("TopCenterAnchor/tfItemAllChars").GetComponent<UITextField>();

        boostScroller       = base.transform.FindChild("BoostPageElements/BoostScroller").GetComponent<UIScroller>();
        elementsScroller    = base.transform.FindChild("ShopElementsDA/ElementsScroller").GetComponent<UIScroller>();
        
        btRight         = base.transform.FindChild("ShopElements/RightAnchor/RightButton").GetComponent<UIButton>();
        btLeft          = base.transform.FindChild("ShopElements/LeftAnchor/LeftButton").GetComponent<UIButton>();
        
        btBuyItem           = base.transform.FindChild("ShopElements/CenterAnchor/BuyButton").GetComponent<UIButton>();
        btDisabledBuyItem   = base.transform.FindChild("ShopElements/CenterAnchor/DisabledBuyButton").GetComponent<UIButton>();
        btPlay              = base.transform.FindChild("ShopElements/CenterAnchor/PlayButton").GetComponent<UIButton>();
        btBuyAllChars       = base.transform.FindChild("ShopElements/CenterAnchor/BuyAllCharsButton").GetComponent<UIButton>();
        btBuyInAppChar      = base.transform.FindChild("ShopElements/CenterAnchor/BuyInAppCharButton").GetComponent<UIButton>();
		
        tfBuyButton         = btBuyItem.transform.FindChild("buttonText").GetComponent<UITextField>();

        btBuyInAppChar.gameObject.SetActive(false);
        
        buyAllCharsFx = base.transform.FindChild("ShopElements/CenterAnchor/FxUIStars").gameObject.GetComponentsInChildren<ParticleSystem>(true);
        
        tfItemName.gameObject.SetActive(false);
        tfAllCharsName.gameObject.SetActive(false);
        
        foreach (ParticleSystem ps in this.buyAllCharsFx)
        {
            ps.renderer.sortingOrder = 16;
            ps.gameObject.SetActive(false);
        }
        
        tfBuyAllChars = this.btBuyAllChars.GetComponentsInChildren<UITextField>(true)[0];
        tfBuyAllChars.text = StrawberryDataLoader.Instance.GetLocaleString("store_characters_allcharactersbutton");
        
        int btBuySortingOrder = this.btBuyItem.GetComponentInChildren<SpriteRenderer>().sortingOrder + 1;
        
        changeButtonPoof = base.transform.FindChild("ShopElements/CenterAnchor/ChangeButtonPoof").GetComponent<ParticleSystem>();
        changeButtonPoof.renderer.sortingOrder = btBuySortingOrder;
        changeButtonPoof.gameObject.SetActive(false);
        ParticleSystem[] popsComps = changeButtonPoof.transform.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < popsComps.Length; i++)
        {
            popsComps[i].renderer.sortingOrder = btBuySortingOrder;
        }
        
        playerRef       = GameObject.FindGameObjectWithTag("Player").GetComponent<StrawberryPlayer>();
        puppyRef        = playerRef.puppy;
        
        sceneLight      = GameObject.FindGameObjectWithTag("SceneLight").transform;
        shopLight       = sceneLight.GetChild(0);
        shopLightPrevLocalRot = shopLight.localRotation;

        base.transform.FindChild("DownAnchor/ShopToggle_web").gameObject.SetActive(false);

        toggleButton    = base.transform.FindChild("DownAnchor/ShopToggle").GetComponent<UIToggleButton>();

    }
    
    
    /// <summary>
    /// Turns a tap on the scroller into a snap target when the scroller fires click events on x.
    /// The tap is converted into page space, and the snap index is round((offset.x - x) /
    /// snapSpace.x), clamped to the snap range. Example: snapSpace 2, offset 0, tap at x 4.2 gives
    /// round(-2.1) = -2, which is item 2. A tap on the current item does nothing; any other starts
    /// easing and waits for the scroller to settle.
    /// </summary>
    private void Signal_ScrollerOnClick(Vector2 screenPos)
    {
        if (this.inCoroutine || this.shopManager.InCoroutines() || playBtnPressed || waitForScrollerToStop)
        {
            return;
        }
        
        if (elementsScroller.xDragSets == UIScroller.DragActions.ClickEvent 
            || elementsScroller.yDragSets == UIScroller.DragActions.ClickEvent)
        {
            Vector3 localPos = this.transform.InverseTransformPoint(UIManager.Instance.UICamera.ScreenToWorldPoint(screenPos));
            
            if (elementsScroller.xDragSets == UIScroller.DragActions.ClickEvent)
            {
                int newElement = Mathf.RoundToInt((-localPos.x + elementsScroller.Offset.x) / elementsScroller.snapSpace.x);
                newElement = Mathf.Clamp(newElement, elementsScroller.snapStartXInterval, elementsScroller.snapEndXInterval);
                
                if (newElement == this.elementsScroller.snapX)
                {
                    return;
                }
                
                this.elementsScroller.easeToSnapX(newElement);     
                waitForScrollerToStop = true;   
                this.newScrollerSnapX = this.elementsScroller.snapX;
            }
        }
    }
    
    
    /// <summary>
    /// Keeps each tag over its item. The item's position is projected to viewport space with the UI
    /// camera and back to world space, then the tag offset is added, plus -0.3 in x for puppies and
    /// -0.2 for fruit boxes. A "new" tag on a puppy skin or fruit box is destroyed once that item
    /// is no longer new, and the toggle markers are refreshed.
    /// </summary>
    private void UpdateTagsOnScroller()
    {
        if (this.elementsScroller.NumberOfElements < 0)
            return;
        
        if (this.tagsOnScroller == null || this.currentShopType == ShopType.Boost)
            return;
        
        for (int i = 0; i < this.tagsOnScroller.Length; ++i)
        {
            bool shouldDestroyTag = false;
            Vector3 selectedPoint = Vector3.zero;
            Vector3 selectedOffset = Vector3.zero;
            
            if (this.tagsOnScroller[i] != null)
            {
                switch (this.currentShopType)
                {
                case ShopType.Dress:
                default:
                    selectedPoint = UIManager.Instance.UICamera.WorldToViewportPoint(this.chars[i].transform.position);
                    break;
                case ShopType.Puppy:
                    selectedPoint = UIManager.Instance.UICamera.WorldToViewportPoint(this.puppies[i].transform.position);
                    selectedOffset = new Vector3(-0.3f, 0f, 0f);
                    if (this.tagsOnScroller[i].tagType == TagTypes.tagNew
                        && shopManager.GetPuppySkinByIndex(i).isNew == false)
                    {
                        shouldDestroyTag = true;
                    }
                    break;
                case ShopType.Fruit:
                    selectedPoint = UIManager.Instance.UICamera.WorldToViewportPoint(this.boxes[i].transform.position);                  
                    selectedOffset = new Vector3(-0.2f, 0f, 0f);
                    if (this.tagsOnScroller[i].tagType == TagTypes.tagNew
                        && shopManager.GetFruitBoxes()[i].boxData.isNew == false)
                    {
                        shouldDestroyTag = true;
                    }
                    break;
                }
                
                if (shouldDestroyTag)
                {
                    DestroyImmediate(this.tagsOnScroller[i].tagObj);
                    this.tagsOnScroller[i] = null;
                    this.UpdateNewIconsOnToogleButtons();
                }
                else
                {
                    selectedPoint = Manager<UIManager>.Get().UICamera.ViewportToWorldPoint(selectedPoint);
                    this.tagsOnScroller[i].tagObj.transform.position = selectedPoint + this.tagsOnScroller[i].offset + selectedOffset;
                }
            }
        }
    }
    
    /// <summary>
    /// Toggles the icon after 0.33 s, or after 1.5 s when it is hidden and has been shown a
    /// multiple of three times. The result is three quick flashes followed by a pause.
    /// </summary>
    private void UpdateNewClothesIconBlinking()
    {
        if (newClothesIconBlink)
        {
            float currentTime = TimeManager.Instance.MasterSource.TotalTime;
            float timeToWait = !iconNewClothes.activeInHierarchy && (newClothesCounter % 3 == 0) ? 1.5f : 0.33f;

            if (currentTime - newClothesIconBlinkTimer > timeToWait)
            {
                newClothesIconBlinkTimer = currentTime;
                iconNewClothes.SetActive(!iconNewClothes.activeSelf);

                if (iconNewClothes.activeInHierarchy)
                    newClothesCounter++;
            }
        }
    }
    
    /// <summary>
    /// Moves the boost list by the mouse wheel axis times 2 along y, only while the boost scroller
    /// is active.
    /// </summary>
    private void UpdateBoostScrollerFromMouseWheel()
    {
        if (this.boostScroller.gameObject.activeInHierarchy)
        {
            this.boostScroller.Offset = new Vector2(this.boostScroller.Offset.x, this.boostScroller.Offset.y - (Input.GetAxis("Mouse ScrollWheel") * 2.0f));
        }
    }
	
    /// <summary>
    /// Moves tags, blinks the icon and then checks whether a pending snap has settled. Coroutines
    /// or asset unloading cancel a pending snap. Otherwise the tracked object is the selected item,
    /// or for characters the small all-characters item while the offer is saved. The change is
    /// applied when the scroller is not dragged and its squared speed is under 80. The tracked
    /// object must also lie at least 55% of a snap step from the scroller origin, or within 45%
    /// while not easing. With a step of 2 that means at least 1.1 or within 0.9. The fruit purchase
    /// animation runs last.
    /// </summary>
    private void Update()
    {
        UpdateTagsOnScroller();
        UpdateNewClothesIconBlinking();
        
        if (this.waitForScrollerToStop)
        {
            if (this.inCoroutine || this.shopManager.InCoroutines() || this.shopManager.IsUnloadingAssets())
            {
                waitForScrollerToStop = false;
                return;
            }
            
            Vector3 poi = Vector3.zero;
            switch (currentShopType)
            {
            case ShopType.Dress:
                poi = (prevCharacterScrollerSnapXBeforeAllChars == 1) 
                    ? this.selectedDress.transform.position 
                    : this.shopManager.GetAllCharsSmall().transform.position;
                break;
            case ShopType.Puppy:
                poi = this.shopManager.GetSelectedPuppy().transform.position;
                break;
            case ShopType.Fruit:
                poi = this.shopManager.GetSelectedFruitBox().transform.position;
                break;
            }
            
            // scrollSpeedSqr is the squared scroll speed and poiOffsetX is how far the tracked item
            // sits from the scroller origin along x, in local units.
            float scrollSpeedSqr = this.elementsScroller.OffsetVelocity.sqrMagnitude;
            float poiOffsetX = this.elementsScroller.transform.InverseTransformPoint(poi).x;
            float maxVel = 80.0f;
            float maxPercentage = this.elementsScroller.mSnapSpace.x * 0.55f;
            float minPercentage = this.elementsScroller.mSnapSpace.x * 0.45f;
            
            if (!this.elementsScroller.IsDragging && scrollSpeedSqr < maxVel)
            {
                if (Mathf.Abs(poiOffsetX) >= maxPercentage || (Mathf.Abs(poiOffsetX) <= minPercentage && !this.elementsScroller.IsEasing))
                {
                    this.OnSnapXChanged();
                    waitForScrollerToStop = false;
                }
            }
        }   
        
        UpdateBuyingFruitAnimation();
    }
    
    /// <summary>
    /// Tracks busy and idle frames. Busy frames disable the toggle and count up from 0; on the
    /// third busy frame the loading widget starts its animation, so short switches never show it.
    /// Idle frames count down from 0. On the third idle frame the toggle is enabled again and the
    /// widget is hidden, while handlers accept input after the second.
    /// </summary>
    private void LateUpdate()
    {
        if (this.inCoroutine || this.shopManager.InCoroutines())
        {
            if (this.toggleButton.enabled)
            {
                this.toggleButton.enabled = false;
            }
            
            if (this.inCoroutineFrameCounter < 0)
            {
                this.inCoroutineFrameCounter = 0;
            }
            
            this.inCoroutineFrameCounter = this.inCoroutineFrameCounter + 1;
            if (!this.loadingWidget.activeInHierarchy && this.inCoroutineFrameCounter > 2)
            {
                this.loadingWidget.SetActive(true);
                Animator animation = this.loadingWidget.GetComponent<Animator>();
                animation.Play("strawberry_loading_anim", 0, 0);
                animation.Update(0);
            }
        } 
        else 
        {
            if (!this.toggleButton.enabled && this.inCoroutineFrameCounter < -1)
            {
                this.toggleButton.enabled = true;
            }
            
            if (this.inCoroutineFrameCounter > 0)
            {
                this.inCoroutineFrameCounter = 0;
            }
            
            this.inCoroutineFrameCounter = this.inCoroutineFrameCounter - 1;
            if (this.loadingWidget.activeSelf && this.inCoroutineFrameCounter < -2)
            {
                this.loadingWidget.SetActive(false);
            }
        }       
    }

	/// <summary>
	/// Refreshes the coin label from the persistent total.
	/// </summary>
	void UpdateCoins()
	{
		this.tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
	}
    
    /// <summary>
    /// The Android back key takes the same guarded path as the on-screen back button; the button
    /// argument is not read there.
    /// </summary>
    private void OnAndroidBackButtonRelease()
    {
        this.Signal_OnBackButtonRelease(null);
    }
	
	/// <summary>
	/// Categories of the page; Boost has no items on the shared scroller and no tags.
	/// </summary>
	public enum ShopType
	{
		Dress,
		Puppy,
		Fruit,
		Boost
	}
    /// <summary>
    /// Kinds of tags AddTag can place over a scroller item.
    /// </summary>
    public enum TagTypes
    {
        tagNew,
        tagComingSoon
    };

}
