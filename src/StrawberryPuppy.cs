/*
 * Moves a companion that follows the player. FixedUpdate steers a CharacterController toward a
 * point held relative to the player's rigidbody, adds animation root motion while a jump animation
 * plays, applies gravity in the air and then raycasts for ground. LateUpdate sums the animator's
 * per-frame root deltas for FixedUpdate to turn into velocities, and lays the shadow on the
 * ground. Update turns the body toward its travel direction and feeds the animator. Game messages
 * start and stop running and can first play a start scene, which holds off running until the
 * animator reaches its Running state; two coroutines swap or remove the attached skin.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Class that manage puppy controller
/// </summary>
[RequireComponent(typeof(TrackData))]
[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("TorroVex/Puppy/StrawberryPuppy")]
public class StrawberryPuppy : MonoBehaviour
{
	#region Public members
	
	public StrawberryPlayer player;
	public Transform		shadow;
	
	/// <summary>
	/// Follow point in the player's rotation frame, added to the player's rigidbody position.
	/// </summary>
	public Vector3	playerLocalTarget;
	/// <summary>
	/// Both limits are multiplied by the player's speed factor on every step.
	/// </summary>
	public float	maxVelocity;
	public float	maxAcceleration;
	
	#endregion
	
	#region Private members
	
	protected GameObject			cachedGO;
	protected StrawberryCharacter	playerChar;
	
	protected Vector3	startPos;
	protected Quaternion	startRot;
	
	/// <summary>
	/// Gates movement, turning and animator speed; during a start scene it stays false until the
	/// animator enters Running.
	/// </summary>
	protected bool		isRunning;
	
	protected TrackData			trackData;
	protected CharacterController	charCtrl;
	/// <summary>
	/// Set by GroundCheck; groundPosition, groundNormal and localGroundPos also position the
	/// shadow.
	/// </summary>
	protected bool		onGround;
	protected Vector3	groundPosition;
	protected Vector3	groundNormal;
	protected Vector3	localGroundPos;
	
	/// <summary>
	/// velocity is the move per second given to the controller; acceleration is SmoothDamp's
	/// velocity state for it.
	/// </summary>
	protected Vector3	velocity;
	protected Vector3	acceleration;
	protected Vector3	direction;
	
	/// <summary>
	/// Once a player hit sets it, steering stops until QuitGame clears it.
	/// </summary>
	protected bool		playerHit;
	
	/// <summary>
	/// Root motion summed in LateUpdate and consumed or discarded in each FixedUpdate.
	/// </summary>
	protected Vector3		totalDeltaPos;
	protected Quaternion	totalDeltaRot;
	
	protected bool		wasJumping;
	protected float		prevJumpVel;
	/// <summary>
	/// Animation velocity added on the last step, subtracted on the next so it does not pile up.
	/// </summary>
	protected Vector3	prevAnimVel;
	
	protected bool		isSwitchingSkin;
	
	// start scene
	protected float	startSceneTimer	= -1.0f;
	/// <summary>
	/// startSceneTimer above is -1 when no start scene is pending, otherwise the master total time
	/// at which it began.
	/// </summary>
	protected bool	showStartScene;
	protected bool	startSceneTriggedSent;
	
	// doubling
	protected float	nextDoublingTime	= float.MaxValue;
	
	// play with rocky
	public Animator	animator;
	public Transform	head;
	
	public ParticleSystem	fxBark;
	
	protected bool	inSlidePlant;
	
	#endregion
	
	#region Static members
	
	/// <summary>
	/// Parameter hashes; the state hashes below use full "Base Layer." paths so they match
	/// nameHash.
	/// </summary>
	public static int startRunningTrigger	= Animator.StringToHash("StartRunning");
	public static int jumpTrigger			= Animator.StringToHash("JumpTrigger");
	public static int onGroundFlag			= Animator.StringToHash("OnGround");
	public static int playerHitFlag			= Animator.StringToHash("PlayerHit");
	
	public static int jumpState			= Animator.StringToHash("Base Layer.Jumping");
	public static int landingState		= Animator.StringToHash("Base Layer.Landing");
	public static int idleState			= Animator.StringToHash("Base Layer.Idle");
	public static int runningState		= Animator.StringToHash("Base Layer.Running");
	
	#endregion
	
	#region Public methods
	
	public bool	IsSwitchingSkin()
	{
		return isSwitchingSkin;
	}
	
	// doubling
	public float	GetNextDoublingTime()
	{
		return nextDoublingTime;
	}
	
	public void	IncrementNextDoublingTime()
	{
		// Counts from now rather than adding to the previous value, so the next doubling is
		// minDeltaTime seconds away.
		nextDoublingTime = TimeManager.time + StrawberryDataLoader.Instance.puppyData.minDeltaTime;
	}
	
	#endregion
	
	#region Protected methods
	
	#region Game messages
	
	private void	StartGame(StrawberryGame.StartGameFlags flags)
	{
		
		// Bit test for WithStartScene; other flags are ignored here.
		showStartScene = ((flags & StrawberryGame.StartGameFlags.WithStartScene) == StrawberryGame.StartGameFlags.WithStartScene);
		if (showStartScene)
		{	
			gameObject.GetComponentInChildren<StrawberryShopItem>().SetupForStartScene();
		}
	}
	
	private void	StartRunning()
	{
		fxBark.Stop();
		fxBark.Clear();
		
		animator.ResetTrigger(jumpTrigger);
		animator.ResetTrigger(startRunningTrigger);
		
		// With a start scene, UpdateStartScene starts the running later, and doubling stays off
		// until OnEndStartScene turns it on.
		if (showStartScene)
		{
			isRunning = false;
			startSceneTimer = TimeManager.Instance.MasterSource.TotalTime;
			startSceneTriggedSent = false;
			
			animator.Play("StartScene1", 0, 0f);
			
			// disable doubling
			nextDoublingTime = float.MaxValue;
		}
		else
		{
			// Without a start scene the puppy runs at once from Idle and doubling is due
			// immediately.
			isRunning = true;
			
			animator.Play(idleState, 0, 0f);
			animator.SetTrigger(startRunningTrigger);
			
			// enable doubling
			nextDoublingTime = TimeManager.time;
		}
		// Ground contact is found again by the next GroundCheck; playerHit is not cleared here,
		// only in QuitGame.
		onGround = false;
		animator.SetBool(onGroundFlag, onGround);
		animator.SetBool(playerHitFlag, playerHit);
		
		// Drops velocity and SmoothDamp state left from the previous run.
		velocity	= Vector3.zero;
		acceleration	= Vector3.zero;
		direction	= Vector3.forward;
		
		inSlidePlant = false;
	}
	
	private void	EndRunning()
	{
		StrawberryShopItem dog = gameObject.GetComponentInChildren<StrawberryShopItem>();
		// Ends a start scene that is still set up when the run stops.
		if (dog.IsSetuppedForStartScene())
		{
			dog.EndStartScene();
		}
		
		isRunning = false;
		
		fxBark.Stop();
		fxBark.Clear();
	}
	
	private void	QuitGame(StrawberryGame.QuitGameFlags flags)
	{
		// Returns to the pose saved in Awake and clears start-scene state for the next game.
		transform.position = startPos;
		transform.rotation = startRot;
		
		showStartScene = false;
		startSceneTimer = -1.0f;
		startSceneTriggedSent = false;
		
		playerHit = false;
		onGround = false;
		animator.SetBool(onGroundFlag, onGround);
		animator.SetBool(playerHitFlag, playerHit);
		
		animator.ResetTrigger(jumpTrigger);
		animator.ResetTrigger(startRunningTrigger);
		animator.Play(idleState, 0, 0f);
	}
	
	#endregion
	
	private void	ExtractVelocitiesFromAnimation(float oodt, out Vector3 animLinVel, out Vector3 animAngVel)
	{
		// oodt is 1/dt: with a 0.02 fixed step, 0.02 of summed motion gives 0.02 * 50 = 1 unit per
		// second. Each sum is reset so it is used once.
		animLinVel = totalDeltaPos * oodt;
		totalDeltaPos = Vector3.zero;
		
		float angle;
		Vector3 axis;
		totalDeltaRot.ToAngleAxis(out angle, out axis);
		totalDeltaRot = Quaternion.identity;
		
		// The angle comes in degrees and becomes radians per second about the rotation axis.
		animAngVel = axis * angle * Mathf.Deg2Rad * oodt;
	}
	
	private void	GroundCheck()
	{
		bool wasOnGround = onGround;
		onGround = false;
		
		// Fallback when the ray misses: the track point, and a normal perpendicular to the tangent
		// in its vertical plane, so a level forward tangent gives straight up.
		groundPosition = trackData.TokenPosition;
		Vector3 tangent = (trackData.IsOnToken && isRunning) ? trackData.TokenTangent : transform.forward;
		groundNormal = Vector3.Cross(tangent, Vector3.Cross(Vector3.up, tangent)).normalized;
		
		// Casts from 0.1 above the pivot down 10 units; a hit within 0.3 of that origin, about 0.2
		// below the pivot, counts as grounded.
		Ray ray = new Ray(transform.position + Vector3.up * 0.1f, -Vector3.up);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 10.0f, playerChar.groundMask))
		{
			groundPosition = hit.point;
			groundNormal = hit.normal;
			if (hit.distance <= 0.3f)
			{
				onGround = true;
			}
		}
		
		// Ground point in the puppy's rotation frame, used by LateUpdate for the shadow.
		localGroundPos = Quaternion.Inverse(transform.rotation) * (groundPosition - transform.position);
		
		// On the step contact begins, vertical speed built up in the air is zeroed, and when
		// running the landing state cross-fades in over 0.05 s.
		if (wasOnGround != onGround && onGround)
		{
			velocity.y = 0.0f;
			if (isRunning)
			{
				animator.CrossFade(landingState, 0.05f);
			}
		}
	}
	
	private void	UpdateStartScene()
	{
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		// Fires StartRunning once, 0.3 s after the character's start-scene interval; with an
		// interval of 2, on the first frame past 2.3 s.
		if (startSceneTimer >= 0f && time - startSceneTimer > playerChar.startSceneInterval + 0.3f
			&& !startSceneTriggedSent)
		{
			animator.SetTrigger(startRunningTrigger);
			startSceneTriggedSent = true;
		}
		
		if (!isRunning && startSceneTriggedSent)
		{
			// Running begins when Running is the current or the next animator state, so movement
			// starts with the transition.
			if (animator.GetCurrentAnimatorStateInfo(0).nameHash == runningState
				|| animator.GetNextAnimatorStateInfo(0).nameHash == runningState)
			{
				// Start to run
				isRunning = true;
			}
		}
	}
	
	private void	OnEndStartScene()
	{
		// Starts running only if the animator is already in or entering Running; otherwise
		// isRunning is left as it is.
		if (animator.GetCurrentAnimatorStateInfo(0).nameHash == runningState
			|| animator.GetNextAnimatorStateInfo(0).nameHash == runningState)
		{
			// Start to run
			isRunning = true;
		}
		
		gameObject.GetComponentInChildren<StrawberryShopItem>().EndStartScene();
		
		// now we begin the doubling stuffs
		nextDoublingTime = TimeManager.time;
	}
	
	#region Play with Rocky
	
	private void	OnPlayerJump()
	{
		animator.SetTrigger(jumpTrigger);
		prevJumpVel = 0f;
	}
	
	private void	OnJumpOnMushroom()
	{
		// Restarts the jump state from its first frame instead of waiting for a triggered
		// transition.
		animator.Play(jumpState, 0, 0f);
		prevJumpVel = 0f;
	}
	
	private void	OnPlayerObstacleHit()
	{
		// Player hit an obstacle
		velocity = Vector3.zero;
		// With the velocity zeroed and the flag set, FixedUpdate no longer steers toward the
		// player.
		playerHit = true;
	}
	
	private void	OnSlidePlantStart()
	{
		// While set, the follow target's world x is pinned to the player's.
		inSlidePlant = true;
	}
	
	private void	OnSlidePlantJump()
	{
		inSlidePlant = false;
	}
	
	private void	OnPuppyBark()
	{	
		// Play the bark anim and sound
		animator.SetTrigger(jumpTrigger);
		prevJumpVel = 0f;
		
		// The bark reuses the jump trigger and plays the bark particles, child systems included,
		// at 0.75 speed.
		fxBark.playbackSpeed = 0.75f;
		fxBark.Play(true);
	}
	
	#endregion
	
	#endregion
	
	#region Unity loop
	
	void	Awake()
	{
		// Get cached GameObject.
		cachedGO = gameObject;
		
		// Get player.
		playerChar = player.gameObject.GetComponent<StrawberryCharacter>();
		
		// Save start position and rotation
		startPos = transform.position;
		// Restored by QuitGame.
		startRot = transform.rotation;
		
		// Init track data.
		trackData = gameObject.GetComponent<TrackData>();
		
		// Init character data
		charCtrl	= gameObject.GetComponent<CharacterController>();
		
		// Init animation data
		totalDeltaPos = Vector3.zero;
		totalDeltaRot = Quaternion.identity;
		prevAnimVel = Vector3.zero;
	}
	
	void	FixedUpdate()
	{
		// Without an animator nothing moves; a zero fixed step is skipped so 1/dt is never
		// infinite.
		if (null == animator)
		{
			return;
		}
		if (Time.fixedDeltaTime < float.Epsilon)
		{
			return;
		}
		
		// A jump counts while the Jumping state is in its first loop or the animator is moving
		// into it.
		bool inJumpState = ((animator.GetCurrentAnimatorStateInfo(0).nameHash == jumpState 
			&& animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
			|| animator.GetNextAnimatorStateInfo(0).nameHash == jumpState);
		
		Vector3 animLinVel = Vector3.zero;
		Vector3 animAngVel = Vector3.zero;
		if (inJumpState)
		{
			ExtractVelocitiesFromAnimation(1.0f / Time.fixedDeltaTime, out animLinVel, out animAngVel);
		}
		else
		{
			// Outside jumps root motion is discarded, so a later jump starts from a fresh sum.
			totalDeltaPos = Vector3.zero;
			totalDeltaRot = Quaternion.identity;
		}
		
		// Pause and a near-zero time multiplier skip movement, the wasJumping update and the
		// ground check; the root-motion sums were already cleared above.
		if (TimeManager.Instance.MasterSource.IsPaused || TimeManager.Instance.MasterSource.TimeMultiplier < 0.0001f)
		{
			return;
		}
		
		if (isRunning)
		{
			float dt = Time.fixedDeltaTime;
			
			// Removes last step's animation velocity before steering; on the first step after a
			// jump ends it is left in, so the puppy keeps that motion.
			if (!wasJumping || inJumpState)
			{
				velocity -= prevAnimVel;
			}
			// Vertical speed is set aside and put back unless on the rainbow bridge, so on normal
			// ground steering acts only horizontally.
			float vY = velocity.y;
			
			// position control
			Vector3 pos = transform.position;
			
			Vector3	playerPos = player.rigidbody.position;
			if (!playerHit)
			{
				Vector3 target = playerPos + player.rigidbody.rotation * playerLocalTarget;
				if (inSlidePlant)
				{
					target.x = player.rigidbody.position.x;
				}
				
				// Steering example: 0.5 units from the target gives 5 after the x10 gain; with
				// maxVel 8 and player speed 10, adding 10 forward and clamping gives a speed of 8.
				Vector3 next = target - pos;
				float maxVel = maxVelocity * player.GetSpeedFactor();
				if (!playerChar.IsOnRainbowBridge())
				{
					next.y = 0f;
				}
				next = Vector3.ClampMagnitude(next * 10f, maxVel);
				
				if (playerChar.IsOnRainbowBridge())
				{
					// On the bridge the player's speed follows the bridge tangent, and the
					// vertical part of the gap is steered as well.
					next += playerChar.GetRainbowBridgeTangent() * player.GetSpeed();
				}
				else
				{
					next += player.transform.forward * player.GetSpeed();
				}
				next = Vector3.ClampMagnitude(next, maxVel);
				
				// 0.01 smoothing time with maxAcceleration * speed factor as the cap, which limits
				// how fast the velocity can change per second.
				velocity = Vector3.SmoothDamp(velocity, next, ref acceleration, 
					0.01f, maxAcceleration * player.GetSpeedFactor(), dt);
			}
				
			if (!playerChar.IsOnRainbowBridge())
			{
				velocity.y = vY;
			}
			
			// anim control
			velocity += animLinVel;
			prevAnimVel = animLinVel;
			
			// Gravity plus extraGravity along up applies only in the air, outside a jump animation
			// and off the bridge.
			if (!onGround && !inJumpState && !playerChar.IsOnRainbowBridge())
			{
				velocity += Physics.gravity * dt;
				velocity += Vector3.up * playerChar.extraGravity * dt;
			}
			
			charCtrl.Move(velocity * dt);
		}
		
		// Read on the next step to decide whether prevAnimVel is removed.
		wasJumping = inJumpState;
		
		// Runs after the move, so ground state matches the new position.
		GroundCheck();
	}
	
	void	Update()
	{
		if (isRunning)
		{
			Vector3 dir	= new Vector3(velocity.x, 0f, velocity.z);
			
			// Only turns when horizontal speed is at least 1 unit per second, so slow drift or
			// standing still keeps the heading.
			if (dir.sqrMagnitude >= 1.0f)
			{
				// Smooth direction
				// RotateTowards takes its step in radians.
				direction = Vector3.RotateTowards(direction, dir.normalized, 90f * Mathf.Deg2Rad * TimeManager.Instance.MasterSource.DeltaTime, 0f);
				transform.LookAt(transform.position + direction, Vector3.up);
			}
		}
		
		if (null == animator)
		{
			return;
		}
		
		UpdateStartScene();
		
		// While running, animation plays at half the player's speed factor; otherwise at normal
		// speed.
		animator.speed = (isRunning) ? player.GetHalfSpeedFactor() : 1f;
		animator.SetBool(onGroundFlag, onGround);
		animator.SetBool(playerHitFlag, playerHit);
	}
	
	void	LateUpdate()
	{
		// Paused frames skip the track, the shadow and root-motion summing.
		if (TimeManager.Instance.MasterSource.IsPaused || TimeManager.Instance.MasterSource.TimeMultiplier < 0.0001f)
		{
			return;
		}
		
		// Update track
		trackData.ForceUpdate();
		
		// update shadow
		Vector3 tangent	= (trackData.IsOnToken && isRunning) ? trackData.TokenTangent : transform.forward;
		Vector3 groundNormal	= (isRunning) ? this.groundNormal : Vector3.up;
		tangent = Vector3.Cross(Vector3.Cross(groundNormal, tangent), groundNormal).normalized;
		shadow.rotation	= Quaternion.LookRotation(tangent, groundNormal);
		// The 0.006 offset along the normal lifts the shadow just off the surface.
		shadow.localPosition	= localGroundPos + groundNormal * 0.006f;
		
		// Accumulate animation translation and rotation
		if (null == animator)
		{
			return;
		}
		// Sums root motion every frame until the next FixedUpdate reads or clears it, since frames
		// and fixed steps do not pair one to one.
		totalDeltaPos += animator.deltaPosition;
		totalDeltaRot *= animator.deltaRotation;
	}
	
	#region switch skin methods
	
	// Enable method
	public IEnumerator	Enable(string skin)
	{
		// Every exit path clears this flag, so callers can poll IsSwitchingSkin until the switch
		// finishes.
		isSwitchingSkin = true;
		
		// cachedGO is set in Awake; before that the coroutine ends without switching.
		if (null == cachedGO)
		{
			isSwitchingSkin = false;
			yield break;
		}
		
		// Enable object
		gameObject.SetActive(true);
		
		// Test if asset was already loaded
		StrawberryPuppySkin currSkin = gameObject.GetComponentInChildren<StrawberryPuppySkin>();
		if (currSkin != null)
		{
			// The requested skin is already attached, so nothing changes.
			if (currSkin.gameObject.GetComponent<StrawberryShopItem>().id == skin)
			{
				isSwitchingSkin = false;
				yield break;
			}
			// remove skin go from hierarchy
			DestroyImmediate(currSkin.gameObject, true);
			currSkin = null;
		}
		
		// wait for end of last frame
		yield return new WaitForEndOfFrame();
		
		// Get asset
		StrawberryShopItem shopItem;
		// A skin known to the shop manager is cloned, tagged and activated; otherwise a scene
		// named by the skin id is loaded additively and its object tagged PuppySkin is taken, so
		// that scene must hold one.
		if (StrawberryShopItemsManager.Instance.TryGetShopItem(skin, out shopItem))
		{
			shopItem = shopItem.Clone();
			shopItem.gameObject.tag = "PuppySkin";
			shopItem.gameObject.SetActive(true);
		}
		else
		{
			// Load asset
			AsyncOperation loadOp = Application.LoadLevelAdditiveAsync(skin);
			yield return loadOp;
			
			GameObject newSkin = GameObject.FindGameObjectWithTag("PuppySkin");
			shopItem = newSkin.GetComponent<StrawberryShopItem>();
			shopItem.id = skin;
		}
		
		// Attach it
		StrawberryPuppySkin puppySkin = shopItem.gameObject.GetComponent<StrawberryPuppySkin>();
		// Attaching is done by the skin component itself.
		puppySkin.AttachToPuppy();
		isSwitchingSkin = false;
	}
	
	// Disable method
	public IEnumerator	Disable()
	{
		isSwitchingSkin = true;
		
		if (null == cachedGO)
		{
			isSwitchingSkin = false;
			yield break;
		}
		
		// Test if asset was already loaded
		StrawberryPuppySkin currSkin = gameObject.GetComponentInChildren<StrawberryPuppySkin>();
		if (currSkin != null)
		{
			// remove skin go from hierarchy
			DestroyImmediate(currSkin.gameObject, true);
			currSkin = null;
		}
		
		// Disable object
		gameObject.SetActive(false);
		
		isSwitchingSkin = false;
	}
	#endregion
	
	#endregion
}
