using SBS.Math;

using UnityEngine;

/// <summary>
/// Main controller for the player character.
/// It includes physics, animations and collision detection.
/// </summary>
[AddComponentMenu("TorroVex/Player/StrawberryCharacter")]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class StrawberryCharacter : MonoBehaviour {
    public enum Evade {
        Left,
        Right,
        Down,
        Up,
        Count
    }
    public enum State {
        Idle,
        StartScene,
        RunningStraight,
        EvadingLeft,
        EvadingRight,
        EvadingDown,
        ObstacleHit,
        OnButterfly
    }

    // Unity-exposed public variables

    /// <summary>
    /// The forces the character exerts on himself (obviously only exerted when idle).
    /// Higher forces will pull or push the character faster if he's off tracks.
    /// </summary>
    public Vector2 forces = new Vector2(2.0f, 2.0f);
    /// <summary>
    /// The decelerations applied to the computed forces.
    /// Higher decelerations will smooth the overall actions resulting in no forces
    /// when the character is moving as desired.
    /// </summary>
    public Vector2 damping = new Vector2(0.1f, 0.2f);
    /// <summary>
    /// The maximum accelerations (scalar) that this character can have
    /// </summary>
    public Vector2 maxAccelerations = new Vector2(2.0f, 2.0f);
    /// <summary>
    /// Ground mask for ground checking (casting)
    /// </summary>
    public LayerMask groundMask;
    /// <summary>
    /// Gravity to add to the rigid body independently of mass
    /// </summary>
    public float extraGravity;
    /// <summary>
    /// Reference to the animator (it has to be placed manually inside the inspector)
    /// </summary>
    public Animator animator; // reference to the animator (has to be set manually in the editor)
    /// <summary>
    /// The number of impulses with the resulting amount of force that the character applies on an evade
    /// </summary>
    public int numJumpImpulses = 5;
    /// <summary>
    /// The character's capsule height factor when crouching
    /// </summary>
    public float crouchHeightFactor = 0.5f;
    /// <summary>
    /// The base value of the player's jump power
    /// </summary>
    public float jumpPower = 12.0f;
    /// <summary>
    /// A factor that pushes the character towards the ground.
    /// Basically prevents the player from slowly taking off in
    /// the air when running over a ramp. The jump power needs to
    /// be bigger to take off.
    /// </summary>
    public float groundStickyEffect = 5.0f;
    /// <summary>
    /// The value that offsets left and right jumps.
    /// Actually interpolates betweens -0.5 and 0.5 while running
    /// to alternate jump legs
    /// </summary>
    public float runCycleLegOffset = 0.20f;
    /// <summary>
    /// Animation speed multiplier used to synchronize the
    /// animation speed with player speed.
    /// </summary>
    public float animSpeedMultiplier = 1.0f;
    /// <summary>
    /// The default forward, lateral velocity
    /// </summary>
    public float linearVelocity = 12.0f;
    /// <summary>
    /// The lateral bounce factor when hitting an obstacle
    /// </summary>
    public float lateralBounce = 1.0f;
    /// <summary>
    /// The lateral rebound factor when hitting an obstacle
    /// </summary>
    public float lateralRebound = 1.0f;
    /// <summary>
    /// Start scene interval in seconds. After such period the start scene will end.
    /// </summary>
    public float startSceneInterval = 3.0f;

    /// <summary>
    /// Initial velocity on the lateral axis when evading
    /// </summary>
    public const float lateralVelAtStart = 20.0f;

    /// <summary>
    /// This checks if the character has arrived on its lane
    /// </summary>
    protected const float trasversalEpsilon = 0.025f;

    protected Rigidbody rb; // reference to the rigid body
    protected CapsuleCollider capsule; // reference to the collider
    protected TrackData trackData; // the trackdata object associated to this character
    protected StrawberryPlayer player; // the player object of this character

    // animation data
    protected Vector3 totalDeltaPos;
    protected Quaternion totalDeltaRot;
    protected float originalHeight;

    protected bool isRunning; // has to be false to make the character stop
    protected State state; // use the State enum
    protected bool onGround;
    protected int jumpImpulseCounter;
    protected float lastAirTime; // last time the character was in the air
    protected int prevTargetLain = 1;
    protected int targetLain = 1; // leftmost = 0, mid = 1 (default position), rightmost = 2
    protected float[] lastEvadePhysTime = new float[(int)Evade.Count];
    protected bool jumped; // if true the next OnGround = true will be ignored (jump just ended, on ground = true during evade)
    protected bool waitForStateChange; // if true the caracter has just been set to evade left or right (waits for the next animator.GetCurrentStateInfo().nameHash != 0)
    protected bool waitForCrossFade; // if true the caracter has just been set to evade left or right (waits for the next animator.GetNextStateInfo().nameHash = 0)
    protected float lastEvadeTime;
    protected float prevLatMovement; // when evading while jumping this stores the previous transition value
    protected float extraGMult = 1.0f; // extra gravity multiplier (while jumping on flower)
    protected Vector3 prevRbPos; // rb previous position
    protected Vector3 groundPosition;
    protected Vector3 groundNormal;
    protected Vector3 localGroundPos;
    protected bool undoEvadeValid; // if true an evade left or right can be undone by an evade right or left
    protected bool onButterfly; // if true the player is on the butterfly
    protected bool onButterflyEnding; // if true the player is on the butterfly ending
    protected bool onButterflyEnabledInputs; // if true the butterfly inputs have been enabled already
    protected bool extraExtraG; // if true the character hit the ground so hard that he needs an additional impulse (old gravity behaviour)
    protected float extraGVel; // velocity of extra gravity (in air VS on flower options)
    protected float jumpLeg; // this indicates the final leg position of a jump.
    protected bool showStartScene; // if true the start run scene is shown at the beginning
    protected float startSceneTimer = -1.0f; // the start scene timer
    protected bool startSceneTriggedSent; // if true the start trigged has already been sent
    protected StrawberryRainbowBridge rainbowBridge; // set to non null to indicate that the character is running on rainbow bridge
    protected float bridgeSpace; // the space on the rainbow bridge
    protected StrawberrySpringFlower springFlower; // if != null the character is suspended on a spring flower
    protected Vector3 springFlowerLocalPos; // position of the character relative to the spring flower head
    protected bool springFlowerJumped; // true if the player jumped from the spring flower
    protected float prevTrasversal; // the trasversal reached on the last physics step

    // animator hash strings
    public static int runningState = Animator.StringToHash("Base Layer.Running");
    public static int evadeLeftState = Animator.StringToHash("Base Layer.EvadeLeft");
    public static int evadeRightState = Animator.StringToHash("Base Layer.EvadeRight");
    public static int evadeDownState = Animator.StringToHash("Base Layer.EvadeDown");
    public static int airborneState = Animator.StringToHash("Base Layer.Airborne");
    public static int obstacleHitState = Animator.StringToHash("Base Layer.ObstacleHit");
    public static int butterflyStartState = Animator.StringToHash("Base Layer.ButterflyStart");
    public static int butterflyLoopState = Animator.StringToHash("Base Layer.ButterflyLoop");
    public static int butterflyEndState = Animator.StringToHash("Base Layer.ButterflyEnd");

    public static int onGroundFlag = Animator.StringToHash("OnGround");
    public static int jumpLegValue = Animator.StringToHash("JumpLeg");
    public static int lateralMovementValue = Animator.StringToHash("LateralMovement");
    public static int flourishWeightValue = Animator.StringToHash("FlourishWeight");
    public static int startRunningTrigger = Animator.StringToHash("StartRunning");
    public static int evadeLeftTrigger = Animator.StringToHash("EvadeLeftTrigger");
    public static int evadeRightTrigger = Animator.StringToHash("EvadeRightTrigger");
    public static int evadeDownTrigger = Animator.StringToHash("EvadeDownTrigger");
    public static int obstacleHitTrigger = Animator.StringToHash("ObstacleHitTrigger");
    public static int jumpOnButterflyTrigger = Animator.StringToHash("JumpOnButterflyTrigger");
    public static int jumpOffButterflyTrigger = Animator.StringToHash("JumpOffButterflyTrigger");

    public static float[] lainTrasversals = new float[] { -0.6f, 0.0f, 0.6f };

    /// <summary>
    /// Extracts the velocities from the animator's stored deltas.
    /// The animation is assumed to move the character, thus the velocity needed
    /// to move the character around independently of the animation velocity is computed.
    /// </summary>
    /// <param name="oodt">The inverse delta time</param>
    /// <param name="animLinVel">Output linear animation velocity</param>
    /// <param name="animAngVel">Output angular animation velocity (stored in an axis, magnitude is radians per seconds)</param>
    private void ExtractVelocitiesFromAnimation(float oodt, out Vector3 animLinVel, out Vector3 animAngVel) {
        animLinVel = totalDeltaPos * oodt;
        totalDeltaPos = Vector3.zero;

        float ang;
        Vector3 axis;
        totalDeltaRot.ToAngleAxis(out ang, out axis);
        totalDeltaRot = Quaternion.identity;
        animAngVel = axis * ang * Mathf.Deg2Rad * oodt;
    }

    /// <summary>
    /// Applies physical forces and operations in order to move the character
    /// around.
    /// </summary>
    /// <param name="targetTrasversal">The trasversal the character has to reach</param>
    /// <param name="snapOnTarget">If true the character snaps on the target once it passes it</param>
    private void ApplyForces(float targetTrasversal, bool snapOnTarget) {
        float dt = Time.fixedDeltaTime;
        float oodt = 1.0f / dt;

        float currTransversal = trackData.Trasversal;
        Vector3 animLinVel, animAngVel;
        ExtractVelocitiesFromAnimation(oodt, out animLinVel, out animAngVel);

        Vector3 rbVel = rb.velocity;
        Vector3 tokenTangent = trackData.TokenTangent;

        Vector3 trasversalDir = Vector3.Cross(Vector3.up, tokenTangent).normalized;
        Vector3 forwardDir = Vector3.Cross(tokenTangent, trasversalDir);
        Vector3 gravityDir = Vector3.Cross(trasversalDir, groundNormal).normalized;

        Vector2 currVel = new Vector2(Vector3.Dot(rbVel, trasversalDir), Vector3.Dot(rbVel, gravityDir));
        Vector2 localForces = Vector2.zero;

        // Adds the rigidbody's offset from the token centre, in half-widths, so a token of width 4
        // with a 1 unit offset adds 0.5 and the result lines up with lainTrasversals.
        currTransversal += Vector3.Dot(rb.position - trackData.TokenPosition, trasversalDir) * 2.0f / trackData.Token.width;

        // Frame-rate independent damping: the fraction of velocity kept over dt is (1 -
        // damping)^dt, so with damping.x = 0.1 and dt = 0.02 about 0.2% of the lateral speed is
        // removed per step whatever the step length.
        localForces.x -= currVel.x * (1.0f - Mathf.Pow(1.0f - damping.x, dt)) * oodt;
        localForces.y -= currVel.y * (1.0f - Mathf.Pow(1.0f - damping.y, dt)) * oodt; // adjust gravity

        // After an obstacle hit the forward term only brakes (no linearVelocity target), so the
        // character does not speed up again while the hit plays.
        if (state == State.ObstacleHit) {
            float toMoveTransversal = targetTrasversal - currTransversal;
            // The sign of the remaining distance flips against the distance from the previous step
            // only once the target has been passed; then the lateral velocity is cancelled and the
            // body is moved exactly onto the lane.
            if (snapOnTarget && toMoveTransversal * (targetTrasversal - prevTrasversal) < 0.0f) { // check if we snapped on the destination
                localForces.x = 0.0f;
                localForces.y -= currVel.y * forces.y;
                rb.AddForce(-currVel.x * trasversalDir, ForceMode.VelocityChange);
                currTransversal = targetTrasversal;

                Vector3 newPos = rb.position;
                // Converts the remaining trasversal back to world units: trasversal 1 is half the
                // token width.
                newPos += toMoveTransversal * trackData.Token.width * 0.5f * trasversalDir;
                rb.MovePosition(newPos);
            } else {
                localForces.x += toMoveTransversal * forces.x;
                localForces.y -= currVel.y * forces.y;
                // Moving toward the target uses lateralRebound and moving away uses lateralBounce,
                // so the two inspector values tune approach and overshoot separately.
                if (toMoveTransversal * currVel.x >= 0.0f) {
                    localForces.x -= lateralRebound * currVel.x;
                } else {
                    localForces.x -= lateralBounce * currVel.x;
                }
            }
        } else {
            float toMoveTransversal = targetTrasversal - currTransversal;
            if (snapOnTarget && toMoveTransversal * (targetTrasversal - prevTrasversal) < 0.0f) { // check if we snapped on the destination
                localForces.x = 0.0f;
                localForces.y += (linearVelocity * player.GetSpeedFactor() - currVel.y) * forces.y;
                rb.AddForce(-currVel.x * trasversalDir, ForceMode.VelocityChange);
                currTransversal = targetTrasversal;

                Vector3 newPos = rb.position;
                newPos += toMoveTransversal * trackData.Token.width * 0.5f * trasversalDir;
                rb.MovePosition(newPos);
            } else {
                localForces.x += toMoveTransversal * forces.x;
                localForces.y += (linearVelocity * player.GetSpeedFactor() - currVel.y) * forces.y;
                if (toMoveTransversal * currVel.x >= 0.0f) {
                    localForces.x -= lateralRebound * currVel.x;
                } else {
                    localForces.x -= lateralBounce * currVel.x;
                }
            }
        }
        // Read on the next step by the snap test and by lane checks in FixedUpdate and
        // GetTargetTrasversalDistance, so it must be stored before the clamp and the force.
        prevTrasversal = currTransversal;

        // Clamp keeps one step's correction bounded even when the lane is far, for example right
        // after an undo.
        localForces.x = Mathf.Clamp(localForces.x, -maxAccelerations.x, maxAccelerations.x);
        localForces.y = Mathf.Clamp(localForces.y, -maxAccelerations.y, maxAccelerations.y);

        rb.AddForce(localForces.x * trasversalDir + localForces.y * gravityDir, ForceMode.Acceleration);

        if (onButterfly) {
            int currState = animator.GetCurrentAnimatorStateInfo(0).nameHash;
            int nextState = animator.GetNextAnimatorStateInfo(0).nameHash;
            // While the butterfly clips play, vertical velocity follows the animation root motion;
            // x and z are left to the lane and speed forces above.
            if (currState == butterflyStartState  || nextState == butterflyStartState ||
                currState == butterflyLoopState   ||
                currState == butterflyEndState) {
                Vector3 rvDiff = animLinVel - rb.velocity;
                rvDiff.x = rvDiff.z = 0.0f;
                rb.AddForce(rvDiff, ForceMode.VelocityChange);
            }
        }
        else if (jumpImpulseCounter > 0) { // process jump impulses
            rb.AddForce(forwardDir * jumpPower / (numJumpImpulses * Time.fixedDeltaTime), ForceMode.Acceleration);
            jumpImpulseCounter--;
        } else if (!onGround || jumpImpulseCounter == 0) {
            if (!onGround && jumpImpulseCounter < 0) {
                if (extraExtraG) {
                    // k is the height above ground mapped to 0..1 over 2 units, so the gravity
                    // multiplier rises from 2 at the ground toward 96 at 2 units up.
                    float k = Mathf.Clamp(rb.position.y - groundPosition.y, 0.0f, 2.0f) * 0.5f;
                    extraGMult = Mathf.SmoothDamp(extraGMult, Mathf.Lerp(2.0f, 96.0f, k), ref extraGVel, 0.01f, 200.0f, Time.fixedDeltaTime);
                }
                rb.AddForce(Vector3.up * extraGravity * extraGMult * player.GetHalfSpeedFactor(), ForceMode.Acceleration);
            }
            jumpImpulseCounter = -1; // this is necessary for other stuff to work
        } else if (jumpImpulseCounter < 0 && Vector3.Dot(rbVel, groundNormal) > 0.0f) { // push character towards the ground (increases as speed increases) (this gives the effect of running on slopes)
            rb.AddForce(Vector3.up * player.GetHalfSpeedFactor() * -groundStickyEffect, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Scales character capsule based on contextual character state. If on evade down, the capusle is
    /// scaled down in order to properly go under obstacle, if not, it's scaled up to resume is default
    /// state.
    /// </summary>
    private void ScaleCapsuleForCrouching() {
        // Crouch only shrinks when grounded or on the butterfly, so ducking in the air keeps the
        // full capsule until landing.
        if ((onGround || onButterfly) && state == State.EvadingDown && capsule.height > originalHeight * crouchHeightFactor) {
            capsule.height = Mathf.MoveTowards(capsule.height, originalHeight * crouchHeightFactor, Time.fixedDeltaTime * 12.0f);
            capsule.center = Vector3.MoveTowards(capsule.center, Vector3.up * originalHeight * crouchHeightFactor * 0.5f, Time.fixedDeltaTime * 8.0f);
        } else if (!player.underObstacle && (capsule.height < originalHeight || capsule.center.y < originalHeight * 0.5f)) {
            capsule.height = Mathf.MoveTowards(capsule.height, originalHeight, Time.fixedDeltaTime * 12.0f);
            capsule.center = Vector3.MoveTowards(capsule.center, Vector3.up * originalHeight * 0.5f, Time.fixedDeltaTime * 8.0f);
        }
    }

    /// <summary>
    /// Checks if character is on ground, setting all corresponding parameters.
    /// </summary>
    private void GroundCheck() {
        bool prevOnGround = onGround;
        // Every check below may only set it true; if the raycast misses the character counts as
        // airborne.
        onGround = false; // set to false and let's the various checks below assign a new value

        rb.useGravity = true;

        groundPosition = trackData.TokenPosition;

        // eventually if the ground check fails
        Vector3 localGroundDir = trackData.IsOnToken && isRunning ? trackData.TokenTangent : transform.forward;
        groundNormal = Vector3.Cross(localGroundDir, Vector3.Cross(Vector3.up, localGroundDir)).normalized;

        // The ray starts 0.1 above the body so ground level with its origin is still hit.
        Ray ray = new Ray(rb.position + Vector3.up * 0.1f, -Vector3.up);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 10.0f, groundMask)) {
            groundPosition = hitInfo.point;
            groundNormal = hitInfo.normal;
            // Ground is accepted only within 0.5 units and after all jump impulses are spent, so
            // the first steps of a jump never count as landing.
            if (hitInfo.distance < 0.5f && jumpImpulseCounter < 0) {
                // Right after a jump the ground is ignored until the body falls, so the rising
                // part of a jump is not treated as landed.
                if (!jumped || rb.velocity.y < 0.0f) { // disable ground check while moving to air
                    onGround = true;
                    jumped = false;
                    rb.useGravity = false;
                }
            }
        }

        localGroundPos = Quaternion.Inverse(rb.rotation) * (groundPosition - rb.position);
        Vector3 withoutHeight = transform.TransformPoint(localGroundPos);
        localGroundPos += transform.InverseTransformDirection(groundPosition - withoutHeight);

        // Runs only on the airborne-to-grounded transition; the extra gravity state is reset so
        // the next jump starts from multiplier 1.
        if (onGround != prevOnGround && onGround) { // character just set on ground after being in air
            animator.SetFloat(flourishWeightValue, 0.0f);

            // Landing after a spring flower jump ends the watering can effect for the character
            // and camera and removes the flower.
            if (springFlower != null && springFlowerJumped) {
                gameObject.SendMessage("OnWateringCanEnd");
                StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnWateringCanEnd");

                springFlower.Remove();
                springFlower = null;
            }

            extraExtraG = false;
            extraGMult = 1.0f;
            extraGVel = 0.0f;
            gameObject.SendMessage("OnLanding");
        }

        if (!onGround) {
            lastAirTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        // The bridge and the butterfly move the body themselves, so gravity stays off even when
        // ground was found.
        if (onButterfly || rainbowBridge != null) {
            rb.useGravity = false;
        }
    }

    /// <summary>
    /// Updates character's animator, enabling or disabling flags based on given switches
    /// </summary>
    private void UpdateAnimator() {
        if (null == rainbowBridge) {
            // While ducking in the air the flag is not cleared, so the duck animation is not
            // replaced by the airborne one; the bridge keeps its own flag.
            if (onGround || state != State.EvadingDown || jumpImpulseCounter > 0)
                animator.SetBool(onGroundFlag, onGround);
        }
        {
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.nameHash == runningState) {
                // Maps run cycle progress to a leg value from 1 to -1; with offset 0.2 and
                // normalized time 0.3, fract is 0.5 and jumpLeg is 0.
                float fract = Mathf.Repeat(stateInfo.normalizedTime + runCycleLegOffset, 1.0f);
                jumpLeg = -(fract * 2.0f - 1.0f);
                animator.SetFloat(jumpLegValue, jumpLeg);
            }
        }

        // Animation speed follows running speed only on the ground; in the air and on the
        // butterfly clips play at normal rate.
        if (onGround && !onButterfly)
            animator.speed = animSpeedMultiplier * player.GetHalfSpeedFactor();
        else
            animator.speed = 1.0f;
    }

    /// <summary>
    /// Update character's start scene, checking if it has ended or not
    /// </summary>
    private void UpdateStartScene() {
        float time = TimeManager.Instance.MasterSource.TotalTime;

        // A negative timer means no intro is running; the trigger is sent once, and the end
        // message repeats until the animator is moving into running.
        if (startSceneTimer >= 0.0f && time - startSceneTimer > startSceneInterval) {
            if (!startSceneTriggedSent) {
                animator.SetTrigger(startRunningTrigger);
                startSceneTriggedSent = true;
            }

            var nextStateInfo = animator.GetNextAnimatorStateInfo(0);
            if (nextStateInfo.nameHash == runningState) {
                gameObject.SendMessage("OnEndStartScene");

                if (player.puppy != null && player.puppy.gameObject.activeInHierarchy) {
                    player.puppy.gameObject.SendMessage("OnEndStartScene");
                }
            }
        }
    }

    /// <summary>
    /// Get the state of the character.
    /// </summary>
    /// <returns>The character's state as a State enum value</returns>
    public State GetState() { return state; }
    /// <summary>
    /// Gets the ground position of the character, based on the raycast done to check if character
    /// is on ground.
    /// </summary>
    /// <returns>The ground position of the character</returns>
    public Vector3 GetGroundPosition() { return groundPosition; }
    /// <summary>
    /// Gets the ground normal of the character, based on the raycast done to check if character
    /// is on ground or the fallback token normal vector
    /// </summary>
    /// <returns>The ground normal vector</returns>
    public Vector3 GetGroundNormal() { return groundNormal; }
    /// <summary>
    /// Gets the ground position of the character, in local coords
    /// </summary>
    /// <returns>The ground position in local coords</returns>
    public Vector3 GetLocalGroundPosition() { return localGroundPos; }
    /// <summary>
    /// Gets last time character evaded
    /// </summary>
    /// <param name="evadeDir">The evade direction</param>
    /// <returns>Last time character evaded</returns>
    public float GetLastEvadeTime(Evade evadeDir) { return lastEvadePhysTime[(int)evadeDir]; }

    /// <summary>
    /// Gets the distance between current character lane and target lane
    /// </summary>
    /// <returns>The distance between lanes on trasversal axis</returns>
    public float GetTargetTrasversalDistance() {
        // Uses the trasversal from the last physics step, not the live position.
        return Mathf.Abs(lainTrasversals[targetLain] - prevTrasversal);
    }
    /// <summary>
    /// Checks if it's possible for the character to evade left
    /// </summary>
    /// <returns>If true player can evade left</returns>
    public bool CanEvadeLeft() {
        float delta = TimeManager.Instance.MasterSource.TotalTime - lastEvadeTime;
        // Left evades need a lane to the left and 0.25 seconds since the last evade, undo or duck.
        return targetLain > 0 && delta >= 0.25f;
    }
    /// <summary>
    /// Checks if character is evading left and can undo the evade.
    /// </summary>
    /// <returns>If true, character can undo its evade left</returns>
    public bool IsEvadingLeftAndCanUndo() { return state == State.EvadingLeft && undoEvadeValid; }
    /// <summary>
    /// Checks if it's possible for the character to evade right
    /// </summary>
    /// <returns>If true player can evade right</returns>
    public bool CanEvadeRight() {
        float delta = TimeManager.Instance.MasterSource.TotalTime - lastEvadeTime;
        return targetLain < 2 && delta >= 0.25f;
    }
    /// <summary>
    /// Checks if character is evading right and can undo the evade.
    /// </summary>
    /// <returns>If true, character can undo its evade right</returns>
    public bool IsEvadingRightAndCanUndo() { return state == State.EvadingRight && undoEvadeValid; }
    /// <summary>
    /// Checks if it's possible for the character to evade down.
    /// For some animation linking reasons it's not possible to evade down while evading left or right if those evades had not been completed.
    /// </summary>
    /// <returns>If true, player can evade down</returns>
    public bool CanEvadeDown() {
        var curState = animator.GetCurrentAnimatorStateInfo(0);
        var nextState = animator.GetNextAnimatorStateInfo(0);
        // The && binds tighter than ||, so the two evade-state cases at the end allow a duck
        // without checking onGround or state.
        return onGround && (state == State.RunningStraight || state == State.EvadingLeft || state == State.EvadingRight) 
            && (curState.nameHash == runningState && nextState.nameHash == 0)
            || (curState.nameHash == evadeRightState && nextState.nameHash == 0)
            || (curState.nameHash == evadeLeftState && 0 == nextState.nameHash);
    }

    /// <summary>
    /// Enables the extra extra gravity, used when invoking jumps with the flourish and
    /// updates extra gravity multiplier. This has no effect when character is running
    /// on ground.
    /// </summary>
    public void EnableExtraExtraG() {
        // Extra gravity is armed only when the jump had no flourish weight.
        extraExtraG = animator.GetFloat(flourishWeightValue) < SBSMath.Epsilon;
    }

    /// <summary>
    /// Checks if a jump is possible
    /// </summary>
    /// <returns>If true a jump is possible</returns>
    public bool CanJump() { return onGround; }
    /// <summary>
    /// Checks if character is on ground when called
    /// </summary>
    /// <returns>If true character is on ground</returns>
    public bool IsOnGround() { return onGround; }

    /// <summary>
    /// Evades left
    /// </summary>
    public void EvadeLeft() {
        prevTargetLain = targetLain;
        // Callers are expected to check CanEvadeLeft first; targetLain below 0 would index outside
        // lainTrasversals.
        targetLain--;
        state = State.EvadingLeft;
        prevLatMovement = 0.0f;
        var curState = animator.GetCurrentAnimatorStateInfo(0);
        var nextState = animator.GetNextAnimatorStateInfo(0);
        // From running or ducking the trigger is used and the animator is stepped at once so the
        // transition is visible before the next FixedUpdate waits for it.
        if (curState.nameHash == runningState && nextState.nameHash == 0 || nextState.nameHash == runningState) {
            animator.SetTrigger(evadeLeftTrigger);
            animator.Update(0.0f);
            waitForStateChange = true;
            waitForCrossFade = false;
        }
        if (curState.nameHash == evadeDownState && nextState.nameHash == 0 || nextState.nameHash == evadeDownState) {
            animator.SetTrigger(evadeLeftTrigger);
            animator.Update(0.0f);
            waitForStateChange = true;
            waitForCrossFade = false;
        }
        // A trigger cannot leave an evade clip already playing, so a direct crossfade restarts the
        // evade and FixedUpdate waits for it to finish.
        if (curState.nameHash == evadeRightState || curState.nameHash == evadeLeftState) {
            if (nextState.nameHash == 0) { // need to force something here
                animator.ResetTrigger(evadeLeftTrigger);
                animator.CrossFade(evadeLeftState, 0.066f, 0, 0.0f);
                waitForStateChange = false;
                waitForCrossFade = true;
            }
        }
        lastEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
        lastEvadePhysTime[(int)Evade.Left] = Time.fixedTime;
        if (!onButterfly) {
            undoEvadeValid = true;
        }

        var rbVel = rb.velocity;
        var tangent = trackData.TokenTangent;
        var trasversalDir = Vector3.Cross(Vector3.up, tangent).normalized;
        // Lateral velocity is replaced, not added to, so a second evade does not stack on the
        // first.
        rbVel -= trasversalDir * Vector3.Dot(rbVel, trasversalDir);
        // The kick scales with how much the body moves along the track; a body at rest or moving
        // backwards gets none.
        rbVel -= trasversalDir * lateralVelAtStart * player.GetHalfSpeedFactor() * Mathf.Max(0.0f, Vector3.Dot(rbVel.normalized, tangent));
        rb.velocity = rbVel;

        gameObject.SendMessage("OnEvadeLeft");
        if (player.GetBigButterfly() != null) {
            player.GetBigButterfly().SendMessage("OnEvadeLeft");
        }
    }
    /// <summary>
    /// Evades right
    /// </summary>
    public void EvadeRight() {
        prevTargetLain = targetLain;
        // Callers are expected to check CanEvadeRight first; targetLain above 2 would index
        // outside lainTrasversals.
        targetLain++;
        state = State.EvadingRight;
        prevLatMovement = 0.0f;
        var curState = animator.GetCurrentAnimatorStateInfo(0);
        var nextState = animator.GetNextAnimatorStateInfo(0);
        if (curState.nameHash == runningState && nextState.nameHash == 0 || nextState.nameHash == runningState) {
            animator.SetTrigger(evadeRightTrigger);
            animator.Update(0.0f);
            waitForStateChange = true;
            waitForCrossFade = false;
        }
        if (curState.nameHash == evadeDownState && nextState.nameHash == 0 || nextState.nameHash == evadeDownState) {
            animator.SetTrigger(evadeRightTrigger);
            animator.Update(0.0f);
            waitForStateChange = true;
            waitForCrossFade = false;
        }
        if (curState.nameHash == evadeRightState || curState.nameHash == evadeLeftState) {
            if (nextState.nameHash == 0) { // need to force something here
                animator.ResetTrigger(evadeRightTrigger);
                animator.CrossFade(evadeRightState, 0.066f, 0, 0.0f);
                waitForStateChange = false;
                waitForCrossFade = true;
            }
        }
        lastEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
        lastEvadePhysTime[(int)Evade.Right] = Time.fixedTime;
        if (!onButterfly) {
            undoEvadeValid = true;
        }

        var rbVel = rb.velocity;
        var tangent = trackData.TokenTangent;
        var trasversalDir = Vector3.Cross(Vector3.up, tangent).normalized;
        rbVel -= trasversalDir * Vector3.Dot(rbVel, trasversalDir);
        // Mirror of EvadeLeft: velocity is added along trasversalDir instead of subtracted.
        rbVel += trasversalDir * lateralVelAtStart * player.GetHalfSpeedFactor() * Mathf.Max(0.0f, Vector3.Dot(rbVel.normalized, tangent));
        rb.velocity = rbVel;

        gameObject.SendMessage("OnEvadeRight");
        if (player.GetBigButterfly() != null) {
            player.GetBigButterfly().SendMessage("OnEvadeRight");
        }
    }
    /// <summary>
    /// Undoes an evade, returning the character back in its original lane (it can use a consecutive evade to do so)
    /// </summary>
    public void UndoEvadeLeftOrRight() {
        lastEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
        undoEvadeValid = false;
        // Swapping the targets heads back to the previous lane; the animation is not changed, only
        // the lane goal and state.
        int tmp = targetLain;
        targetLain = prevTargetLain;
        prevTargetLain = tmp;
        if (state == State.EvadingLeft) {
            state = State.EvadingRight;
            gameObject.SendMessage("OnEvadeRight");
        } else {
            state = State.EvadingLeft;
            gameObject.SendMessage("OnEvadeLeft");
        }
    }
    /// <summary>
    /// Evades down
    /// </summary>
    public void EvadeDown() {
        state = State.EvadingDown;
        lastEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
        lastEvadePhysTime[(int)Evade.Down] = Time.fixedTime;
        animator.SetTrigger(evadeDownTrigger);
        gameObject.SendMessage("OnEvadeDown");
    }
    /// <summary>
    /// Jumps
    /// </summary>
    /// <param name="useFlourish">If true it will use animation flourish</param>
    /// <param name="notifyPuppy">If true it will notify the puppy of the jump invocation</param>
    public void Jump(bool useFlourish, bool notifyPuppy) {
        lastEvadePhysTime[(int)Evade.Up] = Time.fixedTime;
        // Cleared here so the same physics step does not still see the character as grounded.
        onGround = false;
        jumpImpulseCounter = numJumpImpulses;
        Vector3 newVel = rb.velocity;
        // Vertical speed is zeroed so every jump gets the same lift, whatever the slope or fall
        // before it.
        newVel.y = 0;
        rb.velocity = newVel;
        animator.SetFloat(flourishWeightValue, useFlourish ? 1 : 0);
        jumped = true;
        gameObject.SendMessage("OnJump");
        if (notifyPuppy && player.puppy != null && player.puppy.gameObject.activeInHierarchy) {
            player.puppy.gameObject.SendMessage("OnPlayerJump");
        }
        if (useFlourish) {
            gameObject.SendMessage("OnFlourishJump");
        }
    }
    /// <summary>
    /// Jumps with default jump value
    /// </summary>
    public void Jump() {
        Jump(false, true);
    }
    /// <summary>
    /// Jumps on mushroom uses flourish jump, bypassing ground checks
    /// </summary>
    public void JumpOnMushroom() {
        // Forces grounded so the jump starts even mid-air, and resets extra gravity so the bounce
        // is not pulled down.
        onGround = true;
        extraExtraG = false;
        extraGMult = 1.0f;
        extraGVel = 0.0f;

        animator.SetBool(onGroundFlag, onGround);
        Jump(true, false);
    }

    /// <summary>
    /// Resolves collision
    /// </summary>
    /// <param name="n">The normal of the point of collision, converted in the flag</param>
    /// <param name="relativeVelocity">The relative velocity, the rigidbody needs to be subject to</param>
    public void ResolveCollision(Vector3 n, Vector3 relativeVelocity) {
        // Only side hits, whose normal is within about 37 degrees of the x axis, push back and
        // reverse a lane change.
        float lateralComponent = Mathf.Abs(Vector3.Dot(n, Vector3.right));
        if (lateralComponent >= 0.8f) {
            float vel = Vector3.Dot(n, relativeVelocity);
            // Only the part of relative velocity along the normal is applied, and only when
            // positive.
            if (vel > 0.0f) {
                rb.AddForce(n * vel * 1.0f, ForceMode.Impulse);
            }
            if (state == State.EvadingLeft || state == State.EvadingRight) {
                int curState = animator.GetCurrentAnimatorStateInfo(0).nameHash;
                int nextState = animator.GetNextAnimatorStateInfo(0).nameHash;
                // Hitting something while changing lanes sends the character back the way it came;
                // the animation is replaced only when not airborne.
                if (state == State.EvadingLeft) {
                    prevTargetLain = targetLain;
                    targetLain++;
                    state = State.EvadingRight;
                    if (curState != airborneState && nextState != airborneState) {
                        waitForStateChange = false;
                        waitForCrossFade = false;
                        animator.Play(evadeRightState);
                    }
                } else {
                    prevTargetLain = targetLain;
                    targetLain--;
                    state = State.EvadingLeft;
                    if (curState != airborneState && nextState != airborneState) {
                        waitForStateChange = false;
                        waitForCrossFade = false;
                        animator.Play(evadeLeftState);
                    }
                }
                // The reversal itself cannot be undone.
                undoEvadeValid = false;
            }
        }
    }

    /// <summary>
    /// Gets interpolation value
    /// </summary>
    /// <returns>Character's position interpolation value</returns>
    public float GetInterpolationValue() {
        Vector3 a = rb.position;
        Vector3 b = transform.position;
        // Returns how far the transform has moved between the previous and current physics
        // positions, taking the largest of the three axes (0 to 1).
        float dx = Mathf.InverseLerp(prevRbPos.x, a.x, b.x);
        float dy = Mathf.InverseLerp(prevRbPos.y, a.y, b.y);
        float dz = Mathf.InverseLerp(prevRbPos.z, a.z, b.z);
        return Mathf.Max(dx, Mathf.Max(dy, dz));
    }
    /// <summary>
    /// Checks if character is currently on a butterfly
    /// </summary>
    /// <returns>If true, character is on a butterfly</returns>
    public bool IsOnButterfly() { return onButterfly; }
    /// <summary>
    /// Checks if character is currently running on a rainbow bridge
    /// </summary>
    /// <returns>If true character is running on a rainbow bridge</returns>
    public bool IsOnRainbowBridge() { return rainbowBridge != null; }
    /// <summary>
    /// Checks if character is on a watering can
    /// </summary>
    /// <returns>If true character is on a watering can</returns>
    public bool IsWateringCanActive() { return springFlower != null; }
    /// <summary>
    /// Checks if character is jumping from a watering can
    /// </summary>
    /// <returns>If true character is on a bush after having jumped from a watering can</returns>
    public bool IsJumpingFromWateringCan() { return springFlower != null && springFlowerJumped; }
    /// <summary>
    /// Gets the tangent of the rainbowBridge on which character is running
    /// </summary>
    /// <returns>The tangent of the bridge in local coordinates</returns>
    public Vector3 GetRainbowBridgeTangent() { return rainbowBridge.GetTangentAtSpace(bridgeSpace); }
    /// <summary>
    /// Gets the jump leg of the character
    /// </summary>
    /// <returns>The final jump leg position, interpolates between -1.0 and 1.0</returns>
    public float GetJumpLeg() { return jumpLeg; }
    /// <summary>
    /// Gets the space on the bridge
    /// </summary>
    /// <returns>The space of the rainbow bridge or 0.0 if rainbow bridge is not running</returns>
    public float GetBridgeSpace() { return bridgeSpace; }

#region Messages

    /// <summary>
    /// Invokes when the game is starting
    /// </summary>
    /// <param name="flags">The start game flags</param>
    private void StartGame(StrawberryGame.StartGameFlags flags) {
        showStartScene = (StrawberryGame.StartGameFlags.WithStartScene & flags) == StrawberryGame.StartGameFlags.WithStartScene;
    }
    /// <summary>
    /// Starts the character's running behavior
    /// </summary>
    private void StartRunning() {
        // With the intro shown the character stays still until OnEndStartScene turns running on.
        isRunning = !showStartScene;
        state = showStartScene ? State.StartScene : State.RunningStraight;
        rb.velocity = Vector3.zero;
        if (showStartScene) {
            startSceneTimer = TimeManager.Instance.MasterSource.TotalTime;
            startSceneTriggedSent = false;
        }
        // Every run restarts in the middle lane with no lane change in progress.
        prevTargetLain = targetLain = 1;
        onButterfly = false;
        onButterflyEnding = false;
        onButterflyEnabledInputs = false;
        jumped = false;
        extraExtraG = false;
        extraGMult = 1.0f;
        extraGVel = 0.0f;
        GroundCheck();
        // Cleared after GroundCheck so the first snap test does not compare with the last run's
        // lane.
        prevTrasversal = 0.0f;
        animator.ResetTrigger(obstacleHitTrigger);
        animator.ResetTrigger(evadeLeftTrigger);
        animator.ResetTrigger(evadeRightTrigger);
        animator.ResetTrigger(evadeDownTrigger);
        animator.ResetTrigger(jumpOnButterflyTrigger);
        animator.ResetTrigger(jumpOffButterflyTrigger);
        animator.ResetTrigger(startRunningTrigger);
        if (showStartScene) {
            animator.Play("StartScene1", 0, 0.0f);
            animator.Update(0.0f); // maybe not necessary
            // Steps the animator until the played state is current, so state queries made this
            // frame see it.
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("StartScene1")) {
                animator.Update(0.0f); // probably never happens
            }
        } else {
            animator.Play("Idle", 0, 0.0f);
            animator.Update(0.0f); // maybe not necessary
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                animator.Update(0.0f); // probably never happens
            }
            animator.SetTrigger(startRunningTrigger);
        }
    }
    /// <summary>
    /// Ends the character's running behavior (stops running)
    /// </summary>
    private void EndRunning() {
        state = State.Idle;
        rb.velocity = Vector3.zero;
        rb.useGravity = false;
        // FixedUpdate returns early while not running, so no forces or state updates follow.
        isRunning = false;
    }
    /// <summary>
    /// Invokes when the game is quitting
    /// </summary>
    /// <param name="flags">The quit game flags</param>
    private void QuitGame(StrawberryGame.QuitGameFlags flags) {
        if (rainbowBridge != null) {
            rainbowBridge.gameObject.SendMessage("OnRainbowBridgeEnd");
            rainbowBridge = null;
        }
        if (springFlower != null) {
            gameObject.SendMessage("OnWateringCanEnd");

            springFlower.Remove();
            springFlower = null;
        }

        showStartScene = false;
        startSceneTimer = -1.0f;
        startSceneTriggedSent = false;
        jumped = false;
        rb.useGravity = false;
        state = State.Idle;
        rb.velocity = Vector3.zero;
        animator.ResetTrigger(obstacleHitTrigger);
        animator.ResetTrigger(evadeLeftTrigger);
        animator.ResetTrigger(evadeRightTrigger);
        animator.ResetTrigger(evadeDownTrigger);
        animator.ResetTrigger(jumpOnButterflyTrigger);
        animator.ResetTrigger(jumpOffButterflyTrigger);
        animator.ResetTrigger(startRunningTrigger);
        animator.Play("Idle", 0, 0.0f);
        // Slow motion started by bridges or butterflies is cancelled and time restored to normal
        // speed.
        TimeManager.Instance.MasterSource.StopSloMo();
        TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
    }
    /// <summary>
    /// Invokes when the start scene ends
    /// </summary>
    private void OnEndStartScene() {
        showStartScene = false;
        startSceneTimer = -1.0f;
        startSceneTriggedSent = false;

        state = State.RunningStraight;
        isRunning = true;

        StrawberryGame.Instance.playerCamera.FinishStartScene();
    }
    /// <summary>
    /// Invokes when the character's collides with an obstacle
    /// </summary>
    /// <param name="hitPoint">The hit point</param>
    private void OnObstacleHit(Vector3 hitPoint) {
        state = State.ObstacleHit;

        Vector3 rvel = rb.velocity;
        // Forward and lateral speed are removed; vertical speed stays so a mid-air hit still
        // falls.
        rvel.x = rvel.z = 0.0f;
        rb.velocity = rvel;

        animator.SetTrigger(obstacleHitTrigger);

        if (player.puppy != null && player.puppy.gameObject.activeInHierarchy) {
            player.puppy.gameObject.SendMessage("OnPlayerObstacleHit");
        }
    }
    /// <summary>
    /// Invokes when a rainbow bridge starts
    /// </summary>
    /// <param name="bridge">The rainbow bridge</param>
    private void OnRainbowBridgeStart(StrawberryRainbowBridge bridge) {
        rainbowBridge = bridge;
        bridgeSpace = 0.0f;

        Vector3 newPos = rb.position;
        // The bridge path drives the body from here; velocity and gravity are cleared so physics
        // does not fight MovePosition.
        newPos.y = 0.0f;
        rb.position = newPos;
        rb.velocity = Vector3.zero;
        rb.useGravity = false;
        animator.ResetTrigger(obstacleHitTrigger);
        animator.ResetTrigger(evadeLeftTrigger);
        animator.ResetTrigger(evadeRightTrigger);
        animator.ResetTrigger(evadeDownTrigger);
        animator.ResetTrigger(jumpOnButterflyTrigger);
        animator.ResetTrigger(jumpOffButterflyTrigger);
        animator.SetBool(onGroundFlag, true);
        animator.Play(runningState);

        const float slowTime = 0.7f;
        // Slow motion is weaker at higher speed: with half speed factor 1.4, 0.7 / 1.4 gives a
        // multiplier of 0.5.
        float speedUp = slowTime / player.GetHalfSpeedFactor();
        TimeManager.Instance.MasterSource.PlaySloMo(speedUp, 0.1f);
        TimeManager.Instance.MasterSource.QueueSloMo(speedUp, 0.25f);
        TimeManager.Instance.MasterSource.QueueSloMo(0.9f, 0.35f);
    }
    /// <summary>
    /// Invokes when a rainbow bridge ends
    /// </summary>
    private void OnRainbowBridgeEnd() {
        TimeManager.Instance.MasterSource.PlaySloMo(1.0f, 0.2f);
        rb.useGravity = true;
        // Restores forward running speed along the track after the bridge held the body still.
        rb.velocity = trackData.TokenTangent * linearVelocity * player.GetSpeedFactor();
    }
    /// <summary>
    /// Invokes when a butterfly starts
    /// </summary>
    private void OnButterflyStart() {
        state = State.OnButterfly;
        onButterfly = true;
        onButterflyEnding = false;
    }
    /// <summary>
    /// Invokes when character jumps on a butterfly
    /// </summary>
    private void OnJumpsOnButterfly() {
        onButterflyEnabledInputs = false;

        Vector3 newPos = rb.position;
        newPos.y = 0.0f;
        rb.position = newPos;

        animator.CrossFade(butterflyStartState, 0.1f);
        const float slowTime = 0.9f;
        float speedUp = slowTime / player.GetHalfSpeedFactor();
        TimeManager.Instance.MasterSource.PlaySloMo(speedUp, 0.15f);
        TimeManager.Instance.MasterSource.QueueSloMo(speedUp, 0.45f);
        TimeManager.Instance.MasterSource.QueueSloMo(1.0f, 0.5f);
    }
    /// <summary>
    /// Invokes when character jumps off a butterfly
    /// </summary>
    private void OnButterflyEnd() {
        animator.SetTrigger(jumpOffButterflyTrigger);
    }
    /// <summary>
    /// Invokes when character jumps from a slide plant
    /// </summary>
    /// <param name="jumpPosition">The position the jump starts from</param>
    private void OnSlidePlantJump(Vector3 jumpPosition) {
        rb.position = jumpPosition;
        onGround = true;
        Jump(true, true);
    }
    /// <summary>
    /// Invokes when a watering can starts, suspending the character on the spring flower
    /// </summary>
    /// <param name="spring">The spring flower</param>
    private void OnWateringCanStart(StrawberrySpringFlower spring) {
        springFlower = spring;
        springFlowerLocalPos = rb.position - springFlower.head.position;
        springFlowerJumped = false;
        // Position is frozen while the flower holds the character; FixedUpdate moves the body with
        // the flower head directly.
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX |RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
    }
    /// <summary>
    /// Invokes when character jumps on a watering can bush
    /// </summary>
    private void OnWateringCanJump() {
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        onGround = true;
        animator.SetBool(onGroundFlag, onGround);
        Jump(true, false);
        // Set after Jump so landing from this jump removes the flower in GroundCheck.
        springFlowerJumped = true;
    }
    /// <summary>
    /// Invokes when character jumps off a watering can
    /// </summary>
    private void OnWateringCanEnd() {
        rb.constraints = RigidbodyConstraints.FreezeRotation;
    }

#endregion // Messages

    void Awake() {
        rb = rigidbody;
        capsule = gameObject.GetComponent<CapsuleCollider>();
        trackData = gameObject.GetComponent<TrackData>();
        player = gameObject.GetComponent<StrawberryPlayer>();
        totalDeltaPos = Vector3.zero;
        totalDeltaRot = Quaternion.identity;
        originalHeight = capsule.height;
    }

    void Update() {
        UpdateStartScene();
        // Recomputed each frame; unlike GroundCheck only the vertical part of the correction is
        // kept.
        localGroundPos = Quaternion.Inverse(rb.rotation) * (groundPosition - rb.position);
        Vector3 withoutHeight = transform.TransformPoint(localGroundPos);
        localGroundPos += transform.InverseTransformDirection(Vector3.Project(groundPosition - withoutHeight, Vector3.up));
    }

    void LateUpdate() {
        if (null == animator) {
            return;
        }
        // Root motion is summed here and emptied once per FixedUpdate in
        // ExtractVelocitiesFromAnimation, so several frames between physics steps are not lost.
        totalDeltaPos += animator.deltaPosition;
        totalDeltaRot *= animator.deltaRotation;
    }

    void FixedUpdate() {
        // A zero fixed step would make oodt infinite in ApplyForces.
        if (Time.fixedDeltaTime < float.Epsilon)
            return;
        // Stored before the early return so GetInterpolationValue always has the last step
        // position.
        prevRbPos = rb.position;
        if (!isRunning || !trackData.IsOnTrack || !trackData.IsOnToken)
            return;

        ScaleCapsuleForCrouching();
        GroundCheck();
        UpdateAnimator();

        if (rainbowBridge != null) {
            Vector3 rainbowBridgeTangent = GetRainbowBridgeTangent();
            // Divides by the tangent's z so bridgeSpace advances with forward track speed on
            // slanted parts too.
            bridgeSpace += player.GetSpeed() * Time.fixedDeltaTime / rainbowBridgeTangent.z;
            
            Vector3 bridgePos = rainbowBridge.GetPositionAtSpace(bridgeSpace);
            // Keeps the body 0.03 above the ground found by the raycast so it never sinks under
            // the track.
            bridgePos.y = Mathf.Max(bridgePos.y, groundPosition.y + 0.03f);
            rb.MovePosition(bridgePos);

            // While on the bridge the state switch is skipped; on the step it ends, normal
            // handling runs at once.
            if (bridgeSpace >= rainbowBridge.GetLength()) {
                gameObject.SendMessage("OnRainbowBridgeEnd");
                StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnRainbowBridgeEnd");
                rainbowBridge.gameObject.SendMessage("OnRainbowBridgeEnd");
                rainbowBridge = null;
            } else {
                return;
            }
        }

        if (springFlower != null && !springFlowerJumped) {
            rb.position = springFlower.head.position + springFlowerLocalPos;
            return;
        }

        switch (state) {
        case State.Idle:
            break;
        case State.StartScene:
            rb.velocity = Vector3.zero;
            break;
        case State.RunningStraight: {
            ApplyForces(lainTrasversals[targetLain], true);
            break;
        }
        case State.ObstacleHit: {
            Vector3 rvel = rb.velocity;
            rvel.x = rvel.z = 0.0f;
            rb.velocity = rvel;
            break;
        }
        case State.EvadingLeft:
        case State.EvadingRight: {
            var curState = animator.GetCurrentAnimatorStateInfo(0);
            var nextState = animator.GetNextAnimatorStateInfo(0);
            if (!waitForStateChange && !waitForCrossFade) {
                // Lane progress follows the LateralMovement curve divided by the clip weight, so a
                // blend at half weight is not read as half the move.
                if (((curState.nameHash == evadeLeftState || curState.nameHash == evadeRightState) && nextState.nameHash != runningState)
                 || ((nextState.nameHash == evadeLeftState || nextState.nameHash == evadeRightState))) {
                    float lateralTransition = animator.GetFloat(lateralMovementValue);
                    if (nextState.nameHash == evadeLeftState
                     || nextState.nameHash == evadeRightState) {
                        float w = animator.GetNextAnimationClipState(0)[0].weight;
                        if (w > 0.0f) {
                            lateralTransition /= w;
                        } else {
                            lateralTransition = 0.0f;
                        }
                    } else {
                        float w = animator.GetCurrentAnimationClipState(0)[0].weight;
                        if (w > 0.0f) {
                            lateralTransition /= w;
                        } else {
                            lateralTransition = 0.0f;
                        }
                    }
                    // Progress never goes back, so the lateral target does not bounce during a
                    // crossfade.
                    prevLatMovement = Mathf.Max(prevLatMovement, Mathf.Clamp01(lateralTransition));

                    // Within 0.3 of the new lane, more than half of the 0.6 lane gap, the change
                    // can no longer be undone.
                    if (undoEvadeValid && Mathf.Abs(lainTrasversals[targetLain] - prevTrasversal) < 0.3f) {
                        undoEvadeValid = false; // undo evade not valid anymore because we already switched lane
                    }

                    float trasversalTarget = Mathf.Lerp(lainTrasversals[prevTargetLain], lainTrasversals[targetLain], prevLatMovement);
                    ApplyForces(trasversalTarget, false);
                } else if (curState.nameHash == airborneState || nextState.nameHash == airborneState || onButterfly) {
                    float evadeStartTime = lastEvadePhysTime[state == State.EvadingLeft ? 
                                                             (int)Evade.Left : (int)Evade.Right];
                    // Airborne or on the butterfly there is no evade clip, so progress is timed: 8
                    // per second at speed factor 1, a lane change in 0.125 seconds.
                    float transition = (Time.fixedTime - evadeStartTime) * 8.0f * player.GetSpeedFactor();
                    float trasversalTarget = Mathf.Lerp(lainTrasversals[prevTargetLain],
                                                        lainTrasversals[targetLain],
                                                        Mathf.Clamp01(transition));
                    ApplyForces(trasversalTarget, transition >= 1.0f);
                    if (transition >= 1.0f && Mathf.Abs(trasversalTarget - prevTrasversal) < trasversalEpsilon) {
                        state = onButterfly ? State.OnButterfly : State.RunningStraight;
                    }
                } else {
                    ApplyForces(lainTrasversals[targetLain], true);
                    if (Mathf.Abs(lainTrasversals[targetLain] - prevTrasversal) < trasversalEpsilon) {
                        state = onButterfly ? State.OnButterfly : State.RunningStraight;
                    }
                }
            } else if (waitForStateChange) {
                if (nextState.nameHash == evadeLeftState
                 || nextState.nameHash == evadeRightState
                 || (curState.nameHash == evadeLeftState && state == State.EvadingLeft
                 || curState.nameHash == evadeRightState && state == State.EvadingRight)) {
                    waitForStateChange = false;
                }
            } else if (waitForCrossFade) {
                if (curState.nameHash == evadeLeftState
                 || curState.nameHash == evadeRightState) {
                    if (nextState.nameHash == 0) {
                        waitForCrossFade = false;
                    }
                }
            }
            break;
        }
        case State.EvadingDown: {
            ApplyForces(lainTrasversals[targetLain], true);
            int curState = animator.GetCurrentAnimatorStateInfo(0).nameHash;
            int nextState = animator.GetNextAnimatorStateInfo(0).nameHash;
            // Ducking ends once the animator is back in or moving into running.
            if (nextState == runningState
             || (curState == runningState && nextState == 0)) {
                state = State.RunningStraight;
            }
            break;
        }
        case State.OnButterfly:
            ApplyForces(lainTrasversals[targetLain], true);
            {
                int currState = animator.GetCurrentAnimatorStateInfo(0).nameHash;
                // Lane inputs are enabled once the loop starts and disabled during the end clip,
                // so steering happens only while riding.
                if (!onButterflyEnabledInputs && (currState == butterflyLoopState)) {
                    onButterflyEnabledInputs = true;
                    player.EnableLeftRightInputs();
                }

                if (!onButterflyEnding && currState == butterflyEndState) {
                    onButterflyEnding = true;
                    player.DisableLeftRightInputs();
                }

                if (onButterflyEnding && currState == runningState) {
                    state = State.RunningStraight;
                    onButterfly = false;
                    player.EnableLeftRightInputs();
                }
            }
            break;
        }
    }
}
