/*
 * Per-object shop data that replaces the item type's default in StrawberryShopItem.Awake.
 */
using UnityEngine;

[AddComponentMenu ("TorroVex/Shop/ShopItemDataOverride")]
public class ShopItemDataOverride : MonoBehaviour
{
	public StrawberryShopItemsManager.ShopDataPerItemType dataOverride;	
}
