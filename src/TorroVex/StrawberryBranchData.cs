/*
 * Branch data that also holds the current environment data, which Unity does not serialize.
 */
using UnityEngine;
using SBS.Neverending;

namespace TorroVex
{
	public class StrawberryBranchData : NeverendingBranchData<StrawberryWorld,StrawberryEnv,StrawberryBlockData,StrawberryObjects>
	{
		[System.NonSerialized]
		public StrawberryEnvData currentEnvData;
	}
}
