/*
 * Marks a sprite as one typed part of a cake and caches its collider and renderer in Awake. UICake
 * reads those cached fields to hit-test taps and to recolour the part.
 */
using UnityEngine;

[AddComponentMenu("Strawberry/UI/UICakePart")]
[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(SpriteRenderer))]
public class UICakePart : MonoBehaviour
{
    // It is important that Cake be first.
    public enum Type
    {
        Cake = 0,
        Frosting,
        Ball1,
        Ball2,
        Paper,
        Plate,
        Cup,
        Decoration,
        /// <summary>
        /// Count is not a part; UICake uses it to size its per-type arrays.
        /// </summary>
        Count
    }

    public Type type;
    [System.NonSerialized]
    public PolygonCollider2D area;
    [System.NonSerialized]
    public SpriteRenderer spriteRenderer;

    void Awake()
    {
        area = gameObject.GetComponent<PolygonCollider2D>();
        spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
    }
}
