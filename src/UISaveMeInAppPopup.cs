/*
 * Bridges the save-me popup to the coin shop: its button opens the in-app page on the coins tab,
 * and it closes itself whenever that page is not active.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UISaveMeInAppPopup")]
public class UISaveMeInAppPopup : MonoBehaviour
{
	private void Signal_OnShopPopup(UIPopup popup)
	{
			
		// Inactive pages are included, so the page is found even while hidden; the category must
		// be set before the page opens.
		UIInAppPage page = UIManager.Instance.GetComponentsInChildren<UIInAppPage>(true)[0];
		
		page.currentCategory = UIInAppPage.InAppCategories.Coins;
		
		UIManager.Instance.GoToPage("InAppPage");
	}
	
	private void Update()
	{
		if(!UIManager.Instance.ActivePageName.Equals("InAppPage") )
		{
			UIManager.Instance.PopPopup();
		}	
	}
	
	private void OnAndroidBackButtonRelease()
	{
		UIManager.Instance.ActivePage.gameObject.SendMessage("OnAndroidBackButtonRelease");
	}
}
