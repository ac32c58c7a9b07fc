// The game's cookbook categories page ("CookCategoriesPage"): one button per cookbook type; an open type leads to the cookbook page on its recipes.
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICookCategoriesPage")]
public class UICookCategoriesPage : MonoBehaviour
{
	// One per cookbook type, in the order of StrawberryRecipesManager.CookbookTypes.
	public UICategoryButton[] categories;

	// UICategoryButton finds its buttons in its Awake.
	void Start()
	{
		foreach (UICategoryButton category in categories)
		{
			category.button.onReleaseEvent.AddTarget(gameObject, "Signal_OnCategoryRelease");
			category.disabledButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnCategoryDisabledRelease");
		}
	}

	public Vector2 GetCupcakeButtonPosition()
	{
		return categories[(int)StrawberryRecipesManager.CookbookTypes.CupCakes].button.transform.position;
	}

	/// <summary>
	/// A type is open when one of its recipes' fruits are all unlocked. Texts are
	/// "cookbook_<type>_name" and "cookbook_<type>_desc".
	/// </summary>
	void OnShow(UIPage page)
	{
		StrawberryRecipesManager recipesManager = Manager<StrawberryRecipesManager>.Get();
		// The offer's cake is not wanted past this page.
		recipesManager.UnloadSingleCake();

		for (int i = 0; i < categories.Length; ++i)
		{
			StrawberryRecipesManager.CookbookTypes type = (StrawberryRecipesManager.CookbookTypes)i;
			string key = "cookbook_" + type.ToString().ToLower();
			categories[i].SetState(recipesManager.IsCookbookTypeUnlocked(type), key + "_name", key + "_desc");
		}

		if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive)
		{
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapCookbookCategory);
		}
	}

	void Signal_OnCategoryRelease(UIButton button)
	{
		for (int i = 0; i < categories.Length; ++i)
		{
			if (categories[i].button != button)
				continue;

			StrawberryTutorialManager tutorial = Manager<StrawberryTutorialManager>.Get();
			if (tutorial.cooklabTutorialActive)
				tutorial.ActionDone();
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
			Manager<StrawberryRecipesManager>.Get().SetCurrentCookbookType((StrawberryRecipesManager.CookbookTypes)i);
			UIManager.Instance.GoToPage("CookBookPage");
			return;
		}
	}

	void Signal_OnCategoryDisabledRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIRoot>.Get().ShowUnlockCharactersPopup();
	}

	void Signal_OnBackButtonRelease(UIButton button)
	{
		Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoToPage("StartPage");
	}

	void OnAndroidBackButtonRelease()
	{
		Signal_OnBackButtonRelease(null);
	}
}
