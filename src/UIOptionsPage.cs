/*
 * Options page that fills three of its child labels with localized text once, in Awake. Its button
 * handlers play a click and go back, or restore purchases. Each child path in Awake must exist, or
 * the lookup returns null and the GetComponent call fails.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIOptionsPage")]
public class UIOptionsPage : MonoBehaviour {

    void Awake() {
		var tutText = transform.FindChild("PopupElements/TutorialText").gameObject.GetComponent<UITextField>();        
		tutText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_tutorialoptiontext");

        var restoreText = transform.FindChild("PopupElements/RestoreButton/buttonText").gameObject.GetComponent<UITextField>();
        restoreText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_restorepurchasetext");

        var parentText = transform.FindChild("PopupElements/ForParentButton/buttonText").gameObject.GetComponent<UITextField>();
        parentText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_forparentspagetext");        
    }

    /// <summary>
    /// Plays the click before navigating back to the previous page.
    /// </summary>
    void Signal_OnBackButtonRelease(UIButton button) {
        UIRoot.Instance.GetComponent<StrawberryInterfaceSounds> ().PlayClick ();
        UIManager.Instance.GoBack();
    }

    /// <summary>
    /// No click sound here, unlike the back handler.
    /// </summary>
    void Signal_OnRestoreButtonRelease(UIButton button) {
        InAppPurchase.RestorePurchases();
    }

    protected void Signal_OnParentsButtonRelease(UIButton button) {
    }
}
