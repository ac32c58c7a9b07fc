/*
 * Options popup with toggles for music, sounds and the tutorial, plus buttons for restoring
 * purchases, credits, achievements and corporate info. Awake caches the on/off icon objects and
 * lays out the top row of buttons. OnEnable refreshes the localized texts, the icon states and the
 * version label each time the popup appears. Each toggle handler flips the setting and then shows
 * the matching icon. Closing, tapping the blocking area and the Android back button all play a
 * click and pop the popup.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIOptionsPopup")]
public class UIOptionsPopup : MonoBehaviour {

	public UITextField tutorialText;
    public UITextField versionText;
	
	GameObject musicOnIco;
	GameObject musicOffIco;
	GameObject soundsOnIco;
	GameObject soundsOffIco;
	GameObject tutorialNoIco;
	GameObject tutorialYesIco;
	/// <summary>
	/// True if either the cook-lab tutorial or the in-game tutorial is active. Read in OnEnable and
	/// flipped by the tutorial button.
	/// </summary>
	bool tutorialActive;

	void Awake() {
        musicOnIco = transform.FindChild("PopupElements/MusicsButton/icon_music").gameObject;
        musicOffIco = transform.FindChild("PopupElements/MusicsButton/icon_music_off").gameObject;
        soundsOnIco = transform.FindChild("PopupElements/SoundsButton/icon_sound_on").gameObject;
        soundsOffIco = transform.FindChild("PopupElements/SoundsButton/icon_sound_off").gameObject;
        tutorialNoIco = transform.FindChild("PopupElements/TutorialButton/icon_tutorial_no").gameObject;
        tutorialYesIco = transform.FindChild("PopupElements/TutorialButton/icon_tutorial_yes").gameObject;
        // Places three buttons in one row at y 1.27, 1.72 units apart: sounds on the left, music
        // in the middle and achievements on the right.
        transform.FindChild("PopupElements/AchievementsButton").gameObject.SetActive(true);
        transform.FindChild("PopupElements/AchievementsButton").transform.localPosition = new Vector2(+1.72f, 1.27f);
        transform.FindChild("PopupElements/MusicsButton").transform.localPosition = new Vector2(0.00f, 1.27f);
        transform.FindChild("PopupElements/SoundsButton").transform.localPosition = new Vector2(-1.72f, 1.27f);
	}
	
	void OnEnable () {
		tutorialText.text = StrawberryDataLoader.Instance.GetLocaleString("popup_options_tutorialoptiontext");
        // The restore button is optional: its label is filled only if the child exists, while the
        // ForParent path is required.
        var restoreTrans = transform.FindChild("PopupElements/RestoreButton/buttonText");
        if (restoreTrans != null) {
            var restoreText = restoreTrans.gameObject.GetComponent<UITextField>();
            restoreText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_restorepurchasetext");
        }

		var parentText = transform.FindChild("PopupElements/ForParentButton/buttonText").gameObject.GetComponent<UITextField>();
        parentText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_forparentspagetext");        

        // Icons mirror SoundsManager state at each showing, so changes made elsewhere are
        // reflected.
        musicOnIco.SetActive(SoundsManager.Instance.MusicActive);
        musicOffIco.SetActive(!SoundsManager.Instance.MusicActive);
        soundsOnIco.SetActive(SoundsManager.Instance.SoundsActive);
		soundsOffIco.SetActive(!SoundsManager.Instance.SoundsActive);
		tutorialActive = Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive || Manager<StrawberryTutorialManager>.Get().ingameTutorialActive;
		tutorialNoIco.SetActive(!tutorialActive);
		tutorialYesIco.SetActive(tutorialActive);

        versionText.gameObject.SetActive(true);
        // Composes the localized word "version", a space, and the version name reported by
        // AndroidUtils.
        versionText.text = StrawberryDataLoader.Instance.GetLocaleString("version") + " " + AndroidUtils.GetVersionName();
    }

    void Signal_OnCloseButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
		Manager<UIManager>.Get().PopPopup();
	}
	
	void Signal_OnBlockButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
		Manager<UIManager>.Get().PopPopup();
	}
	
	void Signal_OnSoundsButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
        // Flips the setting first, then reads it back so the icons match the stored value.
        SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
        soundsOnIco.SetActive(SoundsManager.Instance.SoundsActive);
		soundsOffIco.SetActive(!SoundsManager.Instance.SoundsActive);
	}
	
	void Signal_OnMusicsButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
        SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
        musicOnIco.SetActive(SoundsManager.Instance.MusicActive);
        musicOffIco.SetActive(!SoundsManager.Instance.MusicActive);
	}
	
	void Signal_OnInfoButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
		MCUtilsBindings.ShowCorporateInfo();
	}
	
	void Signal_OnTutorialButtonRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
		tutorialActive = !tutorialActive;
		tutorialNoIco.SetActive(!tutorialActive);
		tutorialYesIco.SetActive(tutorialActive);
		// One toggle sets both tutorials together and keeps tutorialFinished as the opposite of
		// the new state.
		Manager<StrawberryTutorialManager>.Get().tutorialFinished = !tutorialActive;
		Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive = tutorialActive;
		Manager<StrawberryTutorialManager>.Get().ingameTutorialActive = tutorialActive;
	}
	
	void Signal_OnRestorePurchasesRelease(UIButton button) {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        InAppPurchase.RestorePurchases();
    }
    
    void Signal_OnForParentsRelease(UIButton button) {
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick();
		// Opens the credits popup on top of this one rather than replacing it.
		UIManager.Instance.PushPopup("CreditsPopup");
	}

    void Signal_OnAchievementsButtonRelease(UIButton button) {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryAchievements>.Get().ShowAchievements();
    }

    void OnAndroidBackButtonRelease() {
        Signal_OnCloseButtonRelease(null);
    }
}
