// The game's cookbook entry: one recipe slot of the cookbook page, holding its cake; its UIButton chooses the recipe.
using System;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICookBookRecipe")]
[RequireComponent(typeof(UIButton))]
public class UICookBookRecipe : MonoBehaviour
{
	// Where the cake is shown; the slot itself when not set.
	public Transform cakePlaceholder;
	public float cakeScale = 0.5f;

	[NonSerialized]
	public UICake cake;

	public UIButton GetButton()
	{
		return gameObject.GetComponent<UIButton>();
	}

	public void SetCake(UICake recipe)
	{
		cake = recipe;
		if (null == recipe)
			return;

		recipe.button = this;
		Transform t = recipe.transform;
		t.parent = (cakePlaceholder != null) ? cakePlaceholder : transform;
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one * cakeScale;
		recipe.Show();
	}
}
