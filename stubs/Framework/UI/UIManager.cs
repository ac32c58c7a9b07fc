// Replacement for the outside framework: the UI manager (pages, popup stack, UI camera and clock, button input).
using System.Collections.Generic;
using UnityEngine;

public class UIManager : Manager<UIManager>
{
	public LayerMask uiLayers;
	public bool disableInputs = false;

	// The size the UI was laid out for (portrait 2:3)
	public float referenceWidth = 640.0f;
	public float referenceHeight = 960.0f;

	protected UIPage activePage = null;
	protected List<UIPage> pagesHistory = new List<UIPage>();
	protected List<UIPopup> popupsStack = new List<UIPopup>();
	protected TimeSource uiTimeSource = new TimeSource();
	protected Camera uiCamera = null;
	protected Dictionary<int, UIButton> pressedButtons = new Dictionary<int, UIButton>();
	protected bool firstPageShown = false;

	public UIPage ActivePage
	{
		get { return activePage; }
	}

	public string ActivePageName
	{
		get { return null == activePage ? string.Empty : activePage.name; }
	}

	public string PreviousPageName
	{
		get
		{
			UIPage page = PeekPreviousPageFromStack();
			return null == page ? string.Empty : page.name;
		}
	}

	public UIPopup FrontPopup
	{
		get { return popupsStack.Count > 0 ? popupsStack[popupsStack.Count - 1] : null; }
	}

	public TimeSource UITimeSource
	{
		get { return uiTimeSource; }
	}

	public Camera UICamera
	{
		get
		{
			if (null == uiCamera)
			{
				uiCamera = GetComponent<Camera>();
				if (null == uiCamera)
				{
					Camera[] cameras = GetComponentsInChildren<Camera>(true);
					if (cameras.Length > 0)
						uiCamera = cameras[0];
				}
			}
			return uiCamera;
		}
	}

	protected new void Awake()
	{
		base.Awake();

		// a page already active in the scene is the one shown
		if (null == activePage)
		{
			UIPage[] pages = GetComponentsInChildren<UIPage>(true);
			for (int i = 0; i < pages.Length; ++i)
			{
				if (pages[i].gameObject.activeSelf)
				{
					activePage = pages[i];
					break;
				}
			}
		}
	}

	/*
	 * Pages
	 */
	public void GoToPage(string pageName)
	{
		UIPage page = FindByName<UIPage>(pageName);
		if (null == page)
		{
			Debug.LogError("UIManager: no page named " + pageName);
			return;
		}

		if (activePage != null)
			pagesHistory.Add(activePage);

		ShowPage(page);
	}

	public void GoBack()
	{
		UIPage page = PopPreviousPageFromStack();
		if (page != null)
			ShowPage(page);
	}

	public UIPage PeekPreviousPageFromStack()
	{
		return pagesHistory.Count > 0 ? pagesHistory[pagesHistory.Count - 1] : null;
	}

	public UIPage PopPreviousPageFromStack()
	{
		UIPage page = PeekPreviousPageFromStack();
		if (page != null)
			pagesHistory.RemoveAt(pagesHistory.Count - 1);
		return page;
	}

	// The old page is hidden while it is still the active one; the new one is active before it is shown.
	protected void ShowPage(UIPage page)
	{
		UIPage oldPage = activePage;
		if (oldPage != null && oldPage != page)
		{
			oldPage.gameObject.SendMessage("OnHide", oldPage, SendMessageOptions.DontRequireReceiver);
			oldPage.gameObject.SetActive(false);
		}

		activePage = page;
		page.gameObject.SetActive(true);
		page.gameObject.SendMessage("OnShow", page, SendMessageOptions.DontRequireReceiver);
	}

	// The page or popup among the children, inactive ones included
	protected T FindByName<T>(string objectName) where T : Component
	{
		T[] found = GetComponentsInChildren<T>(true);
		for (int i = 0; i < found.Length; ++i)
		{
			if (found[i].name == objectName)
				return found[i];
		}
		return null;
	}

	/*
	 * Popups
	 */
	public void PushPopup(string popupName)
	{
		UIPopup popup = FindByName<UIPopup>(popupName);
		if (null == popup)
		{
			Debug.LogError("UIManager: no popup named " + popupName);
			return;
		}

		// a popup already in the stack is brought to the front
		popupsStack.Remove(popup);
		popupsStack.Add(popup);

		if (popup.pauseGameTime && TimeManager.Instance != null)
			TimeManager.Instance.MasterSource.Pause();

		popup.gameObject.SetActive(true);
		popup.gameObject.SendMessage("OnShow", popup, SendMessageOptions.DontRequireReceiver);
		popup.onAddToStack.Send(popup);
	}

	public void PopPopup()
	{
		UIPopup popup = FrontPopup;
		if (popup != null)
			RemovePopup(popup);
	}

	public void RemovePopupFromStack(string popupName)
	{
		for (int i = popupsStack.Count - 1; i >= 0; --i)
		{
			if (popupsStack[i].name == popupName)
			{
				RemovePopup(popupsStack[i]);
				return;
			}
		}
	}

	public bool IsPopupInStack(string popupName)
	{
		for (int i = 0; i < popupsStack.Count; ++i)
		{
			if (popupsStack[i].name == popupName)
				return true;
		}
		return false;
	}

	protected void RemovePopup(UIPopup popup)
	{
		popupsStack.Remove(popup);
		popup.gameObject.SetActive(false);

		if (popup.pauseGameTime && TimeManager.Instance != null)
			TimeManager.Instance.MasterSource.Resume();

		popup.onRemoveFromStack.Send(popup);
	}

	/*
	 * Scaling: the UI camera keeps its height in world units, so what was laid out for the
	 * reference width is scaled by the ratio of the screen's aspect to the reference aspect.
	 */
	public Vector3 GetScaling(UILayoutAndScaling.ScalingType type)
	{
		float s = 1.0f;
		if (Screen.width > 0 && Screen.height > 0)
			s = ((float)Screen.width / (float)Screen.height) / (referenceWidth / referenceHeight);

		// INGAME fits narrower screens, never grows
		if (UILayoutAndScaling.ScalingType.INGAME == type)
			s = Mathf.Min(1.0f, s);
		return new Vector3(s, s, s);
	}

	// The local scale that gives the scaling to an object under a parent of the given lossy scale
	public Vector3 GetScaling(Vector3 lossyScale, UILayoutAndScaling.ScalingType type)
	{
		Vector3 scaling = GetScaling(type);
		return new Vector3(
			0.0f == lossyScale.x ? scaling.x : scaling.x / lossyScale.x,
			0.0f == lossyScale.y ? scaling.y : scaling.y / lossyScale.y,
			0.0f == lossyScale.z ? scaling.z : scaling.z / lossyScale.z);
	}

	/*
	 * Input
	 */
	public bool IsButtonUnder(Vector2 screenPos)
	{
		UIButton[] buttons = GetComponentsInChildren<UIButton>();
		for (int i = 0; i < buttons.Length; ++i)
		{
			if (buttons[i].enabled && IsUnder(buttons[i], screenPos))
				return true;
		}
		return false;
	}

	// Input goes to the front popup if there is one, else to the active page
	internal bool TakesInput(Transform t)
	{
		if (disableInputs)
			return false;

		UIPopup popup = FrontPopup;
		if (popup != null)
			return IsInside(t, popup.transform);

		return activePage != null && IsInside(t, activePage.transform);
	}

	protected static bool IsInside(Transform t, Transform root)
	{
		for (; t != null; t = t.parent)
		{
			if (t == root)
				return true;
		}
		return false;
	}

	protected bool IsUnder(UIButton button, Vector2 screenPos)
	{
		Camera cam = UICamera;
		if (null == cam)
			return false;

		Bounds bounds;
		if (!GetBounds(button, out bounds))
			return false;

		float depth = Vector3.Dot(bounds.center - cam.transform.position, cam.transform.forward);
		Vector3 p = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, depth));
		return p.x >= bounds.min.x && p.x <= bounds.max.x && p.y >= bounds.min.y && p.y <= bounds.max.y;
	}

	protected static bool GetBounds(UIButton button, out Bounds bounds)
	{
		Collider2D c2d = button.GetComponent<Collider2D>();
		if (c2d != null)
		{
			bounds = c2d.bounds;
			return true;
		}

		Collider c = button.GetComponent<Collider>();
		if (c != null)
		{
			bounds = c.bounds;
			return true;
		}

		bounds = new Bounds();
		return false;
	}

	// The front-most button under the point: nearest to the camera, then the smallest
	protected UIButton ButtonUnder(Vector2 screenPos)
	{
		Transform root = null;
		if (FrontPopup != null)
			root = FrontPopup.transform;
		else if (activePage != null)
			root = activePage.transform;
		if (null == root || null == UICamera)
			return null;

		UIButton best = null;
		float bestDepth = 0.0f;
		float bestArea = 0.0f;
		UIButton[] buttons = root.GetComponentsInChildren<UIButton>();
		for (int i = 0; i < buttons.Length; ++i)
		{
			UIButton button = buttons[i];
			if (!button.enabled || !IsUnder(button, screenPos))
				continue;

			Bounds bounds;
			GetBounds(button, out bounds);
			float depth = Vector3.Dot(bounds.center - UICamera.transform.position, UICamera.transform.forward);
			float area = bounds.size.x * bounds.size.y;
			if (null == best || depth < bestDepth || (depth == bestDepth && area < bestArea))
			{
				best = button;
				bestDepth = depth;
				bestArea = area;
			}
		}
		return best;
	}

	// The touches of this frame
	internal static List<Touch> GetTouches()
	{
		List<Touch> touches = new List<Touch>();
		for (int i = 0; i < Input.touchCount; ++i)
			touches.Add(Input.GetTouch(i));
		return touches;
	}

	protected void Update()
	{
		uiTimeSource.Advance(Time.deltaTime);

		// The page active in the scene is shown as a page shown later is, once every object has
		// started (the language is set), unless another page was shown first
		if (!firstPageShown)
		{
			firstPageShown = true;
			if (activePage != null && 0 == pagesHistory.Count)
				ShowPage(activePage);
		}

		if (disableInputs)
		{
			pressedButtons.Clear();
			return;
		}

		List<Touch> touches = GetTouches();
		for (int i = 0; i < touches.Count; ++i)
		{
			Touch touch = touches[i];
			switch (touch.phase)
			{
			case TouchPhase.Began:
				UIButton pressed = ButtonUnder(touch.position);
				if (pressed != null)
					pressedButtons[touch.fingerId] = pressed;
				break;
			case TouchPhase.Ended:
				UIButton button;
				if (pressedButtons.TryGetValue(touch.fingerId, out button))
				{
					pressedButtons.Remove(touch.fingerId);
					if (button != null && button.gameObject.activeInHierarchy && TakesInput(button.transform) && IsUnder(button, touch.position))
						button.Release();
				}
				break;
			case TouchPhase.Canceled:
				pressedButtons.Remove(touch.fingerId);
				break;
			}
		}
	}
}
