/*
 * The textures a cake part cycles through, starting at index 0.
 */
using UnityEngine;

[AddComponentMenu("Strawberry/UI/UICakeTextures")]
[RequireComponent(typeof(UICakePart))]
public class UICakeTextures : MonoBehaviour
{
	public Texture[] textures;
}
