/*
 * The colours a cake part cycles through, and its starting index.
 */
using UnityEngine;

[AddComponentMenu("Strawberry/UI/UICakeColors")]
[RequireComponent(typeof(UICakePart))]
public class UICakeColors : MonoBehaviour
{
    public int defaultColorIndex;
    public Color[] colors;
}
