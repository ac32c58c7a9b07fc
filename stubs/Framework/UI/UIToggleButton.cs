// Replacement for the outside framework: a group of UIButtons (its children) of which one is active; a change sends onChangeEvent with that button.
using UnityEngine;

public class UIToggleButton : MonoBehaviour
{
	public UIButton firstActive;
	// sent with the newly active button
	public TargetEvent onChangeEvent = new TargetEvent();

	protected UIButton activeButton = null;

	void Awake()
	{
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		for (int i = 0; i < buttons.Length; ++i)
			buttons[i].onReleaseEvent.AddTarget(gameObject, "UIToggleButton_OnButtonRelease");
	}

	public void SetActiveButton(UIButton button)
	{
		activeButton = button;
		onChangeEvent.Send(button);
	}

	// A release of one of the buttons; ignored while disabled or when it is already the active one
	void UIToggleButton_OnButtonRelease(UIButton button)
	{
		if (!enabled || button == activeButton)
			return;

		SetActiveButton(button);
	}
}
