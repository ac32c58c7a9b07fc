// The game's recipes manager: the cookbook types, the cakes loaded for the cookbook, the cook lab and the post-run recipe offer, and the fruits a recipe takes from the wallet.
using System;
using System.Collections.Generic;
using UnityEngine;
using TorroVex.Shop;

/// <summary>
/// Cakes are instances of the prefabs in cakes, named after the recipe id (UICake looks its
/// recipe up by GameObject name in Awake). The post-run offer is prepared on OnStartGame, which
/// StrawberryGame sends as a run begins.
/// </summary>
[AddComponentMenu("TorroVex/Managers/StrawberryRecipesManager")]
public class StrawberryRecipesManager : Manager<StrawberryRecipesManager>
{
	// The config's recipe type attribute is the lower-case name; the ordinal is the achievements'
	// param, so the order must stay.
	public enum CookbookTypes
	{
		CupCakes = 0,
		Cakes,
		SuperCakes,
		IceCreams
	}

	/// <summary>
	/// Because this is a struct, call its methods on recipeToShowAfterReward itself; changes made
	/// to a copy are lost.
	/// </summary>
	public struct RecipeAfterReward
	{
		private StrawberryDataLoader.Recipe recipe;
		private bool hasRecipe;
		private string title;
		private string description;
		private int counter;
		private int shownCounter;
		private int lastShownCounter;

		// True while the player still misses some fruits: the run then shows the almost-available
		// notice.
		public bool almostAvail;

		internal void Reset()
		{
			recipe = new StrawberryDataLoader.Recipe();
			hasRecipe = false;
			title = null;
			description = null;
			counter = 0;
			shownCounter = 0;
			lastShownCounter = 0;
			almostAvail = false;
		}

		/// <summary>
		/// The same recipe offered again counts another session, while a new recipe restarts all
		/// counters.
		/// </summary>
		internal void Reset(StrawberryDataLoader.Recipe _recipe, bool _almostAvail, string _description)
		{
			if (hasRecipe && _recipe.id == recipe.id)
			{
				counter++;
			}
			else
			{
				counter = 1;
				shownCounter = 0;
				lastShownCounter = 0;
			}

			recipe = _recipe;
			hasRecipe = true;
			almostAvail = _almostAvail;
			title = StrawberryDataLoader.Instance.GetLocaleString("popup_cookenforcing_congratulation" + UnityEngine.Random.Range(1, 5));
			description = _description;
		}

		public StrawberryDataLoader.Recipe GetRecipe()
		{
			return recipe;
		}

		public string GetTitle()
		{
			return title;
		}

		public string GetDescription()
		{
			return description;
		}

		public bool IsValid()
		{
			StrawberryDataLoader loader = StrawberryDataLoader.Instance;
			return hasRecipe && (shownCounter < loader.cookbookEnforcing.maxCount) && ((lastShownCounter == 0) || ((counter - lastShownCounter) > loader.cookbookEnforcing.sessionsInBetween));
		}

		public bool IsValidAndDoable()
		{
			return IsValid() && StrawberryRecipesManager.IsRecipeDoable(recipe.ingredients);
		}

		public void OnShow()
		{
			shownCounter++;
			lastShownCounter = counter;
		}

		/// <summary>
		/// False with no recipe, so the reward page's cookbook button does not open the lab on a
		/// cake that was never loaded.
		/// </summary>
		public bool HasBeenShown()
		{
			return hasRecipe && (lastShownCounter == counter);
		}
	}

	// The cake prefabs, one per recipe id of the config.
	public UICake[] cakes;

	/// <summary>
	/// Kept in memory only, so the counters start over on each launch.
	/// </summary>
	[NonSerialized]
	public RecipeAfterReward recipeToShowAfterReward;

	protected const string kSessionsWithoutCookingKey = "swco";

	protected CookbookTypes currentCookbookType = CookbookTypes.CupCakes;
	protected UICake currentRecipe;
	protected UICake singleCake;
	protected List<UICake> cookbookCakes;
	protected CookbookTypes cookbookCakesType;

	public static StrawberryRecipesManager Instance
	{
		get { return Manager<StrawberryRecipesManager>.Get(); }
	}

	#region Public methods

	public CookbookTypes GetCurrentCookbookType()
	{
		return currentCookbookType;
	}

	public void SetCurrentCookbookType(CookbookTypes type)
	{
		currentCookbookType = type;
	}

	public UICake GetCurrentRecipe()
	{
		return currentRecipe;
	}

	/// <summary>
	/// The cake the cook lab opens on; its type becomes the current cookbook type. Cooking resets
	/// the sessions counted for the inactivity offer.
	/// </summary>
	public void SetCurrentRecipe(UICake cake)
	{
		currentRecipe = cake;
		if (cake != null)
		{
			currentCookbookType = cake.GetRecipeType();
			EncryptedPlayerPrefs.SetInt(kSessionsWithoutCookingKey, 0);
		}
	}

	/// <summary>
	/// The cake of the post-run offer, loaded on OnStartGame while the offer is valid; null
	/// otherwise.
	/// </summary>
	public UICake GetSingleRecipe()
	{
		return singleCake;
	}

	public void UnloadSingleCake()
	{
		if (null == singleCake)
			return;

		if (currentRecipe == singleCake)
			currentRecipe = null;
		Destroy(singleCake.gameObject);
		singleCake = null;
	}

	/// <summary>
	/// Takes the recipe's fruits from the wallet and saves it.
	/// </summary>
	public void UpdateIngredients(StrawberryDataLoader.RecipeIngredient[] ingredients)
	{
		StrawberryPersistentData data = StrawberryPersistentData.Instance;
		foreach (StrawberryDataLoader.RecipeIngredient ingredient in ingredients)
		{
			data.SetFruitQuantity(ingredient.type, Mathf.Max(0, data.GetFruitQuantity(ingredient.type) - ingredient.count));
		}
		data.Save();
	}

	public static bool IsRecipeDoable(StrawberryDataLoader.RecipeIngredient[] ingredients)
	{
		return 0 == GetMissingFruits(ingredients);
	}

	/// <summary>
	/// How many fruits, of all kinds together, the wallet lacks for the recipe.
	/// </summary>
	public static int GetMissingFruits(StrawberryDataLoader.RecipeIngredient[] ingredients)
	{
		if (null == ingredients)
			return int.MaxValue;

		int missing = 0;
		foreach (StrawberryDataLoader.RecipeIngredient ingredient in ingredients)
		{
			int quantity = StrawberryPersistentData.Instance.GetFruitQuantity(ingredient.type);
			if (quantity < ingredient.count)
				missing += ingredient.count - quantity;
		}
		return missing;
	}

	/// <summary>
	/// The first fruit the wallet lacks for the recipe, or the first ingredient when none lacks.
	/// </summary>
	public static FruitType GetMissingFruit(StrawberryDataLoader.RecipeIngredient[] ingredients)
	{
		foreach (StrawberryDataLoader.RecipeIngredient ingredient in ingredients)
		{
			if (StrawberryPersistentData.Instance.GetFruitQuantity(ingredient.type) < ingredient.count)
				return ingredient.type;
		}
		return ingredients[0].type;
	}

	/// <summary>
	/// A recipe is open once the fruits of all its ingredients are unlocked.
	/// </summary>
	public bool IsRecipeUnlocked(StrawberryDataLoader.Recipe recipe)
	{
		StrawberryShopItemsManager shop = StrawberryShopItemsManager.Instance;
		foreach (StrawberryDataLoader.RecipeIngredient ingredient in recipe.ingredients)
		{
			if (!shop.IsFruitUnlocked(ingredient.type))
				return false;
		}
		return true;
	}

	/// <summary>
	/// A cookbook type is open when one of its recipes is.
	/// </summary>
	public bool IsCookbookTypeUnlocked(CookbookTypes type)
	{
		foreach (StrawberryDataLoader.Recipe recipe in StrawberryDataLoader.Instance.GetSortedRecipes())
		{
			if (recipe.type == type && IsRecipeUnlocked(recipe))
				return true;
		}
		return false;
	}

	/// <summary>
	/// The cakes of one cookbook type in config order, loaded on the first call; asking for
	/// another type unloads the previous ones.
	/// </summary>
	public List<UICake> GetCookbookCakes(CookbookTypes type)
	{
		if (cookbookCakes != null && cookbookCakesType == type)
			return cookbookCakes;

		UnloadCookbookCakes();
		cookbookCakes = new List<UICake>();
		cookbookCakesType = type;
		foreach (StrawberryDataLoader.Recipe recipe in StrawberryDataLoader.Instance.GetSortedRecipes())
		{
			if (recipe.type != type)
				continue;
			UICake cake = LoadCake(recipe.id);
			if (cake != null)
				cookbookCakes.Add(cake);
		}
		cookbookCakes.Sort();
		return cookbookCakes;
	}

	public void UnloadCookbookCakes()
	{
		if (null == cookbookCakes)
			return;

		foreach (UICake cake in cookbookCakes)
		{
			if (null == cake)
				continue;
			if (currentRecipe == cake)
				currentRecipe = null;
			Destroy(cake.gameObject);
		}
		cookbookCakes = null;
	}

	#endregion

	#region Protected methods

	/// <summary>
	/// The instance is renamed to the recipe id before it wakes, so its Awake finds the recipe.
	/// </summary>
	protected UICake LoadCake(string id)
	{
		UICake prefab = null;
		foreach (UICake c in cakes)
		{
			if (c != null && c.name == id)
			{
				prefab = c;
				break;
			}
		}
		if (null == prefab)
		{
			Debug.LogWarning("StrawberryRecipesManager: no cake for recipe " + id);
			return null;
		}

		bool wasActive = prefab.gameObject.activeSelf;
		prefab.gameObject.SetActive(false);
		UICake cake = Instantiate(prefab) as UICake;
		prefab.gameObject.SetActive(wasActive);

		cake.name = id;
		cake.transform.parent = transform;
		cake.gameObject.SetActive(true);
		return cake;
	}

	/// <summary>
	/// The best open recipe by prize: with extraFruits 0 one the wallet can cook now, otherwise
	/// one that lacks at most extraFruits fruits. Found is false when none fits.
	/// </summary>
	protected bool FindRecipeToOffer(int extraFruits, ref StrawberryDataLoader.Recipe found)
	{
		bool any = false;
		foreach (StrawberryDataLoader.Recipe recipe in StrawberryDataLoader.Instance.GetSortedRecipes())
		{
			if (!IsRecipeUnlocked(recipe))
				continue;
			int missing = GetMissingFruits(recipe.ingredients);
			bool fits = (0 == extraFruits) ? (0 == missing) : (missing > 0 && missing <= extraFruits);
			if (fits && (!any || found.prize < recipe.prize))
			{
				found = recipe;
				any = true;
			}
		}
		return any;
	}

	#endregion

	#region Messages

	/// <summary>
	/// Prepares the post-run offer, before the track starts (it shortens its opening for the
	/// notice): after sessionsForInactivity games without cooking, a recipe the player can cook;
	/// otherwise one that lacks at most meetingQuotaDelta fruits. The offer's cake is loaded while
	/// the offer is valid.
	/// </summary>
	void OnStartGame()
	{
		if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive)
		{
			recipeToShowAfterReward.Reset();
			UnloadSingleCake();
			return;
		}

		int sessionsWithoutCooking = EncryptedPlayerPrefs.GetInt(kSessionsWithoutCookingKey, 0) + 1;
		EncryptedPlayerPrefs.SetInt(kSessionsWithoutCookingKey, sessionsWithoutCooking);

		StrawberryDataLoader loader = StrawberryDataLoader.Instance;
		StrawberryDataLoader.Recipe recipe = new StrawberryDataLoader.Recipe();
		bool found = false;
		if (sessionsWithoutCooking > loader.cookbookEnforcing.sessionsForInactivity && FindRecipeToOffer(0, ref recipe))
		{
			recipeToShowAfterReward.Reset(recipe, false, loader.GetLocaleString("popup_cookenforcing_inactivity"));
			found = true;
		}

		if (!found && FindRecipeToOffer(loader.cookbookEnforcing.meetingQuotaDelta, ref recipe))
		{
			recipeToShowAfterReward.Reset(recipe, true, loader.GetLocaleString("popup_cookenforcing_enoughfruits"));
			found = true;
		}

		if (!found)
			recipeToShowAfterReward.Reset();

		if (recipeToShowAfterReward.IsValid())
		{
			string id = recipeToShowAfterReward.GetRecipe().id;
			if (singleCake != null && singleCake.name != id)
				UnloadSingleCake();
			if (null == singleCake)
				singleCake = LoadCake(id);
		}
		else
		{
			UnloadSingleCake();
		}
	}

	#endregion
}
