/*
 * Drives one category button in a chooser. Awake finds the choose button, the disabled overlay,
 * the texts, the icons and the rays by child path. SetState switches all of these between the
 * enabled and disabled look and fills in the localized texts.
 */
using System;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICategoryButton")]
public class UICategoryButton : MonoBehaviour
{
    [NonSerialized]
    public UIButton button;
	[NonSerialized]
	public UIButton disabledButton;
    UITextField categoryName;
    UITextField categoryDescription;
    GameObject iconNormal, iconGhost;
    GameObject rays;

    void Awake ()
    {
		disabledButton = transform.FindChild("DisableButton").GetComponent<UIButton>();
        button = transform.FindChild("ChooseButton").GetComponent<UIButton>();
        // The name text is optional, so SetState skips it when it is absent.
        if ( transform.FindChild("Texts/CategoryName") != null )
            categoryName = transform.FindChild("Texts/CategoryName").GetComponent<UITextField>();

        categoryDescription = transform.FindChild("Texts/CategoryDescription").GetComponent<UITextField>();
        iconNormal = transform.FindChild("Icons/IcoNormal").gameObject;
        // The ghost icon is optional; it stays null when the child is missing.
        if ( transform.FindChild("Icons/IcoGhost") != null ) 
            iconGhost = transform.FindChild("Icons/IcoGhost").gameObject;
        rays = transform.FindChild("Rays").gameObject;
    }

    public void SetIcon( Sprite icon )
    {
		iconNormal.GetComponent<SpriteRenderer>().sprite = icon;
    }

    public void SetIconGh( Sprite iconGh )
    {
		if ( iconGhost != null )
			iconGhost.GetComponent<SpriteRenderer>().sprite = iconGh;
    }

    public void SetState(bool enabled, string nameText, string descrText)
    {
		// The overlay button is active only while the category is disabled.
		disabledButton.gameObject.SetActive(!enabled);
		button.State = enabled ? UIButton.StateType.NORMAL : UIButton.StateType.DISABLED;

		if ( categoryName != null ) 
		{
			categoryName.text = StrawberryDataLoader.Instance.GetLocaleString(nameText);
			// Enabled names are drawn in yellow and disabled ones in a pale pink; ApplyParameters
			// then applies the new text and colour.
			categoryName.color = enabled 
				? new Color(1.0f, 0.9137f, 0.0f)
				: new Color(0.945f, 0.8118f, 0.8667f);
			categoryName.ApplyParameters();
		}

		categoryDescription.text = StrawberryDataLoader.Instance.GetLocaleString(descrText);
		categoryDescription.color = enabled 
			? Color.white
			: new Color(0.4431f, 0.2157f, 0.1372f);
		categoryDescription.ApplyParameters();

        // Locked categories show the ghost icon in place of the normal icon and rays.
        if ( iconGhost != null )
            iconGhost.SetActive(!enabled);
        iconNormal.SetActive(enabled);
        rays.SetActive(enabled);
    }
}
