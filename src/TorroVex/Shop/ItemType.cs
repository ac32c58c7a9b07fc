// The kinds of shop item; the lower-case names are the item tags of config.xml, parsed by position.
namespace TorroVex.Shop
{
	public enum ItemType
	{
		Dress,
		FruitBox,
		PuppySkin,
		UnlockFruit
	}
}
