/*
 * Ties a track block's bonus pickups, trap controllers and junction piece to the block's
 * lifecycle. Awake gathers bonuses and trap controllers from all children, inactive ones included.
 * SetupForConfiguration and ShowLayer then set up only those whose objects are active, while
 * ResetBlock resets all of them and hides any attached junction. ShowAirBonuses and HideBonuses
 * switch layers by name prefix. StrawberryBlocksSet records which block of the set is the tutorial
 * one.
 */
using System;
using UnityEngine;
using SBS;
using SBS.Core;
using SBS.Pool;
using SBS.Neverending;
using TorroVex;

[AddComponentMenu("TorroVex/Neverending/StrawberryBlock")]
public class StrawberryBlock : NeverendingBlock<StrawberryWorld,StrawberryEnv,StrawberryBlockData>
{
	/// <summary>
	/// Set by StrawberryEnvData when a junction piece is placed on this block; ResetBlock
	/// deactivates it and clears the reference.
	/// </summary>
	[NonSerialized]
	public GameObject attachedJunction;
	
	protected StrawberryBonus[] bonuses;
	
	protected StrawberryTrap[] traps;
	
	protected StrawberryTrapsController[] trapsCtrls;
	
	protected bool hasAirBonuses;
	
	
	
	public bool HasAirBonuses() { return hasAirBonuses; }
	
	
	
	public StrawberryBonus[] GetBonuses() { return bonuses; }
	
	
	
	protected override void ResetBlock()
	{
		base.ResetBlock();
		
		foreach (StrawberryBonus bonus in bonuses)
		{
			bonus.ResetBonus();
		}
		
		foreach (StrawberryTrapsController trapCtrl in trapsCtrls)
		{
			trapCtrl.ResetTrapController();
		}
		
		
		
		if (attachedJunction != null)
		{
			attachedJunction.SetActive(false);
			
			attachedJunction = null;
		}
		
		
		
		hasAirBonuses = false;
	}
	

	
	public override void SetupForConfiguration(int confIndex, int prevBlockFlags)
	{
		base.SetupForConfiguration(confIndex, prevBlockFlags);
		
		///// The reason why I have bonuses here is because the AfterSetupBlockNode function must be called only
		///// when an actual configuration has been set and not when the block is just instantiated
		
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy)
			{
				bonus.AfterSetupBlockNode(confIndex);
			}
		}
		
		foreach (StrawberryTrapsController trapCtrl in trapsCtrls)
		{
			if (trapCtrl.gameObject.activeInHierarchy)
			{
				trapCtrl.AfterSetupBlockNode();
			}
		}
	}
	
	
	
	public override void ShowLayer(int layerIndex, int prevBlockFlags)
	{
		base.ShowLayer(layerIndex, prevBlockFlags);
		
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy)
			{
				// Showing a layer can activate more bonuses, so the active ones are set up again
				// for the current configuration.
				bonus.AfterSetupBlockNode(activeConfiguration);
			}
		}
	}
	
	
	
	public void ShowAirBonuses()
	{
		int bonusLayerIndex = data.GetAirBonusesLayerIndex();
		
		int index = 0;
		
		foreach (string layerName in data.layers)
		{
			// Don't hide the air bonuses...
			if (index == bonusLayerIndex)
			{
				index++;
				continue;
			}
			
			// IndexOf equal to zero means the layer name starts with Bonus, so only bonus layers
			// that are currently visible get hidden.
			if (IsLayerVisible(index) && layerName.IndexOf("Bonus") == 0)
			{
				HideLayer(index);
			}
			
			index++;
		}

		
		ShowLayer(bonusLayerIndex);
		
		hasAirBonuses = true;
	}
	
	
	
	public void HideBonuses()
	{
		int index = 0;

		foreach(string layerName in data.layers)
		{
			if (IsLayerVisible(index) && layerName.IndexOf("Bonus") == 0)
				HideLayer(index);
			
			index++;
		}		
	}
	
	
	
	void Awake()
	{
		base.Awake();
		
		// Passing true includes inactive children, so bonuses in hidden layers are collected as
		// well.
		bonuses = gameObject.GetComponentsInChildren<StrawberryBonus>(true);
		
		traps = gameObject.GetComponentsInChildren<StrawberryTrap>(true);
				
		trapsCtrls = gameObject.GetComponentsInChildren<StrawberryTrapsController>(true);
	}
}


public class StrawberryBlocksSet: NeverendingBlocksSet<StrawberryWorld,StrawberryEnv,StrawberryBlockData>
{
	protected StrawberryBlock tutorialBlock;
	
	
	
	public StrawberryBlock GetTutorialBlock() { return tutorialBlock; }
	
	
	
	public override void Setup(StrawberryWorld worldId)
	{
		base.Setup(worldId);
		
		tutorialBlock = null;
		
		foreach (GameObject block in blocks)
		{
			StrawberryBlock blockScript = block.GetComponent<StrawberryBlock>();
			
			// Only the first tutorial block found is kept; if none matches, tutorialBlock stays
			// null.
			if (blockScript.data.IsTutorialBlock())
			{
				tutorialBlock = blockScript;
				break;
			}
		}
	}
}
