/*
 * Shows a timed notification popup whose animation is stepped by hand instead of played by Unity.
 * OnEnable starts the clip at speed 0, fills in localized texts and can borrow a cake object into
 * a placeholder. LateUpdate then advances `time` each frame, plays a sound at the entry and exit
 * marks, and lets a tap outside any button jump straight to the exit mark. Once `time` reaches the
 * clip length the popup is popped. OnDisable returns the cake to its saved parent, position and
 * scale.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UINotification")]
[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(UIPopup))]
public class UINotification : MonoBehaviour {
    private const int kCakesSortingOrderDelta = -9;
    private const float kEnterTime = 0.05f;
    /// <summary>
    /// Time mark at which the popup counts as leaving. A tap jumps straight here, and crossing it
    /// plays the exit sound.
    /// </summary>
    private const float kExitTime = 1.65f;

    public float speed = 1.0f;
    public float cakeScale = 0.3f;
	public UITextField textField;
    public string localeString;
    public UITextField textFieldDescr;
    public string localeStringDescr;

	public Transform cakePlaceholder;
	public bool isSaveMe;

    protected UIPopup popup;
    protected Animation anim;
    protected string clip;
    /// <summary>
    /// Hand-driven clip time. It is reset to 0 on completion and when the popup is removed from the
    /// stack.
    /// </summary>
    protected float time;

    protected Transform cakePrevParent;
    protected Vector3 cakePrevLocalPos;
    protected Vector3 cakePrevLocalScale;

    /// <summary>
    /// Maps time to progress between 0.2 and kExitTime. For example, time 0.925 gives 0.5, and
    /// anything at or below 0.2 gives 0.
    /// </summary>
    public float GetNotificationDurationTime() {
		return Mathf.InverseLerp (0.2f, kExitTime, time);
    }

    public void ResetTime() {
		time = 0.2f;
    }

    void Awake() {
        popup = gameObject.GetComponent<UIPopup>();
        anim = gameObject.GetComponent<Animation>();

        // With no default clip, `clip` stays null and the anim[clip] lookups later in this class
        // have nothing to find.
        if (anim.clip != null) {
            clip = anim.clip.name;
            anim.Stop();
        }
        
        time = 0.0f;
		// Registered by method name, so renaming UINotification_OnRemoveFromStack breaks the
		// callback.
		popup.onRemoveFromStack.AddTarget(gameObject, "UINotification_OnRemoveFromStack");
		
		if (isSaveMe) {
			// Stretches the 1.6-unit time span over the configured wait. For example, a waitTime
			// of 8 gives a speed of 0.2.
			speed = 1.6f / StrawberryDataLoader.Instance.saveMeData.waitTime;
		}
    }

    void OnEnable() {
        anim.Play(clip);
        anim[clip].time = time;
        // Speed 0 freezes the clip so that only LateUpdate moves it, and Sample applies the
        // starting pose immediately.
        anim[clip].speed = 0;
        anim.Sample();
        
        if (textField != null) {            
            textField.text = StrawberryDataLoader.Instance.GetLocaleString(localeString);
        }

        if (textFieldDescr != null) {
            textFieldDescr.text = StrawberryDataLoader.Instance.GetLocaleString(localeStringDescr);
        }

        if (cakePlaceholder != null) {
            var cake = StrawberryRecipesManager.Instance.GetSingleRecipe();
            if (cake != null) {
                var t = cake.transform;
                cakePrevParent = t.parent;
                cakePrevLocalPos = t.localPosition;
                cakePrevLocalScale = t.localScale;
                // Saves the cake's parent and transform first so OnDisable can put it back.
                t.parent = cakePlaceholder;
                t.localPosition = Vector3.zero;
                t.localScale = Vector3.one * cakeScale;
                cake.Show(kCakesSortingOrderDelta);
            }
        }
    }

    void OnDisable() {
        if (cakePlaceholder != null) {
            // Searches inactive children too and restores only the first UICake found.
            var cakes = cakePlaceholder.gameObject.GetComponentsInChildren<UICake>(true);
            var cake = cakes.Length == 0 ? null : cakes[0];
            if (cake != null) {
                var t = cake.transform;
                t.parent = cakePrevParent;
                t.localPosition = cakePrevLocalPos;
                t.localScale = cakePrevLocalScale;
                cake.Hide(kCakesSortingOrderDelta);
            }
            cakePrevParent = null;
        }
        anim.Stop();
    }

	void LateUpdate () {
		if(anim.isPlaying) {
			bool closed = false;
			// Taps count only after 0.2 and up to the exit mark, and only while this popup is in
			// front. A began touch that is not over a button closes it.
			if (time > 0.2f && time <= kExitTime && popup == UIManager.Instance.FrontPopup) {
				for (int i = 0, n = Input.touchCount; i < n; ++i) {
					var t = Input.GetTouch(i);
					switch (t.phase) {
					case TouchPhase.Began:
						closed = !UIManager.Instance.IsButtonUnder (t.position);
						break;
					}
					if (closed) {
						break;
					}
				}
			}
			
			var clipLength = anim[clip].length;
            var prevTime = time;
            if (closed) {
                if (!isSaveMe) {
                    StrawberryTrack.Instance.OnNotificationClosed();
                }
                // Setting time equal to kExitTime does not count as crossing it (the check below
                // needs a greater value), so the exit sound plays on the next frame's advance.
                time = kExitTime;
            } else {
                time += TimeManager.Instance.MasterSource.DeltaTime * speed;
            }
			// Clamped so the clip is never sampled past its end.
			anim[clip].time = Mathf.Min(clipLength, time);

            if (prevTime <= kEnterTime && time > kEnterTime) {
                // popup noise
                UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayNotificationPopup();
            }

            if (prevTime <= kExitTime && time > kExitTime) {
                // popdown noise
                UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayNotificationPopup();
            }

			// `time` returns to 0 before popping so the next showing restarts from the beginning.
			if (time >= clipLength) {
				time = 0;
				UIManager.Instance.PopPopup();
			}
		}
    }

    protected void UINotification_OnRemoveFromStack(UIPopup self) {
        time = 0;
    }

    void OnAndroidBackButtonRelease() {
    }
}
