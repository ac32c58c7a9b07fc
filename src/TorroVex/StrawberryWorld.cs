// The game's world ids, the first generic argument of the runner classes; the track starts world 0.
namespace TorroVex
{
	public enum StrawberryWorld
	{
		Main = 0
	}
}
