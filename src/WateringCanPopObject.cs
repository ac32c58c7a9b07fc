/*
 * A pooled pop object that bounces up from zero scale when spawned and frees itself to its pool
 * collection after 0.8 seconds. OnSpawn takes position, yaw, final scale and ease time from the
 * trail's spawn data. The owner must call UpdatePopping each frame with the current time for the
 * scaling and the release to happen.
 */
using UnityEngine;
using SBS.Pool;



[AddComponentMenu("TorroVex/Misc/WateringCanPopObject")]
public class WateringCanPopObject: IntrusiveListNode<WateringCanPopObject>, IPoolObject<WateringCanPopObject>, IPoolCollectionObject<WateringCanPopObject>
{
	protected const float lifeTime = 0.8f;
	
	protected Pool<WateringCanPopObject> pool;
	
	protected bool isUsed;
	
	protected uint instanceID;
	
	protected PoolCollection<WateringCanPopObject> poolCollection;
	
	protected uint originalID;
	
	protected float spawnTime;
	
	protected float endScale;
	
	protected float easeDuration;
	
	
	public Pool<WateringCanPopObject> Pool
	{
		get
		{
			return pool;
		}
		
		set
		{
			pool = value;
		}
	}
	
	
	public bool IsUsed
	{
		get
		{
			return isUsed;
		}
		
		set
		{
			isUsed = value;
		}
	}
	
	
	public uint InstanceID
	{
		get
		{
			return instanceID;
		}
		
		set
		{
			instanceID = value;
		}
	}
	
	
	public void OnInstantiation(){}
	
	

	
	public void OnRequested(){}
	
	
	
	public void OnFreed(){}
	
	
	
	public uint OriginalID
	{
		get
		{
			return originalID;
		}
		
		set
		{
			originalID = value;
		}
	}
	
	
	
	public PoolCollection<WateringCanPopObject> PoolCollection
	{
		get
		{
			return poolCollection;
		}
		
		set
		{
			poolCollection = value;
		}
	}
	
	
	
	protected void OnDestroy()
	{
		// Removes the object from both its collection and its pool when Unity destroys it.
		poolCollection.OnDestroyed(this);
		
		pool.OnDestroyed(this);
	}
	
	
	
	private void OnSpawn(StrawberryWateringCanTrail.SpawnData data)
	{
		spawnTime = TimeManager.Instance.MasterSource.TotalTime;
		
		endScale = data.scale;
		
		easeDuration = data.easeDuration;
		
		
		transform.position = data.position;
		
		transform.rotation = Quaternion.AngleAxis(data.rotation, Vector3.up);
		
		transform.localScale = Vector3.zero;
	}
	
	
	
	public void UpdatePopping(float now)
	{
		float timeSincePopping = now - spawnTime;
		
		// Time is capped at easeDuration, so the scale stays at endScale once the bounce ends; for
		// example, with easeDuration 0.3 it holds endScale from 0.3 seconds until release just
		// after 0.8.
		transform.localScale = SBS.Math.SBSEasing.EaseOutBounce(Mathf.Min(easeDuration, timeSincePopping), 0f, endScale, easeDuration) * Vector3.one;
		
		if (timeSincePopping > lifeTime)
		{
			poolCollection.Free(this);
		}
	}
}
