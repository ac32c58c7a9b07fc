// Replacement for the outside framework: a spot on a block where a pooled object is placed while the spot is shown.
using UnityEngine;

/// <summary>
/// What a block calls on its placeholders, whatever their type arguments.
/// </summary>
public abstract class NeverendingPlaceholderBase : MonoBehaviour
{
	public abstract void Place();
	
	public abstract void Remove();
}



public class NeverendingPlaceholder<TWorld, TEnv, TBlockData, TBranchData, TObjects> : NeverendingPlaceholderBase
	where TBlockData : NeverendingBlockData<TWorld, TEnv>
	where TBranchData : NeverendingBranchData<TWorld, TEnv, TBlockData, TObjects>, new()
{
	public TObjects objectType;
	
	/// <summary>
	/// Where the instance goes, in the placeholder's space.
	/// </summary>
	public Vector3 localPosition;
	
	[System.NonSerialized]
	protected NeverendingPoolObject<TObjects> instance;
	
	
	
	/// <summary>
	/// Takes an instance from the track's pools, puts it under this transform at localPosition and
	/// sends it "PoolObject_AfterPlacing". Nothing happens when one is already placed.
	/// </summary>
	public override void Place()
	{
		if (instance != null)
		{
			return;
		}
		
		instance = Manager<NeverendingTrack<TWorld, TEnv, TBlockData, TBranchData, TObjects>>.Get().Instantiate(objectType);
		
		if (null == instance)
		{
			return;
		}
		
		instance.placeholder = this;
		instance.transform.parent = transform;
		instance.transform.localPosition = localPosition;
		instance.transform.localRotation = Quaternion.identity;
		instance.gameObject.SendMessage("PoolObject_AfterPlacing", SendMessageOptions.DontRequireReceiver);
	}
	
	
	
	/// <summary>
	/// Sends the instance "PoolObject_BeforeRemoving" and gives it back to its pool.
	/// </summary>
	public override void Remove()
	{
		if (null == instance)
		{
			return;
		}
		
		NeverendingPoolObject<TObjects> obj = instance;
		
		instance = null;
		
		// An instance freed by someone else may already belong to another user.
		if (obj.placeholder != this)
		{
			return;
		}
		
		obj.gameObject.SendMessage("PoolObject_BeforeRemoving", SendMessageOptions.DontRequireReceiver);
		
		obj.PoolCollection.Free(obj);
	}
}
