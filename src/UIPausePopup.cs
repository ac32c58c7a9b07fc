/*
 * In-game pause popup. Each navigation button (shop, restart, home, cakes, in-app) opens a
 * confirmation popup and wires that popup's OK button to an action. Resume pops the pause and
 * starts the in-game countdown. OnShow hides the navigation and achievements buttons during the
 * first-time or in-game tutorial. Awake raises the draw order of every child sprite and nine-slice
 * so the popup renders in front.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIPausePopup")]
public class UIPausePopup : MonoBehaviour {

	public UIButton cookbookButton;
	public UIButton restartButton;
	public UIButton inAppButton;
	public UIButton shopButton;
	public UIButton homeButton;
    public UIButton achievementsButton;

	void Signal_OnShopButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("WarningPopup");
		// FrontPopup is read after the push, so it is the warning popup just opened, not this
		// pause popup.
		GameObject popup = UIManager.Instance.FrontPopup.gameObject;
		// The OK button calls a method by name on the warning popup object, so the same warning
		// prefab serves each action.
		popup.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnGoToShop");
		// Tracking is skipped when that manager instance does not exist.
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_shop");
		}
	}

	void Signal_OnRestartButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("WarningPopup");
		GameObject popup = UIManager.Instance.FrontPopup.gameObject;
		popup.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnRestartGame");
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_restart_game");
		}
	}

	void Signal_OnHomeButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("WarningPopup");
		GameObject popup = UIManager.Instance.FrontPopup.gameObject;
		popup.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnGoToStartPage");
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_start_page");
		}
	}

	void Signal_OnCakesButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("WarningPopup");
		GameObject popup = UIManager.Instance.FrontPopup.gameObject;
		popup.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnGoToCategoriesPage");
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_categories");
		}
	}

	void Signal_OnInAppButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("WarningPopup");
		GameObject popup = UIManager.Instance.FrontPopup.gameObject;
		popup.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(popup, "Signal_OnGoToInAppPage");
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_inapp_page");
		}
	}

	void Signal_OnResumeButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		// The popup is popped first, then the countdown is started. ActivePage must carry a
		// UIIngamePage, or `page` is null.
		UIManager.Instance.PopPopup();
		UIIngamePage page = UIManager.Instance.ActivePage.gameObject.GetComponent<UIIngamePage>();
		page.GetCountdown().gameObject.SetActive(true);
	}

	void Signal_OnHelpButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("HelpPopup");
	}

    void Signal_OnAchievementsButtonRelease(UIButton button) {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryAchievements>.Get().ShowAchievements();
    }

    /// <summary>
    /// Called with the popup being shown. During the first-time or in-game tutorial, six buttons
    /// are hidden and the in-game tutorial is hidden too. Otherwise all six are shown again.
    /// </summary>
    void OnShow(UIPopup popup) {
		var tutMan = Manager<StrawberryTutorialManager>.Get();
		if (tutMan != null && (tutMan.firstTimeTutorial || tutMan.ingameTutorialActive)) {
			cookbookButton.gameObject.SetActive(false);
			restartButton.gameObject.SetActive(false);
			shopButton.gameObject.SetActive(false);
			inAppButton.gameObject.SetActive(false);
			homeButton.gameObject.SetActive(false);
            achievementsButton.gameObject.SetActive(false);
            tutMan.HideIngameTutorial ();
		} else {
			cookbookButton.gameObject.SetActive(true);
			restartButton.gameObject.SetActive(true);
			shopButton.gameObject.SetActive(true);
			inAppButton.gameObject.SetActive(true);
			homeButton.gameObject.SetActive(true);
            achievementsButton.gameObject.SetActive(true);
        }
    }

    void Awake() {
        // Includes inactive children, so hidden elements also get the +2 order before they are
        // shown.
        var sr = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var s in sr) {
            s.sortingOrder += 2;
        }

        var ns = gameObject.GetComponentsInChildren<UINineSlice>(true);
        foreach (var n in ns) {
            n.sortingOrder += 2;
            // Nine-slices reapply their parameters so the new sorting order takes effect.
            n.ApplyParameters();
        }
    }

    void OnAndroidBackButtonRelease() {
        // The Android back button acts as Resume, so it also starts the countdown.
        Signal_OnResumeButtonRelease(null);
    }
}
