/*
 * Runs two first-time tutorials whose completion is stored in encrypted player prefs. The cook-lab
 * tutorial steps through tap-frosting, tap-paper and drag-decoration hints; the in-game tutorial
 * uses swipe hints. StartTutorialAction places a hand sprite, plus an arrow or direction line
 * where needed, and Update animates the hand every frame on the UI clock as either a pulsing tap
 * or a repeating drag. CakePartChanged moves the cook-lab sequence forward when the part matching
 * the current action is used. Ending the in-game tutorial blocks input for a second, then shows a
 * good luck popup and restores input.
 */
#define CONSOLE

using UnityEngine;
using System;
using System.Diagnostics;
using TorroVex;
using DALTETEC.ViewManagement;
using DALTETEC.Core;
using DALTETEC.Math;

[AddComponentMenu("TorroVex/Managers/StrawberryTutorialManager")]
public class StrawberryTutorialManager : Manager<StrawberryTutorialManager> {

    public enum TutorialActions : int{
        None=0,
        TapCake,
        TapFrosting,
        TapPaper,
        DragDecoration,
        SwipeRight,
        SwipeLeft,
        SwipeUp,
        SwipeDown,
        TapCookbookCategory,
        TapCookbookCake
    }

    /// <summary>
    /// Set only by FinishTutorial.
    /// </summary>
    public bool tutorialFinished;

    public GameObject handPrefab;
    public GameObject linePrefab;
    public GameObject arrowPrefab;
    public GameObject arrowKeysPrefab;

    /// <summary>
    /// Not serialized, so its value comes from prefs in Awake rather than from the inspector.
    /// </summary>
    [NonSerialized]public bool firstTimeTutorial=true;
    public bool ingameTutorialActive =true;
    public bool cooklabTutorialActive=true;

    /// <summary>
    /// Cook-lab steps in order, indexed by currentTutorialStep.
    /// </summary>
    protected TutorialActions[] cookLabActions = new TutorialActions[]{
        TutorialActions.TapFrosting,
        TutorialActions.TapPaper,
        TutorialActions.DragDecoration,
   };
    protected TutorialActions[]   currentTutorialActions;
    protected int    currentTutorialStep;
    protected TutorialActions currentAction;

    protected GameObject hand;
    protected GameObject line;
    protected GameObject arrow;

    protected Vector3 startHandScale;
    protected Vector3 startDragPos;
    protected Vector3 endDragPos;
    protected Vector2 arrowDim;
    protected Vector3 uiScale;

    /// <summary>
    /// A value of -1 marks a timer that has not been started; the tap, drag and end timers all use
    /// this.
    /// </summary>
    protected float tapTimer=-1;
    protected float dragTimer=-1;

    protected float startDragTime=-1;
    /// <summary>
    /// Length of one drag loop in UI seconds; reset to 0 on every action and set to 1 for swipes or
    /// 2 for the decoration drag.
    /// </summary>
    protected float	dragInterval = 2;

    protected float endTutorialTimer=-1;

    protected bool haveToTap;

    protected StrawberryRecipesManager recipesManager;

    protected GameObject arrowsKeys;
    protected Transform blinkTarget;

    /// <summary>
    /// UpdateBlink does nothing while startBlinkTime is negative.
    /// </summary>
    protected float    startBlinkTime=-1;
    protected float    blinkScale = 1.0f;
    protected float    startScale=0.9f;
    protected float    scaleChange=0.15f;
    protected float    blinkInterval =0.3f;

    public void HideIngameTutorial()
    {
        if (hand != null) {
            hand.SetActive(false);
        }
        if (arrow != null) {
            arrow.SetActive(false);
        }
    }

    public void ShowIngameTutorial()
    {
        if (hand != null) {
            hand.SetActive(true);
        }
        if (arrow != null) {
            arrow.SetActive(true);
        }
    }

    /// <summary>
    /// Created the first time it is needed and reused after that.
    /// </summary>
    public void PlaceHand(Vector3 pos)
    {
        if (hand == null) {
            hand = Instantiate(handPrefab) as GameObject;
        }
        hand.transform.position = pos;
        hand.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME);
    }

    public void PlaceDirectionLine(Vector3 pos)
    {
        if (line == null) {
            line = Instantiate(linePrefab) as GameObject;
        }
        line.transform.position = pos;
        // The direction line always uses a fixed 62 degree tilt.
        line.transform.eulerAngles = new Vector3(0, 0, 62);
        line.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME);
    }

    public void PlaceArrow(Vector3 pos, Vector3 orientation)
    {
        if (arrow == null) {
            arrow = Instantiate(arrowPrefab) as GameObject;
        }
        arrow.transform.position = pos;
        arrow.transform.eulerAngles = orientation;
        arrow.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME);
        // Sprite bounds are in unscaled sprite units; the swipe-left and swipe-right cases use
        // them to offset the hand by half an arrow, and they stay zero until the first arrow is
        // placed.
        var spriteBounds = arrow.GetComponent<SpriteRenderer>().sprite.bounds;
        arrowDim = spriteBounds.size;
    }

    public void PlaceArrowKeys(Vector3 pos)
    {
        if (arrowsKeys == null) {
            arrowsKeys = Instantiate(arrowKeysPrefab) as GameObject;
        }

        arrowsKeys.transform.position = pos;
        arrowsKeys.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME);
    }

    /// <summary>
    /// Fields are nulled so the next Place call makes fresh objects.
    /// </summary>
    public void RemoveTutorialElements()
    {
        if (null != hand) {
            DestroyImmediate(hand);
        }
        if (null != arrow) {
            DestroyImmediate(arrow);
        }
        if (null != line)
        {
            DestroyImmediate(line);
        }
        hand = null;
        arrow = null;
        line = null;
    }

    public void StartTutorialAction(TutorialActions action)
    {
        // Swipe distances scale with the UI: with uiScale.y of 1.2, SwipeUp ends at y 3.0.
        uiScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME);

        Vector3 startPos = Vector3.zero;
        Vector3 endPos = Vector3.zero;

        // Clears drag and tap state so the previous action stops animating.
        startDragTime = -1;
        dragInterval = 0;
        haveToTap = false;
        startScale=0.9f;
        scaleChange=0.15f;
        blinkInterval =0.3f;
        switch (action)
        {
            case TutorialActions.TapCookbookCake:
                PlaceHand(UIManager.Instance.ActivePage.GetComponent<UICookBook>().tutorialPlaceholder.position);
                haveToTap = true;
                break;
            case TutorialActions.TapCookbookCategory:
                // Hand sits at a fixed offset from the cupcake button.
                PlaceHand(UIManager.Instance.ActivePage.GetComponent<UICookCategoriesPage>().GetCupcakeButtonPosition()+new Vector2(-0.76f,-0.48f));
                tapTimer = UIManager.Instance.UITimeSource.TotalTime;
                haveToTap = true;
                break;
            case TutorialActions.TapFrosting:
                PlaceHand(recipesManager.GetCurrentRecipe().GetCenterPosition());
                tapTimer = UIManager.Instance.UITimeSource.TotalTime;
                haveToTap = true;
                break;
            case TutorialActions.TapPaper:
                // Hand points 1.35 units below the recipe center, where the paper is tapped.
                PlaceHand(recipesManager.GetCurrentRecipe().GetCenterPosition() - new Vector3(0, 1.35f));
                tapTimer = UIManager.Instance.UITimeSource.TotalTime;
                haveToTap = true;
                break;
            case TutorialActions.DragDecoration:
                // Decoration buttons must be enabled before the player can drag one.
                recipesManager.GetCurrentRecipe().EnableDecorationsButtons();

                startPos = recipesManager.GetCurrentRecipe().transform.FindChild("decoration_1").position;
                endPos = recipesManager.GetCurrentRecipe().GetCenterPosition();
                SetDragPositions(startPos, endPos);
                PlaceDirectionLine(startPos);
                // The decoration drag loops every 2 seconds, against 1 second for swipes.
                dragInterval = 2;
                startDragTime = UIManager.Instance.UITimeSource.TotalTime;
                break;

            case TutorialActions.SwipeUp:
                startPos = Vector3.up * 0.5f;
                endPos = new Vector3(0, 2.5f * uiScale.y, 0);
                dragInterval = 1;
                SetDragPositions(startPos, endPos);
                PlaceHand(startPos);
                PlaceArrow(startPos, Vector3.forward * 90);
                startDragTime = UIManager.Instance.UITimeSource.TotalTime;
                break;

            case TutorialActions.SwipeDown:
                startPos = new Vector3(0, 2.5f * uiScale.y, 0);
                endPos = Vector3.up*0.5f;
                dragInterval = 1;
                SetDragPositions(startPos, endPos);
                PlaceHand(startPos);
                PlaceArrow(startPos, Vector3.forward * (-90));
                startDragTime = UIManager.Instance.UITimeSource.TotalTime;
                break;

            case TutorialActions.SwipeRight:
                // Hand starts half an arrow to the left of center: with arrowDim.x of 2 it starts
                // at x=-1.
                startPos = new Vector3(0-arrowDim.x * 0.5f, 2, 0);
                endPos = new Vector3(1.5f * uiScale.x, 2, 0);
                dragInterval = 1;
                SetDragPositions(startPos, endPos);
                PlaceHand(startPos);
                PlaceArrow(startPos, Vector3.zero);
                startDragTime = UIManager.Instance.UITimeSource.TotalTime;
                break;
            case TutorialActions.SwipeLeft:
                startPos = new Vector3(0+arrowDim.x * 0.5f, 2, 0);
                endPos = new Vector3(-1.5f * uiScale.x, 2, 0);
                dragInterval = 1;
                SetDragPositions(startPos, endPos);
                PlaceHand(startPos);
                PlaceArrow(startPos, Vector3.forward * 180);
                startDragTime = UIManager.Instance.UITimeSource.TotalTime;
                break;
        }
        // Overrides the UI scaling applied in PlaceHand; UpdateTap resizes the hand again for tap
        // actions.
        hand.transform.localScale = Vector3.one;
        currentAction = action;
    }
    /// <summary>
    /// Makes every sprite white except those whose parent has blinkTarget's name, which are tinted;
    /// blinkTarget must be set first.
    /// </summary>
    public void SetColorToKeys(Transform arrowsUsed)
    {
        var spriteRenderers = arrowsUsed.GetComponentsInChildren<SpriteRenderer>();
        
        foreach(var arrow in spriteRenderers){
            arrow.color = Color.white;
            if(arrow.transform.parent.name == blinkTarget.name){
                arrow.color = new Color(1,0.5f,1);
            }
        }
    }
    public void SetDragPositions(Vector3 startPos,Vector3 endPos){
        startDragPos = startPos;
        endDragPos = endPos;
    }

    /// <summary>
    /// Each group of parts moves the sequence on only when its matching action is current; any
    /// other change is ignored.
    /// </summary>
    public void CakePartChanged(UICakePart.Type partType)
    {
        switch (partType)
        {
           case UICakePart.Type.Frosting:
           case UICakePart.Type.Ball1:
           case UICakePart.Type.Ball2:
                if (currentAction == TutorialActions.TapFrosting)
                {
                    GoToNextStep();
                }
                break;
            case UICakePart.Type.Paper:
            case UICakePart.Type.Plate:
            case UICakePart.Type.Cup:
                if (currentAction == TutorialActions.TapPaper)
                {
                    GoToNextStep();
                }
                break;
            case UICakePart.Type.Decoration:
                if (currentAction == TutorialActions.DragDecoration)
                {
                    GoToNextStep();
                }
                break;
        }
    }
    public void ActionDone()
    {
        RemoveTutorialElements();
    }

    void FinishTutorial()
    {
        RemoveTutorialElements();
        tutorialFinished = true;
        cooklabTutorialActive = false;
        firstTimeTutorial = false;
        currentTutorialStep = 0;
        // Storing 1 marks the tutorial as done, because Awake treats values of 0 or less as still
        // active.
        EncryptedPlayerPrefs.SetInt("cooklabTutorialActive", 1);
        EncryptedPlayerPrefs.SetInt("firstTimeTutorial", 1);
        UnityEngine.Debug.Log("TUTORIAL FINISHED!!");

    }

    void FinishIngameTutorial()
    {
        // Input stays off until Update shows the popup at least one second later.
        StrawberryGame.Instance.player.DisableAllInputs();
        endTutorialTimer = UIManager.Instance.UITimeSource.TotalTime;
        RemoveTutorialElements();
        ingameTutorialActive = false;
        EncryptedPlayerPrefs.SetInt("ingameTutorialActive", 1);
    }
    void GoToNextStep()
    {
        if (cooklabTutorialActive)
        {
          // With the three cook-lab steps, step 0 goes to 1 and then 2, and reaching 3, the array
          // length, finishes the tutorial.
          currentTutorialStep++;

          if (currentTutorialStep < currentTutorialActions.Length)
          {
              StartTutorialAction(currentTutorialActions[currentTutorialStep]);
          }
          else
          {
              FinishTutorial();
          }
        }
    }

    void UpdateTap(float now)
    {
        if (null == hand)
        {
            return;
        }
        if (!haveToTap)
        {
            return;
        }

        // Eases the scale from 0.8 to 1.0 over 0.6 s, so it is about 0.9 at 0.3 s; the clamp holds
        // 1.0 for the rest of the cycle.
        var scale = DALTETECEasing.EaseInOutSine((now - tapTimer), 0.80f, 0.2f, 0.6f);

        scale = Mathf.Clamp(scale,0.8f,1.0f);

        hand.transform.localScale = Vector3.one * scale;

        // Only a started timer loops: every 1.2 s the hand snaps back to 0.8 and the pulse
        // restarts.
        if (tapTimer > 0 && now - tapTimer > 1.2f)
        {
            if (scale <= 1.0f)
            {
                hand.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            }
            tapTimer = now;
        }

    }

    void UpdateDrag(float now)
    {
        if (null == hand)
        {
            return;
        }
        if (startDragTime < 0)
        {
            return;
        }
        // Time is clamped to the interval and each axis is eased on its own. For SwipeUp from y
        // 0.5 to 2.5 over 1 s, at 0.5 s sin(pi/4) gives y of about 1.91.
        var timeSpan = Mathf.Clamp(now - startDragTime, 0, dragInterval);

        var valX = DALTETECEasing.EaseOutSine(timeSpan, 
                                   startDragPos.x, 
                                   endDragPos.x - startDragPos.x, 
                                   dragInterval);


        var valY = DALTETECEasing.EaseOutSine(timeSpan, 
                                   startDragPos.y, 
                                   endDragPos.y - startDragPos.y, 
                                   dragInterval);


        // At the end of each loop the hand jumps back to the start and the loop begins again.
        if (timeSpan >= dragInterval)
        {
            startDragTime = now;
            hand.transform.position = startDragPos;
        }
        else
        {
            // Z is dropped to zero here.
            hand.transform.position = new Vector3(valX, valY);
        }
    }
    void UpdateBlink(float now)
    {
        if (null == blinkTarget)
        {
            return;
        }
        if(!blinkTarget.gameObject.activeInHierarchy){
            return;
        }
        if (startBlinkTime < 0)
        {
            return;
        }
        
        // Each half of the blink eases scale from startScale by scaleChange over blinkInterval.
        var timeSpan = Mathf.Clamp(now - startBlinkTime, 0, blinkInterval);
        
        blinkScale = DALTETECEasing.EaseOutSine(timeSpan, startScale, 
                                   scaleChange, 
                                   blinkInterval);
        
        if (timeSpan >= blinkInterval)
        {
            // Flips direction and continues from the scale reached, so starting at 0.9 the target
            // grows to 1.05 and then shrinks back to 0.9.
            scaleChange = (scaleChange== 0.15f)? -0.15f :  0.15f;
            blinkInterval = (scaleChange== 0.2f)? 0.7f : 0.2f;
            startScale = blinkScale;
            startBlinkTime = now;
        }
        else
        {
            blinkTarget.transform.localScale = Vector3.one * blinkScale;
        }
    }

    private void Awake()
    {
        // Runs the Manager base setup first.
        base.Awake();
        recipesManager = Manager<StrawberryRecipesManager>.Get();

        currentTutorialStep = 0;
        currentTutorialActions = cookLabActions;

        startHandScale = handPrefab.transform.localScale;

        // A missing key reads as 0, so a fresh install starts with every tutorial active.
        firstTimeTutorial = EncryptedPlayerPrefs.GetInt("firstTimeTutorial", 0)<=0;
        cooklabTutorialActive = EncryptedPlayerPrefs.GetInt("cooklabTutorialActive", 0)<=0;
        ingameTutorialActive = EncryptedPlayerPrefs.GetInt("ingameTutorialActive", 0)<=0;
    }

    private void Update()
    {
        // Does nothing once both tutorials are over and no popup is still pending.
        if(!cooklabTutorialActive && !ingameTutorialActive && endTutorialTimer < 0){
            return;
        }
        var now = UIManager.Instance.UITimeSource.TotalTime;

        // Waits at least one UI second, and also until the game clock is unpaused and moving, so
        // the popup and the restored input never arrive during a pause.
        if (endTutorialTimer > 0 && (now - endTutorialTimer) >= 1.0f && !Manager<TimeManager>.Instance.MasterSource.IsPaused && 
            Manager<TimeManager>.Instance.MasterSource.TimeMultiplier >= 0.0001f)
        {
            endTutorialTimer = -1;
            Manager<UIRoot>.Get().ShowGoodLuckPopup();
            StrawberryGame.Instance.player.EnableAllInputs();
        }

        // Both run every frame; each does nothing unless the current action set its state.
        UpdateTap(now);
        UpdateDrag(now);
    }
}
