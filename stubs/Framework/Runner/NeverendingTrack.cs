// Replacement for the outside framework: the endless track, which chains pooled blocks ahead of the player and recycles them behind.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first block of a run begins at the track's transform, every next one at anchor 0 of the block
/// before. Blocks are clones of the set's prefabs, kept in a pool per prefab.
/// </summary>
public class NeverendingTrack<TWorld, TEnv, TBlockData, TBranchData, TObjects> : Manager<NeverendingTrack<TWorld, TEnv, TBlockData, TBranchData, TObjects>>
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
	where TBranchData : NeverendingBranchData<TWorld, TEnv, TBlockData, TObjects>, new()
{
	public NeverendingWorldData<TWorld, TEnv, TObjects>[] worlds = new NeverendingWorldData<TWorld, TEnv, TObjects>[0];
	
	public NeverendingEnvData<TEnv, TObjects>[] environments = new NeverendingEnvData<TEnv, TObjects>[0];
	
	public NeverendingBlocksSet<TWorld, TEnv, TBlockData>[] blocks = new NeverendingBlocksSet<TWorld, TEnv, TBlockData>[0];
	
	public NeverendingPlayer<TWorld, TEnv, TBlockData, TBranchData, TObjects> player;
	
	/// <summary>
	/// How far ahead of the player the track is kept built.
	/// </summary>
	public float trackLenght = 100.0f;
	
	/// <summary>
	/// How far behind the player a block must end before it is recycled.
	/// </summary>
	public float clearDistance = 10.0f;
	
	protected int currentSet;
	
	protected int currentWorld;
	
	protected TrackGraph track = new TrackGraph();
	
	protected List<TBranchData> openBranches = new List<TBranchData>();
	
	protected Dictionary<GameObject, List<NeverendingBlock<TWorld, TEnv, TBlockData>>> freeBlocks = new Dictionary<GameObject, List<NeverendingBlock<TWorld, TEnv, TBlockData>>>();
	
	
	
	/// <summary>
	/// Sets up the world's pools, every environment and every block set.
	/// </summary>
	public void Initialize(int worldIndex)
	{
		currentWorld = worldIndex;
		
		worlds[worldIndex].Setup();
		
		foreach (NeverendingEnvData<TEnv, TObjects> env in environments)
		{
			if (!env.IsInitialized())
			{
				env.Setup();
			}
		}
		
		TWorld worldId = (TWorld)Enum.ToObject(typeof(TWorld), worldIndex);
		
		foreach (NeverendingBlocksSet<TWorld, TEnv, TBlockData> set in blocks)
		{
			set.Setup(worldId);
		}
	}
	
	
	
	/// <summary>
	/// Starts a new track at position 0 on a root branch in environment env, and calls buildBlock
	/// until trackLenght is built.
	/// </summary>
	public void StartRunning(TEnv env, Action buildBlock)
	{
		EndRunning();
		
		TBranchData root = new TBranchData();
		
		openBranches.Add(root);
		
		track.SetRootBranch(root.trackBranch);
		
		SwitchEnvironmentOnBranch(root, env);
		
		while (track.Length < trackLenght)
		{
			int count = root.blocks.Count;
			
			buildBlock();
			
			if (root.blocks.Count == count)
			{
				break;
			}
		}
	}
	
	
	
	/// <summary>
	/// Recycles every block and closes every branch.
	/// </summary>
	public void EndRunning()
	{
		foreach (TBranchData branch in openBranches)
		{
			for (int i = branch.blocks.Count - 1; i >= 0; --i)
			{
				ReleaseBlock(branch.blocks[i]);
			}
			
			branch.blocks.Clear();
		}
		
		openBranches.Clear();
		
		track.SetRootBranch(null);
	}
	
	
	
	/// <summary>
	/// Recycles the blocks that end more than clearDistance behind the player.
	/// </summary>
	public void ClearBranches()
	{
		float playerPos = GetPlayerTrackPosition();
		
		foreach (TBranchData branch in openBranches)
		{
			while (branch.blocks.Count > 1 && branch.blocks[0].GetMaxEndTrackPosition() + clearDistance < playerPos)
			{
				ReleaseBlock(branch.blocks[0]);
				
				branch.blocks.RemoveAt(0);
			}
		}
	}
	
	
	
	/// <summary>
	/// Adds at most one block to each branch that is not built trackLenght ahead of the player,
	/// with the branch's wantedFlags and invalidFlags, which then go back to 0. The new blocks are
	/// written to outNewBlocks (as many as fit); returns their count.
	/// </summary>
	public int ExtendTrack(NeverendingBlock<TWorld, TEnv, TBlockData>[] outNewBlocks)
	{
		float playerPos = GetPlayerTrackPosition();
		
		int count = 0;
		
		foreach (TBranchData branch in openBranches)
		{
			NeverendingBlock<TWorld, TEnv, TBlockData> last = branch.GetLastBlock();
			
			if (null == last || last.GetMaxEndTrackPosition() - trackLenght < playerPos)
			{
				NeverendingBlock<TWorld, TEnv, TBlockData> block = PushBlock(currentSet, branch, branch.wantedFlags, branch.invalidFlags);
				
				branch.wantedFlags = 0;
				branch.invalidFlags = 0;
				
				if (count < outNewBlocks.Length)
				{
					outNewBlocks[count++] = block;
				}
			}
		}
		
		return count;
	}
	
	
	
	/// <summary>
	/// Adds a block of set setIndex to the branch: a random configuration that has no flag of
	/// invalidFlags and suits the player's difficulty, one with all of wantedFlags when there is
	/// such. When none suits, the difficulty and then the flags are let go.
	/// </summary>
	public NeverendingBlock<TWorld, TEnv, TBlockData> PushBlock(int setIndex, TBranchData branch, int wantedFlags, int invalidFlags)
	{
		int difficulty = (null == player) ? 0 : player.GetDifficulty();
		
		GameObject[] prefabs = blocks[setIndex].blocks;
		
		List<KeyValuePair<GameObject, int>> choices = new List<KeyValuePair<GameObject, int>>();
		
		// Passes from strictest to loosest: wanted, invalid and difficulty; invalid and difficulty;
		// invalid; anything.
		for (int pass = 0; pass < 4 && 0 == choices.Count; ++pass)
		{
			foreach (GameObject prefab in prefabs)
			{
				NeverendingBlockConf[] confs = prefab.GetComponent<NeverendingBlock<TWorld, TEnv, TBlockData>>().data.configurations;
				
				for (int i = 0; i < confs.Length; ++i)
				{
					NeverendingBlockConf conf = confs[i];
					
					if (0 == pass && (conf.flags & wantedFlags) != wantedFlags)
					{
						continue;
					}
					
					if (pass < 3 && (conf.flags & invalidFlags) != 0)
					{
						continue;
					}
					
					if (pass < 2 && (difficulty < conf.minDifficulty || difficulty > conf.maxDifficulty))
					{
						continue;
					}
					
					choices.Add(new KeyValuePair<GameObject, int>(prefab, i));
				}
			}
		}
		
		KeyValuePair<GameObject, int> choice = choices[UnityEngine.Random.Range(0, choices.Count)];
		
		return AddBlock(choice.Key, choice.Value, branch);
	}
	
	
	
	/// <summary>
	/// Adds a block like the given one (a prefab of the set) in configuration confIndex to the branch.
	/// </summary>
	public NeverendingBlock<TWorld, TEnv, TBlockData> PushBlock(int setIndex, NeverendingBlock<TWorld, TEnv, TBlockData> block, int confIndex, TBranchData branch)
	{
		return AddBlock(block.gameObject, confIndex, branch);
	}
	
	
	
	/// <summary>
	/// A pooled object of that kind from the current world's pools, active, without parent, or null
	/// when the world has no prefab of that kind.
	/// </summary>
	public NeverendingPoolObject<TObjects> Instantiate(TObjects objectType)
	{
		NeverendingObjectsPool<TObjects> pool = worlds[currentWorld].GetPool(objectType);
		
		return (null == pool) ? null : pool.Instantiate();
	}
	
	
	
	protected virtual void SwitchEnvironmentOnBranch(TBranchData branch, TEnv environment)
	{
		branch.SetCurrentEnvironment(environment);
	}
	
	
	
	protected float GetPlayerTrackPosition()
	{
		return (null == player) ? 0.0f : player.GetTrackPosition();
	}
	
	
	
	/// <summary>
	/// Takes a block from the prefab's pool (or clones the prefab), links it after the branch's last
	/// block at its anchor 0, registers its token, then sets up the configuration.
	/// </summary>
	protected NeverendingBlock<TWorld, TEnv, TBlockData> AddBlock(GameObject prefab, int confIndex, TBranchData branch)
	{
		NeverendingBlock<TWorld, TEnv, TBlockData> block = TakeBlock(prefab);
		
		NeverendingBlock<TWorld, TEnv, TBlockData> prev = branch.GetLastBlock();
		
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		float trackPos = 0.0f;
		int prevFlags = 0;
		
		if (prev != null)
		{
			prev.GetAnchor(0, out position, out rotation);
			trackPos = prev.GetEndTrackPosition(0);
			prevFlags = prev.GetActiveCofiguration().flags;
			prev.nextBlocksInBranch[0] = block;
		}
		
		block.prevBlockInBranch = prev;
		block.lastAnchorIndex = 0;
		block.Attach(position, rotation, trackPos, branch.GetCurrentEnvironment(), branch.trackBranch);
		
		branch.blocks.Add(block);
		
		block.SetupForConfiguration(confIndex, prevFlags);
		
		return block;
	}
	
	
	
	protected NeverendingBlock<TWorld, TEnv, TBlockData> TakeBlock(GameObject prefab)
	{
		List<NeverendingBlock<TWorld, TEnv, TBlockData>> free;
		
		if (freeBlocks.TryGetValue(prefab, out free))
		{
			while (free.Count > 0)
			{
				NeverendingBlock<TWorld, TEnv, TBlockData> pooled = free[free.Count - 1];
				
				free.RemoveAt(free.Count - 1);
				
				// Blocks destroyed with their scene are skipped.
				if (pooled != null)
				{
					pooled.gameObject.SetActive(true);
					return pooled;
				}
			}
		}
		
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		
		go.SetActive(true);
		
		NeverendingBlock<TWorld, TEnv, TBlockData> block = go.GetComponent<NeverendingBlock<TWorld, TEnv, TBlockData>>();
		
		block.prefab = prefab;
		
		return block;
	}
	
	
	
	protected void ReleaseBlock(NeverendingBlock<TWorld, TEnv, TBlockData> block)
	{
		block.Detach();
		
		block.gameObject.SetActive(false);
		
		List<NeverendingBlock<TWorld, TEnv, TBlockData>> free;
		
		if (!freeBlocks.TryGetValue(block.prefab, out free))
		{
			free = new List<NeverendingBlock<TWorld, TEnv, TBlockData>>();
			freeBlocks[block.prefab] = free;
		}
		
		free.Add(block);
	}
}
