// Replacement for the outside framework: a page of the UI, a child of the UIManager addressed by its GameObject name.
using UnityEngine;

public class UIPage : MonoBehaviour
{
}
