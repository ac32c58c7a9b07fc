/*
 * Acts as the shared UI controller: it shows the game's standard popups, wires native in-app
 * purchase events to popup and reward handling, and turns the Android back key into popup or page
 * messages. On Awake it parents itself under the UI manager, grants already-owned products, and
 * subscribes the purchase handlers. A purchase runs from BeginProcessing, which pushes a loading
 * popup, to ProvideContent or a failed FinishTransaction, which close that popup and show a
 * result. Every frame Update mirrors app focus into the UI manager's input flag.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIRoot")]
public class UIRoot : Manager<UIRoot>
{
	protected StrawberryGame gameplayManager;

	protected bool inputLocked;
	protected UIManager managerUI;


	
	#region Properties (ext.)
	/// <summary>
	/// Resolves through the generic Manager registry, so it holds a value only after base.Awake has
	/// registered this component.
	/// </summary>
	public static UIRoot Instance
	{
		get { return Manager<UIRoot>.Get(); }
	}
	
	public bool IsInputLocked()
	{
		return inputLocked;
	}
	#endregion

	// Use to display popups 
	public void ShowUnlockedItemsPopup()
	{
		UIManager managerUI = Manager<UIManager>.Get();
	
		managerUI.PushPopup( "UnlockedPopup" );
		
		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( "popup_unlockingfruitpuppyrecipes" );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("unlocked_items");
		}
	}
	
	public void ShowNotEnoughFruitsPopup()
	{
		UIManager managerUI = Manager<UIManager>.Get();
		
		managerUI.PushPopup( "GoToShopPopup" );
		
		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( "cooklab_recipescreen_notenoughfruit" );
		
		// Sets which shop page the popup's go-to-shop action opens, fruit here and dress in
		// ShowUnlockCharactersPopup.
		managerUI.FrontPopup.GetComponent<UIGoToShopPopup>().SetNextShopType( UIShopPage.ShopType.Fruit );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("not_enough_fruits");
		}
	}

	public void ShowUnlockCharactersPopup()
	{
		UIManager managerUI = Manager<UIManager>.Get();
	
		managerUI.PushPopup( "GoToShopPopup" );
		
		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( "popup_recipeclassblocked" );
		
		managerUI.FrontPopup.GetComponent<UIGoToShopPopup>().SetNextShopType( UIShopPage.ShopType.Dress );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("unlock_characters");
		}
	}

	public void ShowGoodLuckPopup()
	{
		UIManager managerUI = Manager<UIManager>.Get();
	
		managerUI.PushPopup( "BadCakePopup" );
		
		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( "popup_ingame_tutorial_final" );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("good_luck");
		}
	}

	public void ShowNotEnoughCoinsPopup()
	{
		UIManager managerUI = Manager<UIManager>.Get();

		managerUI.PushPopup( "GoToInAppPopup" );

		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( "popup_notenoughcoins" );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("not_enough_coins");
		}
	}

	/// <summary>
	/// The localized text is chosen by the caller's key; analytics logs every call under the one
	/// name "notification".
	/// </summary>
	public void ShowNotificationPopup(string textCode)
	{
		UIManager managerUI = Manager<UIManager>.Get();

		managerUI.PushPopup( "BadCakePopup" );
		
		UITextField tf = managerUI.FrontPopup.transform.FindChild("PopupElements/CakeTexts/CakeText").GetComponent<UITextField>();
		tf.text = StrawberryDataLoader.Instance.GetLocaleString( textCode );

		if(StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackUiPopup("notification");
		}
	}
	
	public void LockInput()
	{
		inputLocked = true;
	}
	
	public void UnlockInput()
	{
		inputLocked = false;
	}
	
	/*
	 * MonoBehaviour common methods
	 */
	private void Awake()
	{
		// Must run first so the Instance lookups used by other components resolve.
		base.Awake();
		// The UI Root will be a child of the UI manager
		transform.parent = UIManager.Instance.transform;
		transform.localPosition = Vector3.forward * 7f; // place it far away from Zero
		transform.localRotation = Quaternion.identity;
		
		managerUI = UIManager.Instance;
		
		// Reads StrawberryGame.Instance, so the game object must already be registered when this
		// Awake runs.
		GetReferences();
		
		RegisterInAppEvents();
		
		// Grants products the purchase plugin lists as owned, each name passed to GiveInApp; a
		// null list grants nothing.
		GiveOwnedProducts();
	}
	
	private void GetReferences()
	{
		if(gameplayManager == null) { gameplayManager = StrawberryGame.Instance; }
		
	}

	private void RegisterInAppEvents()
	{
		// Routes the shared purchase entry point to the Android implementation before any purchase
		// can start.
		InAppUtils.PurchaseProduct = AndroidInAppPurchase.PurchaseProduct;
		
		AndroidInAppPurchase.BeginProcessing += new AndroidInAppPurchase.ProductEvent(InAppPurchase_BeginProcessing);
		AndroidInAppPurchase.ProvideContent += new AndroidInAppPurchase.ProductEvent(InAppPurchase_ProvideContent);
		AndroidInAppPurchase.RestoreContent += new AndroidInAppPurchase.ProductEvent(InAppPurchase_RestoreContent);
		AndroidInAppPurchase.FinishTransaction += new AndroidInAppPurchase.FinishTransactionEvent(InAppPurchase_FinishTransaction);

	}

	private void GiveOwnedProducts()
	{
		if(AndroidInAppPurchase.ownedProductsNames == null) {return;}

		foreach(string productName in AndroidInAppPurchase.ownedProductsNames)
		{
			StrawberryGame.Instance.GiveInApp(productName);
		}
	}

	private void InAppPurchase_BeginProcessing(string productName)
	{
		UIManager.Instance.PushPopup("LoadingPopup");
	}


	/// <summary>
	/// Grants and reports the purchase only while the loading popup pushed by BeginProcessing is in
	/// front; with any other popup in front, nothing is granted here.
	/// </summary>
	private void InAppPurchase_ProvideContent(string productName)
	{
		UIPopup frontPopup = UIManager.Instance.FrontPopup;
		
		if(frontPopup!=null)
		{
			if("LoadingPopup" == frontPopup.name)
			{
				UIManager.Instance.PopPopup();
				
				StrawberryGame.Instance.GiveInApp(productName);

				if(StrawberryAppsFlyerManager.Instance != null)
				{
					// Reports the price of the pack looked up by product name to the attribution
					// tracker.
					StrawberryAppsFlyerManager.Instance.OnInAppDone(StrawberryDataLoader.Instance.GetPack(productName).price);
				}
				
				ShowNotificationPopup("store_purchase_successful");
			}
		}

	}
	
	private void InAppPurchase_RestoreContent(string productName)
	{
		StrawberryGame.Instance.GiveInApp(productName,false);
	}
	
	/// <summary>
	/// Only failure is handled here; a success is closed and rewarded by ProvideContent.
	/// </summary>
	private void InAppPurchase_FinishTransaction(bool success)
	{
		if(!success)
		{
			UIPopup frontPopup = UIManager.Instance.FrontPopup;

			if(frontPopup!=null)
			{
				if("LoadingPopup" == frontPopup.name)
				{
					UIManager.Instance.PopPopup();

					ShowNotificationPopup("store_purchase_failed");
				}
			}
		}
	}
	
	private void InAppPurchase_EndProcessing(string productName)
	{
		UIPopup frontPopup = UIManager.Instance.FrontPopup;
		
		if(frontPopup!=null)
		{
			if("LoadingPopup" == frontPopup.name)
			{
				UIManager.Instance.PopPopup();
				
				ShowNotificationPopup("store_purchase_aborted");
			}
		}
	}

	
	/// <summary>
	/// Last seen focus state, used so the input flag is rewritten only when focus changes.
	/// </summary>
	bool androidHasFocusBackup = true;
	
	private void Update()
	{
		if(androidHasFocusBackup != AndroidUtils.HasFocus())
		{
			androidHasFocusBackup = AndroidUtils.HasFocus();
			
			// On regaining focus this clears the flag once, whatever else had set it.
			UIManager.Instance.disableInputs = !androidHasFocusBackup;
		}
		
		if(!androidHasFocusBackup)
		{
			// While unfocused the flag is forced back on every frame, so nothing else can
			// re-enable input.
			UIManager.Instance.disableInputs = true;
		}



		//CONTROLS
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if((!UIManager.Instance.disableInputs))
			{
				bool manageEvent = true;
				// The native activity decides whether Unity should handle this back press; false
				// leaves it to the Java side.
				using(AndroidJavaClass jc = new AndroidJavaClass("com.norronor.berryrush.BerryRushActivity"))
				{
					manageEvent = jc.CallStatic<bool>("unityBackPressed");
				}

				Debug.Log("ANDROID BACK BUTTON PRESSED, manageEvent: " + manageEvent);

				if (manageEvent)
				{
					//native messges
					if(managerUI.FrontPopup!=null)
					{
						UINotification notification = managerUI.FrontPopup.GetComponent<UINotification>();

						// A notification popup does not take the back key itself; the page behind
						// it gets the message.
						if(notification == null)
						{
							managerUI.FrontPopup.gameObject.SendMessage("OnAndroidBackButtonRelease");
						}else{
							managerUI.ActivePage.gameObject.SendMessage("OnAndroidBackButtonRelease");
						}


					}else{
						if(managerUI.ActivePageName.Equals("StartPage"))
						{
							AlertViewBindings.AlertBox(string.Empty, StrawberryDataLoader.Instance.GetLocaleString( "quit_confirm" ),
						                           StrawberryDataLoader.Instance.GetLocaleString( "no" ),
						                           new string[]{StrawberryDataLoader.Instance.GetLocaleString( "yes" )}, false);
							
							// The callback is registered after the native alert opens and removes
							// itself when a button is pressed, so handlers do not accumulate.
							NativeDispatcher.Instance.RegisterEvent("alertButtonClicked", onExitPopupClicked);
						}else{
							managerUI.ActivePage.gameObject.SendMessage("OnAndroidBackButtonRelease");
						}
					}

				}
			}
		}



	}

	private void onExitPopupClicked(string btnName){
		NativeDispatcher.Instance.RemoveEvent("alertButtonClicked");
		
		// Buttons are matched by their localized label, so the quit happens only when the pressed
		// text equals the "yes" string.
		if(btnName==StrawberryDataLoader.Instance.GetLocaleString( "yes" ))
			Application.Quit();
	}




}
