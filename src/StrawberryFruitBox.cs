/*
 * Pairs a fruit type with fruit box data on a scene object.
 */
using UnityEngine;

[AddComponentMenu ("TorroVex/Shop/StrawberryFruitBox")]
public class StrawberryFruitBox : MonoBehaviour
{
	public TorroVex.Shop.FruitType fruitType;
	public TorroVex.Shop.FruitBox boxData;
}
