/*
 * Lets the player drag UI objects by touch and decides on release whether each one stays or glides
 * back to where it started. Each UIMovableObject registers itself here, and Update runs
 * UpdateMovables every frame, reading up to four fingers. A touch that begins over a movable grabs
 * it. Moving or holding the finger moves the object, keeping the offset at which it was grabbed.
 * On end or cancel, the object stays only if its position overlaps the destination collider given
 * to SetSpriteDestination; otherwise it is sent back.
 */
using UnityEngine;
using DALTETEC.Core;

[AddComponentMenu("TorroVex/UI/UIMovableManager")]
public class UIMovableManager : Manager<UIMovableManager> {

	/// <summary>
	/// Camera that converts touch screen positions to world space, taken from UIManager when this
	/// component is enabled.
	/// </summary>
	protected Camera UICamera;

	protected PolygonCollider2D spriteDestination;

    /// <summary>
    /// Filled only by UIMovableObject.Awake through AddMovableObject, and walked by ResetMovables.
    /// </summary>
    protected IntrusiveList<UIMovableObject> movables = new IntrusiveList<UIMovableObject>();
    /// <summary>
    /// Shared hit buffer for both overlap queries, so no more than six colliders are seen under one
    /// point.
    /// </summary>
    protected Collider2D[] movablesBuffer = new Collider2D[6];
    /// <summary>
    /// One slot per finger id from 0 to 3, holding the object that finger is dragging, or null.
    /// </summary>
    protected UIMovableObject[] movableObjectUnderFinger = new UIMovableObject[4];

	/// <summary>
	/// One offset shared by all fingers, rewritten whenever a touch begins on a movable.
	/// </summary>
	protected Vector2 movableObjPosOffset;
		
	public static UIMovableManager Instance {
        get {
            return UIMovableManager.Get();
        }
    }

	/// <summary>
	/// UIManager must already exist when this is enabled, or the camera lookup fails.
	/// </summary>
	void OnEnable() {
        UICamera = UIManager.Instance.UICamera;
    }

    public void AddMovableObject(UIMovableObject mo) {
        movables.Add(mo);
    }

    public void SetSpriteDestination(PolygonCollider2D dest) {
		spriteDestination = dest;
	}

    public void ResetMovables() {
        foreach (var mo in movables) {
            mo.ResetMovableObject();
        }
    }

    /// <summary>
    /// Returns the first UIMovableObject among the colliders under the point on the UI layers.
    /// Returns null if none of them carries the component.
    /// </summary>
    protected UIMovableObject GetMovableObject(Vector2 worldPos) {
        var n = Physics2D.OverlapPointNonAlloc(worldPos, movablesBuffer, (int)UIManager.Instance.uiLayers);
        UIMovableObject mo = null;
        for (int i = 0; i < n; ++i) {
            var m = movablesBuffer[i].gameObject.GetComponent<UIMovableObject>();
            if (null == m) { continue; }
            if (null == mo) {
                mo = m;
            }
        }
        return mo;
    }

    /// <summary>
    /// True if any collider under the point belongs to the destination. SetSpriteDestination must
    /// have been called before a drag ends, or the destination dereference fails.
    /// </summary>
    protected bool IsMovableObjectInContainer(Vector3 pos) {
        var n = Physics2D.OverlapPointNonAlloc(pos, movablesBuffer, (int)UIManager.Instance.uiLayers);
        var res = false;
        for (int i = 0; i < n; ++i) {
            if (movablesBuffer[i].gameObject == spriteDestination.gameObject) {
                res = true;
            }
        }
        return res;
    }

	protected void UpdateMovables() {
        for (int i = 0, n = Input.touchCount; i < n; ++i) {
			var t = Input.GetTouch(i);

            // Finger ids outside 0 to 3 would overrun the four-slot array, so those touches are
            // ignored.
            if (t.fingerId < 0 || t.fingerId >= 4) { continue; }

            var tp = t.position;

            // A grabbed object that has since been deactivated is dropped, so the switch below
            // never moves or resets it.
            if (movableObjectUnderFinger[t.fingerId] != null && !movableObjectUnderFinger[t.fingerId].gameObject.activeInHierarchy) {
                movableObjectUnderFinger[t.fingerId] = null;
            }

			switch (t.phase) {
                case TouchPhase.Began:
                    Vector2 wp = UICamera.ScreenToWorldPoint(tp);
                    var mo = GetMovableObject(wp);
                    if (mo != null) {    
                        movableObjectUnderFinger[t.fingerId] = mo;
                        movableObjectUnderFinger[t.fingerId].isDragged = true;
                        // Keeps the grab point under the finger. For example, a touch at (2,1) on
                        // an object at (1.5,1) gives an offset of (0.5,0), so a finger later at
                        // (3,2) places the object at (2.5,2).
                        movableObjPosOffset = wp - (Vector2)movableObjectUnderFinger[t.fingerId].transform.position;
                    }
				break;

                case TouchPhase.Moved:
                // Stationary also repositions, so the object follows the finger even when the
                // touch reports no movement.
                case TouchPhase.Stationary:
                    if (movableObjectUnderFinger[t.fingerId] != null) {
                        movableObjectUnderFinger[t.fingerId].UpdateMovableObjPosition((Vector2)UICamera.ScreenToWorldPoint(tp) - movableObjPosOffset);
                    }
                break;

                case TouchPhase.Ended:
                    if (movableObjectUnderFinger[t.fingerId] != null) {
                        movableObjectUnderFinger[t.fingerId].isDragged = false;
                        // Tests the object's own position, not the finger's, against the
                        // destination.
                        if (!IsMovableObjectInContainer(movableObjectUnderFinger[t.fingerId].transform.position)) {
                            movableObjectUnderFinger[t.fingerId].StartResetPosition();
                        }
                        movableObjectUnderFinger[t.fingerId] = null;
                    }
                break;

                case TouchPhase.Canceled:
                    // Unlike Ended, a canceled touch also clears the shared offset.
                    movableObjPosOffset = Vector2.zero;
                    if (movableObjectUnderFinger[t.fingerId] != null) {
                        movableObjectUnderFinger[t.fingerId].isDragged = false;
                        if (!IsMovableObjectInContainer(movableObjectUnderFinger[t.fingerId].transform.position)) {
                            movableObjectUnderFinger[t.fingerId].StartResetPosition();
                        }
                        movableObjectUnderFinger[t.fingerId] = null;
                    }
                break;
			}
        }
	}

    protected new void Awake() {
        base.Awake();
    }

	void Update () {
        UpdateMovables();
	}
}
