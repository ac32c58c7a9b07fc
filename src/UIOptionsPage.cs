using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIOptionsPage")]
public class UIOptionsPage : MonoBehaviour {

    /// <summary>
    /// The child paths must exist in the prefab; a missing path throws here.
    /// </summary>
    void Awake() {
		var tutText = transform.FindChild("PopupElements/TutorialText").gameObject.GetComponent<UITextField>();        
		tutText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_tutorialoptiontext");

        var restoreBtn = transform.FindChild("PopupElements/RestoreButton/buttonText").gameObject.GetComponent<UITextField>();
        restoreBtn.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_restorepurchasetext");

        var parentBtn = transform.FindChild("PopupElements/ForParentButton/buttonText").gameObject.GetComponent<UITextField>();
        parentBtn.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_forparentspagetext");        
    }

    void Signal_OnBackButtonRelease(UIButton button) {
        UIRoot.Instance.GetComponent<StrawberryInterfaceSounds> ().PlayClick ();
        UIManager.Instance.GoBack();
    }

    void Signal_OnRestoreButtonRelease(UIButton button) {
        InAppPurchase.RestorePurchases();
    }

    protected void Signal_OnParentsButtonRelease(UIButton button) {
    }
}
