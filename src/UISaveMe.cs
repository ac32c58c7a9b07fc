/*
 * Drives the save-me popup: it shows the price for the player's current save-me count, shrinks a
 * time bar as the notification runs out, and spends coins to revive or opens the in-app coin popup
 * when the player cannot pay. OnEnable resets the per-showing state, the buy handler sets the
 * tracking flags, and OnDisable reports the outcome from them.
 */
using UnityEngine;
using System.Globalization;

using TorroVex.Shop;

[RequireComponent (typeof(UINotification))]
[AddComponentMenu("TorroVex/UI/UISaveMe")]
public class UISaveMe : MonoBehaviour
{
	public UITextField tfSaveMePrice;
	public UINineSlice barFill;
	
	protected UINotification uiNotif;
	protected int saveMePrice;
	
	protected bool doNotTrack;
	protected int trackCount;
	protected bool trackClicked;
	protected bool trackInAppPurch;
	
	protected float timebarScaleX = 1f;

	
	private void Signal_OnBuyRelease(UIButton button)
	{
		int totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
		int currentCoins = StrawberryGame.Instance.player.GetCoins();
		
		int price = saveMePrice;
		
		// The third test lets banked and run coins be combined. Example: price 10, banked 4, run
		// 7: 4 >= 3 passes, run becomes -3, the shortfall leaves banked at 1, run 0.
		if(totalCoins>=price || currentCoins>=price|| totalCoins>=price-currentCoins)
		{
			if(totalCoins>=price)
			{
				totalCoins -= price;
			}else{
				currentCoins -= price;
				
				if(currentCoins<0)
				{
					totalCoins+=currentCoins;
					currentCoins=0;
				}
			}

			doNotTrack=false;
			trackClicked=true;


			StrawberryPersistentData.Instance.SetTotalCoins(totalCoins);
			StrawberryGame.Instance.player.SetCoins(currentCoins);


			UISaveMeFlash.Instance.gameObject.SetActive(true);
			UIManager.Instance.PopPopup();
		}else{
			// The timer restarts so the popup does not expire while the player is in the shop.
			uiNotif.ResetTime();			
			doNotTrack=true;
			trackInAppPurch = true;
			
			// Cleared so the later report counts only a purchase made after this point.
			Pack.hasDonePurchase = false;
			
			UIManager.Instance.PushPopup("SaveMeInAppPopup");
		}
	}

	private void Awake() 
	{
		trackInAppPurch = false;
	}
	
	private void OnEnable() 
	{
		uiNotif = gameObject.GetComponent<UINotification>();
		timebarScaleX = 1f;
		barFill.transform.localScale = Vector3.one;

		if(StrawberryDataLoader.Instance.saveMeData.maxCount>0)
		{
			// Indexes prices by the current save-me counter, so prices needs an entry for each
			// counter value reached.
			saveMePrice = StrawberryDataLoader.Instance.saveMeData.prices[StrawberryGame.Instance.player.GetSaveMeCounter()];
		}else{
			saveMePrice = 0;
		}

		tfSaveMePrice.text = saveMePrice.ToString(CultureInfo.InvariantCulture);

		doNotTrack = false;
		// Converts the zero-based counter into the attempt number reported.
		trackCount = StrawberryGame.Instance.player.GetSaveMeCounter()+1;
		trackClicked = false;
	}
	
	private void OnDisable() 
	{
		if(!doNotTrack)
		{		
			if("IngamePage" == UIManager.Instance.ActivePageName)
			{
				if(StrawberryOmniataManager.Instance!=null)
				{
					StrawberryOmniataManager.Instance.TrackSaveMe(trackCount, trackClicked ,trackInAppPurch && Pack.hasDonePurchase);
					if(trackClicked)
					{
						StrawberryOmniataManager.Instance.TrackVirtualPurchase("save_me", CurrencyType.Coins, saveMePrice, string.Empty);
					}

				}

				trackInAppPurch = false;
			}
		}
	}

	private void Update()
	{
		// Example: a duration value of 0.25 leaves the bar at 0.75 of its width.
		timebarScaleX = 1f - uiNotif.GetNotificationDurationTime();
		barFill.transform.localScale = new Vector3(timebarScaleX, 1f, 1f) ;
	}


	private void OnAndroidBackButtonRelease()
	{
		//disable for saveme popup
	}
}
