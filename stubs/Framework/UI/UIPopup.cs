// Replacement for the outside framework: a popup of the UI, a child of the UIManager addressed by its GameObject name.
using UnityEngine;

public class UIPopup : MonoBehaviour
{
	// sent with the popup when it is pushed on the popup stack
	public TargetEvent onAddToStack = new TargetEvent();
	// sent with the popup when it leaves the popup stack
	public TargetEvent onRemoveFromStack = new TargetEvent();
	// the game clock (TimeManager's MasterSource) is paused while the popup is in the stack
	public bool pauseGameTime = false;
}
