// Replacement for the outside framework: a nine-sliced sprite; it keeps its size and sorting order (nothing is drawn).
using UnityEngine;

public class UINineSlice : MonoBehaviour
{
	public float width = 1.0f;
	public float height = 1.0f;
	public int sortingOrder = 0;

	// Applies the sorting order to the renderer, if any
	public void ApplyParameters()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			r.sortingOrder = sortingOrder;
	}
}
