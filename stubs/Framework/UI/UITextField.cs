// Replacement for the outside framework: a text field; it keeps its text, colour and sorting order (nothing is drawn).
using UnityEngine;

public class UITextField : UISortedElement
{
	public string text = string.Empty;
	public Color color = Color.white;

	public void UpdateText()
	{
		ApplyParameters();
	}
}
