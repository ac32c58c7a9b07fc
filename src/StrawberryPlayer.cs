/*
 * Turns swipe messages into StrawberryCharacter moves and keeps the run state of a runner, from
 * its start through obstacle death and save-me resumes. An input that cannot be performed yet is
 * stored with its time and retried in Update until inputBuffer seconds pass. Obstacle deaths come
 * from OnCollisionEnter, which opens an evade window, from OnCollisionExit and FixedUpdate, which
 * close it, and from a low-forward-speed check. Bonus, boost, slide-plant and tutorial events
 * arrive as SendMessage calls. StartGame must run before StartRunning, because StartRunning reads
 * the save-me flag that StartGame sets.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

using DALTETEC.Core;
using DALTETEC.Neverending;
using TorroVex;
using TorroVex.Shop;

[AddComponentMenu("TorroVex/Player/StrawberryPlayer")]
[RequireComponent(typeof(StrawberryCharacter))]
public class StrawberryPlayer : NeverendingPlayer<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects> {
	/// <summary>
	/// Track length between two tutorial prompts; both tutorialNextTrackLen and
	/// tutorialFreezeTrackLen move forward by this much after each use.
	/// </summary>
	private const float tutorialBlockLen = 20.0f;
	/// <summary>
	/// Evaluates to 20 * 0.5 - 0.5 = 9.5, so ActivateTutorial puts the first prompt at track
	/// position 29.5 and the first freeze at 33.
	/// </summary>
	private const float tutorialBlockOffset = tutorialBlockLen * 0.5f - 0.5f;

	/// <summary>
	/// Each value is a bit index in disabledInputs and an id stored in lastInputIds, so the values
	/// must stay 0 to 3 to match the four-slot arrays.
	/// </summary>
	public enum Input {
		Left = 0,
		Right = 1,
		Up = 2,
		Down = 3
	};

	/// <summary>
	/// Only collisions with these layers go through the obstacle and mushroom classification in
	/// OnCollisionEnter; collisions with any other layer are just resolved.
	/// </summary>
	public LayerMask obstaclesMask;
	/// <summary>
	/// Seconds a buffered input stays valid: Update performs it only while the current master time
	/// is at most its stored time plus this value.
	/// </summary>
	public float inputBuffer = 0.1f;
	public Transform shadow;
	public StrawberryPuppy puppy; // puppy prefab

	[System.NonSerialized] public bool underObstacle;			// cannot jump but can step over if on a level plane (like when crossing bridges)

	protected GameObject cachedGO;
	protected StrawberryCharacter character;					// cached
	protected Vector3 startPos;
	protected Quaternion startRot;

	// Live
	protected float runningStartTime				= -1f;		// time when the current run started, -1 if not in a run (at calculation time)
	/// <summary>
	/// On a save-me resume StartRunning moves this forward by obstacleHitTimeAcc, so time spent
	/// down adds neither to difficulty nor to lastRunTime.
	/// </summary>
	protected float runningStartTimeGame			= -1f;		// same as runningStartTime but not stopped by an obstacle hit to calculate the game difficulty
	protected bool	isRunning;									// is player currently running
	protected bool	obstacleHit;								// has player hitted an obstacle (true on hit, false when restarting)
	/// <summary>
	/// Holds the master TotalTime at the moment of the hit, or -1; Update sets it back to -1 once
	/// the reward page has been opened.
	/// </summary>
	protected float obstacleHitTime					= -1f;		// time passed since first obstacle hit
	/// <summary>
	/// Master DeltaTime summed by Update while obstacleHit is set; StartRunning adds it to
	/// runningStartTimeGame when resuming from save-me.
	/// </summary>
	protected float obstacleHitTimeAcc;
	protected int	fruitsCount;
	protected int	coinsCount;
	protected float lastRunTime;								// saved here for the reward page
	/// <summary>
	/// Update grows this by 0.008 per second of game time up to 2.2, reached after 150 s;
	/// halfSpeedFactor grows by 0.004 up to 1.6, also reached after 150 s.
	/// </summary>
	protected float speedFactor						= 1.0f;
	protected float halfSpeedFactor					= 1.0f;
	/// <summary>
	/// Whole seconds of game time, clamped to 0..100.
	/// </summary>
	protected int	difficulty;
	protected string killingObstacle				= string.Empty;
	protected int	magnetBonusMask;							// flags for the active bonuses magnets, combination of 1 << BonusType

	/// <summary>
	/// Time.fixedTime when the current candidate obstacle collision began; the evade checks compare
	/// evade times against it.
	/// </summary>
	protected float obstacleHitCollEnterTime;					// during the collision with this obstacle the player will be allowed to evade (and if he time it correctly it will not be hit)
	protected Collider obstacleHitColl;							// current obstacle the time window in which we are allowed to evade has started, if null it means that an obstacle was not hit since this > last evade
	/// <summary>
	/// When null, the best evade time stays 0, so any contact that starts after 0.15 s of fixed
	/// time counts as a failed evade.
	/// </summary>
	protected StrawberryCharacter.Evade[] obstacleValidEvadeMoves;
	protected float obstacleValidEvadeTime;						// for these seconds performing an obstacleValidEvadeMoves after the collision has started will allow not to be hit by the obstacle
	protected Vector3 obstacleHitPoint						= Vector3.zero;
	protected Vector3 lastObstacleHitPoint					= Vector3.zero;

	/// <summary>
	/// Set by FixedUpdate once the velocity along the track tangent is at most 1; staying set for
	/// 0.2 s raises OnObstacleHit.
	/// </summary>
	protected bool lowVelFlag;									// in the last frame we had this low velocity relative to the track tangent, used to detect the "touching with low velocity from behind pattern"
	protected float lowVelEnterTime;							// last time when we entered the low velocity mode

	protected float startTrackPos;								// saved to calculate the meters of the current run

	protected bool isSwitchingDresses;

	/// <summary>
	/// One bit per Input value; a set bit makes the matching OnInput handler return at once.
	/// </summary>
	protected int disabledInputs;	// flags
	/// <summary>
	/// Array.Sort(lastInputTimes, lastInputIds) in Update reorders both arrays together, so a slot
	/// must always be found through Array.IndexOf on lastInputIds and never by using the Input
	/// value as the index.
	/// </summary>
	protected float[] lastInputTimes = new float[4];			// the last time an input was collected and not materialized, -1 if none (assumed that the size is the number of totals inputs, see sorting)
	protected int[] lastInputIds = new int[4];					// since the only way to cancel the input buffer is to decide if the corresponding array here is -1, I must copy the inputs ids here, such that when we sort, the ids and the input values remain consistent. If not ts not consistent, we waste an input since reading lastInputTimes[i], the input with ID lastInputIds[i] is cancelled (since we checked lastInputTimes which is overwritten etc etc)

	/// <summary>
	/// Set when a Butterfly bonus spawns the big butterfly, and cleared in OnButterflyEnd and
	/// QuitGame.
	/// </summary>
	protected GameObject bigButterfly;							// avoid cloning, cache the reference
	/// <summary>
	/// Becomes true once a block with air bonuses is reached during a butterfly flight;
	/// OnBlockChanged ends the flight at the first later block without them.
	/// </summary>
	protected bool encounteredBlockWithAirBonuses;

	protected Rigidbody rb;
	protected bool inSlidePlant;

	// Tutorial stuffs
	protected bool tutorialActive;
	protected bool tutorialWaitForInput;
	protected Input  tutorialWaitInput;
	protected int tutorialCounter;
	protected float tutorialNextTrackLen;
	protected float tutorialFreezeTrackLen;

	/// <summary>
	/// Coin magnet state saved just before a boost forces every magnet on, so
	/// DisableAllMagnetsForBoosts can leave a coin magnet that the player already had.
	/// </summary>
	protected bool wasCoinsMagnetActive;

	protected bool startingFromSaveMe;
	/// <summary>
	/// Meters run before dying, saved by QuitGame when going to save-me, so that GetMeters keeps
	/// counting from there after the resume.
	/// </summary>
	protected float metersBeforeSaveMe;
	protected int saveMeCounter;

	// Interface
	private void EnableAllMagnetsForBoosts() {
		BonusesManager.Instance.SetMagnetTarget(transform);
		wasCoinsMagnetActive = IsMagnetActiveFor(StrawberryBonus.Type.Coin);

		ActivateMagnetFor(StrawberryBonus.Type.Fruit);
		ActivateMagnetFor(StrawberryBonus.Type.Coin);
	}

	private void DisableAllMagnetsForBoosts() {
		DeactivateMagnetFor(StrawberryBonus.Type.Fruit);
		if(!wasCoinsMagnetActive)
			DeactivateMagnetFor(StrawberryBonus.Type.Coin);
		wasCoinsMagnetActive = false;
		BonusesManager.Instance.SetMagnetTarget(null);
	}

	/// <summary>
	/// Also cancels any buffered press of this input, so it cannot fire later when the input is
	/// enabled again.
	/// </summary>
	private void DisableInput(Input input) {
		disabledInputs |= 1 << (int)input;
		SetLastInputTime(input, -1f);
	}

	private void EnableInput(Input input) {
		disabledInputs &= ~(1 << (int)input);
	}

	/// <summary>
	/// Enables only the awaited input, since ActivateTutorial disabled all four, and starts slow
	/// motion through PlaySloMo until the swipe arrives.
	/// </summary>
	private void WaitForInput(Input input) {
		tutorialWaitForInput = true;
		tutorialWaitInput = input;
		EnableInput(input);
		TimeManager.Instance.MasterSource.PlaySloMo(0.1f, 0.2f);
	}

	/// <summary>
	/// LateUpdate may have set TimeMultiplier to 0; it is raised to 0.001 before the PlaySloMo(1f,
	/// 0.2f) ramp starts. The tutorial ends after the eighth completed action, when the counter
	/// reaches 8 and so matches the eight cases in LateUpdate.
	/// </summary>
	private void EndWaitForInput() {
		TimeManager.Instance.MasterSource.StopSloMo();
		if(TimeManager.Instance.MasterSource.TimeMultiplier < float.Epsilon)
			TimeManager.Instance.MasterSource.TimeMultiplier = 0.001f;
		TimeManager.Instance.MasterSource.PlaySloMo(1f, 0.2f);
		DisableInput(tutorialWaitInput);
		tutorialWaitForInput = false;
		Manager<StrawberryTutorialManager>.Get().ActionDone();
		tutorialCounter++;
		if(tutorialCounter == 8) {
			tutorialActive = false;
			this.gameObject.SendMessage("OnTutorialEnd");
			Manager<StrawberryTutorialManager>.Get().SendMessage("FinishIngameTutorial");
		}
	}

	/// <summary>
	/// Finds the slot that holds this input's id. For example, if sorting left lastInputIds as
	/// {2,0,1,3}, Input.Up (2) lives in slot 0.
	/// </summary>
	private void SetLastInputTime(Input input, float now) {
		lastInputTimes[Array.IndexOf(lastInputIds, (int)input)] = now;
	}

	private float GetLastInputTime(Input input) {
		return lastInputTimes[Array.IndexOf(lastInputIds, (int)input)];
	}

	public void EnableLeftRightInputs() {
		EnableInput(Input.Left);
		EnableInput(Input.Right);
	}

	public void DisableLeftRightInputs() {
		DisableInput(Input.Left);
		DisableInput(Input.Right);
	}
	
	public void EnableAllInputs() {
		EnableInput(Input.Left);
		EnableInput(Input.Right);
		EnableInput(Input.Up);
		EnableInput(Input.Down);
	}

	public void DisableAllInputs() {
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		DisableInput(Input.Up);
		DisableInput(Input.Down);
	}

	public void ActivateTutorial() {
		tutorialActive = true;
		tutorialWaitForInput = false;
		tutorialCounter = 0;
		tutorialNextTrackLen = tutorialBlockLen + tutorialBlockOffset;
		tutorialFreezeTrackLen = tutorialBlockLen + tutorialBlockOffset + 3.5f;

		DisableInput(Input.Down);
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		DisableInput(Input.Up);
		gameObject.SendMessage("OnTutorialBegin");
	}

	public override int GetDifficulty() {
		return difficulty;
	}

	/// <summary>
	/// Returns false whenever the player is down, whatever the mask holds; otherwise it tests the
	/// bit 1 &lt;&lt; bonusType.
	/// </summary>
	public bool IsMagnetActiveFor(StrawberryBonus.Type bonusType) {
		if(obstacleHit)
			return false;
		int bonusMask = 1 << (int)bonusType;
		return (bonusMask == (magnetBonusMask & bonusMask));
	}

	public void ActivateMagnetFor(StrawberryBonus.Type bonusType) {
		int bonusMask = 1 << (int)bonusType;
		magnetBonusMask |= bonusMask;
	}

	public void DeactivateMagnetFor(StrawberryBonus.Type bonusType) {
		int bonusMask = 1 << (int)bonusType;
		magnetBonusMask &= ~bonusMask;
	}

	public bool IsWateringCanActive() {
		return character.IsWateringCanActive();
	}

	public float GetSpeedFactor() {
		return speedFactor;
	}

	public float GetHalfSpeedFactor() {
		return halfSpeedFactor;
	}

	/// <summary>
	/// Multiplies the character's linear velocity by the current difficulty speedFactor.
	/// </summary>
	public float GetSpeed() {
		return character.linearVelocity * speedFactor;
	}

	public bool HasCollidedWithObstacle() {
		return obstacleHit;
	}

	public bool IsEvadingDown() {
		return StrawberryCharacter.State.EvadingDown == character.GetState();
	}

	public bool IsDown() {
		return StrawberryCharacter.State.ObstacleHit == character.GetState();
	}

	/// <summary>
	/// While running on a track token, the pivot is the track point at the given transversal,
	/// raised to ground height. During the butterfly, rainbow bridge or watering can it is the
	/// rigidbody position; off the track it is the transform position.
	/// </summary>
	public Vector3 GetCameraPivot(float currentTrasversal) {
		if(trackData.IsOnToken && isRunning) {
			if(character.IsOnButterfly() || character.IsOnRainbowBridge() || character.IsWateringCanActive())
				return rb.position;

			Vector3 tokenPosition, tokenTangent;
			trackData.Token.TrackBranch.EvaluateAt(trackData.TrackPosition, currentTrasversal, out tokenPosition, out tokenTangent);
			tokenPosition.y = character.GetGroundPosition().y;
			return tokenPosition;
		}
		return transform.position;
	}

	/// <summary>
	/// Starts the camera at 80% of the player's transversal with zero damping velocity, in a frame
	/// at the token position that faces the track tangent.
	/// </summary>
	public Matrix4x4 GetCameraFrame(ref float initialTrasversal, ref float initialVelocity) {
		if(trackData.IsOnToken && isRunning) {
			initialTrasversal = trackData.Trasversal * 0.8f;
			initialVelocity = 0.0f;
			return Matrix4x4.TRS(trackData.TokenPosition, Quaternion.LookRotation(trackData.TokenTangent, Vector3.up), Vector3.one);
		}
		return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
	}

	/// <summary>
	/// Damps the camera transversal toward 80% of the player's transversal, with smooth time 0.08
	/// and max speed 80, then evaluates the frame on the branch. The check here uses
	/// StrawberryGame.Instance.IsRunning() instead of isRunning.
	/// </summary>
	public Matrix4x4 GetCameraFrame(ref float currentTrasversal, ref float trasversalVelocity, float dt) {
		if(trackData.IsOnToken && StrawberryGame.Instance.IsRunning()) {
			currentTrasversal = Mathf.SmoothDamp(currentTrasversal, trackData.Trasversal * 0.8f, ref trasversalVelocity, 0.08f, 80.0f, dt);
			Vector3 tokenPosition, tokenTangent;
			trackData.Token.TrackBranch.EvaluateAt(trackData.TrackPosition, currentTrasversal, out tokenPosition, out tokenTangent);
			return Matrix4x4.TRS(tokenPosition, Quaternion.LookRotation(tokenTangent, Vector3.up), Vector3.one);
		}
		return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
	}

	/// <summary>
	/// For example, with 120 meters saved before save-me and a resume at TrackPosition 5,
	/// startTrackPos becomes -115, so this returns 120 at once and keeps growing from there.
	/// </summary>
	public float GetMeters() {
		return trackData == null ? 0.0f : trackData.TrackPosition - startTrackPos;
	}

	public int GetFruits() {
		return fruitsCount;
	}

	public int GetCoins() {
		return coinsCount;
	}

	public void SetCoins(int coins) {
		coinsCount = coins;
	}

	public float GetLastRunTime() {
		return lastRunTime;
	}

	public string GetLastKillingObstacle() {
		return killingObstacle;
	}

	public bool IsSwitchingDresses() {
		return isSwitchingDresses;
	}

	public GameObject GetBigButterfly() {
		return bigButterfly;
	}

	/// <summary>
	/// Starts the SwitchDress coroutine for the selected dress; the puppy is enabled with its skin
	/// only when that skin is owned, and is deactivated otherwise.
	/// </summary>
	public void ResetGraphics() {
		Dress dress = StrawberryShopItemsManager.Instance.GetSelectedDress();
		PuppySkin puppySkin = StrawberryShopItemsManager.Instance.GetSelectedPuppySkin();
		StartCoroutine(SwitchDress(dress.id));
		if(puppySkin.owned) {
			puppy.StartCoroutine(puppy.Enable(puppySkin.id));
		} else {
			puppy.gameObject.SetActive(false);
		}
	}

	public void OnEndCountdown() {
	}

	public float GetTimePassedSinceObstacleHit() {
		return obstacleHitTimeAcc;
	}

	public int GetSaveMeCounter() {
		return saveMeCounter;
	}

#region Message handling
	/// <summary>
	/// Maps every buffer slot back to its own id with no pending time and enables all inputs. A
	/// plain new game arms the cake popup timer at 0.5 s; a save-me restart increments
	/// saveMeCounter instead of zeroing it.
	/// </summary>
	private void StartGame(StrawberryGame.StartGameFlags flags) {
		// Messages are not guarateed in order for a game object, so
		// I enable the input handling only when the game starts
		for(int i = 0; i < 4; i++) {
			lastInputTimes[i] = -1.0f;
			lastInputIds[i] = i;
		}

		disabledInputs = 0;
		startingFromSaveMe = ((int)StrawberryGame.StartGameFlags.FromSaveme == ((int)flags & (int)StrawberryGame.StartGameFlags.FromSaveme));
		if((flags & StrawberryGame.StartGameFlags.WithStartScene) == StrawberryGame.StartGameFlags.WithStartScene) {
			gameObject.GetComponentInChildren<StrawberryShopItem>().SetupForStartScene();
		} else if(!startingFromSaveMe) {
			notifyCakeTimer = 0.5f;
		}
		if(startingFromSaveMe)
			saveMeCounter += 1;
		else
			saveMeCounter = 0;
	}

	/// <summary>
	/// Relies on startingFromSaveMe having been set by StartGame. For example, a run started at
	/// time 10, hit at 70 and down for 8 s resumes with runningStartTimeGame at 18, so at time 78
	/// the game clock still reads 60 s.
	/// </summary>
	private void StartRunning() {
		if(Manager<StrawberryTutorialManager>.Get().ingameTutorialActive) {
			ActivateTutorial();
		}

		magnetBonusMask = 0;
		wasCoinsMagnetActive = false;

		isRunning = true;
		runningStartTime = TimeManager.Instance.MasterSource.TotalTime;							// of this run (N-th save me or new run)
		if(!startingFromSaveMe) runningStartTimeGame = TimeManager.Instance.MasterSource.TotalTime;		// of all runs
		else runningStartTimeGame += obstacleHitTimeAcc;

		obstacleHit = false;
		obstacleHitTime = -1f;

		// Counts, speed factors and difficulty carry over on a save-me resume and are reset only
		// for a new run.
		if(!startingFromSaveMe) {
			fruitsCount = coinsCount = 0;
			speedFactor = halfSpeedFactor = 1.0f;
			difficulty = 0;
		}

		underObstacle = false;
		lowVelFlag = false;
		inSlidePlant = false;

		// trackData is reset and base.LateUpdate runs before TrackPosition is read for
		// startTrackPos.
		trackData.ResetData();
		// The character was correctly positioned by the StrawberryCharacter itself
		base.LateUpdate();
		startTrackPos = trackData.TrackPosition - (startingFromSaveMe? metersBeforeSaveMe : 0f);

		// Drops any evade window left over from before the resume.
		obstacleHitColl = null;
	}

	/// <summary>
	/// Registered as an onBlockChanged target only while riding the butterfly, and removed in
	/// OnButterflyEnd and QuitGame.
	/// </summary>
	private void OnBlockChanged(GameObject self) {
		StrawberryBlock blk = activeBlock as StrawberryBlock;
		encounteredBlockWithAirBonuses |= blk.HasAirBonuses();
		if(encounteredBlockWithAirBonuses && !blk.HasAirBonuses()) {
			gameObject.SendMessage("OnButterflyEnd");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnButterflyEnd");
		}
	}

	private void EndRunning() {
		StrawberryShopItem shopItem = gameObject.GetComponentInChildren<StrawberryShopItem>();
		if(shopItem.IsSetuppedForStartScene()) {
			shopItem.EndStartScene();
		}
		trackData.ResetData();
		isRunning = false;
		runningStartTime = -1f;
		tutorialActive = false;
		tutorialWaitForInput = false;
	}

	/// <summary>
	/// NotifySaveMe stays on the stack when quitting into save-me. The transform goes back to the
	/// position saved in Awake, and any butterfly is torn down.
	/// </summary>
	private void QuitGame(StrawberryGame.QuitGameFlags flags) {
		UIManager.Instance.RemovePopupFromStack("NotifyCakeAlmostAvail");
		UIManager.Instance.RemovePopupFromStack("NotifyCakeAvail");
		if(0 == (flags & StrawberryGame.QuitGameFlags.ToSaveMe))
			UIManager.Instance.RemovePopupFromStack("NotifySaveMe");
		this.transform.position = startPos;
		this.transform.rotation = startRot;
		inSlidePlant = false;
		if(bigButterfly != null) {
			onBlockChanged.RemoveTarget(gameObject);
			bigButterfly.GetComponent<StrawberryBigButterfly>().OnQuitGame();
			bigButterfly = null;
			encounteredBlockWithAirBonuses = false;
			BonusesManager.Instance.RemoveButterflyStripes();
		}
		if((flags & StrawberryGame.QuitGameFlags.ToSaveMe) == StrawberryGame.QuitGameFlags.ToSaveMe) {
			metersBeforeSaveMe = GetMeters();
		} else {
			metersBeforeSaveMe = 0f;
		}
	}

	/// <summary>
	/// Restarts both run clocks when the intro scene ends, so it counts toward neither difficulty
	/// nor run time; the 0.01 s timer makes the cake popup check fire on the next Update with no
	/// front popup.
	/// </summary>
	private void OnEndStartScene() {
		gameObject.GetComponentInChildren<StrawberryShopItem>().EndStartScene();
		runningStartTime = TimeManager.Instance.MasterSource.TotalTime;
		runningStartTimeGame = runningStartTime;
		lowVelFlag = false;
		notifyCakeTimer = 0.01f;
	}

	private void OnTutorialEnd() {
		EnableAllInputs();
		StrawberryTrack.Instance.OnTutorialEnd();
	}

	/// <summary>
	/// Ignored while down or while Up is disabled. It jumps at once if possible and otherwise
	/// buffers the press; in both cases a pending Down is cancelled so that opposite swipes never
	/// both fire.
	/// </summary>
	private void OnInputUp() {
		const int upMask = 1 << (int)Input.Up;
		if(obstacleHit || 0 != (disabledInputs & upMask))
			return;
		if(tutorialWaitForInput && tutorialWaitInput == Input.Up) {
			EndWaitForInput();
		}
		if(character.CanJump()) {
			character.Jump();
		} else {
			SetLastInputTime(Input.Up, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Down, -1f);
	}

	/// <summary>
	/// When the evade is not possible and the character is airborne, EnableExtraExtraG is called
	/// before the press is buffered; a pending Up is cancelled.
	/// </summary>
	private void OnInputDown() {
		const int downMask = 1 << (int)Input.Down;
		if(obstacleHit || 0 != (disabledInputs & downMask))
			return;
		if(tutorialWaitForInput && tutorialWaitInput == Input.Down) {
			EndWaitForInput();
		}
		if(character.CanEvadeDown()) {
			character.EvadeDown();
		} else {
			if(!character.IsOnGround()) {
				character.EnableExtraExtraG();
			}
			SetLastInputTime(Input.Down, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Up, -1f);
	}

	/// <summary>
	/// A swipe opposite to an evade in progress first tries to undo it; only then is a new evade or
	/// a buffered press used, and a pending Right is cancelled.
	/// </summary>
	private void OnInputLeft() {
		const int leftMask = 1 << (int)Input.Left;
		if(obstacleHit || 0 != (disabledInputs & leftMask))
			return;
		if(tutorialWaitForInput && tutorialWaitInput == Input.Left) {
			EndWaitForInput();
		}
		if(character.IsEvadingRightAndCanUndo()) {
			character.UndoEvadeLeftOrRight();
		} else if(character.CanEvadeLeft()) {
			character.EvadeLeft();
		} else {
			SetLastInputTime(Input.Left, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Right, -1f);
	}

	/// <summary>
	/// Mirrors OnInputLeft: it undoes a left evade first, then tries a right evade or buffers the
	/// press, and cancels a pending Left.
	/// </summary>
	private void OnInputRight() {
		const int rightMask = 1 << (int)Input.Right;
		if(obstacleHit || 0 != (disabledInputs & rightMask))
			return;
		if(tutorialWaitForInput && tutorialWaitInput == Input.Right) {
			EndWaitForInput();
		}
		if(character.IsEvadingLeftAndCanUndo()) {
			character.UndoEvadeLeftOrRight();
		} else if(character.CanEvadeRight()) {
			character.EvadeRight();
		} else {
			SetLastInputTime(Input.Right, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Left, -1f);
	}

	/// <summary>
	/// Names the obstacle from the collider of the pending evade window, if any; the low-speed path
	/// may leave it unset, which gives an empty name. The 7 removed characters are "(Clone)", so
	/// "Rock(Clone)" becomes "Rock". The save-me popup appears only while saveMeCounter is below
	/// the configured maximum.
	/// </summary>
	private void OnObstacleHit(Vector3 hitPoint) {
		obstacleHit = true;
		obstacleHitTime = TimeManager.Instance.MasterSource.TotalTime;
		obstacleHitTimeAcc = 0f;
		StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().PlayJingle();
		StrawberryGame.Instance.playerCamera.StartNoise(0.8f, 0.3f);
		// Runner is defeated
		StrawberryObstacle obstacle = obstacleHitColl == null? null : GameObjectExtensions.GetComponentInParents<StrawberryObstacle>(obstacleHitColl.gameObject);
		killingObstacle = obstacle == null? string.Empty : obstacle.name;
		if(killingObstacle.EndsWith("(Clone)")) {
			killingObstacle = killingObstacle.Substring(0, killingObstacle.Length - 7);
		}
		if(saveMeCounter < StrawberryDataLoader.Instance.saveMeData.maxCount) {
			UIManager.Instance.PushPopup("NotifySaveMe");
			if(StrawberryOmniataManager.Instance != null)
				StrawberryOmniataManager.Instance.TrackUiPopup ("save_me");
		}
	}

	private void OnBonusHit(StrawberryBonus.BonusHit hit) {
		switch(hit.type) {
		case StrawberryBonus.Type.Fruit:
			fruitsCount += hit.increment;
			break;
		case StrawberryBonus.Type.Coin:
			coinsCount += hit.increment;
			break;
		// Spawns the big butterfly on the ground under the player, facing the player's heading,
		// and resets the air-bonus tracking for OnBlockChanged.
		case StrawberryBonus.Type.Butterfly:
			gameObject.SendMessage("OnButterflyStart");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnButterflyStart");
			Transform tr = StrawberryTrack.Instance.Instantiate(StrawberryObjects.BigButterfly).transform;
			Vector3 pos = transform.position;
			pos.y = 0f;
			tr.transform.position = pos;
			tr.transform.rotation = transform.rotation;
			bigButterfly = tr.gameObject;
			encounteredBlockWithAirBonuses = false;
			break;
		case StrawberryBonus.Type.Rainbow:
			Vector3 bridgePos = transform.position;
			bridgePos.y = 0f;
			StrawberryRainbowBridge rainbowBridge = StrawberryTrack.Instance.Instantiate(StrawberryObjects.RainbowBridge).gameObject.GetComponent<StrawberryRainbowBridge>();
			// The second timing argument shrinks as speed grows: a duration of 5 at speedFactor
			// 1.5 gives 5 * 3 / 60 = 0.25.
			float duration = StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Rainbow);
			rainbowBridge.Spawn(bridgePos, transform.rotation, duration, duration * (3f / (40f * speedFactor)));
			gameObject.SendMessage("OnRainbowBridgeStart", rainbowBridge);
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnRainbowBridgeStart");
			break;
		case StrawberryBonus.Type.WateringCan:
			Vector3 flowerPos = transform.position;
			flowerPos.y = 0f;
			StrawberrySpringFlower flower = StrawberryTrack.Instance.Instantiate(StrawberryObjects.SpringFlower).gameObject.GetComponent<StrawberrySpringFlower>();
			flower.Spawn(flowerPos, transform.rotation);
			gameObject.SendMessage("OnWateringCanStart", flower);
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnWateringCanStart");
			break;
		}
	}

	/// <summary>
	/// Both boosts lock every input for their length and pull fruits and coins toward the player.
	/// </summary>
	private void OnRainbowBridgeStart(StrawberryRainbowBridge bridge) {
		DisableAllInputs();
		EnableAllMagnetsForBoosts();
	}

	private void OnRainbowBridgeEnd() {
		DisableAllMagnetsForBoosts();
		EnableAllInputs();
	}

	private void OnButterflyStart() {
		DisableAllInputs();
		onBlockChanged.AddTarget(this.gameObject, "OnBlockChanged");
		EnableAllMagnetsForBoosts();
	}

	private void OnJumpsOnButterfly() {
	}

	/// <summary>
	/// Re-enables only Up and Down; Left and Right stay as DisableAllInputs left them until
	/// something else enables them.
	/// </summary>
	private void OnButterflyEnd() {
		DisableAllMagnetsForBoosts();
		onBlockChanged.RemoveTarget(gameObject);
		bigButterfly.SendMessage("OnPlayerJumpsOffButterfly");
		bigButterfly = null;
		EnableInput(Input.Up);
		EnableInput(Input.Down);
		BonusesManager.Instance.RemoveButterflyStripes();
	}

	/// <summary>
	/// Does the same as a Down swipe, but skips the obstacleHit and disabled-input checks;
	/// inSlidePlant keeps OnCollisionEnter and the low-speed check from reacting during the slide.
	/// </summary>
	private void OnSlidePlantStart() {
		inSlidePlant = true;
		lowVelFlag = false;		// we need this to be sure that we do not hit an obstacle after the slide
		if(character.CanEvadeDown()) {
			character.EvadeDown();
		} else {
			if(!character.IsOnGround()) {
				character.EnableExtraExtraG();
			}
			SetLastInputTime(Input.Down, TimeManager.Instance.MasterSource.TotalTime);
		}
		// Moves the puppy on top of the player if it is enabled
		if(puppy != null && puppy.gameObject.activeInHierarchy)
			puppy.gameObject.SendMessage("OnSlidePlantStart");
	}

	private void OnSlidePlantJump() {
		if(puppy != null && puppy.gameObject.activeInHierarchy)
			puppy.gameObject.SendMessage("OnSlidePlantJump");
	}

	private void OnSlidePlantExit() {
		inSlidePlant = false;
	}

	/// <summary>
	/// Counts one coin through OnBonusHit and then spawns a visual coin 0.3 units above the
	/// rigidbody, which is sent the placing and StartGoingUp messages.
	/// </summary>
	private void OnJumpOnMushroom() {
		// Show the big coins
		StrawberryBonus.BonusHit hit;
		hit.doubled = false;
		hit.fromMagnet = false;
		hit.type = StrawberryBonus.Type.Coin;
		hit.increment = 1;
		gameObject.SendMessage("OnBonusHit", hit);

		GameObject coin = StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusCoin).gameObject;
		coin.transform.position = rb.position + Vector3.up * 0.3f;
		if(hit.doubled) {
			coin.transform.localScale *= 1.5f;
		}
		coin.SendMessage("PoolObject_AfterPlacing");
		coin.SendMessage("StrawberryBonus_AfterSetupBlockNode");
		coin.SendMessage("StartGoingUp", StrawberryBonus.Type.Coin);
	}

	/// <summary>
	/// The slow-motion multiplier shrinks as the game speeds up: with halfSpeedFactor 1.2 it is 0.9
	/// / 1.2 = 0.75, and queued slow motion brings it back to 1.
	/// </summary>
	private void OnWateringCanStart() {
		lowVelFlag = false;	// we need this to be sure that we do not hit an obstacle after the watering can
		DisableInput(Input.Up);
		DisableInput(Input.Down);
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		float timeMultiplier = 0.9f / halfSpeedFactor;
		TimeManager.Instance.MasterSource.PlaySloMo(timeMultiplier, 0.12f);
		TimeManager.Instance.MasterSource.QueueSloMo(timeMultiplier, 0.3f);
		TimeManager.Instance.MasterSource.QueueSloMo(1f, 0.4f);
		EnableAllMagnetsForBoosts();
	}

	private void OnWateringCanEnd() {
		DisableAllMagnetsForBoosts();
		EnableInput(Input.Up);
		EnableInput(Input.Down);
		EnableInput(Input.Left);
		EnableInput(Input.Right);
	}
#endregion

#region Unity messages
	/// <summary>
	/// Saves the spawn pose used by QuitGame and sets the identity mapping of the input buffer,
	/// which StartGame sets again.
	/// </summary>
	void Awake() {
		base.Awake();
		cachedGO = gameObject;
		character = gameObject.GetComponent<StrawberryCharacter>();
		startPos = this.transform.position;
		startRot = this.transform.rotation;
		// Not necessary as the first StartGame message will take case of this
		for(int i = 0; i < 4; i++) {
			lastInputTimes[i] = -1.0f;
			lastInputIds[i] = i;
		}

		rb = rigidbody;
	}

	void Start() {
		ResetGraphics();
	}

	/// <summary>
	/// Negative means disarmed; otherwise it counts down in UI time, and only while no popup is in
	/// front.
	/// </summary>
	private float notifyCakeTimer = -1.0f;

	void Update() {
		if(!isRunning)
			return;
		if(UIManager.Instance.FrontPopup == null && notifyCakeTimer >= 0.0f) {
			notifyCakeTimer -= UIManager.Instance.UITimeSource.DeltaTime;
			if(notifyCakeTimer < 0f && StrawberryRecipesManager.Instance.recipeToShowAfterReward.IsValid()) {
				if(StrawberryRecipesManager.Instance.recipeToShowAfterReward.almostAvail)
					UIManager.Instance.PushPopup("NotifyCakeAlmostAvail");
				else
					UIManager.Instance.PushPopup("NotifyCakeAvail");
			}
		}

		float masterTotalTime = TimeManager.Instance.MasterSource.TotalTime;

		// Update the game difficulty parameters
		speedFactor = Mathf.Min(2.2f, 1.0f + (masterTotalTime - runningStartTimeGame) * 0.008f);
		halfSpeedFactor = Mathf.Min(1.6f, 1f + (masterTotalTime - runningStartTimeGame) * 0.004f);
		difficulty = Mathf.Clamp(Mathf.FloorToInt(masterTotalTime - runningStartTimeGame), 0, 100);

		// If player is down we wait and then we trigger the reward page
		if(obstacleHit) {
			obstacleHitTimeAcc += TimeManager.Instance.MasterSource.DeltaTime;
			if(obstacleHitTime > 0f && masterTotalTime > obstacleHitTime + 2f
				&& !Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") && !Manager<UIManager>.Get().IsPopupInStack("SaveMeInAppPopup")
				&& !UISaveMeFlash.Instance.gameObject.activeInHierarchy) {
				lastRunTime = TimeManager.Instance.MasterSource.TotalTime - runningStartTimeGame;	// get the REAL time form the beginning, removing save me and pause time
				Manager<UIManager>.Get().GoToPage("RewardPage");
				obstacleHitTime = -1f;
				RateItManager.Instance.OnRunFinished();
			}
			return;
		}
		// Sorting by time puts empty slots (-1) first and handles pending inputs oldest first;
		// lastInputIds moves with them, so each time stays paired with its input.
		System.Array.Sort(lastInputTimes, lastInputIds);
		for(int i = 0; i < 4; i++) {
			float inputTime = lastInputTimes[i];
			Input input = (Input)lastInputIds[i];
			// An input inside the buffer window is performed and cleared when the character allows
			// it, and kept for the next frame otherwise; an expired input is cleared.
			if(inputTime >= 0f) {
				switch(input) {
				case Input.Up:
					if(masterTotalTime <= inputTime + inputBuffer) {
						if(character.CanJump()) {
							character.Jump();
							lastInputTimes[i] = -1f;
						}
					} else {
						lastInputTimes[i] = -1f;
					}
					break;
				case Input.Down:
					if(masterTotalTime <= inputTime + inputBuffer) {
						if(character.CanEvadeDown()) {
							character.EvadeDown();
							lastInputTimes[i] = -1f;
						}
					} else {
						lastInputTimes[i] = -1f;
					}
					break;
				case Input.Left:
					if(masterTotalTime <= inputTime + inputBuffer) {
						if(character.CanEvadeLeft()) {
							character.EvadeLeft();
							lastInputTimes[i] = -1f;
						}
					} else {
						lastInputTimes[i] = -1f;
					}
					break;
				case Input.Right:
					if(masterTotalTime <= inputTime + inputBuffer) {
						if(character.CanEvadeRight()) {
							character.EvadeRight();
							lastInputTimes[i] = -1f;
						}
					} else {
						lastInputTimes[i] = -1f;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// The double cross product projects the heading onto the ground plane, so the shadow lies flat
	/// on sloped ground; it sits 0.006 units along the normal to stay above the surface.
	/// </summary>
	void LateUpdate() {
		base.LateUpdate();
		Vector3 dir = trackData.IsOnToken && isRunning? trackData.TokenTangent : transform.forward;
		Vector3 normal = isRunning? character.GetGroundNormal() : Vector3.up;
		dir = Vector3.Cross(Vector3.Cross(normal, dir), normal).normalized;
		shadow.rotation = Quaternion.LookRotation(dir, normal);
		shadow.localPosition = character.GetLocalGroundPosition() + normal * 0.006f;

		// Check if we must wait for an input
		if(tutorialActive) {
			float trackPos = GetTrackPosition();
			// Prompts come every 20 track units; counters 0-1 ask for Up, 2-3 for Down, 4 and 7
			// for Right, 5-6 for Left. The counter moves on only in EndWaitForInput, so an
			// unanswered prompt is asked again at the next step.
			if(trackPos >= tutorialNextTrackLen) {
				switch(tutorialCounter) {
				case 0: case 1:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeUp);
					WaitForInput(Input.Up);
					break;
				case 2: case 3:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeDown);
					WaitForInput(Input.Down);
					break;
				case 4: case 7:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeRight);
					WaitForInput(Input.Right);
					break;
				case 5: case 6:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeLeft);
					WaitForInput(Input.Left);
					break;
				}
				tutorialNextTrackLen += tutorialBlockLen;
			}
			// 3.5 units past each prompt point, time stops completely if the swipe still hasn't
			// come; EndWaitForInput restarts it.
			if(trackPos >= tutorialFreezeTrackLen) {
				if(tutorialWaitForInput) {
					TimeManager.Instance.MasterSource.StopSloMo();
					TimeManager.Instance.MasterSource.TimeMultiplier = 0f;
				}
				tutorialFreezeTrackLen += tutorialBlockLen;
			}
		}
	}

	void OnCollisionEnter(Collision collision) {
		if(!isRunning || inSlidePlant)
			return;

		// Keeps the contact normal that points most upward, as the basis for the wall or
		// top-surface decision below.
		Vector3 normalMax = collision.contacts[0].normal.normalized;
		for(int i = 1, count = collision.contacts.Length; i < count; i++) {
			if(collision.contacts[i].normal.y > normalMax.y) {
				normalMax = collision.contacts[i].normal;
			}
		}

		bool resolve = isRunning && !obstacleHit;
		int collLayer = 1 << collision.gameObject.layer;
		// Any layer outside the character's ground mask counts as an obstacle; ground layers can
		// still be obstacles only under the stricter thresholds below.
		bool isObstacle = 0 == (collLayer & (int)character.groundMask);
		if(0 != ((int)obstaclesMask & collLayer)) {
			lastObstacleHitPoint = collision.contacts[0].point;
			float normalUp = Vector3.Dot(normalMax, Vector3.up);
			// Side hits: obstacles with normalUp up to 0.59, or near-vertical ground with normalUp
			// from -0.01 to 0.2. Facing backward means normalForward at most 0 for obstacles or at
			// most -0.4 for ground. Such contacts are never resolved, and one that faces the
			// player head-on (at most -0.8) opens an evade window if none is pending.
			if((normalUp <= 0.59f && isObstacle) || (normalUp <= 0.20f && normalUp >= -0.01f)) {
				float normalForward = Vector3.Dot(normalMax, transform.forward);
				if((normalForward <= 0.0f && isObstacle) || normalForward <= -0.4f) {
					resolve = false;
					if(normalForward <= -0.8f && !obstacleHit && obstacleHitColl == null) {
						if(isObstacle || !character.IsJumpingFromWateringCan()) {
							obstacleHitCollEnterTime = Time.fixedTime;
							obstacleHitColl = collision.collider;
							obstacleHitPoint = lastObstacleHitPoint;

							obstacleValidEvadeMoves = null;
							// A 0.15 s window with no valid moves is the default when no
							// StrawberryObstacle is found among the parents.
							obstacleValidEvadeTime = 0.15f;
							StrawberryObstacle obstacle = GameObjectExtensions.GetComponentInParents<StrawberryObstacle>(obstacleHitColl.gameObject);
							if(obstacle != null) {
								obstacleValidEvadeMoves = obstacle.validEvadeMoves;
								obstacleValidEvadeTime = obstacle.evadeTime;
							}
						}
					}
				}
			} else {
				// Top contacts on obstacles, or on surfaces with normalUp of 0.65 or more, are
				// left unresolved; a mushroom there bounces the character and notifies the player,
				// the puppy and the mushroom.
				if(isObstacle || normalUp >= 0.65f) {
					resolve = false;
				}
				StrawberryMushroom mushroom = collision.gameObject.GetComponent<StrawberryMushroom>();
				if(mushroom != null) {
					StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.JumpOnObstacle, (int)((StrawberryBlock)activeBlock).GetActiveEnvironment());
					character.JumpOnMushroom();
					this.gameObject.SendMessage("OnJumpOnMushroom");
					if(puppy != null && puppy.gameObject.activeInHierarchy)
						puppy.gameObject.SendMessage("OnJumpOnMushroom");
					collision.gameObject.SendMessage("OnJumpOnMushroom");
				}
			}
		}

		if(resolve) {
			character.ResolveCollision(normalMax, collision.relativeVelocity);
		}
	}

	/// <summary>
	/// Leaving the pending collider counts as a hit unless a valid evade happened no more than 0.15
	/// s before contact and the contact lasted at most the evade time. With contact at 10.00 s, an
	/// evade at 9.90 s passes and one at 9.80 s fails.
	/// </summary>
	void OnCollisionExit(Collision collision) {
		if(!isRunning)
			return;
		if(collision.collider == obstacleHitColl) {
			float lastValidEvadeTime = 0f;
			if(obstacleValidEvadeMoves != null) {
				foreach(StrawberryCharacter.Evade move in obstacleValidEvadeMoves)
					lastValidEvadeTime = Mathf.Max(lastValidEvadeTime, character.GetLastEvadeTime(move));
			}
			float collTime = Time.fixedTime - obstacleHitCollEnterTime;

			// If we didn't successfully evaded the obstacle and the hit is not pending
			if(lastValidEvadeTime < obstacleHitCollEnterTime - 0.15f || collTime > obstacleValidEvadeTime) {
				if(!obstacleHit) {
					gameObject.SendMessage("OnObstacleHit", obstacleHitPoint);
					obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.RequireReceiver);
				}
			}
			obstacleHitColl = null;
		}
	}

	/// <summary>
	/// Runs the same evade check while the contact lasts, and also fails it when the player moves
	/// backward along the track faster than 1 unit per second.
	/// </summary>
	void FixedUpdate() {
		if(!isRunning)
			return;
		if(Time.fixedDeltaTime < float.Epsilon)
			return;

		// Check low velocity touching
		float vt = Vector3.Dot(rb.velocity, trackData.TokenTangent);
		// The low-speed check starts only 0.2 s into the run and outside the start scene, rainbow
		// bridge, slide plant and watering can; a tangent speed at or below 1 for 0.2 s of fixed
		// time raises a hit.
		if(!lowVelFlag) {
			float timePassedSinceRunStart = TimeManager.Instance.MasterSource.TotalTime - runningStartTime;
			if(timePassedSinceRunStart > 0.2f && vt <= 1.0f && character.GetState() != StrawberryCharacter.State.StartScene
					&& !character.IsOnRainbowBridge() && !inSlidePlant && !character.IsWateringCanActive()) {
				lowVelFlag = true;
				lowVelEnterTime = Time.fixedTime;
			}
		} else if(vt > 1.0f) {
			lowVelFlag = false;
		} else if(!obstacleHit && Time.fixedTime - lowVelEnterTime >= 0.2f) {
			gameObject.SendMessage("OnObstacleHit", lastObstacleHitPoint);
			if(obstacleHitColl != null) {
				obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.RequireReceiver);
			}
		}

		// Check if we are still colliding with the current obstacle colliding
		if(obstacleHitColl != null) {
			float lastEvadeTime = 0.0f;
			if(obstacleValidEvadeMoves != null) {
				foreach(StrawberryCharacter.Evade move in obstacleValidEvadeMoves)
					lastEvadeTime = Mathf.Max(lastEvadeTime, character.GetLastEvadeTime(move));
			}
			float collTime = Time.fixedTime - obstacleHitCollEnterTime;

			// If we not successfully evaded the obstacle and the hit is not pending
			if(lastEvadeTime < obstacleHitCollEnterTime - 0.15f || collTime > obstacleValidEvadeTime || vt < -1.0f) {
				if(!obstacleHit) {
					gameObject.SendMessage("OnObstacleHit", obstacleHitPoint);
					obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.RequireReceiver);
				}
				obstacleHitColl = null;
			}
		}
	}

#endregion

#region Coroutines
	/// <summary>
	/// isSwitchingDresses stays true until the new dress is attached or an early exit happens;
	/// asking for the dress already worn exits with no change.
	/// </summary>
	public IEnumerator SwitchDress(string dress) {
		isSwitchingDresses = true;
		if(null == cachedGO) {
			isSwitchingDresses = false;
			yield break;
		}

		// Destroy the current dress, if any.
		StrawberryDress currDress = gameObject.GetComponentInChildren<StrawberryDress>();
		if(currDress != null && currDress.gameObject.GetComponent<StrawberryShopItem>().id == dress) {
			isSwitchingDresses = false;
			yield break;
		}
		if(currDress != null) {
			DestroyImmediate(currDress.gameObject, true);
			currDress = null;
		}

		// The old dress is destroyed immediately, and the coroutine then waits for the end of the
		// frame before building the new one.
		yield return new WaitForEndOfFrame();
		StrawberryShopItem shopItem;
		if(StrawberryShopItemsManager.Instance.TryGetShopItem(dress, out shopItem)) {
			shopItem = shopItem.Clone();
			shopItem.gameObject.tag = "PlayerDress";
			shopItem.gameObject.SetActive(true);
		} else {
			// load the dress from the scene
			AsyncOperation loadOp = Application.LoadLevelAdditiveAsync(dress);
			yield return loadOp;
			GameObject newSkin = GameObject.FindGameObjectWithTag("PlayerDress");
			shopItem = newSkin.GetComponent<StrawberryShopItem>();
			shopItem.id = dress;
		}
		shopItem.gameObject.GetComponent<StrawberryDress>().AttachToPlayer();
		isSwitchingDresses = false;
	}

#endregion
}
