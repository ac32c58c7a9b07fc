// Replacement for the outside framework: the layout and scaling component; only its scaling types are used (see UIManager.GetScaling).
using UnityEngine;

public class UILayoutAndScaling : MonoBehaviour
{
	public enum ScalingType
	{
		INGAME,
		HORIZ_LANDSCAPE,
		WIDTH
	}
}
