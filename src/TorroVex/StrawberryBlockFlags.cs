// The game's block configuration flags: bits of NeverendingBlockConf.flags and of a branch's wanted and invalid flags.
using System;

namespace TorroVex
{
	[Flags]
	public enum StrawberryBlockFlags
	{
		None			= 0,
		
		// A quiet block, wanted during the opening stretch and while a butterfly or rainbow lasts.
		Relax			= 1 << 0,
		
		// A block with doubled (x2) bonuses.
		Cheat			= 1 << 1,
		
		Rainbow			= 1 << 2,
		
		Butterfly		= 1 << 3,
		
		DoubleFruits	= 1 << 4,
		
		WateringCan		= 1 << 5
	}
}
