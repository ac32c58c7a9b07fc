// The start page: its localized texts, set again when the language changes (UILanguageSelector), and its Play, Options and Cookbook buttons.
using System;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIStartPage")]
public class UIStartPage : MonoBehaviour
{
	[Serializable]
	public class LocalizedText
	{
		public UITextField textField;
		public string localeKey;
	}

	/// <summary>
	/// The page's texts and the locale key of each.
	/// </summary>
	public LocalizedText[] localizedTexts;

	/// <summary>
	/// Writes every text in the current language.
	/// </summary>
	public void OnLanguageChanged()
	{
		if (null == localizedTexts)
		{
			return;
		}

		foreach (LocalizedText t in localizedTexts)
		{
			t.textField.text = StrawberryDataLoader.Instance.GetLocaleString(t.localeKey);
			t.textField.ApplyParameters();
		}
	}

	private void OnShow(UIPage page)
	{
		OnLanguageChanged();
	}

	void Signal_OnPlayRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoToPage("ShopPage");
	}

	void Signal_OnOptionsRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PushPopup("OptionsPopup");
	}

	void Signal_OnCookbookRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoToPage("CookCategoriesPage");
	}
}
