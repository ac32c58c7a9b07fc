// The web reward page's store panel ("get it now"); FillPanel writes its text in the current language.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIStorePanel")]
public class UIStorePanel : MonoBehaviour
{
	public void FillPanel()
	{
		transform.FindChild("PopupElements/tfTitle").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("web_get_now");
	}
}
