/*
 * Runs the decorating screen for the current recipe and the bake-and-sell sequence that follows
 * it. OnShow takes the current cake from the recipes manager, puts it under CakePlaceholder and
 * shows the editing buttons. OK adds the recipe prize to the saved coin total, and Update then
 * slides the button strip down 2 units over 0.5 s. After that, glow, rays, prize and Sell grow and
 * fade in. Sell starts a coin count-up with flying coin sprites; when it finishes, or on a finger
 * lift, CompleteSell hides the sale elements and slides the strip back up. Most button handlers
 * check the shared flags isGoingDown, isGoingUp, addingCoins, sellPressed and sellCompleted before
 * acting.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Ionic.Zip;
using DALTETEC.Math;

[AddComponentMenu("TorroVex/UI/UICookLabPage")]
public class UICookLabPage : MonoBehaviour {
	
	/// <summary>
	/// Shown in OnEnable and hidden when the slide-down finishes; plantRightMirrored takes its
	/// place for the sale view.
	/// </summary>
	public GameObject plantRight;
	public GameObject plantRightMirrored;
	/// <summary>
	/// Vertical strip moved by UpdateAnimatedAnchorAnimation, 2 units down after OK and 2 up after
	/// the sale. During a photo it is parked at y -10 so it stays out of the capture.
	/// </summary>
	public Transform animatedAnchor;
	/// <summary>
	/// Active only while DoPhoto renders the capture, so these appear in the saved image but not on
	/// screen.
	/// </summary>
	public GameObject title_photo;
	public GameObject logo_photo;
	public UIButton btSell;
	public UITextField tfCakeText1;
	public UITextField tfCakeText2;
	public GameObject tagPrize;
	
	/// <summary>
	/// Cake taken from the recipes manager in OnShow and parented under this page; OnHide ends the
	/// lab and hides it.
	/// </summary>
	protected UICake currentCake;
	protected GameObject coinsGained;	
	protected GameObject coinsElements;
	protected GameObject glow;
	protected GameObject rays;
	
	protected UITextField tfCoins;
	protected UITextField tfCoinsGained;	
	
	protected UIButton photoButton;
	protected UIButton resetCakeButton;
	protected UIButton unDoCakeButton;
	protected UIButton okButton;
	protected UIButton backButton;
	
	
	
	protected SpriteRenderer flashRndr;
	protected SpriteRenderer glowRndr;
	protected SpriteRenderer raysRndr;
	
	/// <summary>
	/// Resting scales read in Awake; Update multiplies them by scale (0 to 1) for the grow-in.
	/// </summary>
	protected Vector3 glowStartScale;
	protected Vector3 raysStartScale;
	protected Vector3 coinsGainedStartScale;
	protected Vector3 btSellStartScale;
	protected Vector3 tfCakeTextsStartScale;
	
	/// <summary>
	/// Eased from 0 to 1 in Update and zeroed in OnEnable; once 1 is reached it is no longer
	/// recomputed.
	/// </summary>
	protected float scale;
	protected float alpha;
	protected float raysZRotation;
	
	/// <summary>
	/// Cleared while the reset warning popup is open; set back on cancel, confirm or OnHide.
	/// </summary>
	[System.NonSerialized]
	public bool labInputEnabled = true;
	
	//sell
	protected float recipeFinishedTime = -1.0f;
	/// <summary>
	/// Ten flying coin sprites, cloned from coinIconPrefab in OnEnable and destroyed in OnDisable.
	/// A spawn is skipped when GetFreeAnimatedObject returns null.
	/// </summary>
	protected UIRewardPage.AnimatedObject[] animatedCoins = new UIRewardPage.AnimatedObject[10];
	
	/// <summary>
	/// Filled in Awake from this page's children.
	/// </summary>
	protected ParticleSystem[] starsCakeParticles;
	
	//flash 
	protected float flashAlpha = -1.0f;
	protected float flashStartTime = -1.0f;
	protected float flashTimer = -1.0f;
	
	//coins count
	protected GameObject coinIconPrefab;
	/// <summary>
	/// True from the first count tick after Sell until CompleteSell; blocks Restart, Undo, OK and
	/// Photo meanwhile.
	/// </summary>
	protected bool addingCoins = false;
	/// <summary>
	/// Prize of this bake.
	/// </summary>
	protected int localCurrentCoins;
	/// <summary>
	/// Coins counted so far, from 0 up to localCurrentCoins.
	/// </summary>
	protected int localCoinsDelta;
	/// <summary>
	/// Displayed total, counting up from the pre-sale total.
	/// </summary>
	protected int localTotalCoins;
	/// <summary>
	/// Due time of the next one-coin count step; advanced by 0.02 s per step.
	/// </summary>
	protected float coinsCountTimer;
	/// <summary>
	/// Due time of the next coin sprite spawn; advanced by 0.1 s per spawn.
	/// </summary>
	protected float addingObjectsTimer;
	
	/// <summary>
	/// World positions: the big coin in the prize panel and the top-right coin icon, start and end
	/// of each flying coin.
	/// </summary>
	protected Vector3 startCoinsPosition;
	protected Vector3 endCoinsPosition;
	
	//animated anchor 
	protected float anchorY;
	protected Vector3 startAnchorPos;
	protected float startAnchorAnimTime = -1.0f;

	/// <summary>
	/// At most one slide runs at a time; each is cleared when its 0.5 s slide ends.
	/// </summary>
	protected bool isGoingDown = false;
	protected bool isGoingUp = false;
	

	
	protected Vector3 coinsGainedStartPosition;

	/// <summary>
	/// Per-visit edit counters, recreated in OnShow and sent when leaving by the back button.
	/// </summary>
	protected RecipeTracking recipeTracking;
	
	/// <summary>
	/// Popup pushed by Signal_OnRestartRelease; null once cancelled.
	/// </summary>
	protected GameObject warningPopupObj;

	/// <summary>
	/// Origin y of the current strip slide.
	/// </summary>
	private Vector2 startAnimPosition;
	private bool sellPressed = false;
	/// <summary>
	/// Set by CompleteSell and cleared in OnShow; after it, Sell and further CompleteSell calls do
	/// nothing.
	/// </summary>
	private bool sellCompleted = false;

	
	/// <summary>
	/// Runs each time the page is shown. It resets the per-visit sale state and places and scales
	/// the cake for the active cookbook type. It then shows the editing buttons and starts fresh
	/// recipe tracking.
	/// </summary>
	void OnShow(UIPage page) {
		
		sellCompleted = false;
		
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiMenu("cook_lab");
		}
		
		for (int i=0; i<starsCakeParticles.Length; i++) {
			// Raises the stars above the default sorting order so they draw over the page sprites.
			starsCakeParticles[i].renderer.sortingOrder = 10;
		}
		
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
		
		
		// Cake scale per cookbook type: for example SuperCakes get 0.9 and their prize panel is
		// lowered 0.3 units; IceCreams keep full size.
		float sc = 0.85f;
		switch (Manager<StrawberryRecipesManager>.Get().GetCurrentCookbookType()) {
		case StrawberryRecipesManager.CookbookTypes.CupCakes:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			sc = 0.85f;
			break;
		case StrawberryRecipesManager.CookbookTypes.SuperCakes:			
			coinsGained.transform.localPosition = coinsGainedStartPosition - Vector3.up * 0.3f;
			sc = 0.9f;
			break;
		case StrawberryRecipesManager.CookbookTypes.Cakes:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			sc = 0.9f;
			break;
		case StrawberryRecipesManager.CookbookTypes.IceCreams:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			sc = 1f;
			break;
		}
		

		
		currentCake = Manager<StrawberryRecipesManager>.Get().GetCurrentRecipe();
		currentCake.Show();
		// Reparenting then zeroing the local position centres the cake on the placeholder whatever
		// its previous parent.
		currentCake.transform.parent = transform.FindChild("CakePlaceholder");
		currentCake.transform.localPosition = Vector3.zero; 
		currentCake.transform.localScale = Vector3.one * sc; 
		currentCake.StartCookLab();
		
		// Lets the cake run its first-view logic only once.
		if (!currentCake.IsAlreadyShown()) {
			currentCake.OnShownFirstTime();
		}
		
		okButton.gameObject.SetActive(true);
		photoButton.gameObject.SetActive(false);
		resetCakeButton.gameObject.SetActive(true);
		
		coinsGained.SetActive(false);
		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);
		
		// The strip restarts at its resting position with z forced to 0, matching what the
		// slide-down starts from.
		startAnchorPos.z = 0.0f;
		animatedAnchor.localPosition = startAnchorPos;
		animatedAnchor.gameObject.SetActive(true);
		
		// During the cook lab tutorial the strip stays hidden until Update sees the tutorial flag
		// cleared.
		if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			animatedAnchor.gameObject.SetActive(false);
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapFrosting);
		}

		addingCoins = false;

		recipeTracking = new RecipeTracking(Manager<StrawberryRecipesManager>.Get().GetCurrentCookbookType());
	}

	/// <summary>
	/// Also re-enables lab input in case the page is left with the reset popup still pending.
	/// </summary>
	void OnHide(UIPage page) {
		
		labInputEnabled = true;
		currentCake.EndCookLab();
		currentCake.Hide();
	}
	
	/// <summary>
	/// Resets the cake immediately, with no confirmation popup, unlike the Restart button.
	/// </summary>
	void Signal_OnPlayButtonRelease(UIButton button) {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
	}
	
	
	void Signal_OnBackButtonRelease(UIButton button) {

		// Recipe tracking is reported only when leaving through this handler.
		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackRecipe(recipeTracking);
		}
		Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
		
		// A cake loaded on its own returns to StartPage and is unloaded; otherwise the previous
		// page is restored.
		if (Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null) {
			UIManager.Instance.GoToPage("StartPage");
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		} else {
			UIManager.Instance.GoBack();
		}
		
	}

	
	/// <summary>
	/// Asks for confirmation before resetting the cake. The popup's OK, Cancel and background block
	/// buttons are wired to this object by method name.
	/// </summary>
	void Signal_OnRestartRelease(UIButton button) {
		
		// Ignored while the strip is sliding or coins are counting, and during the unfinished cook
		// lab tutorial.
		if (isGoingDown || isGoingUp || addingCoins) {
			return;
		}

		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}	
		
		Manager<UIManager>.Get().PushPopup("WarningPopup");
		// FrontPopup is read right after the push, so it is taken to be the warning popup just
		// opened.
		warningPopupObj = Manager<UIManager>.Get().FrontPopup.gameObject;
		
		labInputEnabled = false;
		
		warningPopupObj.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnConfirmResetCakeRelease");
		warningPopupObj.transform.FindChild("PopupElements/CancelButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnCancelRelease");
		warningPopupObj.transform.FindChild("BlockButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(gameObject, "Signal_OnCancelRelease");

		if (StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_reset_cake");
		}
	}
	
	/// <summary>
	/// Closes the popup, resets the cake, restores input and records the clear in tracking.
	/// </summary>
	void Signal_OnConfirmResetCakeRelease(UIButton button) {

		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}
	
		Manager<UIManager>.Get().PopPopup();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
		labInputEnabled = true;

		
		recipeTracking.OnClearAll();
	}	
	
	void Signal_OnCancelRelease(UIButton button) {
		// The null check makes the call a no-op when the popup is already gone, since both Cancel
		// and the block button route here.
		if (warningPopupObj != null) {
			labInputEnabled = true;
			warningPopupObj.transform.FindChild("PopupElements/CancelButton").gameObject.GetComponent<UIButton>().onReleaseEvent.RemoveTarget(gameObject);
			warningPopupObj.transform.FindChild("BlockButton").gameObject.GetComponent<UIButton>().onReleaseEvent.RemoveTarget(gameObject);
			warningPopupObj = null;
		}
	}
	
	
	/// <summary>
	/// Undoes one decoration step when the cake allows it and records it in tracking; the click
	/// sound plays either way.
	/// </summary>
	void Signal_OnUnDoRelease(UIButton button) {
		
		if (isGoingDown || isGoingUp || addingCoins) {
			return;
		}

		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}	

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		if (currentCake.CanUndoAction()) {
			currentCake.UndoAction();
			recipeTracking.OnUndo();
		}
	}
		
	/// <summary>
	/// Only raises sellPressed; Update does the coin counting once the grow-in has started, and
	/// CompleteSell finishes the sale.
	/// </summary>
	void Signal_OnSellRelease(UIButton button) {

		if (sellCompleted) {
			return;
		}		

		if (sellPressed) {
			return;
		}

		// Also ignored while the cake reports a decoration taken.
		if (isGoingDown || isGoingUp || addingCoins || currentCake.IsADecorationTaken()) {
			return;
		}

		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}	


		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();


		sellPressed = true;
	}
	
	/// <summary>
	/// Finishes decorating. The prize is saved to persistent data at once, while the screen keeps
	/// showing the old total so the count-up can animate toward it.
	/// </summary>
	void Signal_OkRelease(UIButton button)
	{
		
		if (isGoingDown || isGoingUp || addingCoins || currentCake.IsADecorationTaken()) {
			return;
		}

		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}	

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayCakeCompleted();
		currentCake.ConfirmCookLab();
		
		
		
		//star particles
		for (int i=0; i<starsCakeParticles.Length; i++) {
			starsCakeParticles[i].gameObject.SetActive(true);
			// Stars start invisible; Update raises their start alpha together with the glow.
			starsCakeParticles[i].startColor = new Color(starsCakeParticles[i].startColor.r, starsCakeParticles[i].startColor.g, starsCakeParticles[i].startColor.b, 0.0f);
			starsCakeParticles[i].Play();
		}
		
		// Example: total 500 and prize 120 save 620, show 500, and the count-up later reaches 620.
		localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
		localCurrentCoins = Manager<StrawberryRecipesManager>.Get().GetCurrentRecipe().GetPrize();
		localCoinsDelta = 0;
		addingCoins = false;
		tfCoinsGained.text = localCoinsDelta.ToString();
		
		StrawberryPersistentData.Instance.SetTotalCoins(localTotalCoins + localCurrentCoins);
		tfCoins.text = localTotalCoins.ToString();
		
		StartAnimatedAnchorAnimationDown();

		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.Bake, (int)currentCake.GetRecipeType());
	}

	/// <summary>
	/// Starts the reward grow-in: setting recipeFinishedTime above 0 turns on the reward section of
	/// Update.
	/// </summary>
	void StartGraphicsElementsFadeIn() {

		startAnimPosition = animatedAnchor.localPosition;
		
		recipeFinishedTime = TimeManager.Instance.MasterSource.TotalTime;
		scale = 0.0f;
	}
	
	void StartAnimatedAnchorAnimationDown() {
		// Slide-down always starts from the resting position; the slide-up starts from wherever
		// the strip is.
		startAnimPosition = startAnchorPos;
		startAnchorAnimTime = TimeManager.Instance.MasterSource.TotalTime;
		isGoingDown = true;
	}
	
	void StartAnimatedAnchorAnimationUp() {
		startAnimPosition  = animatedAnchor.localPosition;
		startAnchorAnimTime = TimeManager.Instance.MasterSource.TotalTime;
		isGoingUp = true;
	}
	
	/// <summary>
	/// Captures a screenshot of the finished cake. Page chrome is hidden and the photo title and
	/// logo shown, then the UI camera renders once into a temporary texture. The pixels are
	/// PNG-encoded and passed to an Android Java helper, after which everything is restored.
	/// </summary>
	IEnumerator DoPhoto()
	{
		// We should only read the screen after all rendering is complete
		yield return new WaitForEndOfFrame();
		
		// Create a texture the size of the screen, RGB24 format(final photo format)
		Vector3 anchorPos = animatedAnchor.localPosition;
		// y -10 parks the button strip out of the captured frame.
		animatedAnchor.localPosition = new Vector3(0, -10, 0);
		transform.FindChild("CenterLayoutAnchor/Coins").gameObject.SetActive(false);
		transform.FindChild("TopLeftAnchor").gameObject.SetActive(false);
		transform.FindChild("TopRightAnchor").gameObject.SetActive(false);
		flashRndr.gameObject.SetActive(false);
		title_photo.SetActive(true);
		logo_photo.SetActive(true);
		// Screen-sized temporary texture; released below with ReleaseTemporary.
		RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
		Camera uiCam = UIManager.Instance.UICamera;
		// With the camera disabled it renders only through the explicit Render call below.
		uiCam.enabled = false;
		
		yield return new WaitForEndOfFrame();
		
		// ReadPixels reads from RenderTexture.active, so rt must be both target and active before
		// Render.
		uiCam.targetTexture = rt;
		RenderTexture.active = rt;
		uiCam.Render(); 
		
		Texture2D t = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false); 
		// Read screen contents into the texture
		t.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0); 
		t.Apply(false, false);
		byte [] bytes = t.EncodeToPNG();
		
		// The static Java method receives the PNG bytes plus a title and description; its returned
		// string is only logged.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.norronor.berryrush.CapturePhotoUtils"))
		{
			string destImg = jc.CallStatic<string>("insertImage", bytes, "Berry Rush", "Berry Rush Photo");
			Debug.Log(string.Concat("Wrote image @ ", destImg));
		}
		
		// Restores normal camera output; without clearing targetTexture the UI would keep drawing
		// into the released texture.
		uiCam.targetTexture = null;
		RenderTexture.active = null;
		uiCam.enabled = true;
		Object.Destroy(t);
		t = null;
		RenderTexture.ReleaseTemporary(rt);
		rt = null;
		flashRndr.gameObject.SetActive(true);
		transform.FindChild("TopRightAnchor").gameObject.SetActive(true);
		transform.FindChild("TopLeftAnchor").gameObject.SetActive(true);
		transform.FindChild("CenterLayoutAnchor/Coins").gameObject.SetActive(true);
		animatedAnchor.localPosition = anchorPos;
		title_photo.SetActive(false);
		logo_photo.SetActive(false);
		
		// The sell elements are hidden again after the photo once the sale is over; before it they stay.
		coinsGained.SetActive(!sellCompleted);
		btSell.gameObject.SetActive(!sellCompleted);
		tfCakeText1.gameObject.SetActive(!sellCompleted);
		tfCakeText2.gameObject.SetActive(!sellCompleted);
		
		StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakePhoto, (int)currentCake.GetRecipeType());
	}
	
	/// <summary>
	/// Ignored during slides, coin counting or an unfinished flash. The button is hidden and is
	/// shown again by this class only when the next slide-down finishes.
	/// </summary>
	void Signal_PhotoButtonRelease(UIButton button) {
		
		if (isGoingDown || isGoingUp || addingCoins) {
			return;
		}
		
		if (flashRndr.gameObject.activeInHierarchy) {
			return;
		}
		
		photoButton.gameObject.SetActive(false);
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayPhoto();
		
		flashRndr.gameObject.SetActive(true);
		Color c = flashRndr.color;
		flashAlpha = 1.0f;
		flashRndr.color = new Color(c.r, c.g, c.b, flashAlpha);
		flashStartTime = TimeManager.Instance.MasterSource.TotalTime;
		// Keeps the flash above cake pieces, whose sorting counter grows as decorations are added.
		flashRndr.sortingOrder = 20 + currentCake.sortingOrderCounter;

		recipeTracking.OnPhotoTaken();

		StartCoroutine(DoPhoto());

	}

	/// <summary>
	/// Forwarders so the cake can report edits into this visit's tracking.
	/// </summary>
	public void OnColorChanged() {
		recipeTracking.OnColorChanged();
	}

	public void OnDecorationAdded() {
		recipeTracking.OnDecorationAdded();
	}

	public void OnDecorationRemoved() {
		recipeTracking.OnDecorationRemoved();
	}
	
	/// <summary>
	/// Looks up child objects by fixed paths and records their resting scales and positions. A
	/// renamed child fails here.
	/// </summary>
	void Awake() {
		
		
		// The top-right add-coins button is always hidden on this page.
		transform.FindChild("TopRightAnchor/CoinsElements/PlusButton").gameObject.SetActive(false);
		
		
		//flash effect
		flashRndr = transform.FindChild("Flash").GetComponent<SpriteRenderer >();
		
		//sell
		coinsGained = transform.FindChild("CenterLayoutAnchor/Coins").gameObject;
		coinsElements = transform.FindChild("TopRightAnchor/CoinsElements").gameObject;
		tfCoins = coinsElements.transform.FindChild("tfCoins").GetComponent<UITextField>();
		tfCoinsGained = coinsGained.transform.FindChild("CoinsText").GetComponent<UITextField>();
		
		rays = transform.FindChild("CenterAnchor/Rays").gameObject;
		glow = transform.FindChild("CenterAnchor/Glow").gameObject;
		
		
		photoButton = transform.FindChild("DownAnchor/AnimatedAnchor/PhotoButton").GetComponent<UIButton>();
		okButton = transform.FindChild("DownAnchor/AnimatedAnchor/OkButton").GetComponent<UIButton>();		
		backButton = transform.FindChild("TopLeftAnchor/BackButton").GetComponent<UIButton>();
		resetCakeButton = transform.FindChild("DownAnchor/AnimatedAnchor/RestartButton").GetComponent<UIButton>();
		unDoCakeButton = transform.FindChild("DownAnchor/AnimatedAnchor/UnDoButton").GetComponent<UIButton>();
		
		glowRndr = glow.GetComponent<SpriteRenderer>();
		raysRndr = rays.GetComponent<SpriteRenderer>();
		
		coinsGainedStartPosition = coinsGained.transform.localPosition;
		coinsGainedStartScale = coinsGained.transform.localScale;
		btSellStartScale = btSell.transform.localScale;
		
		tfCakeTextsStartScale = tfCakeText1.transform.localScale;
		
		glowStartScale = glow.transform.localScale;
		raysStartScale = rays.transform.localScale;
		
		starsCakeParticles = transform.GetComponentsInChildren<ParticleSystem >();
		
		
		
		// The HUD coin icon itself is the template for the flying coins and their landing point.
		coinIconPrefab = transform.FindChild("TopRightAnchor/CoinsElements/money").gameObject;
		startCoinsPosition = transform.FindChild("CenterLayoutAnchor/Coins/money_big").position;
		endCoinsPosition = coinIconPrefab.transform.position;
		
		
		// The resting position of the strip is kept with z 0. The slide-down starts from it.
		startAnchorPos = animatedAnchor.localPosition;
		startAnchorPos.z = 0.0f;
		
		title_photo.SetActive(false);
		logo_photo.SetActive(false);
		
		flashRndr.gameObject.SetActive(false);
	}
	
	
	/// <summary>
	/// Advances whichever strip slide is running; elapsed time is clamped to 0.5 s so the last
	/// frame lands exactly on the end value.
	/// </summary>
	void UpdateAnimatedAnchorAnimation(float now) {
		if (isGoingDown) {
			float animElapsed = Mathf.Clamp(now - startAnchorAnimTime, 0.0f, 0.5f);
			// Eased with start y and change -2 over 0.5 s: from y 0 the strip ends at y -2.
			anchorY = DALTETECEasing.EaseInCubic(animElapsed, startAnimPosition.y,  -2.0f, 0.5f);
			animatedAnchor.localPosition = new Vector3(animatedAnchor.localPosition.x, anchorY);
			
			// End of the slide-down swaps the editing buttons for Photo and shows the sale view,
			// then starts the grow-in.
			if (animElapsed >= 0.5f) {
				resetCakeButton.gameObject.SetActive(false);
				unDoCakeButton.gameObject.SetActive(false);
				photoButton.gameObject.SetActive(true);
				photoButton.gameObject.SetActive(true);
				okButton.gameObject.SetActive(false);
				backButton.gameObject.SetActive(false);
				
				coinsElements.SetActive(true);
				coinsGained.SetActive(true);
				btSell.gameObject.SetActive(true);
				tfCakeText1.gameObject.SetActive(true);
				tfCakeText2.gameObject.SetActive(true);
				glow.SetActive(true);
				rays.SetActive(true);
				
				plantRight.SetActive(false);
				plantRightMirrored.SetActive(true);
				
				startAnchorAnimTime = -1.0f;
				isGoingDown = false;
				
				StartGraphicsElementsFadeIn();
				tfCoinsGained.text = localCurrentCoins.ToString();
			}
		}
		
		if (isGoingUp) {
			float animElapsed = Mathf.Clamp(now - startAnchorAnimTime, 0.0f, 0.5f);
			anchorY = DALTETECEasing.EaseInCubic(animElapsed, startAnimPosition.y, 2.0f, 0.5f);
			animatedAnchor.localPosition = new Vector3(animatedAnchor.localPosition.x, anchorY);
			
			if (animElapsed >= 0.5f) {
				
				isGoingUp = false;
				startAnchorAnimTime = -1.0f;
			}
		}
	}
	
	/// <summary>
	/// Ends the sale. It returns during a slide, after completion, or before Sell was pressed.
	/// Called from Update when all coins land, or on any finger lift so a tap skips the count.
	/// </summary>
	void CompleteSell() {
		
		if (sellCompleted) {
			return;
		}

		if (isGoingDown || isGoingUp) {
			return;
		}
		

		if (!sellPressed && !addingCoins) {
			return;
		}

		sellCompleted = true;

		// Marks the count as finished so Update spawns no more coins.
		localCoinsDelta = localCurrentCoins;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		
		addingCoins = false;

		StartAnimatedAnchorAnimationUp();
		
		coinsGained.SetActive(false);
		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		
		coinsCountTimer = TimeManager.Instance.MasterSource.TotalTime;
		// Shows the saved total directly, so a skipped count jumps to the final value.
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
	}	
	
	
	/// <summary>
	/// Each frame: re-shows the strip after the tutorial, turns finger lifts into sale skips, and
	/// advances the strip slide. Once the grow-in has started it also runs the reward animation,
	/// and it fades the photo flash.
	/// </summary>
	void Update () {

		if (!animatedAnchor.gameObject.activeInHierarchy && !Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			animatedAnchor.gameObject.SetActive(true);
		}

		float delta = TimeManager.Instance.MasterSource.DeltaTime;
		float now = TimeManager.Instance.MasterSource.TotalTime;
		
		for( int i = 0; i < Input.touchCount; ++i ) {
			
			Touch touch = Input.GetTouch( i );
			// Only finger ids 0 to 3 are considered.
			if (touch.fingerId >= 0 && touch.fingerId < 4) // only main 4 fingers
			{
				switch( touch.phase ) {
				case TouchPhase.Began :
				case TouchPhase.Moved :
				case TouchPhase.Stationary :
				case TouchPhase.Canceled :
					break;
				case TouchPhase.Ended  :
					CompleteSell();
					break;
				}
			}
		}
		
		UpdateAnimatedAnchorAnimation(now);
		
		if (recipeFinishedTime > 0) {
			
			//scale the elements
			
			if (scale < 1.0f) {
				// Eased over 1 s; at 0.5 s the cubic ease-out gives 0.875 of full size.
				scale = DALTETECEasing.EaseOutCubic(now - recipeFinishedTime, 0.0f, 1.0f, 1.0f);
				scale = Mathf.Clamp01(scale);
				
				glow.transform.localScale = glowStartScale * scale;
				rays.transform.localScale = raysStartScale * scale;
				coinsGained.transform.localScale = coinsGainedStartScale * scale;
				btSell.transform.localScale = btSellStartScale * scale;
				tfCakeText1.transform.localScale = tfCakeTextsStartScale * scale;
				tfCakeText2.transform.localScale = tfCakeTextsStartScale * scale;
	
			}

			// Counting runs only after Sell and until the prize is reached.
			if (sellPressed && localCoinsDelta < localCurrentCoins) {
				
				if (!addingCoins) {
					coinsCountTimer = now;
					addingObjectsTimer = now;
					addingCoins = true;
					Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
				}
				
					// Catches up all steps due this frame at 0.02 s each: a 120-coin prize takes
					// 2.4 s, and a 0.05 s frame adds 2 or 3 coins.
					while (localCoinsDelta < localCurrentCoins && coinsCountTimer < now) {
						localCoinsDelta++;
						localTotalCoins++;
						coinsCountTimer += 0.02f;
						
						if (localCoinsDelta == localCurrentCoins) {
							tfCoins.text = localTotalCoins.ToString();
						}
					}
				
				// One sprite every 0.1 s; with ten in the pool, spawns are dropped while all ten
				// are flying.
				while (addingObjectsTimer < now) {
					UIRewardPage.AnimatedObject anim = UIRewardPage.GetFreeAnimatedObject(animatedCoins);
					if (anim != null) {
						anim.obj.SetActive(true);
						anim.obj.transform.position = startCoinsPosition;
						anim.startAnimTime = addingObjectsTimer;
					}
					
					addingObjectsTimer += 0.1f;
					tfCoins.text = localTotalCoins.ToString();
				}

			}
			
			if (addingCoins) {
				
				bool allCoinsLanded = true;
				foreach (var anim in animatedCoins) {
					if (anim.obj.activeInHierarchy) {
						allCoinsLanded = false;
					}
				}
				
				// The sale completes only when the count is done and no coin sprite is still
				// active.
				if (allCoinsLanded && localCoinsDelta == localCurrentCoins) {
					CompleteSell();
				}
			}
			
			
			// Moves every active coin sprite from the big coin to the HUD icon over 0.5 s.
			UIRewardPage.UpdateAnimatedObject(animatedCoins, startCoinsPosition, endCoinsPosition, 0.5f);
			
			//transparency and rays rotation
			
			if (alpha < 1.0f) {
				
				// Alpha eases in over 2 s, twice as long as the scale.
				alpha = DALTETECEasing.EaseOutCubic(now - recipeFinishedTime, 0.0f, 1.0f, 2.0f);
				alpha = Mathf.Clamp01(alpha);
				
				Color c = glowRndr.color;
				glowRndr.color = new Color(c.r, c.g, c.b, alpha);
				c = raysRndr.color;
				raysRndr.color = new Color(c.r, c.g, c.b, alpha);
				
				for (int i=0; i<starsCakeParticles.Length; i++) {
					c = starsCakeParticles[i].startColor;
					starsCakeParticles[i].startColor = new Color(c.r, c.g, c.b, alpha);
				}
			}
			
			// 15 degrees per second: after 4 s the rays have turned 60 degrees.
			raysZRotation += delta * 15.0f;
			rays.transform.eulerAngles = new Vector3(0, 0, raysZRotation);
			
			
		}
		
		if (flashRndr.gameObject.activeInHierarchy && flashAlpha > 0.0f) {
			
			// Fades from 1 to 0 over one second; on reaching 0 the flash is hidden, which enables
			// the Photo button's guard again.
			flashAlpha = DALTETECEasing.EaseOutCubic(now - flashStartTime, 1.0f, -1.0f, 1.0f);
			
			flashAlpha = Mathf.Clamp01(flashAlpha);
			Color c = flashRndr.color;
			
			
			flashRndr.color = new Color(c.r, c.g, c.b, flashAlpha);
			
			if (flashAlpha == 0) {
				flashRndr.sortingOrder = 0;
				flashRndr.gameObject.SetActive(false);
			}
		}
	}
	
	
	/// <summary>
	/// Resets all reward and animation state to the editing layout and creates the flying coin
	/// pool. It relies on references cached in Awake.
	/// </summary>
	void OnEnable() {
		
		StrawberryGame.Instance.DisableCamera();
		
		recipeFinishedTime = -1.0f;
		
		raysZRotation = 0; scale = 0; alpha = 0;
		
		isGoingDown = false;
		isGoingUp = false;
		addingCoins = false;
		sellPressed = false;

		Color c = glowRndr.color;
		
		glowRndr.color = new Color(c.r, c.g, c.b, alpha);
		c = raysRndr.color;
		raysRndr.color = new Color(c.r, c.g, c.b, alpha);
		// Zero scale keeps glow, rays and prize invisible until the grow-in sets them.
		glow.transform.localScale = Vector2.zero;
		rays.transform.localScale = Vector2.zero;
		
		coinsGained.transform.localScale = Vector2.zero;
		coinsGained.animation.Stop();
		coinsGained.animation.Rewind();
		
		tfCakeText1.text  = StrawberryDataLoader.Instance.GetLocaleString("recipe_sell_awesome");
		tfCakeText2.text  = StrawberryDataLoader.Instance.GetLocaleString("recipe_sell");
		btSell.transform.FindChild("tfSell").GetComponent<UITextField>().text =  StrawberryDataLoader.Instance.GetLocaleString("button_sell");
		
		okButton.gameObject.SetActive(true);
		resetCakeButton.gameObject.SetActive(true);
		unDoCakeButton.gameObject.SetActive(true);
		photoButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(false);
		
		coinsElements.SetActive(false);
		coinsGained.SetActive(false);
		coinsGained.animation.Stop();
		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);
		
		
		glow.SetActive(false);
		rays.SetActive(false);
		
		// New clones are made on every enable; OnDisable destroys them, keeping one pool per
		// visit.
		for (int i = 0; i < animatedCoins.Length ; i++) {
			animatedCoins[i] = new UIRewardPage.AnimatedObject();
			
			animatedCoins[i].obj = (GameObject)GameObject.Instantiate(coinIconPrefab);
			animatedCoins[i].rndr = animatedCoins[i].obj.GetComponent<SpriteRenderer>();
			animatedCoins[i].rndr.sortingOrder += 10 ;
			animatedCoins[i].obj.SetActive(false);
			animatedCoins[i].obj.name = "AnimCoin_" + (i+1);
			animatedCoins[i].startAnimTime = -1;
		}

		plantRight.SetActive(true);
		plantRightMirrored.SetActive(false);

		// Re-read on each enable to pick up the icon's current position.
		endCoinsPosition = coinIconPrefab.transform.position;
	}

	/// <summary>
	/// Destroys the coin clones, stops the stars and the reward sound, and re-enables the game
	/// camera turned off in OnEnable.
	/// </summary>
	void OnDisable() {
		
		for (int i = 0; i < animatedCoins.Length ; i++) {
			if (null == animatedCoins[i].obj) continue;
			
			GameObject.DestroyImmediate(animatedCoins[i].obj);
		}
		
		for (int i = 0; i < starsCakeParticles.Length ; i++) {
			
			starsCakeParticles[i].Stop();
			starsCakeParticles[i].gameObject.SetActive(false);
		}
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		
		if (StrawberryGame.Instance != null) {
			StrawberryGame.Instance.EnableCamera();
		}
	}
	
	void OnAndroidBackButtonRelease() {
		// The back button is activated in this class only by CompleteSell, so the hardware back
		// key works only after a sale.
		if (backButton.gameObject.activeInHierarchy) {
			Signal_OnBackButtonRelease(backButton);
		};
	}
	
}
