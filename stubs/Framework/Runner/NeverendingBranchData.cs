// Replacement for the outside framework: one open branch of the track, its blocks, environment and the flags wanted or refused for its next block.
using System.Collections.Generic;

public class NeverendingBranchData<TWorld, TEnv, TBlockData, TObjects>
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
{
	/// <summary>
	/// Flags wanted and refused for the next block ExtendTrack builds; both go back to 0 after it.
	/// </summary>
	public int wantedFlags;
	
	public int invalidFlags;
	
	protected TEnv currentEnvironment;
	
	internal List<NeverendingBlock<TWorld, TEnv, TBlockData>> blocks = new List<NeverendingBlock<TWorld, TEnv, TBlockData>>();
	
	internal TrackBranch trackBranch = new TrackBranch();
	
	
	
	public NeverendingBlock<TWorld, TEnv, TBlockData> GetFirstBlock()
	{
		return (blocks.Count > 0) ? blocks[0] : null;
	}
	
	
	
	public NeverendingBlock<TWorld, TEnv, TBlockData> GetLastBlock()
	{
		return (blocks.Count > 0) ? blocks[blocks.Count - 1] : null;
	}
	
	
	
	public TEnv GetCurrentEnvironment()
	{
		return currentEnvironment;
	}
	
	
	
	internal void SetCurrentEnvironment(TEnv environment)
	{
		currentEnvironment = environment;
	}
}
