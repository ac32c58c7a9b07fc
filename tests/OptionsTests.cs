// Tests of the options screens and of the Android back key.
using UnityEngine;
using Xunit;

// The UI that a scene holds for these jobs: the UIManager with the start page, the cookbook categories
// page, the options page and popup, the credits and language popups, and the UIRoot with its sounds.
static class OptionsScene
{
	/// <summary>
	/// Set by the latest Build call. Obj, Release and FrontName all resolve paths under this
	/// manager's transform, so each test must call Build before using them.
	/// </summary>
	public static UIManager ui;

	/// <summary>
	/// Resets the shared scene, clears the recorded alerts and marks the app as focused, so every
	/// test starts from the same static state. It then builds the managers, the tutorial, the pages
	/// and popups, and UIRoot, and steps one frame. The manager is returned and also kept in ui.
	/// </summary>
	public static UIManager Build()
	{
		TestScene.Reset();
		// The back key tests use Assert.Single and Assert.Empty on this list, so alerts left over
		// from an earlier test would break them.
		AlertViewBindings.alerts.Clear();
		// BackIsIgnoredWhileTheAppHasNoFocus clears this flag. Setting it here means a new scene
		// never starts without focus.
		AndroidUtils.hasFocus = true;
		GameObject managers = TestScene.Managers();
		managers.AddComponent<SoundsManager>();
		managers.AddComponent<StrawberryRecipesManager>();

		GameObject tutorial = new GameObject("Tutorial");
		// The object stays inactive while handPrefab is assigned, so the manager's activation-time
		// setup sees the prefab already set.
		tutorial.SetActive(false);
		tutorial.AddComponent<StrawberryTutorialManager>().handPrefab = new GameObject("Hand");
		tutorial.SetActive(true);

		GameObject root = new GameObject("UI");
		// The whole UI is assembled under an inactive root and activated only once every page and
		// popup is in place.
		root.SetActive(false);
		ui = root.AddComponent<UIManager>();

		GameObject start = Child(root, "StartPage");
		start.AddComponent<UIPage>();
		start.AddComponent<UIStartPage>();
		Button(start, "OptionsButton", "Signal_OnOptionsRelease");
		Button(start, "CookbookButton", "Signal_OnCookbookRelease");
		GameObject flag = Child(start, "FlagButton");
		// With the POPUP selector type, the flag's release handler OnFlagClick opens PopupLanguage
		// on one release and closes it on the next, as the language test expects.
		flag.AddComponent<UILanguageSelector>().SelectorType = UILanguageSelector.Type.POPUP;
		flag.AddComponent<UIButton>().onReleaseEvent.AddTarget(flag, "OnFlagClick");
		Inactive(root, "PopupLanguage").AddComponent<UIClosePopup>();

		GameObject categories = Inactive(root, "CookCategoriesPage");
		categories.AddComponent<UIPage>();
		// The list starts empty. CookbookCategoryWithoutAGhostIconShowsItsState swaps in a single
		// category button after Build.
		categories.AddComponent<UICookCategoriesPage>().categories = new UICategoryButton[0];

		GameObject page = Inactive(root, "OptionsPage");
		page.AddComponent<UIPage>();
		page.AddComponent<UIOptionsPage>();
		// These fields get their text from the page.
		// OptionsPageShowsItsTextsRestoresPurchasesAndGoesBack reads the two button labels after
		// GoToPage.
		Text(page, "PopupElements/TutorialText");
		Text(page, "PopupElements/ForParentButton/buttonText");
		Text(page, "PopupElements/RestoreButton/buttonText");
		Button(page, "PopupElements/RestoreButton", "Signal_OnRestoreButtonRelease");
		Button(page, "BackButton", "Signal_OnBackButtonRelease");

		GameObject options = Inactive(root, "OptionsPopup");
		options.AddComponent<UIPopup>();
		// Only tutorialText and versionText are assigned to fields. The icons added below are
		// plain children that the tests find by path.
		UIOptionsPopup popup = options.AddComponent<UIOptionsPopup>();
		popup.tutorialText = Text(options, "PopupElements/TutorialText");
		popup.versionText = Text(options, "PopupElements/VersionText");
		Text(options, "PopupElements/ForParentButton/buttonText");
		Button(options, "PopupElements/ForParentButton", "Signal_OnForParentsRelease");
		Button(options, "PopupElements/RestoreButton", "Signal_OnRestorePurchasesRelease");
		Button(options, "PopupElements/AchievementsButton", "Signal_OnAchievementsButtonRelease");
		Button(options, "PopupElements/CloseButton", "Signal_OnCloseButtonRelease");
		Button(options, "PopupElements/MusicsButton", "Signal_OnMusicsButtonRelease");
		Button(options, "PopupElements/SoundsButton", "Signal_OnSoundsButtonRelease");
		Button(options, "PopupElements/TutorialButton", "Signal_OnTutorialButtonRelease");
		// Each toggle button has a pair of icon children. The tests read activeSelf on them to see
		// whether sound, music and tutorial are on or off.
		string[] icons = { "MusicsButton/icon_music", "MusicsButton/icon_music_off", "SoundsButton/icon_sound_on",
			"SoundsButton/icon_sound_off", "TutorialButton/icon_tutorial_no", "TutorialButton/icon_tutorial_yes" };
		foreach (string icon in icons)
		{
			Child(options, "PopupElements/" + icon);
		}

		GameObject credits = Inactive(root, "CreditsPopup");
		credits.AddComponent<UIPopup>();
		// The credits popup, reached from ForParentButton. Its title, stroke and info fields get
		// their text when it is shown.
		UIParentsPagePopup parents = credits.AddComponent<UIParentsPagePopup>();
		parents.tfTitle = Text(credits, "Title");
		parents.tfTitleStroke = Text(credits, "TitleStroke");
		parents.tfInfo = Text(credits, "Info");
		Button(credits, "BackButton", "Signal_OnBackRelease");

		root.SetActive(true);
		// UIRoot is built inactive and activated once, so both of its components are present when
		// it wakes. The Step that follows runs one frame so the scene settles.
		GameObject uiRoot = new GameObject("UIRoot");
		uiRoot.SetActive(false);
		uiRoot.AddComponent<StrawberryInterfaceSounds>();
		uiRoot.AddComponent<UIRoot>();
		uiRoot.SetActive(true);
		Engine.Step();
		return ui;
	}

	/// <summary>
	/// When the path matches nothing, FindChild returns null and this lookup throws.
	/// </summary>
	public static GameObject Obj(string path)
	{
		return ui.transform.FindChild(path).gameObject;
	}

	/// <summary>
	/// Calls the button's Release directly instead of simulating touches. It then steps one frame
	/// so the handler's effects can be asserted.
	/// </summary>
	public static void Release(string path)
	{
		Obj(path).GetComponent<UIButton>().Release();
		Engine.Step();
	}

	// The Android back key: down for two frames (one press), then up.
	public static void Back()
	{
		// The key is held for two frames, then released. The final Step lets the key-up frame be
		// processed before the test asserts.
		Engine.SetKey(KeyCode.Escape, true);
		Engine.Run(2);
		Engine.SetKey(KeyCode.Escape, false);
		Engine.Step();
	}

	public static string FrontName()
	{
		// Returns null when no popup is open, so a test can assert either a popup name or an empty
		// stack.
		return null == ui.FrontPopup ? null : ui.FrontPopup.name;
	}

	static GameObject Child(GameObject root, string path)
	{
		return TestScene.Child(root.transform, path);
	}

	static GameObject Inactive(GameObject root, string name)
	{
		// Pages and popups start inactive, as in the scene. The UIManager shows them when it goes
		// to them or pushes them.
		GameObject go = Child(root, name);
		go.SetActive(false);
		return go;
	}

	static UITextField Text(GameObject root, string path)
	{
		return Child(root, path).AddComponent<UITextField>();
	}

	/// <summary>
	/// The release target is root, the page or popup holding the handler, not the button's own
	/// object. For example, OptionsPopup/PopupElements/CloseButton sends
	/// Signal_OnCloseButtonRelease to the UIOptionsPopup on OptionsPopup.
	/// </summary>
	static UIButton Button(GameObject root, string path, string method)
	{
		UIButton button = Child(root, path).AddComponent<UIButton>();
		button.onReleaseEvent.AddTarget(root, method);
		return button;
	}
}

public class OptionsTests
{
	const string Elements = "OptionsPopup/PopupElements/";

	[Fact]
	public void OptionsPopupTogglesSoundMusicAndTutorialAndOpensCredits()
	{
		UIManager ui = OptionsScene.Build();
		StrawberryTutorialManager tutorial = Manager<StrawberryTutorialManager>.Get();
		// restoreCount is static and can carry counts from other tests, so only the increase of
		// one is checked.
		int restores = InAppPurchase.restoreCount;
		OptionsScene.Release("StartPage/OptionsButton");
		Assert.True(OptionsScene.Obj(Elements + "SoundsButton/icon_sound_on").activeSelf);
		Assert.True(OptionsScene.Obj(Elements + "TutorialButton/icon_tutorial_yes").activeSelf);
		Assert.Equal("Version 1.0", OptionsScene.Obj(Elements + "VersionText").GetComponent<UITextField>().text);

		// Each release flips one setting. The single tutorial toggle turns off both the cook lab
		// and the in-game tutorial flags.
		OptionsScene.Release(Elements + "SoundsButton");
		OptionsScene.Release(Elements + "MusicsButton");
		OptionsScene.Release(Elements + "TutorialButton");
		Assert.False(SoundsManager.Instance.SoundsActive);
		Assert.False(SoundsManager.Instance.MusicActive);
		Assert.False(tutorial.cooklabTutorialActive);
		Assert.False(tutorial.ingameTutorialActive);
		Assert.True(OptionsScene.Obj(Elements + "SoundsButton/icon_sound_off").activeSelf);
		Assert.False(OptionsScene.Obj(Elements + "MusicsButton/icon_music").activeSelf);
		Assert.True(OptionsScene.Obj(Elements + "TutorialButton/icon_tutorial_no").activeSelf);
		OptionsScene.Release(Elements + "RestoreButton");
		Assert.Equal(restores + 1, InAppPurchase.restoreCount);

		OptionsScene.Release(Elements + "ForParentButton");
		Assert.Equal("CreditsPopup", OptionsScene.FrontName());
		UIParentsPagePopup credits = ui.FrontPopup.GetComponent<UIParentsPagePopup>();
		Assert.Equal("Credits", credits.tfTitle.text);
		Assert.Equal("Credits", credits.tfTitleStroke.text);
		Assert.Equal("A game made with love.", credits.tfInfo.text);
		OptionsScene.Release("CreditsPopup/BackButton");
		Assert.Equal("OptionsPopup", OptionsScene.FrontName());

		// Closed and shown again, in another language: the saved options and the new texts.
		OptionsScene.Release(Elements + "CloseButton");
		Assert.Null(ui.FrontPopup);
		// The language changes while the popup is closed. Pushing the popup again must show both
		// the saved toggle states and the French tutorial text.
		StrawberryDataLoader.Instance.ForceChangeLanguage("fr");
		ui.PushPopup("OptionsPopup");
		Assert.True(OptionsScene.Obj(Elements + "SoundsButton/icon_sound_off").activeSelf);
		Assert.True(OptionsScene.Obj(Elements + "MusicsButton/icon_music_off").activeSelf);
		Assert.True(OptionsScene.Obj(Elements + "TutorialButton/icon_tutorial_no").activeSelf);
		Assert.Equal("Tutoriel", OptionsScene.Obj(Elements + "TutorialText").GetComponent<UITextField>().text);
	}

	[Fact]
	public void TutorialSwitchedOffThenOnAgainIsNotFinished()
	{
		OptionsScene.Build();
		StrawberryTutorialManager tutorial = Manager<StrawberryTutorialManager>.Get();
		OptionsScene.Release("StartPage/OptionsButton");
		// Switching the tutorial off marks it finished. Switching it back on clears that mark and
		// reactivates the cook lab tutorial.
		OptionsScene.Release(Elements + "TutorialButton");
		Assert.True(tutorial.tutorialFinished);
		OptionsScene.Release(Elements + "TutorialButton");
		Assert.False(tutorial.tutorialFinished);
		Assert.True(tutorial.cooklabTutorialActive);
	}

	// A category button of the cookbook whose prefab has no ghost icon; its icon and rays start hidden.
	[Fact]
	public void CookbookCategoryWithoutAGhostIconShowsItsState()
	{
		OptionsScene.Build();
		Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive = false;
		Transform page = OptionsScene.Obj("CookCategoriesPage").transform;
		Transform cupcakes = TestScene.Child(page, "Cupcakes").transform;
		// The category gets only these children, with no ghost icon. Icon and rays start hidden,
		// so the asserts show that the button turned them on itself.
		TestScene.Child(cupcakes, "DisableButton").AddComponent<UIButton>();
		TestScene.Child(cupcakes, "ChooseButton").AddComponent<UIButton>();
		TestScene.Child(cupcakes, "Texts/CategoryDescription").AddComponent<UITextField>();
		GameObject icon = TestScene.Child(cupcakes, "Icons/IcoNormal");
		GameObject rays = TestScene.Child(cupcakes, "Rays");
		icon.SetActive(false);
		rays.SetActive(false);
		page.GetComponent<UICookCategoriesPage>().categories = new UICategoryButton[] { cupcakes.gameObject.AddComponent<UICategoryButton>() };

		// Cupcakes are open from the start.
		OptionsScene.Release("StartPage/CookbookButton");
		Assert.True(icon.activeSelf);
		Assert.True(rays.activeSelf);
	}

	[Fact]
	public void OptionsPageShowsItsTextsRestoresPurchasesAndGoesBack()
	{
		UIManager ui = OptionsScene.Build();
		int restores = InAppPurchase.restoreCount;
		ui.GoToPage("OptionsPage");
		Assert.Equal("Restore purchases", OptionsScene.Obj("OptionsPage/PopupElements/RestoreButton/buttonText").GetComponent<UITextField>().text);
		Assert.Equal("For parents", OptionsScene.Obj("OptionsPage/PopupElements/ForParentButton/buttonText").GetComponent<UITextField>().text);

		// The options page has its own restore button, separate from the popup's, and it must also
		// raise the count by exactly one.
		OptionsScene.Release("OptionsPage/PopupElements/RestoreButton");
		Assert.Equal(restores + 1, InAppPurchase.restoreCount);
		OptionsScene.Release("OptionsPage/BackButton");
		Assert.Equal("StartPage", ui.ActivePageName);
	}

	[Fact]
	public void LanguageFlagOpensTheLanguagePopupAndClosesIt()
	{
		UIManager ui = OptionsScene.Build();
		// First release opens the language popup, second closes it without changing the language.
		// The third reopens it so the back key can close it.
		OptionsScene.Release("StartPage/FlagButton");
		Assert.Equal("PopupLanguage", OptionsScene.FrontName());
		OptionsScene.Release("StartPage/FlagButton");
		Assert.Null(ui.FrontPopup);
		Assert.Equal("en", StrawberryDataLoader.CurrentLanguage);
		OptionsScene.Release("StartPage/FlagButton");
		OptionsScene.Back();
		Assert.Null(ui.FrontPopup);
	}
}

public class BackKeyTests
{
	[Fact]
	public void BackClosesTheFrontPopupThenTheActivePageHandlesIt()
	{
		UIManager ui = OptionsScene.Build();
		Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive = false;
		// The stack then holds CookCategoriesPage, OptionsPopup and, on top, CreditsPopup.
		OptionsScene.Release("StartPage/CookbookButton");
		Assert.Equal("CookCategoriesPage", ui.ActivePageName);
		ui.PushPopup("OptionsPopup");
		OptionsScene.Release("OptionsPopup/PopupElements/ForParentButton");

		// Each Back pops one level: credits, then options, then the page returns to StartPage. No
		// quit question is raised along the way.
		OptionsScene.Back();
		Assert.Equal("OptionsPopup", OptionsScene.FrontName());
		OptionsScene.Back();
		Assert.Null(ui.FrontPopup);
		Assert.Equal("CookCategoriesPage", ui.ActivePageName);
		OptionsScene.Back();
		Assert.Equal("StartPage", ui.ActivePageName);
		Assert.Empty(AlertViewBindings.alerts);
	}

	[Fact]
	public void BackOnTheStartPageAsksToQuitAndOnlyYesQuits()
	{
		OptionsScene.Build();
		OptionsScene.Back();
		// On StartPage with no popup open, Back asks the native alert view whether to quit, with
		// No as cancel and Yes as the only other button.
		AlertViewBindings.Alert alert = Assert.Single(AlertViewBindings.alerts);
		Assert.Equal("Do you want to quit the game?", alert.message);
		Assert.Equal("No", alert.cancelButton);
		Assert.Equal(new string[] { "Yes" }, alert.otherButtons);

		NativeDispatcher.Instance.Dispatch("alertButtonClicked", "No");
		// The answer is taken once: a later click belongs to no question.
		NativeDispatcher.Instance.Dispatch("alertButtonClicked", "Yes");
		Assert.False(Engine.QuitRequested);

		// A new question is asked, and only a Yes answer to it sets QuitRequested.
		OptionsScene.Back();
		NativeDispatcher.Instance.Dispatch("alertButtonClicked", "Yes");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void BackIsIgnoredWhileTheAppHasNoFocus()
	{
		UIManager ui = OptionsScene.Build();
		ui.PushPopup("OptionsPopup");
		AndroidUtils.hasFocus = false;
		// The finally block restores focus even if the assert fails. The closing Back below then
		// runs with focus and must pop the popup.
		try
		{
			OptionsScene.Back();
			Assert.Equal("OptionsPopup", OptionsScene.FrontName());
		}
		finally
		{
			AndroidUtils.hasFocus = true;
		}
		OptionsScene.Back();
		Assert.Null(ui.FrontPopup);
	}
}
