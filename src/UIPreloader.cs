// The game's preloader: the graphics quality chosen before the game loads (low unless set).
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIPreloader")]
public class UIPreloader : MonoBehaviour
{
	public static bool isHighQuality = false;
}
