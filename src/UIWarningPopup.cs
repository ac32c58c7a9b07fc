// The game's confirmation popup ("WarningPopup"): the pause popup points its OK button at one of the
// handlers below; Cancel, the blocking background and the back key close it.
using UnityEngine;

[RequireComponent(typeof(UIPopup))]
[AddComponentMenu("TorroVex/UI/UIWarningPopup")]
public class UIWarningPopup : MonoBehaviour
{
	private UIButton okButton;

	void Awake()
	{
		okButton = transform.FindChild("PopupElements/OkButton").GetComponent<UIButton>();
		transform.FindChild("PopupElements/CancelButton").GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnCancelRelease");
		transform.FindChild("BlockButton").GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnCancelRelease");
	}

	void Signal_OnCancelRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		okButton.onReleaseEvent.RemoveTarget(gameObject);
		UIManager.Instance.PopPopup();
	}

	void OnAndroidBackButtonRelease()
	{
		Signal_OnCancelRelease(null);
	}

	void Signal_OnGoToShop(UIButton button)
	{
		LeaveGame("ShopPage");
	}

	void Signal_OnGoToStartPage(UIButton button)
	{
		LeaveGame("StartPage");
	}

	void Signal_OnGoToCategoriesPage(UIButton button)
	{
		LeaveGame("CookCategoriesPage");
	}

	void Signal_OnGoToInAppPage(UIButton button)
	{
		LeaveGame("InAppPage");
	}

	void Signal_OnRestartGame(UIButton button)
	{
		LeaveGame("IngamePage");
		StrawberryGame.Instance.StartGame(false);
	}

	/// <summary>
	/// Closes this popup and the pause popup under it, quits the run and opens the page.
	/// </summary>
	private void LeaveGame(string pageName)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		okButton.onReleaseEvent.RemoveTarget(gameObject);
		while (UIManager.Instance.FrontPopup != null)
			UIManager.Instance.PopPopup();
		StrawberryGame.Instance.QuitGame();
		UIManager.Instance.GoToPage(pageName);
	}
}
