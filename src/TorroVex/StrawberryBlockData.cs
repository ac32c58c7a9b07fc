/*
 * Adds to block data the index of the air bonus layer and, for tutorial blocks, the order in which
 * tutorial configurations are played. Initialize picks between the two by whether the block name
 * contains Tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SBS.Core;
using SBS.Neverending;

namespace TorroVex
{
	public class StrawberryBlockData : NeverendingBlockData<StrawberryWorld,StrawberryEnv>
	{
		protected int airBonusesLayerIndex;
		
		protected int[] tutorialLayerIndices;
		
		
		
		public bool IsTutorialBlock() { return tutorialLayerIndices != null; }
		
		public int GetTutorialLayersCount() { return tutorialLayerIndices.Length; }
		
		/// <summary>
		/// Returns a configuration index, not a layer index; counter must be below
		/// GetTutorialLayersCount.
		/// </summary>
		public int GetTutorialLayerIndex(int counter) { return tutorialLayerIndices[counter]; }
		
		public int GetAirBonusesLayerIndex() { return airBonusesLayerIndex; }
		
		
		
		public override void Initialize(SBSTuple<int,int>[] flagsAndCounts)
		{
			base.Initialize(flagsAndCounts);
			
			tutorialLayerIndices = null;
			
			// Tutorial blocks have no air bonus layer, so its index is set to minus one.
			if (name.IndexOf("Tutorial") > -1)
			{
				airBonusesLayerIndex = -1;
				
				List<SBSTuple<int,int>> tutorialIndices = new List<SBSTuple<int,int>>();
				
				int confIndex = 0, layersCounter = 0;
				
				foreach (NeverendingBlockConf conf in configurations)
				{
					int tutorialStrIndex = conf.name.IndexOf("Tutorial");

					int index = -1;

					if (tutorialStrIndex >= 0)
					{
						// Skips the eight letters of Tutorial to reach the single digit that gives
						// this configuration's order; an optional underscore and second digit give
						// how many times it repeats. Example: a configuration named Tutorial3_2 at
						// index 5 adds the entry order 3, configuration 5 twice.
						tutorialStrIndex += 8;
						
		             	index = conf.name[tutorialStrIndex] - '0';
		               
		             	int count = 1;
		             	
		             	if (++tutorialStrIndex < conf.name.Length && conf.name[tutorialStrIndex] == '_')
		             	{
		             		++tutorialStrIndex;
		             		
		             		count = conf.name[tutorialStrIndex] - '0';
		             	}
						
						for (int i=0; i<count; ++i)
						{
			                tutorialIndices.Add(new SBSTuple<int,int>(index, confIndex));
						}
						
		                layersCounter += count;
					}
					
					++confIndex;
				}

				///// sort based on index the tutorial layers
				tutorialIndices.Sort(
					delegate(SBSTuple<int,int> t0, SBSTuple<int,int> t1)
					{
						return t0.First.CompareTo(t1.First);
					}
				);
				
				tutorialLayerIndices = new int[layersCounter];
				
				int c = 0;
				
				foreach (SBSTuple<int,int> indices in tutorialIndices)
				{
					tutorialLayerIndices[c++] = indices.Second;
				}
			}
			else
			{
				airBonusesLayerIndex = GetLayerIndex("AirBonuses");
			}
		}
	}
}
