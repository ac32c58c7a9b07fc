// The game's cookbook page ("CookBookPage"): the recipes of the chosen cookbook type; a recipe the player has the fruits for opens the cook lab on it.
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICookBook")]
public class UICookBook : MonoBehaviour
{
	// Where the tutorial's hand taps: over the first recipe.
	public Transform tutorialPlaceholder;
	public UICookBookRecipe[] recipes;

	void Start()
	{
		foreach (UICookBookRecipe recipe in recipes)
		{
			recipe.GetButton().onReleaseEvent.AddTarget(gameObject, "Signal_OnRecipeRelease");
		}
	}

	void OnShow(UIPage page)
	{
		StrawberryRecipesManager recipesManager = Manager<StrawberryRecipesManager>.Get();
		List<UICake> cakes = recipesManager.GetCookbookCakes(recipesManager.GetCurrentCookbookType());

		for (int i = 0; i < recipes.Length; ++i)
		{
			bool used = i < cakes.Count;
			recipes[i].gameObject.SetActive(used);
			recipes[i].SetCake(used ? cakes[i] : null);
		}
		// Recipes beyond the slots are not shown.
		for (int i = recipes.Length; i < cakes.Count; ++i)
		{
			cakes[i].Hide();
		}

		if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive)
		{
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapCookbookCake);
		}
	}

	/// <summary>
	/// The fruits are taken from the wallet as the lab opens. Short of fruits, the fruit shop is
	/// offered on the first missing one.
	/// </summary>
	void Signal_OnRecipeRelease(UIButton button)
	{
		UICookBookRecipe recipe = button.gameObject.GetComponent<UICookBookRecipe>();
		if (null == recipe || null == recipe.cake)
			return;

		UICake cake = recipe.cake;
		if (!StrawberryRecipesManager.IsRecipeDoable(cake.GetIngredients()))
		{
			UIShopPage[] shopPages = UIManager.Instance.GetComponentsInChildren<UIShopPage>(true);
			if (shopPages.Length > 0)
				shopPages[0].wantedFruitType = StrawberryRecipesManager.GetMissingFruit(cake.GetIngredients());
			Manager<UIRoot>.Get().ShowNotEnoughFruitsPopup();
			return;
		}

		StrawberryTutorialManager tutorial = Manager<StrawberryTutorialManager>.Get();
		if (tutorial.cooklabTutorialActive)
			tutorial.ActionDone();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		StrawberryRecipesManager recipesManager = Manager<StrawberryRecipesManager>.Get();
		recipesManager.UpdateIngredients(cake.GetIngredients());
		recipesManager.SetCurrentRecipe(cake);
		UIManager.Instance.GoToPage("CookLabPage");
	}

	void Signal_OnBackButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoBack();
	}

	void OnAndroidBackButtonRelease()
	{
		Signal_OnBackButtonRelease(null);
	}
}
