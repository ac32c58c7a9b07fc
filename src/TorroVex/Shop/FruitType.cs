// The game's fruits: the characters, their puppies and fruit boxes. Config names are the lower-case names, parsed by position.
namespace TorroVex.Shop
{
	public enum FruitType
	{
		Strawberry,
		Blueberry,
		Banana,
		Cherry,
		// no fruit; last, so that 0 is a real fruit
		None
	}
}
