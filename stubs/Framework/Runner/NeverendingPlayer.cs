// Replacement for the outside framework: the runner's player, its place on the track and the block it is on.
using UnityEngine;

public class NeverendingPlayer<TWorld, TEnv, TBlockData, TBranchData, TObjects> : MonoBehaviour
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
{
	/// <summary>
	/// Sent the player's GameObject whenever the active block changes.
	/// </summary>
	public TargetEvent onBlockChanged = new TargetEvent();
	
	protected TrackData trackData;
	
	protected NeverendingBlock<TWorld, TEnv, TBlockData> activeBlock;
	
	
	
	public float GetTrackPosition()
	{
		return (null == trackData) ? 0.0f : trackData.TrackPosition;
	}
	
	
	
	public NeverendingBlock<TWorld, TEnv, TBlockData> GetActiveBlock()
	{
		return activeBlock;
	}
	
	
	
	/// <summary>
	/// Read by the track when it chooses a block; see NeverendingBlockConf's difficulty range.
	/// </summary>
	public virtual int GetDifficulty()
	{
		return 0;
	}
	
	
	
	protected void Awake()
	{
		trackData = gameObject.GetComponent<TrackData>();
		
		if (null == trackData)
		{
			trackData = gameObject.AddComponent<TrackData>();
		}
	}
	
	
	
	/// <summary>
	/// Brings trackData up to date and, when the token under the player belongs to another block,
	/// makes that block the active one and raises onBlockChanged.
	/// </summary>
	protected void LateUpdate()
	{
		trackData.ForceUpdate();
		
		if (!trackData.IsOnToken)
		{
			return;
		}
		
		NeverendingBlock<TWorld, TEnv, TBlockData> block = trackData.Token.owner as NeverendingBlock<TWorld, TEnv, TBlockData>;
		
		if (block != null && block != activeBlock)
		{
			activeBlock = block;
			
			onBlockChanged.Send(gameObject);
		}
	}
}
