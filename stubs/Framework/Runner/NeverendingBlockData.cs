// Replacement for the outside framework: a block's data asset (its layers and configurations) and a configuration.
using System;
using UnityEngine;
using SBS.Core;

public class NeverendingBlockData<TWorld, TEnv> : ScriptableObject
{
	/// <summary>
	/// Names of the block's layers; a layer is the set of NeverendingBlockObjects with that index.
	/// </summary>
	public string[] layers = new string[0];
	
	public NeverendingBlockConf[] configurations = new NeverendingBlockConf[0];
	
	
	
	/// <summary>
	/// Called once per block set setup, before the set's own Setup goes on. The base has nothing
	/// to prepare.
	/// </summary>
	public virtual void Initialize(SBSTuple<int,int>[] flagsAndCounts)
	{
	}
	
	
	
	/// <summary>
	/// -1 when the block has no layer of that name.
	/// </summary>
	public int GetLayerIndex(string layerName)
	{
		return Array.IndexOf(layers, layerName);
	}
}



/// <summary>
/// One way to show a block: the layers shown, its flags and the player difficulties it may be chosen
/// at (random choice only; a forced PushBlock ignores the difficulty).
/// </summary>
[Serializable]
public class NeverendingBlockConf
{
	public string name;
	
	public int flags;
	
	public int[] layers = new int[0];
	
	public int minDifficulty;
	
	public int maxDifficulty = 100;
}
