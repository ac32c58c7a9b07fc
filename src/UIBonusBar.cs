// The fruit bonus bar of the web reward page (UIRewardPageWeb): a fill that grows with the fruits counted, in the fruit's colour, and one notch lit per bonus threshold reached.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIBonusBar")]
public class UIBonusBar : MonoBehaviour
{
	/// <summary>
	/// The fruits at each notch, the page's own bonusThresholds; the bar is full at the last.
	/// </summary>
	protected int[] thresholds;

	protected SpriteRenderer fill;
	protected float fillFullScaleX;
	protected GameObject[] notchesOn;

	/// <summary>
	/// The page may reset the bar in its OnEnable before this object's Awake, so the children are
	/// looked up on first use.
	/// </summary>
	protected void GetReferences()
	{
		if (fill != null)
		{
			return;
		}

		thresholds = GetComponentInParent<UIRewardPageWeb>().bonusThresholds;
		fill = transform.FindChild("Fill").GetComponent<SpriteRenderer>();
		fillFullScaleX = fill.transform.localScale.x;

		notchesOn = new GameObject[thresholds.Length];
		for (int i = 0; i < thresholds.Length; i++)
		{
			notchesOn[i] = transform.FindChild("Notches/Notch" + (i + 1) + "/On").gameObject;
		}
	}

	/// <summary>
	/// An empty bar in the fruit's colour, every notch off.
	/// </summary>
	public void ResetBar(Color color)
	{
		GetReferences();

		fill.color = color;
		SetFill(0.0f);

		for (int i = 0; i < notchesOn.Length; i++)
		{
			notchesOn[i].SetActive(false);
		}
	}

	public void UpdateBar(int fruits)
	{
		GetReferences();

		SetFill(Mathf.Clamp01((float)fruits / (float)thresholds[thresholds.Length - 1]));
	}

	/// <summary>
	/// Lights the notch of the threshold reached (0 for the first).
	/// </summary>
	public void UpdateNotch(int thresholdIndex)
	{
		GetReferences();

		notchesOn[thresholdIndex].SetActive(true);
	}

	protected void SetFill(float amount)
	{
		Vector3 scale = fill.transform.localScale;
		scale.x = fillFullScaleX * amount;
		fill.transform.localScale = scale;
	}
}
