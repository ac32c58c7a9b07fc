/*
 * Credits popup that fills its title, title outline and info text from localized strings each time
 * it is enabled. The back button and the Android back button both play a click and pop it.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIParentsPagePopup")]
public class UIParentsPagePopup : MonoBehaviour {

    public UITextField tfTitle;
    public UITextField tfTitleStroke;
    public UITextField tfInfo;

    void OnEnable() {
        tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("credits");
        // The stroke copy keeps the outline text the same as the title.
        tfTitleStroke.text = tfTitle.text;
        tfInfo.text = StrawberryDataLoader.Instance.GetLocaleString("credits_info");
    }

    void Signal_OnBackRelease(UIButton button) {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.PopPopup();
    }

    void OnAndroidBackButtonRelease() {
        Signal_OnBackRelease(null);
    }
}
