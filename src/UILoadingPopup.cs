/*
 * Refreshes the please-wait label from the current locale each time the popup is enabled.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UILoadingPopup")]
public class UILoadingPopup : MonoBehaviour 
{
	public UITextField loadingText;
		
	private void OnEnable()
	{
		// get translations
		loadingText.text = StrawberryDataLoader.Instance.GetLocaleString("please_wait");
	}
}
