/*
 * Picks the logo sprite for the current locale by name suffix. It tries the full locale code
 * first, then its first two letters, then en; with no match the renderer gets no sprite.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class UILocaleLogo : MonoBehaviour
{
	public Sprite[] sprites;

	private void Start()
	{
		// For a code pt-BR the suffixes are _pt-br, _pt and _en.
		string[] suffixes = new string[]
		{
			"_" + StrawberryDataLoader.Instance.GetLocaleCode().ToLower(),
			"_" + StrawberryDataLoader.Instance.GetLocaleCode().Substring(0, 2).ToLower(),
			"_en",
		};
			
		SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
		Sprite sprite = null;

		int i = 0;
		while ((null == sprite) && (i < suffixes.Length))
		{
			string suffix = suffixes[i++];
			foreach (Sprite spr in sprites)
			{
				if (spr.name.EndsWith(suffix))
				{
					sprite = spr;
					break;
				}
			}
		}

		renderer.sprite = sprite;
	}
}
