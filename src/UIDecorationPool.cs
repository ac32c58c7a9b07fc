// The game's decoration pool: a tray of one decoration beside a cake in the cook lab; a touch on it takes a new piece, which stays on the cake when dropped inside it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One copy per tray is made by UICake.StartCookLab and destroyed by EndCookLab, together with
/// its pieces, which are its children. The tray's own Collider2D is the area a touch takes a piece
/// from; its UIButton's state (disabled during the cook-lab tutorial) gates it.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIDecorationPool")]
[RequireComponent(typeof(UIButton))]
public class UIDecorationPool : MonoBehaviour
{
	/// <summary>
	/// Sent with the OnSpawn message to a piece once it is taken, active and placed.
	/// </summary>
	public class SpawnData
	{
		public UIDecorationPool pool;
		public UICake cake;
		public Vector3 position;
		public int sortingOrder;
	}

	// The piece this tray hands out.
	public UIDecoration decoration;

	// The tint of the pieces, set by the cake.
	[NonSerialized]
	public Color color = Color.white;

	protected UICake cake;
	protected Pool<UIDecoration> pool;
	protected bool poolCreated;
	protected bool confirmed;
	protected List<UIDecoration> taken = new List<UIDecoration>();
	protected List<UIDecoration> placed = new List<UIDecoration>();

	public void SetCake(UICake owner)
	{
		cake = owner;
	}

	/// <summary>
	/// True when a piece can be taken from the tray at this world point.
	/// </summary>
	public bool CanTakeAt(Vector2 worldPosition)
	{
		if (confirmed || null == cake || null == decoration)
			return false;

		UIButton button = gameObject.GetComponent<UIButton>();
		if (button != null && UIButton.StateType.DISABLED == button.State)
			return false;

		Collider2D area = gameObject.GetComponent<Collider2D>();
		return area != null && area.OverlapPoint(worldPosition);
	}

	/// <summary>
	/// A new piece under the finger, drawn above every piece already on the cake.
	/// </summary>
	public UIDecoration Take(Vector3 worldPosition)
	{
		if (!poolCreated)
		{
			pool = new Pool<UIDecoration>(decoration, 0);
			poolCreated = true;
		}

		UIDecoration dec = pool.Request();
		dec.SetDecorationPool(this);
		dec.transform.parent = transform;
		dec.transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);

		SpriteRenderer sr = dec.gameObject.GetComponent<SpriteRenderer>();
		if (sr != null)
		{
			sr.color = color;
			sr.sortingOrder = dec.baseSortingOrder + cake.sortingOrderCounter;
		}
		taken.Add(dec);

		SpawnData data = new SpawnData();
		data.pool = this;
		data.cake = cake;
		data.position = dec.transform.position;
		data.sortingOrder = (sr != null) ? sr.sortingOrder : dec.baseSortingOrder;
		dec.gameObject.SendMessage("OnSpawn", data, SendMessageOptions.DontRequireReceiver);

		cake.SendMessage("OnDecorationTaken");
		return dec;
	}

	/// <summary>
	/// A piece dropped over the cake stays there (and counts for the sorting of the next ones);
	/// anywhere else it goes back to the pool.
	/// </summary>
	public void Release(UIDecoration dec)
	{
		taken.Remove(dec);
		if (cake.IsInValidArea(dec.transform.position))
		{
			placed.Add(dec);
			cake.sortingOrderCounter++;
			cake.SendMessage("OnDecorationReleasedInside", dec);
		}
		else
		{
			pool.Free(dec);
			cake.SendMessage("OnDecorationReleasedOutside", dec);
		}
	}

	/// <summary>
	/// Called by the cake after it freed the last piece placed, which was the top one.
	/// </summary>
	public void OnDecorationUndo()
	{
		for (int i = placed.Count - 1; i >= 0; --i)
		{
			if (!placed[i].IsUsed)
				placed.RemoveAt(i);
		}
		if (cake.sortingOrderCounter > 0)
			cake.sortingOrderCounter--;
	}

	/// <summary>
	/// Takes every piece off the cake, and the one a finger holds.
	/// </summary>
	public void Reset()
	{
		confirmed = false;
		foreach (UIDecoration dec in placed)
		{
			pool.Free(dec);
		}
		placed.Clear();

		UIDecoration[] held = taken.ToArray();
		taken.Clear();
		foreach (UIDecoration dec in held)
		{
			pool.Free(dec);
			// The cake would otherwise keep counting a piece as held.
			cake.SendMessage("OnDecorationReleasedOutside", dec);
		}
	}

	/// <summary>
	/// The cake is done: no more pieces are taken, and the pieces on it hear of it (a candle
	/// lights).
	/// </summary>
	public void OnConfirmCookLab()
	{
		confirmed = true;
		foreach (UIDecoration dec in placed)
		{
			dec.gameObject.SendMessage("OnConfirmCookLab", SendMessageOptions.DontRequireReceiver);
		}
	}
}
