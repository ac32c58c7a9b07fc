// Replacement for the outside framework: the part UINineSlice and UITextField share, a sorting order applied to the object's renderer.
using UnityEngine;

public class UISortedElement : MonoBehaviour
{
	public int sortingOrder = 0;

	// Applies the sorting order to the renderer, if any
	public void ApplyParameters()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			r.sortingOrder = sortingOrder;
	}
}
