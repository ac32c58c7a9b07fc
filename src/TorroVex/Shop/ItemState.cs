// A shop item's saved state, a bit mask kept under "<id>_state".
using System;

namespace TorroVex.Shop
{
	[Flags]
	public enum ItemState
	{
		Locked = 1,
		Owned = 2,
		Equipped = 4
	}
}
