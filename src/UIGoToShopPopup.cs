// The "go to the shop" popup (GoToShopPopup): OK opens the shop on the tab UIRoot chose, Close or back closes it.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIGoToShopPopup")]
[RequireComponent(typeof(UIPopup))]
public class UIGoToShopPopup : MonoBehaviour
{
	protected UIShopPage.ShopType nextShopType = UIShopPage.ShopType.Dress;

	/// <summary>
	/// The shop tab that OK opens.
	/// </summary>
	public void SetNextShopType(UIShopPage.ShopType shopType)
	{
		nextShopType = shopType;
	}

	private void Awake()
	{
		transform.FindChild("PopupElements/OkButton").GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnOkButtonRelease");
		transform.FindChild("PopupElements/CloseButton").GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnCloseButtonRelease");
	}

	private void Signal_OnOkButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		UIManager.Instance.PopPopup();
		Manager<UIDatas>.Get().wantedShopPage = nextShopType;
		UIManager.Instance.GoToPage("ShopPage");
	}

	private void Signal_OnCloseButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		UIManager.Instance.PopPopup();
	}

	private void OnAndroidBackButtonRelease()
	{
		Signal_OnCloseButtonRelease(null);
	}
}
