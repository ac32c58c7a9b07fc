// One boost's panel in the shop's boost tab: its name, description, level and upgrade price, and the button that upgrades it for coins.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIBoostObject")]
public class UIBoostObject : MonoBehaviour
{
	protected StrawberryBoostsManager.BoostData boost;
	// every boost panel of the tab, this one included once the shop has added it
	protected List<UIBoostObject> boostsUIObjects;

	protected UITextField tfName;
	protected UITextField tfDescription;
	protected UITextField tfLevel;
	protected UITextField tfPrice;
	protected UIButton upgradeButton;

	private void Awake()
	{
		tfName			= transform.FindChild("tfName").GetComponent<UITextField>();
		tfDescription	= transform.FindChild("tfDescription").GetComponent<UITextField>();
		tfLevel			= transform.FindChild("tfLevel").GetComponent<UITextField>();
		upgradeButton	= transform.FindChild("UpgradeButton").GetComponent<UIButton>();
		tfPrice			= transform.FindChild("UpgradeButton/tfPrice").GetComponent<UITextField>();

		upgradeButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnUpgradeRelease");
	}

	public void InitBoostUI(StrawberryBoostsManager.BoostData boostData, List<UIBoostObject> allBoostsUI)
	{
		boost = boostData;
		boostsUIObjects = allBoostsUI;

		tfName.text = boost.GetName();
		tfDescription.text = boost.GetDescription();
		UpdateBoostUI();
	}

	/// <summary>
	/// Level and price; a boost at its last level has no upgrade button.
	/// </summary>
	public void UpdateBoostUI()
	{
		tfLevel.text = boost.GetLevel().ToString(CultureInfo.InvariantCulture);

		bool upgradable = boost.IsUpgradable();
		upgradeButton.gameObject.SetActive(upgradable);
		if (upgradable)
		{
			tfPrice.text = boost.GetCurrentPrice().ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Upgrades the boost if the coins cover its price, as the shop's buy button does; else the
	/// not-enough-coins popup.
	/// </summary>
	private void Signal_OnUpgradeRelease(UIButton button)
	{
		if (!boost.IsUpgradable())
		{
			return;
		}

		int coins = StrawberryPersistentData.Instance.GetTotalCoins();
		int price = boost.GetCurrentPrice();
		if (coins < price)
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
			Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
			return;
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
		boost.Upgrade(ref coins);
		StrawberryPersistentData.Instance.SetTotalCoins(coins);

		if (null != StrawberryOmniataManager.Instance)
		{
			StrawberryOmniataManager.Instance.TrackVirtualPurchase("boost_" + boost.type.ToString().ToLower(),
				TorroVex.Shop.CurrencyType.Coins,
				price,
				string.Empty);
		}

		foreach (UIBoostObject boostUI in boostsUIObjects)
		{
			if (boostUI != null)
			{
				boostUI.UpdateBoostUI();
			}
		}

		// the shop page's coin counter
		SendMessageUpwards("UpdateCoins", SendMessageOptions.DontRequireReceiver);
	}
}
