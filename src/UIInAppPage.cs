/*
 * Builds and runs an in-app purchase page with two scrollers: one lists the premium, character and
 * mystery packs, and the other lists the small coin packs. The buttons are created once, on the
 * first OnShow, stacked vertically and kept in inAppButtons, which is read with the same index as
 * inApps. Each show refreshes prices and button states from the store product list, pack ownership
 * and fruit unlock data. UpdateInappButtons reapplies those rules, and it runs again when the
 * first-visit scroll animation ends. A button release maps back to its inApps entry, then either
 * grants the pack directly in the test build or starts a store purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorroVex.Shop;

[AddComponentMenu("TorroVex/UI/UIInAppPage")]
public class UIInAppPage : MonoBehaviour 
{
	/// <summary>
	/// Chooses the tab that OnShow opens: Characters selects the first toggle button and runs the
	/// first-visit scroll check, and any other value selects the second.
	/// </summary>
	public enum InAppCategories
	{
		Characters,
		Coins,
	}
	/// <summary>
	/// One configured shop entry. Its id is used both as the pack key for StrawberryDataLoader and
	/// as the store product name, and buttonType decides which scroller and prefab the entry gets.
	/// </summary>
	[System.Serializable]
	public class InAppData
	{
		public Sprite icon;
		public GameObject iconPref;
		public string id;
		public UIInAppObject.InAppButtonType buttonType;
		/// <summary>
		/// Feeds the character description key and the unlock and coming-soon checks, which count
		/// only for Character entries.
		/// </summary>
		public FruitType fruitType;
		public bool bestValue;
		
	}

	public GameObject BigInAppButtonPrefab;
	public GameObject CharInAppButtonPrefab;
	public GameObject InAppButtonPrefab;
	/// <summary>
	/// Order matters here. inAppButtons is filled in two passes, first all non-Small entries and
	/// then the Small ones, but it is indexed like this array, so every Small entry must come after
	/// the others.
	/// </summary>
	public InAppData[] inApps;
	
	/// <summary>
	/// Not saved with the scene. It starts at Characters, the first enum member, unless it is set
	/// before OnShow.
	/// </summary>
	[System.NonSerialized]
	public InAppCategories currentCategory;
	
	/// <summary>
	/// Found in Initialize, so UpdateCoins needs the page to have been shown at least once.
	/// </summary>
	protected UITextField tfCoins;
	/// <summary>
	/// Holds a null in place of the mystery button when the all-characters pack is owned, so every
	/// loop that reads it skips nulls.
	/// </summary>
	private List<UIInAppObject> inAppButtons = new List<UIInAppObject>();
	protected float lastButtonHeight;
	/// <summary>
	/// Running layout cursor, in units downward from the origin. It is reset to 0 between the two
	/// scrollers.
	/// </summary>
	protected float nextY;
	/// <summary>
	/// Overlap subtracted once per button and scaled like the heights; see the layout example on
	/// AddBigInAppButtonToScroller.
	/// </summary>
	protected float offsetYBetweenInAppButtons = 0.2f;
	/// <summary>
	/// UI time at which the first-visit scroll started. It is only meaningful while
	/// scrollerIsEasing is true.
	/// </summary>
	protected float startEasingTime = -1.0f;
	protected bool scrollerIsEasing;
	
	// flags
	protected bool initialized;
    /// <summary>
    /// Extra offset added past OffsetRect's minimum when a scroller is snapped to its resting
    /// position.
    /// </summary>
    protected const float offsetScrollerOnY = 0.2f;

    private UIScroller inAppScrollerChars;
	private UIScroller inAppScroller;

	public void UpdateCoins()
	{
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
	}

	/// <summary>
	/// Reapplies the buy-button state to every entry. It is called at the end of OnShow and again
	/// when the first-visit scroll ends, since that scroll disabled every button. A non-mystery
	/// button ends up enabled only when it has a store product (or this is the test build) and, for
	/// a non-consumable, is not owned, unlocked or coming soon.
	/// </summary>
	public void UpdateInappButtons()
	{
		for (int i = 0; i < inApps.Length; ++i)
		{
			// The mystery slot is destroyed once the all-characters pack is owned. Until then it
			// always shows as a disabled coming-soon tile with no cost, check or best-value badge.
			if (inApps[i].buttonType == UIInAppObject.InAppButtonType.Mistery)
			{
				// Already null when the pack was owned at build time or on an earlier pass.
				if (inAppButtons[i] != null)
				{
					Pack pack = StrawberryDataLoader.Instance.GetPack("purchase_all_chars");
					if (pack.owned)
					{
						Destroy(inAppButtons[i].gameObject);
						inAppButtons[i] = null;
					}
					else
					{
						inAppButtons[i].SetComingSoon(true);
						inAppButtons[i].inAppCost.gameObject.SetActive(false);
						inAppButtons[i].inAppCheck.SetActive(false);
						inAppButtons[i].SetBestValue(false);
						inAppButtons[i].buyButton.State = UIButton.StateType.DISABLED;
					}
				}

			}
			else
			{
				TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack(inApps[i].id);
				// Outside the test build a pack with no store product stays disabled.
				bool noProduct = (false == MCUtilsBindings.IsMassiveTestBuild() && InAppUtils.GetProductFromName(inApps[i].id) == null);
				
				// Consumable packs such as coins can be bought again, so they are re-enabled here
				// once the store has them.
				if (pack.consumable)
				{
					inAppButtons[i].buyButton.State = noProduct ? UIButton.StateType.DISABLED : UIButton.StateType.NORMAL;
				}
				else
				{
					// is this button a comming soon button?
					bool isComingSoon = Manager<StrawberryShopItemsManager>.Get().IsFruitComingSoon(inApps[i].fruitType) && inApps[i].buttonType == UIInAppObject.InAppButtonType.Character;
					bool isUnlocked = Manager<StrawberryShopItemsManager>.Get().IsFruitUnlocked(inApps[i].fruitType)  && inApps[i].buttonType == UIInAppObject.InAppButtonType.Character;
						
					inAppButtons[i].buyButton.State = ((pack.owned || isUnlocked || isComingSoon || noProduct)? UIButton.StateType.DISABLED : UIButton.StateType.NORMAL);
					// A fruit unlocked by other means is treated like an owned pack: the check
					// shows and the cost is hidden.
					inAppButtons[i].inAppCheck.SetActive(pack.owned || isUnlocked);
					inAppButtons[i].inAppCost.gameObject.SetActive(!pack.owned && !isUnlocked && !isComingSoon);

					if (inApps[i].buttonType == UIInAppObject.InAppButtonType.Character)
					{
						inAppButtons[i].SetComingSoon(isComingSoon);
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Stacks buttons by their centres. Before placing a button, the cursor moves down half the
	/// button's scaled height, except when the cursor is still 0. After placing it, the cursor
	/// moves another half height minus the scaled gap. With height 2, scaling 1 and gap 0.2, the
	/// first centre sits at 0 and the cursor becomes 0.8. The second centre then sits at 1.8, so
	/// the centres are 1.8 apart. If half a height is no more than the gap, the cursor stays at or
	/// below 0 and the next button skips the first step.
	/// </summary>
	private void AddBigInAppButtonToScroller(int index, float scaling, UIScroller scr)
	{		
		// calculate the next y
		float offsetY = BigInAppButtonPrefab.GetComponent<UINineSlice>().height;
		if (nextY > 0.0f)
		{
			nextY += (offsetY * 0.5f) * scaling; // this button height
		}
		
		// config the button
		GameObject go = Instantiate(BigInAppButtonPrefab) as GameObject;
		UIInAppObject button = go.GetComponent<UIInAppObject>();

		button.name = "InAppButton" + (index+1);		
		button.SetInAppIcon(inApps[index].icon);
		button.SetInAppText("premium_pack_title", "premium_pack_white_description", "premium_pack_yellow_description");
		button.SetBestValue(inApps[index].bestValue);
		// The release handler finds the entry by matching this buyButton in inAppButtons, so the
		// Add below is required for the button to buy anything.
		button.buyButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnInAppButtonRelease");
		
		button.transform.position = inAppScrollerChars.transform.TransformPoint(new Vector3(0, -nextY));
		
		// add it and get translation tag offset
		scr.AddElement(button.transform);
		
		// we need to track the buttons, so we can turn on/off the check icon
		inAppButtons.Add(button);
		
		Pack pack = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
		bool isUnlocked = (pack.consumable == false && pack.owned);
		
		// Outside the test build every new button starts disabled. OnShow enables it once the
		// store reports a product for its id.
		if (MCUtilsBindings.IsMassiveTestBuild() == false || isUnlocked) // always open for the limited test build
		{
			button.buyButton.State = UIButton.StateType.DISABLED;
		}
		
		
		nextY += (offsetY * 0.5f) * scaling - offsetYBetweenInAppButtons * (scaling); // next button offset		
	}

	/// <summary>
	/// Uses the same layout as the big button, but for character and mystery entries. A mystery
	/// button gets a fixed description key, stays disabled and is not wired to the release handler.
	/// A character button builds its key from the fruit name, so a value named Kiwi would give
	/// kiwi_char.
	/// </summary>
	private void AddCharInAppButtonToScroller(int index, float scaling, UIScroller scr)
	{
		bool isMistery = (UIInAppObject.InAppButtonType.Mistery == inApps[index].buttonType);

		// calculate the next y
		float offsetY = CharInAppButtonPrefab.GetComponent<UINineSlice>().height;
		if (nextY > 0.0f)
		{
			nextY += (offsetY * 0.5f) * scaling; // this button height
		}
		
		// config the button
		GameObject go = Instantiate(CharInAppButtonPrefab) as GameObject;
		UIInAppObject button = go.GetComponent<UIInAppObject>();

		// name the button
		button.name = "InAppButton" + (index+1);		
		button.SetInAppIcon(inApps[index].icon);
		
		// set fruit info
		button.SetInAppDesc(isMistery? "store_mystery_character" : inApps[index].fruitType.ToString().ToLower() + "_char");

		if (isMistery)
		{
			button.buyButton.State = UIButton.StateType.DISABLED;
		}

		if (!isMistery)
		{
			button.buyButton.State = UIButton.StateType.NORMAL;
			button.SetBestValue(inApps[index].bestValue);
			button.buyButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnInAppButtonRelease");
			
			// set owned / locked
			TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
			bool isUnlocked = (pack.consumable == false && pack.owned);
			bool isComingSoon = Manager<StrawberryShopItemsManager>.Get().IsFruitComingSoon(inApps[index].fruitType);
		
			// disable button
			if (MCUtilsBindings.IsMassiveTestBuild() == false || isUnlocked || isComingSoon) // always open for the limited test build
			{
				button.buyButton.State = UIButton.StateType.DISABLED;
			}
		}
		
		button.transform.position = inAppScrollerChars.transform.TransformPoint(new Vector3(0, -nextY));
		
		// add it and get translation tag offset
		scr.AddElement(button.transform);
		
		// we need to track the buttons, so we can turn on/off the check icon
		inAppButtons.Add(button);
		
		nextY += (offsetY * 0.5f) * scaling - offsetYBetweenInAppButtons * (scaling); // next button offset		
	}
	
	/// <summary>
	/// Coin-pack variant. It takes the icon from iconPref when that is set and from the sprite
	/// otherwise, both at 0.9 scale, and its description key has the form store_&lt;id&gt;_desc.
	/// </summary>
	private void AddInAppButtonToScroller(int index, float scaling, UIScroller scr)
	{		
		// calculate the next y
		float offsetY = InAppButtonPrefab.GetComponent<UINineSlice>().height;
		if (nextY > 0.0f)
		{
			nextY += (offsetY * 0.5f) * scaling; // this button height
		}
		
		// config the button
		GameObject go = Instantiate(InAppButtonPrefab) as GameObject;
		UIInAppObject button = go.GetComponent<UIInAppObject>();
		
		// name the button
		button.name = "InAppButton" + (index+1);
		if (inApps[index].iconPref != null)
		{
			button.SetInAppIconFromPrefab(inApps[index].iconPref, 0.9f);
		}
		else
		{
			button.SetInAppIcon(inApps[index].icon, 0.9f);
		}
		
		
		button.SetInAppDesc("store_" + inApps[index].id + "_desc");
		button.SetBestValue(inApps[index].bestValue);
		button.buyButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnInAppButtonRelease");
		
		// position
		button.transform.position = inAppScrollerChars.transform.TransformPoint(new Vector3(0, -nextY));
		
		// add it and get translation tag offset
		scr.AddElement(button.transform);
		
		// we need to track the buttons, so we can turn on/off the check icon
		inAppButtons.Add(button);
		
		TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
		bool isUnlocked = (pack.consumable == false && pack.owned);
			
		// disable button
		if (MCUtilsBindings.IsMassiveTestBuild() == false || isUnlocked) // always open for the limited test build
		{
			button.buyButton.State = UIButton.StateType.DISABLED;
		}
		
		nextY += (offsetY * 0.5f) * scaling - offsetYBetweenInAppButtons * (scaling); // next button offset		
	}

	/// <summary>
	/// Runs once, from the first OnShow. It finds the coin label and both scrollers, then fills
	/// each scroller between its BeginAddElements and EndAddElements calls, using one shared
	/// vertical scaling factor.
	/// </summary>
	private void Initialize()
	{
		// disable plus button
		base.transform.FindChild("TopRightAnchor/CoinsElements/PlusButton").gameObject.SetActive(false);

		// initialize tf coins
		tfCoins = base.transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>();

		// initialize scrollers
		inAppScrollerChars = base.transform.FindChild("InAppScrollerChars").GetComponent<UIScroller>();
		inAppScroller = base.transform.FindChild("InAppScroller").GetComponent<UIScroller>();

		// calculate scaling
		float scaling = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.HORIZ_LANDSCAPE).y;

		// start adding buttons for characters
		inAppScrollerChars.BeginAddElements();
		for (int i = 0; i < inApps.Length; ++i)
		{
			switch (inApps[i].buttonType)
			{
			case UIInAppObject.InAppButtonType.Premium:
				AddBigInAppButtonToScroller(i, scaling, inAppScrollerChars);
				break;
			case UIInAppObject.InAppButtonType.Character:
				AddCharInAppButtonToScroller(i, scaling, inAppScrollerChars);
				break;
			case UIInAppObject.InAppButtonType.Mistery:
				{
					Pack pack = StrawberryDataLoader.Instance.GetPack("purchase_all_chars");
					if (pack.owned)
					{
						// The placeholder keeps later entries at their inApps index.
						inAppButtons.Add(null);
					}
					else
					{
						AddCharInAppButtonToScroller(i, scaling, inAppScrollerChars);
					}
				}
				break;
			}
			
		}
		inAppScrollerChars.EndAddElements();
		
		// reset the offset
		nextY = 0.0f;
		
		// start adding buttons for coins
		inAppScroller.BeginAddElements();
		for (int i = 0; i < inApps.Length; ++i)
		{
			switch (inApps[i].buttonType)
			{
			case UIInAppObject.InAppButtonType.Premium:
			case UIInAppObject.InAppButtonType.Character:
			case UIInAppObject.InAppButtonType.Mistery:
				break;
			case UIInAppObject.InAppButtonType.Small:
				AddInAppButtonToScroller(i, scaling, inAppScroller);
				break;
			}
		}
		inAppScroller.EndAddElements();
		
		// center if it can't scroll
		if (inAppScroller.TotalArea.yMax - inAppScroller.TotalArea.yMin < inAppScroller.ScrollArea.yMax - inAppScroller.ScrollArea.yMin)
		{
			// Pins the list just past its lowest offset and applies it at once with a zero-time
			// update.
			inAppScroller.Offset = new Vector2(0, inAppScroller.OffsetRect.min.y  + offsetScrollerOnY);

			inAppScroller.UpdateScroller(0.0f, false);
			inAppScroller.yDragSets = UIScroller.DragActions.DRAG;
		}

		// A returning visitor sees the characters list at rest. The first visit is handled by
		// CheckFirstTimeScroll instead.
		if (!EncryptedPlayerPrefs.GetBool("firstTimeInAppPage", true))
		{
			// update
			inAppScrollerChars.Offset = new Vector2(0, inAppScrollerChars.OffsetRect.min.y  + offsetScrollerOnY);
			inAppScrollerChars.OffsetVelocity = Vector2.zero;
			inAppScrollerChars.UpdateScroller(0.0f, false);
		}
	
	}

	/// <summary>
	/// On the first visit, this jumps the characters list to the far end of its offset range,
	/// disables every buy button and starts the 2-second ease that Update plays back. Later visits
	/// just snap the list to rest. The saved flag stays true until Update finishes the ease, so
	/// leaving mid-animation restarts it on the next show.
	/// </summary>
	private void CheckFirstTimeScroll ()
	{
		if (EncryptedPlayerPrefs.GetBool("firstTimeInAppPage", true))
		{
			inAppScrollerChars.Offset = new Vector2(0, inAppScrollerChars.OffsetRect.max.y  + offsetScrollerOnY);
			inAppScrollerChars.OffsetVelocity = Vector2.zero;
			inAppScrollerChars.UpdateScroller(0.0f, false);
			
			foreach(UIInAppObject sp in inAppButtons)
			{
				if (null == sp)
					continue;

				sp.buyButton.State = UIButton.StateType.DISABLED;
			}
			
			scrollerIsEasing = true;
			startEasingTime = UIManager.Instance.UITimeSource.TotalTime;
		}
		else
		{
			inAppScrollerChars.Offset = new Vector2(0, inAppScrollerChars.OffsetRect.min.y  + offsetScrollerOnY);
			inAppScrollerChars.OffsetVelocity = Vector2.zero;
			inAppScrollerChars.UpdateScroller(0.0f, false);
		}
	}

	/// <summary>
	/// Runs on every show. It tracks the menu, builds the page on the first call, then refreshes
	/// coins, prices and button states before selecting the tab.
	/// </summary>
	private void OnShow()
	{
        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiMenu("inapp");
        }

		// initialize once
		if (!initialized)
		{
			Initialize();
			initialized = true;
		}
		
		// update coin counter
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();

		// check buyButton state 
		for (int i = 0; i < inApps.Length; ++i)
		{
			// Mystery entries have no price. UpdateInappButtons sets their state.
			if (inApps[i].buttonType == UIInAppObject.InAppButtonType.Mistery)
			{
				continue;
			}

			// update costs
			InAppUtils.Product product = InAppUtils.GetProductFromName(inApps[i].id);
			// An entry with no store product gets no price and is left for UpdateInappButtons to
			// disable.
			if (product != null)
			{
				inAppButtons[i].SetInAppCost(product.price);
				
				TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack(inApps[i].id);
				// Only buttons that are still disabled are re-evaluated here. In the test build,
				// buttons keep their current state in this loop.
				if ((false == MCUtilsBindings.IsMassiveTestBuild() && inAppButtons[i].buyButton.State == UIButton.StateType.DISABLED))
				{
					if (pack.consumable == true)
					{
						inAppButtons[i].buyButton.State = UIButton.StateType.NORMAL;
					}
					else
					{
						// is this button a comming soon button?
						bool isComingSoon = Manager<StrawberryShopItemsManager>.Get().IsFruitComingSoon(inApps[i].fruitType) && inAppButtons[i].buttonType == UIInAppObject.InAppButtonType.Character;
						bool isUnlocked = Manager<StrawberryShopItemsManager>.Get().IsFruitUnlocked(inApps[i].fruitType)  && inApps[i].buttonType == UIInAppObject.InAppButtonType.Character;

						inAppButtons[i].buyButton.State = (pack.owned || isUnlocked || isComingSoon)? UIButton.StateType.DISABLED : UIButton.StateType.NORMAL;
						inAppButtons[i].inAppCheck.SetActive(pack.owned);
						inAppButtons[i].inAppCost.gameObject.SetActive(!inAppButtons[i].inAppCheck.activeInHierarchy);

						if (inApps[i].buttonType == UIInAppObject.InAppButtonType.Character)
						{
							inAppButtons[i].SetComingSoon(isComingSoon);
						}
					}
				}
			}
		}

		// Runs after the loop, so its product, unlock and coming-soon rules have the last word on
		// every button.
		UpdateInappButtons();

		// set toggle, start from what we started
		UIButton activeButton = base.transform.FindChild("InAppToggle/InAppButton1").GetComponent<UIButton>();
		if (currentCategory == InAppCategories.Characters)
		{
			CheckFirstTimeScroll();
		}
		else
		{
			activeButton = base.transform.FindChild("InAppToggle/InAppButton2").GetComponent<UIButton>();
		}
		
		base.transform.FindChild("InAppToggle").GetComponent<UIToggleButton>().SetActiveButton(activeButton);
	}

	/// <summary>
	/// Resets the characters list to the bottom of its offset range, without offsetScrollerOnY, and
	/// stops any drag momentum. The null check covers a page that is disabled before Initialize has
	/// run.
	/// </summary>
	private void OnDisable()
	{
		if (inAppScrollerChars != null)
		{
			inAppScrollerChars.Offset = new Vector2(0, inAppScrollerChars.OffsetRect.min.y);
			inAppScrollerChars.OffsetVelocity = Vector2.zero;
			inAppScrollerChars.UpdateScroller(0.0f, false);
		}

	}
	
	/// <summary>
	/// Walks inAppButtons to find the pressed button, counting the null placeholders so that its
	/// position equals the inApps index, and uses that entry's id as the product. In the test build
	/// the pack is granted directly; otherwise a store purchase starts. If the pack is then a
	/// non-consumable that is owned, the button is disabled.
	/// </summary>
	private void Signal_OnInAppButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		string productId = null;

		// get the button from the signal
		int index = 0;
		// If no button matches, productId stays null and selectedIndex stays 0.
		int selectedIndex = 0;
		foreach(UIInAppObject sp in inAppButtons)
		{
			if (null == sp)
			{
				index++;
				continue;
			}
				
			if (sp.buyButton == button)
			{
				productId = inApps[index].id;
				selectedIndex = index;
				
				break;
			}
			index++;
		}
		
		if (MCUtilsBindings.IsMassiveTestBuild())
		{
			// this is a limited test build we don't have IAP on
			StrawberryGame.Instance.GiveInApp(productId);
		}
		else
		{
			InAppUtils.PurchaseProduct(productId);
		}

		TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack(productId);
		bool isLocked = (pack.consumable == false && pack.owned);
		if (isLocked == true)
		{
			inAppButtons[selectedIndex].buyButton.State = UIButton.StateType.DISABLED;
		}
		
	}
	
	/// <summary>
	/// Returns to the game when the page was opened over the SaveMe popup, to the shop when the
	/// shop was the previous page, and to the start page otherwise. The button argument is never
	/// read, which is why the Android back handler passes null.
	/// </summary>
	void Signal_OnBackButtonRelease(UIButton button)
	{
		// input
		UIManager uiManager = UIManager.Instance;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		if(uiManager.FrontPopup != null && uiManager.FrontPopup.name.Equals("SaveMeInAppPopup"))
		{
			// Go back to game over page
			uiManager.GoToPage("IngamePage");
		}
		else if(uiManager.PreviousPageName.Equals("ShopPage"))
		{
			uiManager.GoToPage("ShopPage");
		}
		else
		{
			uiManager.GoToPage("StartPage");
		}
	}	
	
	/// <summary>
	/// Tells the two toggle buttons apart by name. InAppButton1 shows the characters list and
	/// replays the first-visit check, and InAppButton2 shows the coins list.
	/// </summary>
	void Signal_OnChangeInAppSection(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        if ("InAppButton1" == button.name)
        {
			CheckFirstTimeScroll ();
        }

		inAppScrollerChars.gameObject.SetActive("InAppButton1" == button.name);
		inAppScroller.gameObject.SetActive("InAppButton2" == button.name);
	}
	
	/// <summary>
	/// Plays the first-visit scroll. EaseInOutCubic starts at OffsetRect.yMax and changes by (yMin
	/// - yMax), ending at yMin after 2 seconds of UI time.
	/// </summary>
	void Update()
	{
		if (scrollerIsEasing)
		{
			float currentTime = UIManager.Instance.UITimeSource.TotalTime;
			float yCenter = SBS.Math.SBSEasing.EaseInOutCubic((currentTime - startEasingTime), 
			                                                  inAppScrollerChars.OffsetRect.yMax, 
			                                                  inAppScrollerChars.OffsetRect.yMin-inAppScrollerChars.OffsetRect.yMax,
			                                                  2.0f);
			inAppScrollerChars.Offset = new Vector2(inAppScrollerChars.Offset.x, yCenter);

			// At 2 seconds the offset is snapped exactly to yMin and the flag is saved so the
			// animation is not replayed. UpdateInappButtons then restores the buttons that
			// CheckFirstTimeScroll disabled.
			if ((currentTime - startEasingTime) >= 2.0f)
			{
				inAppScrollerChars.Offset = new Vector2(inAppScrollerChars.Offset.x, inAppScrollerChars.OffsetRect.yMin);
				scrollerIsEasing = false;
				EncryptedPlayerPrefs.SetBool("firstTimeInAppPage", false);
				UpdateInappButtons();
			}
		}
	}

	private void OnAndroidBackButtonRelease()
	{
		Signal_OnBackButtonRelease(null);
	}
}
