/*
 * Touch-draggable UI item that remembers where it started and can slide back there. In Awake it
 * records its starting position and registers with UIMovableManager, which calls
 * UpdateMovableObjPosition while a finger drags it and StartResetPosition when it is dropped
 * outside the destination. Update then moves it back over a short animation. ResetMovableObject
 * snaps it home at once and cancels any such animation.
 */
using UnityEngine;
using System;

[AddComponentMenu("TorroVex/UI/UIMovableObject")]
[RequireComponent(typeof(BoxCollider2D))]
public class UIMovableObject : IntrusiveListNode<UIMovableObject> {

    /// <summary>
    /// Multiplier on elapsed seconds, so the return slide completes after 1/5 = 0.2 s.
    /// </summary>
    protected const float resetSpeed = 5.0f;

	[NonSerialized]
	public bool isDragged;

    protected Vector3 startPosition;

	protected bool isInContainer;
	protected bool haveToResetPosition;
	protected Vector2 deltaPos;
	protected Vector3 lastPos;
	protected float resetPositionStartTime = -1.0f;
	
	//----------------------------------------------------------
	
	public bool Contains(Vector3 pos) {
		return collider2D.OverlapPoint(pos);
	}
	
	public void UpdateMovableObjPosition(Vector2 newPos) {
		transform.position = newPos;
	}

    public void StartResetPosition() {
        // Records the start time and position that Update interpolates from.
        resetPositionStartTime = TimeManager.Instance.MasterSource.TotalTime;
        deltaPos = startPosition - transform.position;
        lastPos = transform.position;
        haveToResetPosition = true;
    }

    public void ResetMovableObject() {
        transform.position = startPosition;
        isDragged = false;
        resetPositionStartTime = -1.0f;
        haveToResetPosition = false;
        isInContainer = false;
    }

    /// <summary>
    /// UIMovableManager must exist by the time this object wakes, or registration fails.
    /// </summary>
    void Awake() {
        startPosition = gameObject.transform.position;
        UIMovableManager.Instance.AddMovableObject(this);
    }

    void Update() {
        if (haveToResetPosition) {
            // Elapsed time is clamped to 0..1 before scaling, and Lerp clamps its factor to 1. For
            // example, 0.1 s gives 0.5 (halfway), and 0.2 s or more gives 1, which lands the
            // object on startPosition.
            var f = Mathf.Clamp01(TimeManager.Instance.MasterSource.TotalTime - resetPositionStartTime) * resetSpeed;
            UpdateMovableObjPosition(Vector3.Lerp(lastPos, startPosition, f));
            // Only x and y are compared, so the animation stops once the object is back in the
            // plane, whatever its z.
            haveToResetPosition = (Vector2)gameObject.transform.position != (Vector2)startPosition;
        }
    }
}
