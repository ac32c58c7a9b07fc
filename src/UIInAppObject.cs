// One pack's button in the in-app store page (UIInAppPage): icon, texts, store price, owned check, "coming soon" and "best value" marks, and the buy button.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIInAppObject")]
public class UIInAppObject : MonoBehaviour
{
	public enum InAppButtonType
	{
		Premium,
		Character,
		Mistery,
		Small
	}

	public InAppButtonType buttonType;

	[System.NonSerialized]
	public UIButton buyButton;
	[System.NonSerialized]
	public UITextField inAppCost;
	[System.NonSerialized]
	public GameObject inAppCheck;

	// Children that only some of the three button prefabs have
	protected SpriteRenderer icon;
	protected UITextField tfTitle;
	protected UITextField tfWhiteDesc;
	protected UITextField tfYellowDesc;
	protected UITextField tfDesc;
	protected GameObject comingSoon;
	protected GameObject bestValue;
	protected GameObject iconFromPrefab;

	private void Awake()
	{
		// BuyButton, BuyButton/tfCost and Check must exist on every prefab, because FindChild
		// gives null for a missing path and the GetComponent or gameObject call on it then throws.
		buyButton	= transform.FindChild("BuyButton").GetComponent<UIButton>();
		inAppCost	= transform.FindChild("BuyButton/tfCost").GetComponent<UITextField>();
		inAppCheck	= transform.FindChild("Check").gameObject;

		// These children are optional: FindChildComponent leaves a field null when the prefab
		// lacks the child, and the setter that writes it (SetInAppIcon, SetInAppText or
		// SetInAppDesc) then throws, so callers use only the setters that fit the prefab.
		icon			= FindChildComponent<SpriteRenderer>("Icon");
		tfTitle			= FindChildComponent<UITextField>("Texts/tfTitle");
		tfWhiteDesc		= FindChildComponent<UITextField>("Texts/tfWhiteDesc");
		tfYellowDesc	= FindChildComponent<UITextField>("Texts/tfYellowDesc");
		tfDesc			= FindChildComponent<UITextField>("Texts/tfDesc");

		// ComingSoon and BestValue stay null when missing, and SetComingSoon and SetBestValue then
		// do nothing.
		Transform t = transform.FindChild("ComingSoon");
		comingSoon = (null == t) ? null : t.gameObject;
		t = transform.FindChild("BestValue");
		bestValue = (null == t) ? null : t.gameObject;

		// Every mark starts hidden; callers show those they need through inAppCheck, SetComingSoon
		// and SetBestValue.
		inAppCheck.SetActive(false);
		if (comingSoon != null)
		{
			comingSoon.SetActive(false);
		}
		if (bestValue != null)
		{
			bestValue.SetActive(false);
		}
	}

	/// <summary>
	/// Gives null when the path names no child, or when that child has no T.
	/// </summary>
	protected T FindChildComponent<T>(string path) where T : Component
	{
		Transform t = transform.FindChild(path);
		return (null == t) ? null : t.GetComponent<T>();
	}

	public void SetInAppIcon(Sprite sprite)
	{
		icon.sprite = sprite;
	}

	public void SetInAppIcon(Sprite sprite, float scale)
	{
		icon.sprite = sprite;
		// Multiplies the current scale, so the factors add up over calls: two calls with 0.5 leave
		// the icon at a quarter of its first scale.
		icon.transform.localScale = icon.transform.localScale * scale;
	}

	/// <summary>
	/// The icon is a copy of the prefab, in place of the sprite.
	/// </summary>
	public void SetInAppIconFromPrefab(GameObject prefab, float scale)
	{
		// The copy from an earlier call is destroyed first, so repeated calls keep only the newest
		// copy.
		if (iconFromPrefab != null)
		{
			Destroy(iconFromPrefab);
		}

		iconFromPrefab = Instantiate(prefab) as GameObject;
		// The copy sits under the sprite's parent at the sprite's local position, so it takes the
		// sprite's place.
		iconFromPrefab.transform.parent = icon.transform.parent;
		iconFromPrefab.transform.localPosition = icon.transform.localPosition;
		iconFromPrefab.transform.localRotation = Quaternion.identity;
		// The scale comes from the prefab, not the sprite: a prefab scaled 2 with scale 0.5 gives
		// 1.
		iconFromPrefab.transform.localScale = prefab.transform.localScale * scale;

		// Only the renderer is turned off, and the Icon object stays active; SetInAppIcon later
		// sets the sprite but does not turn the renderer back on.
		icon.enabled = false;
	}

	public void SetInAppText(string titleKey, string whiteKey, string yellowKey)
	{
		StrawberryDataLoader loader = StrawberryDataLoader.Instance;
		// Each key goes through GetLocaleString.
		tfTitle.text = loader.GetLocaleString(titleKey);
		tfWhiteDesc.text = loader.GetLocaleString(whiteKey);
		tfYellowDesc.text = loader.GetLocaleString(yellowKey);
	}

	public void SetInAppDesc(string key)
	{
		tfDesc.text = StrawberryDataLoader.Instance.GetLocaleString(key);
	}

	/// <summary>
	/// The store's price string, shown as it comes.
	/// </summary>
	public void SetInAppCost(string price)
	{
		inAppCost.text = price;
	}

	public void SetComingSoon(bool isComingSoon)
	{
		if (comingSoon != null)
		{
			comingSoon.SetActive(isComingSoon);
		}
	}

	public void SetBestValue(bool isBestValue)
	{
		if (bestValue != null)
		{
			bestValue.SetActive(isBestValue);
		}
	}
}
