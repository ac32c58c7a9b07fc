// The popups that only close ("UnlockedPopup", "BadCakePopup", "HelpPopup", "PopupLanguage") and the
// "not enough coins" popup (GoToInAppPopup): the scene binds their Close button to
// Signal_OnCloseButtonRelease and GoToInAppPopup's OK to Signal_OnGoToInAppRelease; back closes them.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIClosePopup")]
[RequireComponent(typeof(UIPopup))]
public class UIClosePopup : MonoBehaviour
{
	private void Signal_OnGoToInAppRelease(UIButton button)
	{
		Signal_OnCloseButtonRelease(button);
		UIManager.Instance.GoToPage("InAppPage");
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
