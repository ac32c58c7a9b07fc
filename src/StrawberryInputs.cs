/*
 * Turns finger drags into single swipe messages (OnInputUp, OnInputDown, OnInputRight,
 * OnInputLeft) sent through SendMessage to its own GameObject, and keeps a smoothed tilt value
 * from the accelerometer. The StartGame, StartRunning, EndRunning, OnEndStartScene and tutorial
 * handlers set the flags that decide whether Update runs. Each frame, Update adds up one tracked
 * finger's movement, picks a direction once the drag passes beginInputZone and sends it when the
 * drag crosses endInputZone. It then sets waitClear, which blocks further swipes until a new touch
 * begins or the tracked finger lifts. The zone fields are static, so every instance shares them.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Player/StrawberryInputs")]
public class StrawberryInputs : MonoBehaviour
{
	protected static bool isiPad;
	protected static float beginInputZone;
	protected static float endInputZone;
	protected static float tiltSmooth = 60.0f;
	protected static float tiltLoInputZone = 0.135f;
	protected static float tiltHiInputZone = 0.165f;
	protected static float tiltRelLoInputZone = 0.04f;
	protected static float tiltRelHiInputZone = 0.16f;
	
	protected Vector2 prevPos;
	protected bool touchStarted;
	protected int touchFingerId;
	protected float touchStartTime;
	protected float deltaX;
	protected float deltaY;
	protected float deltaMag;
	
	public enum Direction
	{ 
		None,
		Up,
		Down,
		Right,
		Left
	};
	protected Direction dir;
	protected bool waitClear;
	
	protected float tilt;
	protected float smoothTilt;
	protected float tiltZero;
	protected float tiltTimer;
	protected float tiltZeroTimer;
	protected bool tiltTimerOn;
	
	protected bool updateInputs;
	protected bool aiEnabled;
	protected bool beginInputSent;
	protected float tiltSlider;
	
	protected bool isRunning;
	protected bool showStartScene;
	protected bool tutorialActive;
	
	private void StartGame(StrawberryGame.StartGameFlags flags)
	{
		// The WithStartScene flag asks for the start scene; running then waits for OnEndStartScene.
		showStartScene = ((flags & StrawberryGame.StartGameFlags.WithStartScene) == StrawberryGame.StartGameFlags.WithStartScene);
	}
	
	private void StartRunning()
	{
		isRunning = showStartScene ? false : true;
	}
	
	private void EndRunning()
	{
		tutorialActive = false;
		isRunning = false;
	}
	
	private void OnEndStartScene()
	{
		isRunning = true;
	}
	
	private void OnTutorialBegin()
	{
		tutorialActive = true;
	}
	
	private void OnTutorialEnd()
	{
		tutorialActive = false;	
	}
	
	private void Awake()
	{
		// 466 / 2 is integer division, giving 233; on screens 800 pixels high or more this makes
		// 11.65 pixels here and 46.6 for the end zone, otherwise 163 gives 8.15 and 32.6.
		beginInputZone = ( Screen.height >= 800 ) ? ( 466 / 2 ) * 0.05f : ( 326 / 2 ) * 0.05f;
		endInputZone = ( Screen.height >= 800 ) ? ( 466 / 2 ) * 0.2f : ( 326 / 2 ) * 0.2f;
		
		isRunning = false;
	}
	
	private void Update()
	{
		bool countdownShown = false;
		if ( tutorialActive )
		{
			UIIngamePage ingamePage = UIManager.Instance.ActivePage.gameObject.GetComponent<UIIngamePage>();
			if ( ingamePage != null )
			{
				countdownShown = ingamePage.GetCountdown().gameObject.activeInHierarchy;
			}
		}
		// During a tutorial, input keeps working at a near-zero time multiplier but stops while
		// the in-game countdown is visible.
		if ( TimeManager.Instance.MasterSource.IsPaused || ( TimeManager.Instance.MasterSource.TimeMultiplier < 0.0001f && !tutorialActive ) || !isRunning || countdownShown )
			return;
			
		// Tutorials read UI time, so smoothing still advances when master time is nearly stopped.
		float deltaTime = tutorialActive ? UIManager.Instance.UITimeSource.DeltaTime : TimeManager.Instance.MasterSource.DeltaTime;
		
		// Blend factor for an exponential average of the negated accelerometer y; at 60 per
		// second, a 1/60 s frame gives p = 1, so tilt jumps to the new reading, and a 0.01 s frame
		// gives p = 0.6.
		float p = Mathf.Min(1.0f, ( tiltSmooth * deltaTime ));
		float np = 1.0f - p;
		tilt *= np;
		tilt -= ( Input.acceleration.y * p );
		
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		for ( int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			TouchPhase phase = touch.phase;
			int fingerId = touch.fingerId;
			
			// wait for screen to clear before listening for input
			if ( waitClear )
			{
				touchStarted = false;
				beginInputSent = false;
				// Only a fresh touch, or the tracked finger lifting or cancelling, ends the wait;
				// a Began touch also starts tracking immediately.
				if ( phase == TouchPhase.Began || ( ( phase == TouchPhase.Canceled || phase == TouchPhase.Ended ) && touchFingerId == fingerId ) )
				{
					deltaX = deltaY = 0.0f;
					waitClear = false;
					if ( phase == TouchPhase.Began )
					{
						touchStartTime = totalTime;
						touchStarted = true;
						touchFingerId = fingerId;
						prevPos = touch.position;
					}
				}
			}
			else if ( phase == TouchPhase.Stationary || phase == TouchPhase.Moved || phase == TouchPhase.Ended )
			{
				if ( !touchStarted )
				{
					touchStartTime = totalTime;
					touchStarted = true;
					touchFingerId = fingerId;
					prevPos = touch.position;
					beginInputSent = false;
				}
				// Other fingers are ignored, so only the tracked finger's movement adds to the
				// drag.
				if ( touchStarted && touchFingerId == fingerId )
				{
					Vector2 pos = touch.position;
					Vector2 d = pos - prevPos;
					prevPos = pos;
					
					deltaX += d.x;
					deltaY += d.y;
				}
			}
			else
			{
				// Began (or Canceled) outside the wait resets the drag and tracks this finger;
				// with several such touches the last one in the loop wins.
				deltaX = deltaY = 0.0f;
				touchStartTime = totalTime;
				touchStarted = true;
				touchFingerId = fingerId;
				prevPos = touch.position;
				beginInputSent = false;
			}
		}
		
		float mag = Mathf.Sqrt( deltaX * deltaX + deltaY * deltaY );
		Direction newDir = Direction.None;

		if ( mag > beginInputZone )
		{
			float absDeltaX = Mathf.Abs(deltaX);
			float absDeltaY = Mathf.Abs(deltaY);
			
			// Upward drags on this branch must be steeper than 52 degrees to count as Up: dx=10,
			// dy=12 gives atan(1.2) ≈ 50.2°, so Right, where the general branch would say Up.
			if ( isiPad && deltaY > 0.0f )
			{
				if ( absDeltaX > float.Epsilon )
				{
					float ang = Mathf.Atan( absDeltaY / absDeltaX );
					if ( ang > 52.0f * Mathf.Deg2Rad )
					{
						if ( deltaY >= 0.0d )
							newDir = Direction.Up;
						else
							newDir = Direction.Down;
					}
					else
					{
						if ( deltaX >= 0.0d )
							newDir = Direction.Right;
						else
							newDir = Direction.Left;
					}
				}
				else if ( deltaY >= 0.0d )
					newDir = Direction.Up;
				else 
					newDir = Direction.Down;
			}
			else
			{
				if ( absDeltaX >= absDeltaY )
				{
					if ( deltaX >= 0.0d )
						newDir = Direction.Right;
					else
						newDir = Direction.Left;
				}
				else
				{
					if ( deltaY >= 0.0d )
						newDir = Direction.Up;
					else 
						newDir = Direction.Down;
				}
			}
		}
		
		// Fires only on the frame the drag first crosses endInputZone, e.g. last frame 40 and now
		// 50 against 46.6.
		if ( deltaMag < endInputZone && mag >= endInputZone )
		{
			switch ( newDir )
			{
			case Direction.None: break;
			case Direction.Up: gameObject.SendMessage("OnInputUp"); break;
			case Direction.Down: gameObject.SendMessage("OnInputDown"); break;
			case Direction.Right: gameObject.SendMessage("OnInputRight"); break;
			case Direction.Left: gameObject.SendMessage("OnInputLeft"); break;	 
			};
			
			newDir = Direction.None;
			mag = 0.0f;
			deltaX = deltaY = 0.0f;
			waitClear = true;
		}
		else if ( newDir != dir && dir == Direction.None )
		{
			beginInputSent = true;
		}
		
		deltaMag = mag;
		dir = newDir;
	}
}
