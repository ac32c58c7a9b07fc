// The start page's localized texts, set again when the language changes (UILanguageSelector).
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
}
