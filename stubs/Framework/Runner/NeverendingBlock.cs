// Replacement for the outside framework: a block of track, its anchors, layers, configuration and token.
using System;
using UnityEngine;

/// <summary>
/// The block begins at its own transform; anchors[i] is where a next block may begin, and the track
/// between the begin and anchors[0] is straight. A layer is shown by activating the GameObjects of its
/// NeverendingBlockObjects, and the placeholders that end up active place their instances.
/// </summary>
public class NeverendingBlock<TWorld, TEnv, TBlockData> : MonoBehaviour
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
{
	public TBlockData data;
	
	public Transform[] anchors = new Transform[0];
	
	public float tokenWidth = 4.0f;
	
	[NonSerialized]
	public NeverendingBlock<TWorld, TEnv, TBlockData> prevBlockInBranch;
	
	/// <summary>
	/// One slot per anchor; null where no block follows yet.
	/// </summary>
	[NonSerialized]
	public NeverendingBlock<TWorld, TEnv, TBlockData>[] nextBlocksInBranch = new NeverendingBlock<TWorld, TEnv, TBlockData>[1];
	
	/// <summary>
	/// The anchor of the previous block this one begins at.
	/// </summary>
	[NonSerialized]
	public int lastAnchorIndex;
	
	protected int activeConfiguration = -1;
	
	protected int prevBlockFlags;
	
	protected TEnv activeEnvironment;
	
	protected float beginTrackPosition;
	
	protected bool[] visibleLayers = new bool[0];
	
	protected NeverendingBlockObject[] blockObjects = new NeverendingBlockObject[0];
	
	protected NeverendingPlaceholderBase[] placeholders = new NeverendingPlaceholderBase[0];
	
	internal TrackToken token;
	
	internal GameObject prefab;
	
	
	
	public void GetAnchor(int index, out Vector3 position, out Quaternion rotation)
	{
		position = anchors[index].position;
		rotation = anchors[index].rotation;
	}
	
	
	
	public float GetBeginTrackPosition()
	{
		return beginTrackPosition;
	}
	
	
	
	public float GetEndTrackPosition(int anchorIndex)
	{
		return beginTrackPosition + Vector3.Distance(transform.position, anchors[anchorIndex].position);
	}
	
	
	
	public float GetMaxEndTrackPosition()
	{
		float max = beginTrackPosition;
		
		for (int i = 0; i < anchors.Length; ++i)
		{
			max = Mathf.Max(max, GetEndTrackPosition(i));
		}
		
		return max;
	}
	
	
	
	public NeverendingBlockConf GetActiveCofiguration()
	{
		return data.configurations[activeConfiguration];
	}
	
	
	
	public TEnv GetActiveEnvironment()
	{
		return activeEnvironment;
	}
	
	
	
	public bool IsLayerVisible(int layerIndex)
	{
		return layerIndex >= 0 && layerIndex < visibleLayers.Length && visibleLayers[layerIndex];
	}
	
	
	
	public void HideLayer(int layerIndex)
	{
		SetLayerVisible(layerIndex, false);
		
		UpdatePlaceholders();
	}
	
	
	
	public void ShowLayer(int layerIndex)
	{
		ShowLayer(layerIndex, prevBlockFlags);
	}
	
	
	
	public virtual void ShowLayer(int layerIndex, int prevBlockFlags)
	{
		SetLayerVisible(layerIndex, true);
		
		UpdatePlaceholders();
	}
	
	
	
	/// <summary>
	/// Shows the configuration's layers and hides the others. Called by the track once the block is
	/// placed and its token registered.
	/// </summary>
	public virtual void SetupForConfiguration(int confIndex, int prevBlockFlags)
	{
		activeConfiguration = confIndex;
		
		this.prevBlockFlags = prevBlockFlags;
		
		int[] confLayers = data.configurations[confIndex].layers;
		
		for (int i = 0; i < visibleLayers.Length; ++i)
		{
			SetLayerVisible(i, Array.IndexOf(confLayers, i) > -1);
		}
		
		UpdatePlaceholders();
	}
	
	
	
	/// <summary>
	/// Called by the track when the block leaves the track, before it goes back to the pool: every
	/// layer is hidden and the placed instances are freed.
	/// </summary>
	protected virtual void ResetBlock()
	{
		for (int i = 0; i < visibleLayers.Length; ++i)
		{
			SetLayerVisible(i, false);
		}
		
		UpdatePlaceholders();
	}
	
	
	
	protected void Awake()
	{
		blockObjects = gameObject.GetComponentsInChildren<NeverendingBlockObject>(true);
		
		placeholders = gameObject.GetComponentsInChildren<NeverendingPlaceholderBase>(true);
		
		visibleLayers = new bool[data.layers.Length];
		
		for (int i = 0; i < visibleLayers.Length; ++i)
		{
			visibleLayers[i] = true;
		}
		
		nextBlocksInBranch = new NeverendingBlock<TWorld, TEnv, TBlockData>[Mathf.Max(1, anchors.Length)];
	}
	
	
	
	protected void SetLayerVisible(int layerIndex, bool visible)
	{
		if (layerIndex < 0 || layerIndex >= visibleLayers.Length)
		{
			return;
		}
		
		visibleLayers[layerIndex] = visible;
		
		foreach (NeverendingBlockObject blockObject in blockObjects)
		{
			if (blockObject.blockLayer == layerIndex)
			{
				blockObject.gameObject.SetActive(visible);
			}
		}
	}
	
	
	
	/// <summary>
	/// Active placeholders get an instance, inactive ones give theirs back.
	/// </summary>
	protected void UpdatePlaceholders()
	{
		foreach (NeverendingPlaceholderBase placeholder in placeholders)
		{
			if (placeholder.gameObject.activeInHierarchy)
			{
				placeholder.Place();
			}
			else
			{
				placeholder.Remove();
			}
		}
	}
	
	
	
	/// <summary>
	/// Puts the block at position and rotation, beginning at trackPos on branch, and registers its
	/// token.
	/// </summary>
	internal void Attach(Vector3 position, Quaternion rotation, float trackPos, TEnv environment, TrackBranch branch)
	{
		transform.position = position;
		transform.rotation = rotation;
		
		beginTrackPosition = trackPos;
		activeEnvironment = environment;
		
		token = new TrackToken(this, transform.position, anchors[0].position, tokenWidth, trackPos);
		branch.AddToken(token);
		TokensManager.Instance.AddToken(token);
	}
	
	
	
	/// <summary>
	/// Takes the block off the track: ResetBlock, token unregistered, links cleared.
	/// </summary>
	internal void Detach()
	{
		ResetBlock();
		
		if (token != null)
		{
			token.TrackBranch.RemoveToken(token);
			TokensManager.Instance.RemoveToken(token);
			token = null;
		}
		
		if (prevBlockInBranch != null && prevBlockInBranch.nextBlocksInBranch[lastAnchorIndex] == this)
		{
			prevBlockInBranch.nextBlocksInBranch[lastAnchorIndex] = null;
		}
		
		prevBlockInBranch = null;
		
		for (int i = 0; i < nextBlocksInBranch.Length; ++i)
		{
			if (nextBlocksInBranch[i] != null)
			{
				nextBlocksInBranch[i].prevBlockInBranch = null;
				nextBlocksInBranch[i] = null;
			}
		}
	}
}
