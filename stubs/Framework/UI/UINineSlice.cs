// Replacement for the outside framework: a nine-sliced sprite; it keeps its size and sorting order (nothing is drawn).
public class UINineSlice : UISortedElement
{
	public float height = 1.0f;
}
