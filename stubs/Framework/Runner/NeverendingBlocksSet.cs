// Replacement for the outside framework: a set of block prefabs that the track chooses from.
using UnityEngine;
using SBS.Core;

public class NeverendingBlocksSet<TWorld, TEnv, TBlockData> : ScriptableObject
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
{
	/// <summary>
	/// Block prefabs: GameObjects with a NeverendingBlock, kept inactive; the track clones them.
	/// </summary>
	public GameObject[] blocks = new GameObject[0];
	
	
	
	/// <summary>
	/// Initializes the data of every block of the set.
	/// </summary>
	public virtual void Setup(TWorld worldId)
	{
		foreach (GameObject block in blocks)
		{
			block.GetComponent<NeverendingBlock<TWorld, TEnv, TBlockData>>().data.Initialize(new SBSTuple<int,int>[0]);
		}
	}
}
