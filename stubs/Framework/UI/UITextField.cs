// Replacement for the outside framework: a text field; it keeps its text, colour and sorting order (nothing is drawn).
using UnityEngine;

public class UITextField : MonoBehaviour
{
	public string text = string.Empty;
	public Color color = Color.white;
	public int sortingOrder = 0;

	// Applies the sorting order to the renderer, if any
	public void ApplyParameters()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			r.sortingOrder = sortingOrder;
	}

	public void UpdateText()
	{
		ApplyParameters();
	}
}
