// An amount of coins or of one fruit, as a pack gives it.
namespace TorroVex.Shop
{
	public class Currency
	{
		public CurrencyType type;
		// only read when type is Fruits
		public FruitType fruitType;
		public int quantity;
	}
}
