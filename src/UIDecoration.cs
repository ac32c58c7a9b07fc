// The game's decoration: one piece a player drags from a decoration pool onto a cake in the cook lab.
using System;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIDecoration")]
public class UIDecoration : MonoBehaviour, IPoolObject<UIDecoration>
{
	// The sorting order the piece was made with; a spawn draws it this much above the cake's count
	// of placed pieces.
	[NonSerialized]
	public int baseSortingOrder;

	protected Pool<UIDecoration> pool;
	protected bool isUsed;
	protected UIDecorationPool decorationPool;

	public Pool<UIDecoration> Pool
	{
		get { return pool; }
		set { pool = value; }
	}

	public bool IsUsed
	{
		get { return isUsed; }
		set { isUsed = value; }
	}

	public UIDecorationPool GetDecorationPool()
	{
		return decorationPool;
	}

	public void SetDecorationPool(UIDecorationPool owner)
	{
		decorationPool = owner;
	}

	/// <summary>
	/// Follows the finger in the plane the piece is in.
	/// </summary>
	public void MoveTo(Vector3 worldPosition)
	{
		transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
	}

	public void OnInstantiation()
	{
		SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
		if (sr != null)
			baseSortingOrder = sr.sortingOrder;
	}

	public void OnRequested()
	{
	}

	public void OnFreed()
	{
	}
}
