// Replacement for the outside framework: a button; a touch released over it (UIManager's input) or Release() sends onReleaseEvent.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public enum StateType
	{
		NORMAL,
		DISABLED
	}

	// sent with the button on release
	public TargetEvent onReleaseEvent = new TargetEvent();

	protected StateType state = StateType.NORMAL;

	public StateType State
	{
		get { return state; }
		set { state = value; }
	}

	// A disabled button does not release
	public void Release()
	{
		if (StateType.DISABLED == state)
			return;

		onReleaseEvent.Send(this);
	}
}
