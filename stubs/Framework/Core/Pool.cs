// Replacement for the outside framework: object pools (global, reached from DALTETEC.Pool and SBS.Pool). Pool and PoolCollection are structs whose state is shared by reference, so copies kept by the objects act on the same pool.
using System.Collections.Generic;
using UnityEngine;

public interface IPoolObject<T> where T : Component, IPoolObject<T>
{
	Pool<T> Pool { get; set; }
	bool IsUsed { get; set; }
	void OnInstantiation();
	void OnRequested();
	void OnFreed();
}

public interface IPoolCollectionObject<T> where T : Component, IPoolObject<T>, IPoolCollectionObject<T>
{
	PoolCollection<T> PoolCollection { get; set; }
}

// Instances of one prefab; they wait inactive until requested, grow on demand and go inactive again when freed.
public struct Pool<T> where T : Component, IPoolObject<T>
{
	private class PoolData
	{
		public T prefab;
		public List<T> instances = new List<T>();
		public List<T> free = new List<T>();
	}

	private PoolData data;

	public Pool(T prefab, int count)
	{
		data = new PoolData();
		data.prefab = prefab;
		for (int i = 0; i < count; i++)
			data.free.Add(Create());
	}

	public T Request()
	{
		T obj = Take();
		Hand(obj);
		return obj;
	}

	public void Free(T obj)
	{
		if (null == obj || !obj.IsUsed)
			return;
		obj.IsUsed = false;
		obj.OnFreed();
		obj.gameObject.SetActive(false);
		if (null != data && !data.free.Contains(obj))
			data.free.Add(obj);
	}

	public void OnDestroyed(T obj)
	{
		if (null == data)
			return;
		data.instances.Remove(obj);
		data.free.Remove(obj);
	}

	public void Destroy()
	{
		if (null == data)
			return;
		foreach (T obj in data.instances.ToArray())
		{
			if (obj != null)
				Object.Destroy(obj.gameObject);
		}
		data.instances.Clear();
		data.free.Clear();
	}

	// A free instance (or a new one), still inactive and not yet marked used.
	internal T Take()
	{
		while (data.free.Count > 0)
		{
			T obj = data.free[data.free.Count - 1];
			data.free.RemoveAt(data.free.Count - 1);
			if (obj != null)
				return obj;
		}
		return Create();
	}

	internal void Hand(T obj)
	{
		obj.IsUsed = true;
		obj.gameObject.SetActive(true);
		obj.OnRequested();
	}

	private T Create()
	{
		T obj = Object.Instantiate(data.prefab) as T;
		obj.gameObject.SetActive(false);
		obj.Pool = this;
		obj.IsUsed = false;
		data.instances.Add(obj);
		obj.OnInstantiation();
		return obj;
	}
}

// One pool per registered prefab, addressed by the id RegisterPrefab returns; enumerates the instances in use.
public struct PoolCollection<T> where T : Component, IPoolObject<T>, IPoolCollectionObject<T>
{
	private class CollectionData
	{
		public List<Pool<T>> pools = new List<Pool<T>>();
		public List<T> used = new List<T>();
	}

	private CollectionData data;

	public void Initialize()
	{
		data = new CollectionData();
	}

	public uint RegisterPrefab(T prefab, int count)
	{
		data.pools.Add(new Pool<T>(prefab, count));
		return (uint)(data.pools.Count - 1);
	}

	public T Instantiate(uint prefabId)
	{
		Pool<T> pool = data.pools[(int)prefabId];
		T obj = pool.Take();
		obj.PoolCollection = this;
		data.used.Add(obj);
		pool.Hand(obj);
		return obj;
	}

	public void Free(T obj)
	{
		if (null == obj || !obj.IsUsed)
			return;
		if (null != data)
			data.used.Remove(obj);
		obj.Pool.Free(obj);
	}

	public void OnDestroyed(T obj)
	{
		if (null != data)
			data.used.Remove(obj);
	}

	public void Destroy()
	{
		if (null == data)
			return;
		foreach (Pool<T> pool in data.pools)
			pool.Destroy();
		data.pools.Clear();
		data.used.Clear();
	}

	// Instances in use; one may be freed while iterating.
	public IEnumerator<T> GetEnumerator()
	{
		if (null == data)
			yield break;
		T[] snapshot = data.used.ToArray();
		foreach (T obj in snapshot)
		{
			if (obj != null && obj.IsUsed)
				yield return obj;
		}
	}
}
