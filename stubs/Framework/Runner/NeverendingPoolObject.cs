// Replacement for the outside framework: the objects that the runner pools (StrawberryPoolObject derives from NeverendingPoolObject<StrawberryObjects>) and their pool.
using System.Collections.Generic;
using UnityEngine;

public class NeverendingPoolObject<TObjects> : MonoBehaviour
{
	/// <summary>
	/// The kind of object; the world data keeps one pool per kind.
	/// </summary>
	public TObjects objectType;
	
	/// <summary>
	/// The placeholder that placed this instance, null when it came from the track's Instantiate.
	/// </summary>
	[System.NonSerialized]
	public Component placeholder;
	
	internal bool isUsed;
	
	internal NeverendingObjectsPool<TObjects> pool;
	
	internal NeverendingPoolObject<TObjects> origin;
	
	
	
	public bool IsUsed
	{
		get
		{
			return isUsed;
		}
	}
	
	
	
	public NeverendingObjectsPool<TObjects> PoolCollection
	{
		get
		{
			return pool;
		}
	}
}



/// <summary>
/// Clones of one prefab: Instantiate takes a free one or clones the prefab, Free hides it and keeps it
/// for later. When the prefab is replaced, clones of the old one are destroyed instead of kept.
/// </summary>
public class NeverendingObjectsPool<TObjects>
{
	protected NeverendingPoolObject<TObjects> prefab;
	
	protected List<NeverendingPoolObject<TObjects>> freeObjects = new List<NeverendingPoolObject<TObjects>>();
	
	
	
	public NeverendingObjectsPool(NeverendingPoolObject<TObjects> prefab)
	{
		this.prefab = prefab;
	}
	
	
	
	public TObjects ObjectType
	{
		get
		{
			return prefab.objectType;
		}
	}
	
	
	
	public void SetPrefab(NeverendingPoolObject<TObjects> newPrefab)
	{
		if (newPrefab == prefab)
		{
			return;
		}
		
		prefab = newPrefab;
		
		foreach (NeverendingPoolObject<TObjects> obj in freeObjects)
		{
			if (obj != null)
			{
				Object.Destroy(obj.gameObject);
			}
		}
		
		freeObjects.Clear();
	}
	
	
	
	public NeverendingPoolObject<TObjects> Instantiate()
	{
		NeverendingPoolObject<TObjects> obj = null;
		
		// Instances destroyed with their scene are skipped.
		while (null == obj && freeObjects.Count > 0)
		{
			obj = freeObjects[freeObjects.Count - 1];
			
			freeObjects.RemoveAt(freeObjects.Count - 1);
		}
		
		if (null == obj)
		{
			obj = (NeverendingPoolObject<TObjects>)Object.Instantiate(prefab);
			
			obj.pool = this;
			
			obj.origin = prefab;
		}
		
		obj.isUsed = true;
		
		obj.placeholder = null;
		
		obj.gameObject.SetActive(true);
		
		return obj;
	}
	
	
	
	public void Free(NeverendingPoolObject<TObjects> obj)
	{
		if (!obj.isUsed)
		{
			return;
		}
		
		obj.isUsed = false;
		
		obj.placeholder = null;
		
		obj.transform.parent = null;
		
		obj.gameObject.SetActive(false);
		
		if (obj.origin != prefab)
		{
			Object.Destroy(obj.gameObject);
		}
		else
		{
			freeObjects.Add(obj);
		}
	}
}
