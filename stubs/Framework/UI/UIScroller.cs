// Replacement for the outside framework: a scroller; its elements become its children and are moved by Offset (touch drag, inertia, snapping).
using System.Collections.Generic;
using UnityEngine;

public class UIScroller : MonoBehaviour
{
	public enum DragActions
	{
		None,		// the axis does not move
		DRAG,		// a drag moves the axis
		ClickEvent	// a drag moves the axis, and the owner picks elements by taps (onClickEvent)
	}

	// the visible window, in the scroller's local space
	public Rect scrollArea = new Rect(-1.0f, -1.0f, 2.0f, 2.0f);
	// the distance between two snap slots; 0 on an axis that does not snap. Offset = snap * mSnapSpace
	public Vector2 mSnapSpace = Vector2.zero;
	public int snapStartXInterval = 0;
	public int snapEndXInterval = 0;
	public int snapStartYInterval = 0;
	public int snapEndYInterval = 0;
	public DragActions xDragSets = DragActions.DRAG;
	public DragActions yDragSets = DragActions.DRAG;
	public float damping = 4.0f;			// share of the velocity lost per second
	public float easeDuration = 0.3f;		// seconds to ease into a snap slot
	public float dragThreshold = 10.0f;		// pixels a touch moves before it is a drag

	// sent with the scroller when a drag ends on another X slot
	public TargetEvent onSnapXChangedEvent = new TargetEvent();
	// sent with the screen position (Vector2) of a tap inside the scroll area
	public TargetEvent onClickEvent = new TargetEvent();

	protected List<Transform> elements = new List<Transform>();
	protected List<Vector3> basePositions = new List<Vector3>();
	protected Rect totalArea = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected Vector2 offset = Vector2.zero;
	protected Vector2 offsetVelocity = Vector2.zero;
	protected int snapXValue = 0;
	protected int snapYValue = 0;
	protected bool isDragging = false;
	protected bool isEasing = false;
	protected bool isSettling = false;
	protected Vector2 easeFrom;
	protected Vector2 easeTo;
	protected float easeTime;
	protected bool touching = false;
	protected int touchFingerId;
	protected Vector2 touchStart;
	protected Vector3 touchLastLocal;

	public Vector2 snapSpace
	{
		get { return mSnapSpace; }
	}

	// Setting a slot jumps to it
	public int snapX
	{
		get { return snapXValue; }
		set
		{
			snapXValue = value;
			JumpTo(new Vector2(value * mSnapSpace.x, offset.y), new Vector2(0.0f, offsetVelocity.y));
		}
	}

	public int snapY
	{
		get { return snapYValue; }
		set
		{
			snapYValue = value;
			JumpTo(new Vector2(offset.x, value * mSnapSpace.y), new Vector2(offsetVelocity.x, 0.0f));
		}
	}

	public Rect ScrollArea
	{
		get { return scrollArea; }
	}

	// The area the elements cover at offset zero, in local space
	public Rect TotalArea
	{
		get { return totalArea; }
		set { totalArea = value; }
	}

	public Vector2 Offset
	{
		get { return offset; }
		set { JumpTo(value, offsetVelocity); }
	}

	public Vector2 OffsetVelocity
	{
		get { return offsetVelocity; }
		set { offsetVelocity = value; }
	}

	// The range of Offset: the snap slots on a snapping axis; else the offsets that keep the
	// elements over the scroll area, or the one that centres them when they are smaller.
	public Rect OffsetRect
	{
		get
		{
			float xMin, xMax, yMin, yMax;
			AxisRange(mSnapSpace.x, snapStartXInterval, snapEndXInterval, scrollArea.xMin, scrollArea.xMax, totalArea.xMin, totalArea.xMax, out xMin, out xMax);
			AxisRange(mSnapSpace.y, snapStartYInterval, snapEndYInterval, scrollArea.yMin, scrollArea.yMax, totalArea.yMin, totalArea.yMax, out yMin, out yMax);
			return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		}
	}

	// The elements still under the scroller and active
	public int NumberOfElements
	{
		get
		{
			int count = 0;
			for (int i = 0; i < elements.Count; ++i)
			{
				if (elements[i] != null && elements[i].parent == transform && elements[i].gameObject.activeSelf)
					++count;
			}
			return count;
		}
	}

	public bool IsDragging
	{
		get { return isDragging; }
	}

	public bool IsEasing
	{
		get { return isEasing; }
	}

	public void BeginAddElements()
	{
		elements.Clear();
		basePositions.Clear();
	}

	// The element becomes a child; where it is now is its place at offset zero
	public void AddElement(Transform element)
	{
		element.parent = transform;
		elements.Add(element);
		basePositions.Add(element.localPosition);
	}

	public void EndAddElements()
	{
		bool any = false;
		float xMin = 0.0f, xMax = 0.0f, yMin = 0.0f, yMax = 0.0f;
		for (int i = 0; i < elements.Count; ++i)
		{
			if (null == elements[i])
				continue;

			Encapsulate(basePositions[i], ref any, ref xMin, ref xMax, ref yMin, ref yMax);

			Collider2D[] colliders2D = elements[i].GetComponentsInChildren<Collider2D>(true);
			for (int j = 0; j < colliders2D.Length; ++j)
				EncapsulateBounds(colliders2D[j].bounds, ref any, ref xMin, ref xMax, ref yMin, ref yMax);

			Collider[] colliders = elements[i].GetComponentsInChildren<Collider>(true);
			for (int j = 0; j < colliders.Length; ++j)
				EncapsulateBounds(colliders[j].bounds, ref any, ref xMin, ref xMax, ref yMin, ref yMax);
		}
		totalArea = Rect.MinMaxRect(xMin, yMin, xMax, yMax);

		PlaceElements();
	}

	public void easeToSnapX(int x)
	{
		snapXValue = x;
		EaseTo(new Vector2(x * mSnapSpace.x, offset.y));
	}

	public void UpdateScroller(float deltaTime, bool updateInput)
	{
		if (updateInput)
			UpdateInput(deltaTime);

		if (isEasing)
		{
			easeTime += deltaTime;
			float t = easeDuration > 0.0f ? Mathf.Clamp01(easeTime / easeDuration) : 1.0f;
			offset = Vector2.Lerp(easeFrom, easeTo, 1.0f - (1.0f - t) * (1.0f - t));
			offsetVelocity = Vector2.zero;
			if (t >= 1.0f)
				isEasing = false;
		}
		else if (isSettling && !isDragging)
		{
			// inertia, stopped at the ends of the range
			offset += offsetVelocity * deltaTime;
			offsetVelocity *= Mathf.Max(0.0f, 1.0f - damping * deltaTime);

			Rect range = OffsetRect;
			if (offset.x < range.xMin || offset.x > range.xMax)
			{
				offset.x = Mathf.Clamp(offset.x, range.xMin, range.xMax);
				offsetVelocity.x = 0.0f;
			}
			if (offset.y < range.yMin || offset.y > range.yMax)
			{
				offset.y = Mathf.Clamp(offset.y, range.yMin, range.yMax);
				offsetVelocity.y = 0.0f;
			}

			if (offsetVelocity.sqrMagnitude < 0.0001f)
			{
				offsetVelocity = Vector2.zero;
				isSettling = false;
			}
		}

		PlaceElements();
	}

	protected void Update()
	{
		UpdateScroller(Time.deltaTime, true);
	}

	protected void OnDisable()
	{
		touching = false;
		isDragging = false;
	}

	protected void PlaceElements()
	{
		for (int i = 0; i < elements.Count; ++i)
		{
			Transform element = elements[i];
			if (element != null && element.parent == transform)
				element.localPosition = basePositions[i] + new Vector3(offset.x, offset.y, 0.0f);
		}
	}

	protected void JumpTo(Vector2 target, Vector2 velocity)
	{
		offset = target;
		offsetVelocity = velocity;
		isEasing = false;
		PlaceElements();
	}

	protected void EaseTo(Vector2 target)
	{
		easeFrom = offset;
		easeTo = target;
		easeTime = 0.0f;
		isEasing = true;
		isSettling = false;
		offsetVelocity = Vector2.zero;
	}

	protected void UpdateInput(float deltaTime)
	{
		UIManager ui = Manager<UIManager>.Get();
		if (null == ui || null == ui.UICamera || !ui.TakesInput(transform))
		{
			touching = false;
			isDragging = false;
			return;
		}

		List<Touch> touches = UIManager.GetTouches();
		for (int i = 0; i < touches.Count; ++i)
		{
			Touch touch = touches[i];
			if (!touching)
			{
				if (TouchPhase.Began == touch.phase)
				{
					Vector3 local = ToLocal(ui.UICamera, touch.position);
					if (scrollArea.Contains(new Vector2(local.x, local.y)))
					{
						touching = true;
						touchFingerId = touch.fingerId;
						touchStart = touch.position;
						touchLastLocal = local;
						isEasing = false;
						isSettling = false;
						offsetVelocity = Vector2.zero;
					}
				}
				continue;
			}

			if (touch.fingerId != touchFingerId)
				continue;

			if (TouchPhase.Moved == touch.phase || TouchPhase.Stationary == touch.phase || TouchPhase.Ended == touch.phase)
			{
				if (!isDragging && (touch.position - touchStart).magnitude > dragThreshold)
					isDragging = true;

				if (isDragging)
				{
					Vector3 local = ToLocal(ui.UICamera, touch.position);
					Vector2 delta = new Vector2(
						DragActions.None == xDragSets ? 0.0f : local.x - touchLastLocal.x,
						DragActions.None == yDragSets ? 0.0f : local.y - touchLastLocal.y);
					offset += delta;
					if (deltaTime > 0.0f)
						offsetVelocity = delta / deltaTime;
					touchLastLocal = local;
				}
			}

			if (TouchPhase.Ended == touch.phase || TouchPhase.Canceled == touch.phase)
			{
				touching = false;
				if (isDragging)
				{
					isDragging = false;
					EndDrag();
				}
				else if (TouchPhase.Ended == touch.phase)
				{
					onClickEvent.Send(touch.position);
				}
			}
		}
	}

	// A snapping axis eases to the slot it was thrown towards; otherwise the offset keeps its speed
	protected void EndDrag()
	{
		bool snapsX = mSnapSpace.x != 0.0f && xDragSets != DragActions.None;
		bool snapsY = mSnapSpace.y != 0.0f && yDragSets != DragActions.None;
		if (!snapsX && !snapsY)
		{
			isSettling = true;
			return;
		}

		Rect range = OffsetRect;
		Vector2 target = new Vector2(Mathf.Clamp(offset.x, range.xMin, range.xMax), Mathf.Clamp(offset.y, range.yMin, range.yMax));
		bool snapXChanged = false;
		if (snapsX)
		{
			int slot = Mathf.RoundToInt((offset.x + offsetVelocity.x * 0.1f) / mSnapSpace.x);
			slot = Mathf.Clamp(slot, Mathf.Min(snapStartXInterval, snapEndXInterval), Mathf.Max(snapStartXInterval, snapEndXInterval));
			snapXChanged = slot != snapXValue;
			snapXValue = slot;
			target.x = slot * mSnapSpace.x;
		}
		if (snapsY)
		{
			int slot = Mathf.RoundToInt((offset.y + offsetVelocity.y * 0.1f) / mSnapSpace.y);
			slot = Mathf.Clamp(slot, Mathf.Min(snapStartYInterval, snapEndYInterval), Mathf.Max(snapStartYInterval, snapEndYInterval));
			snapYValue = slot;
			target.y = slot * mSnapSpace.y;
		}

		EaseTo(target);

		if (snapXChanged)
			onSnapXChangedEvent.Send(this);
	}

	protected Vector3 ToLocal(Camera cam, Vector2 screenPos)
	{
		float depth = Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward);
		Vector3 world = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, depth));
		return transform.InverseTransformPoint(world);
	}

	protected void EncapsulateBounds(Bounds bounds, ref bool any, ref float xMin, ref float xMax, ref float yMin, ref float yMax)
	{
		Encapsulate(transform.InverseTransformPoint(bounds.min), ref any, ref xMin, ref xMax, ref yMin, ref yMax);
		Encapsulate(transform.InverseTransformPoint(bounds.max), ref any, ref xMin, ref xMax, ref yMin, ref yMax);
	}

	protected static void Encapsulate(Vector3 p, ref bool any, ref float xMin, ref float xMax, ref float yMin, ref float yMax)
	{
		if (!any)
		{
			xMin = xMax = p.x;
			yMin = yMax = p.y;
			any = true;
			return;
		}
		xMin = Mathf.Min(xMin, p.x);
		xMax = Mathf.Max(xMax, p.x);
		yMin = Mathf.Min(yMin, p.y);
		yMax = Mathf.Max(yMax, p.y);
	}

	protected static void AxisRange(float space, int start, int end, float scrollMin, float scrollMax, float totalMin, float totalMax, out float min, out float max)
	{
		if (space != 0.0f)
		{
			min = Mathf.Min(start * space, end * space);
			max = Mathf.Max(start * space, end * space);
			return;
		}

		min = scrollMax - totalMax;
		max = scrollMin - totalMin;
		if (min > max)
			min = max = (scrollMin + scrollMax) * 0.5f - (totalMin + totalMax) * 0.5f;
	}
}
