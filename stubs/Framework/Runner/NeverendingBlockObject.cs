// Replacement for the outside framework: marks the root of one of a block's layers.
using UnityEngine;

public class NeverendingBlockObject : MonoBehaviour
{
	/// <summary>
	/// Index into the block data's layers.
	/// </summary>
	public int blockLayer;
}
