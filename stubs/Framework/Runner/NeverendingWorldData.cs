// Replacement for the outside framework: a world's data asset with the pools of the objects the track instantiates.
using System.Collections.Generic;
using UnityEngine;

public class NeverendingWorldData<TWorld, TEnv, TObjects> : ScriptableObject
{
	/// <summary>
	/// One prefab per object kind (its objectType).
	/// </summary>
	public NeverendingPoolObject<TObjects>[] poolObjects = new NeverendingPoolObject<TObjects>[0];
	
	protected List<NeverendingObjectsPool<TObjects>> pools = new List<NeverendingObjectsPool<TObjects>>();
	
	
	
	public virtual void Setup()
	{
		pools = new List<NeverendingObjectsPool<TObjects>>();
		
		foreach (NeverendingPoolObject<TObjects> prefab in poolObjects)
		{
			SetOrAddPoolObject(prefab);
		}
	}
	
	
	
	/// <summary>
	/// The prefab becomes the one its kind is instantiated from; clones of a replaced prefab are
	/// destroyed when freed.
	/// </summary>
	public void SetOrAddPoolObject(NeverendingPoolObject<TObjects> prefab)
	{
		NeverendingObjectsPool<TObjects> pool = GetPool(prefab.objectType);
		
		if (pool != null)
		{
			pool.SetPrefab(prefab);
		}
		else
		{
			pools.Add(new NeverendingObjectsPool<TObjects>(prefab));
		}
	}
	
	
	
	/// <summary>
	/// null when no prefab of that kind was given.
	/// </summary>
	public NeverendingObjectsPool<TObjects> GetPool(TObjects objectType)
	{
		foreach (NeverendingObjectsPool<TObjects> pool in pools)
		{
			if (EqualityComparer<TObjects>.Default.Equals(pool.ObjectType, objectType))
			{
				return pool;
			}
		}
		
		return null;
	}
}
