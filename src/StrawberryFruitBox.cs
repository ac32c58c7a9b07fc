using UnityEngine;

[AddComponentMenu ("TorroVex/Shop/StrawberryFruitBox")]
public class StrawberryFruitBox : MonoBehaviour
{
	/// <summary>
	/// Set in the inspector; the shown code reads neither field.
	/// </summary>
	public TorroVex.Shop.FruitType fruitType;
	public TorroVex.Shop.FruitBox boxData;
}
