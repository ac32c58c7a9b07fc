// What a price or a pack's currency is paid in; config names are the lower-case names, parsed by position.
namespace TorroVex.Shop
{
	public enum CurrencyType
	{
		Coins,
		Fruits
	}
}
