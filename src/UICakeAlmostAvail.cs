/*
 * When enabled, finds the first ingredient of the single pending recipe that the player lacks. It
 * shows how many of that fruit are missing, for example "3" when 5 are needed and 2 are held,
 * along with the fruit's icon.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICakeAlmostAvail")]
[RequireComponent(typeof(UINotification))]
public class UICakeAlmostAvail : MonoBehaviour
{
	public UITextField counter;
	public SpriteRenderer fruitIcon;

	void OnEnable()
	{
		UICake recipe = StrawberryRecipesManager.Instance.GetSingleRecipe();
		if (null == recipe)
		{
			// With no pending recipe, or when no ingredient is short, the counter and icon keep
			// whatever they last showed.
			return;
		}
		StrawberryDataLoader.RecipeIngredient[] ingredients = recipe.GetIngredients();
		foreach (StrawberryDataLoader.RecipeIngredient ingredient in ingredients)
		{
			int quantity = StrawberryPersistentData.Instance.GetFruitQuantity(ingredient.type);
			if (quantity < ingredient.count)
			{
				counter.text = (ingredient.count - quantity).ToString(System.Globalization.CultureInfo.InvariantCulture);
				fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(ingredient.type);
				break;
			}
		}
	}
}
