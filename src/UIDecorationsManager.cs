// The game's decorations manager: the cook lab's input on the cake being edited, taps on its parts (UICake.UpdateLab) and drags of decorations from its trays.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UICake.StartCookLab sets the cake and EndCookLab clears it. Input is read while the cook lab is
/// the active page and no popup is in front; a touch that takes a decoration is not also a tap on
/// the cake. Fingers 0 to 3 can each hold one piece.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIDecorationsManager")]
public class UIDecorationsManager : Manager<UIDecorationsManager>
{
	protected UICake currentCake;
	protected UIDecoration[] decorationUnderFinger = new UIDecoration[4];
	protected List<Touch> touches = new List<Touch>();

	public static UIDecorationsManager Instance
	{
		get { return Manager<UIDecorationsManager>.Get(); }
	}

	public void SetCurrentCake(UICake cake)
	{
		currentCake = cake;
		for (int i = 0; i < decorationUnderFinger.Length; ++i)
		{
			decorationUnderFinger[i] = null;
		}
	}

	protected void ReadTouches()
	{
		touches.Clear();
		for (int i = 0; i < Input.touchCount; ++i)
		{
			touches.Add(Input.GetTouch(i));
		}
	}

	protected UIDecorationPool GetPoolAt(Vector2 worldPos)
	{
		UIDecorationPool[] pools = currentCake.GetComponentsInChildren<UIDecorationPool>();
		foreach (UIDecorationPool pool in pools)
		{
			if (pool.CanTakeAt(worldPos))
				return pool;
		}
		return null;
	}

	/// <summary>
	/// Returns true when a touch took a piece this frame.
	/// </summary>
	protected bool UpdateDecorations(bool canTake)
	{
		Camera uiCamera = UIManager.Instance.UICamera;
		bool took = false;

		ReadTouches();
		foreach (Touch t in touches)
		{
			if (t.fingerId < 0 || t.fingerId >= decorationUnderFinger.Length)
				continue;

			// A piece freed meanwhile (cake reset) is let go.
			UIDecoration dec = decorationUnderFinger[t.fingerId];
			if (dec != null && !dec.gameObject.activeInHierarchy)
			{
				decorationUnderFinger[t.fingerId] = null;
				dec = null;
			}

			Vector3 worldPos = uiCamera.ScreenToWorldPoint(new Vector3(t.position.x, t.position.y, 0f));

			switch (t.phase)
			{
			case TouchPhase.Began:
				if (canTake && null == dec)
				{
					UIDecorationPool pool = GetPoolAt(worldPos);
					if (pool != null)
					{
						decorationUnderFinger[t.fingerId] = pool.Take(worldPos);
						took = true;
					}
				}
				break;

			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (dec != null)
					dec.MoveTo(worldPos);
				break;

			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (dec != null)
				{
					decorationUnderFinger[t.fingerId] = null;
					dec.MoveTo(worldPos);
					dec.GetDecorationPool().Release(dec);
				}
				break;
			}
		}
		return took;
	}

	void Update()
	{
		if (null == currentCake)
			return;

		UIManager managerUI = UIManager.Instance;
		if (null == managerUI.ActivePage)
			return;
		UICookLabPage cookLabPage = managerUI.ActivePage.GetComponent<UICookLabPage>();
		if (null == cookLabPage)
			return;

		bool inputOpen = null == managerUI.FrontPopup && cookLabPage.labInputEnabled;
		bool took = UpdateDecorations(inputOpen);
		if (inputOpen && !took)
			currentCake.UpdateLab();
	}
}
