// The game's environment ids: one StrawberryEnvData per value, ids 0..N-1 with no gaps (the track counts them with Enum.GetNames).
namespace TorroVex
{
	/// <summary>
	/// FruitMeadow and Trunk are never the starting environment, so at least two other values are
	/// needed for the track to pick one.
	/// </summary>
	public enum StrawberryEnv
	{
		Forest = 0,
		
		FruitMeadow,
		
		Garden,
		
		Trunk
	}
}
