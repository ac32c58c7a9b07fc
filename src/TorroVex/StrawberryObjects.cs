/*
 * Lists the pooled object kinds. Each member is its own bit, so values can be combined with
 * bitwise or.
 */
using System;
using UnityEngine;
using SBS.Neverending;

namespace TorroVex
{
	[Flags]
	public enum StrawberryObjects
	{
		/// <summary>
		/// None has no bits set, so it matches no kind.
		/// </summary>
		None 					= 0,
		
		BonusFruit				= 1 << 0,
		
		TrapBarrier 			= 1 << 1,
		
		TrapMagneticField		= 1 << 2,
		
		TrapVacuumCleaner		= 1 << 3,
		
		Floor					= 1 << 4,
		
		Obstacle				= 1 << 5,
		
		MagnetAura				= 1 << 6,
		
		SpringFlower 			= 1 << 7,
		
		RainbowBridge 			= 1 << 8,
		
		WateringCanTrail 		= 1 << 9,
		
		WateringCanPopObject	= 1 << 10,
		
		Butterflies				= 1 << 11,
		
		BigButterfly			= 1 << 12,
		
		BonusCoin				= 1 << 13,
		
		BonusDoubleFruits		= 1 << 14,
		
		BonusButterfly			= 1 << 15,
		
		BonusWateringCan		= 1 << 16,
		
		FxDoubleBonus			= 1 << 17,
		
		FxBonusTaken			= 1 << 18
	}
}
