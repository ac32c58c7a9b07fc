// A shop item as the loader, the packs and the shop see it; ShopItemBase implements it.
namespace TorroVex.Shop
{
	public interface IShopItem
	{
		string id { get; }
		ItemType type { get; }
		FruitType fruitType { get; }
		int price { get; }
		bool owned { get; }
		bool locked { get; }
		bool equipped { get; }
		bool isNew { get; }

		void LoadData();
		void SaveData();
		// takes the price from currency
		void Buy(ref int currency);
		void OnRemovedFromShop();
	}
}
