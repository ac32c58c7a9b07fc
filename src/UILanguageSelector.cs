/*
 * Picks the starting language and, when a selector type is set, drives a flag control. SWITCH
 * toggles between English and the default language, and POPUP opens a language popup. Initialize
 * runs from Start and must finish before a flag click, since it sets the data loader and the flag
 * container.
 */
using UnityEngine;

public class UILanguageSelector : MonoBehaviour
{
	public  enum Type
	{
		NONE    = 0,
		SWITCH  = 1,
		POPUP   = 2,
	}

	public Type SelectorType = Type.NONE;

	public string EmbeddedLanguage
	{
		get
		{
			// Always en unless a language is forced. Reading this property with a forced language
			// also writes that language to CurrentLanguage.
			string lang = GetEmbeddedLanguage();
			if (StrawberryDataLoader.ForcedLang != null)
			{
				lang = StrawberryDataLoader.CurrentLanguage = StrawberryDataLoader.ForcedLang;
			}
			return lang;
		}
	}
		
	public string DefaultLanguage
	{
		get
		{
			string lang = defaultLanguage;
			if (StrawberryDataLoader.ForcedLang != null)
			{
				lang = StrawberryDataLoader.ForcedLang;
			}
			return lang;
		}
	}

	private StrawberryDataLoader dataLoader;
	private GameObject m_pFlagStates;
	private string embeddedLanguage;
	private string defaultLanguage;

	private void Start()
	{
		Initialize();
	}

	private string GetEmbeddedLanguage()
	{
		return "en";
	}
		
	public void Initialize()
	{
		dataLoader = StrawberryDataLoader.Instance;
		
		embeddedLanguage = EmbeddedLanguage;
		defaultLanguage  = EmbeddedLanguage;
		Debug.Log("embeddedLanguage: " + embeddedLanguage + " defaultLanguage: " + defaultLanguage);

		// If the embedded language is not available switch back to the English default
		string str = StrawberryDataLoader.Instance.GetLocaleString("yes");
		if (str.Length <= 0)
		{
			defaultLanguage = "en";
		}

		StrawberryDataLoader.Instance.ChangeLanguage(embeddedLanguage);

		// Enable language item if any.
		if (SelectorType == Type.NONE)
		{
			return;
		}

		m_pFlagStates = GameObject.Find("FlagStates");

		// Both branches pass en, so the English flag is shown at start.
		if (defaultLanguage == "en")
		{
			SetupButton(defaultLanguage);
		}
		else
		{
			SetupButton("en");
		}
	}

	#region Event Handling
	void OnFlagClick(UIButton kButton)
	{
		if (SelectorType == Type.NONE)
		{
			return;
		}

		// A click while the language popup is open closes the popup instead.
		if (Manager<UIManager>.Get().IsPopupInStack("PopupLanguage") == true)
		{
			Manager<UIManager>.Get().PopPopup();
			return;
		}

		// Language switch
		if (SelectorType == Type.SWITCH)
		{
			if (StrawberryDataLoader.CurrentLanguage != "en")
			{
				SetupButton(EmbeddedLanguage);
				dataLoader.ForceChangeLanguage("en");
			}
			else
			{
				SetupButton("en");
				dataLoader.ForceChangeLanguage(defaultLanguage);
			}

			UIStorePanel uistorepanel = FindObjectOfType<UIStorePanel>();
			if (uistorepanel != null)
			{
				uistorepanel.FillPanel();
			}

			if (Manager<UIManager>.Get().ActivePageName.Equals("StartPage") == true)
			{
				Manager<UIManager>.Get().ActivePage.gameObject.GetComponent<UIStartPage>().OnLanguageChanged();
			}
		}

		// Language popup
		else if (SelectorType == Type.POPUP)
		{
			Manager<UIManager>.Get().PushPopup("PopupLanguage");
		}
	}
	#endregion

	#region Setup
	/// <summary>
	/// Maps pt to br and then pt-PT to pt, in that order. It then shows only the FlagStates child
	/// whose two-letter name matches; children with names of any other length are left as they are.
	/// </summary>
	public void SetupButton(string strLang)
	{
		if (strLang.Equals("pt"))
		{
			strLang = "br";
		}

		if (strLang.Equals("pt-PT"))
		{
			strLang = "pt";
		}

		foreach (Transform o in m_pFlagStates.transform)
		{
			if (o.gameObject.name.Length != 2)
			{
				continue;
			}

			o.gameObject.renderer.enabled = (o.gameObject.name == strLang);
		}
	}
	#endregion
}
