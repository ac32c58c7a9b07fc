/*
 * Drives a chase camera that trails the player along a track. Once per render, UpdateTransform
 * follows the player's camera frame and pivot. It smooths the pivot, turns toward the track
 * tangent with capped angular velocity and acceleration, and places the camera by rotating source
 * and target offsets around the smoothed pivot. Game events call InterpolateTo to blend those
 * offsets toward preset views over time, and GetSourceAndTarget reads the blend each frame.
 * StartRunning snaps all smoothing state to the current frame and must run before per-frame
 * updates give sensible results. Height drop and shake noise are layered on last.
 */
using UnityEngine;
using DALTETEC.Math;

[AddComponentMenu("TorroVex/StrawberryCamera")]
public class StrawberryCamera : MonoBehaviour
{
	public Vector3 sourceOffset = new Vector3(0, 2.5f, -4);
	public Vector3 targetOffset = new Vector3(0, 2, 0.25f);

	public Vector3 butterflySourceOffset = new Vector3(0, 7, -10);
	public Vector3 butterflyTargetOffset = new Vector3(0, 0, 6);

	public Vector3 rainbowBridgeSourceOffset = new Vector3(0, 2, -4);
	public Vector3 rainbowBridgeTargetOffset = new Vector3(0, 1, 4);

	public Vector3 wateringCanSourceOffset = new Vector3(0, 2, -4);
	public Vector3 wateringCanTargetOffset = new Vector3(0, 1, 4);

	// start sceen: we swing the camera around for a few seconds!
	public Vector3 startSceneSourceOffset = new Vector3(-2, 2, -4.5f);
	public Vector3 startSceneTargetOffset = new Vector3(2, 0, 6);
	public Vector3 startSceneSourceOffset2 = new Vector3(-2, 2, -4.5f);
	public Vector3 startSceneTargetOffset2 = new Vector3(2, 0, 6);
    
	public float maxAcceleration = 10; // in weird units for now, not actually acceleration, but angular velocity change
	public float maxVelocity = 30; // also in weird units for now, not actually velocity, but angular velocity
	public float pitchMult = 0.1f;
	/// <summary>
	/// Distance the camera is lowered while the player is evading down or is down.
	/// </summary>
	public float evadeDownOffset = 1.5f;
	
	public StrawberryPlayer player;

	protected Vector3 prevSource;
	protected Vector3 prevTarget;
	protected Quaternion prevRotation;
	protected Vector3 prevLocalPivot;
	/// <summary>
	/// Current angular velocity of the smoothed rotation, in radians per second, integrated into
	/// prevRotation each frame.
	/// </summary>
	protected Vector3 w;

	protected float heightOffset;
	protected float heightVel;
	protected float noiseStrength;
	protected float noiseStrengthVel;
	protected float noiseTarget;
    
	protected bool interpolating;
	protected float t0, t1;
	protected Quaternion r0, r1;
	protected float m0, m1;
	protected Vector3 v0;
	protected Vector3 defaultSourceOffset;
	protected Vector3 interpSource;
	protected Vector3 defaultTargetOffset;
	protected Vector3 interpTarget;
	protected Vector3 lastSourceOffset;
	protected Vector3 sourceOffsetAtInterpBegin;
	protected Vector3 lastTargetOffset;

	protected Vector3 noise = Vector3.zero;
	protected float noiseEndTime = -1;

	protected float baseFov;

	protected CameraDustEffect dustFx;

	/// <summary>
	/// Passed by reference to GetCameraFrame, which may update it and its velocity; the result also
	/// selects the camera pivot.
	/// </summary>
	protected float currTrasv;
	protected float trasvVel;

	protected StrawberryCharacter character;

	protected bool showStartScene;

	protected void UpdateFieldOfView()
	{
		// Both sizes are integers, so one is made a float before dividing: 640x960 gives 0.667.
		float aspect = (float)camera.pixelWidth / camera.pixelHeight;
		if (Mathf.Abs(aspect - 2.0f / 3.0f) > 0.001f)
		{
			// The field of view is refitted against a 2:3 reference aspect, keeping the horizontal
			// view of that aspect; at that aspect it stays unchanged. The vertical field of view is
			// the full angle, so the tangent is taken of its half.
			float t = Mathf.Tan(baseFov * 0.5f * Mathf.Deg2Rad) * ((2.0f / 3.0f) / aspect);
			// For example, at a 3:4 aspect (0.75) with a base of 60°: tan 30° = 0.577, times
			// 0.667/0.75 gives 0.513, and atan gives 27.2°, so the field of view becomes about
			// 54.3°.
			camera.fieldOfView = 2.0f * Mathf.Atan(t) * Mathf.Rad2Deg;
		}
	}

	/// <summary>
	/// Starts a timed blend from the offsets used last frame to new ones. The source moves
	/// linearly. The source-to-target vector v0 rotates from identity to r1 and its length scales
	/// from 1 to m1. For example, with an old vector of length 4 and a new one of length 6, m1 is
	/// 1.5, and halfway the vector is 5 long and half rotated. It relies on lastSourceOffset and
	/// lastTargetOffset having been set by Start, StartRunning or an earlier frame.
	/// </summary>
	protected void InterpolateTo(Vector3 newSource, Vector3 newTarget, float duration)
	{
        interpolating = true;
		interpSource = newSource;
		interpTarget = newTarget;
		t0 = TimeManager.Instance.MasterSource.TotalTime;
		t1 = t0 + duration;
		sourceOffsetAtInterpBegin = lastSourceOffset;
		v0 = lastTargetOffset - lastSourceOffset;
		Vector3 v1 = newTarget - newSource;
		r0 = Quaternion.identity;
		r1 = Quaternion.FromToRotation(v0, v1);
		m0 = 1;
		m1 = v1.magnitude / v0.magnitude;
	}

	protected void GetSourceAndTarget(out Vector3 source, out Vector3 target)
	{
		if (interpolating)
		{
			float t = TimeManager.Instance.MasterSource.TotalTime;
			float x = (t - t0) / (t1 - t0);
			// Once the blend time has passed, the end offsets become the resting offsets and
			// blending stops; the clamp below still returns the exact end pose for this frame.
			if (x >= 1)
			{
				sourceOffset = interpSource;
				targetOffset = interpTarget;
				interpolating = false;
			}
			x = Mathf.Clamp01(x);
			Quaternion r = Quaternion.Slerp(r0, r1, x);
			float m = m0 + (m1 - m0) * x;
			source = Vector3.Lerp(sourceOffsetAtInterpBegin, interpSource, x);
			// Target is rebuilt from the rotated and scaled start vector rather than lerped, so
			// the viewing direction turns smoothly instead of cutting through the space between
			// the two targets.
			target = source + r * v0 * m;
		}
		else
		{
			source = sourceOffset;
			target = targetOffset;
		}
	}

	protected void UpdateTransform(float dt)
	{
		// Skips a missing player or a zero-length step, which would otherwise divide by zero in
		// invDT.
		if (null == player || dt < Mathf.Epsilon)
            return;

		float dt2 = dt * 0.5f;
		float invDT = 1.0f / dt;

		// calculate the angular velocity to rotate from the prev forward vector to the new forward vector
		Matrix4x4 nextFrame = player.GetCameraFrame(ref currTrasv, ref trasvVel, dt);
		Vector3 pivot = player.GetCameraPivot(currTrasv);
		Matrix4x4 frameInvRot = nextFrame.GetFastInverse();
		Vector3 localPivot = frameInvRot.MultiplyPoint3x4(pivot);
        float speedFactor = 1.0f;
        if (character.IsOnRainbowBridge())
            speedFactor = 6.0f;
        else if (character.IsOnButterfly())
            speedFactor = 6.0f;
        else if (character.IsWateringCanActive())
            speedFactor = 3.0f;
        // The pivot is smoothed in the frame's local space, so it lags only relative to the moving
        // frame. With dt 0.02 and speedFactor 6 at player speed 1, it closes 12% of the gap each
        // frame.
        prevLocalPivot = Vector3.Lerp(prevLocalPivot, localPivot, dt * speedFactor * player.GetSpeedFactor());
		Vector3 nextPivot = nextFrame.MultiplyPoint3x4(prevLocalPivot);
		Vector3 fwd = player.gameObject.GetComponent<TrackData>().TokenTangent;
		// Falls back to the player's own forward axis when the track tangent is near zero length
		// and cannot give a direction.
		if (Vector3.Dot(fwd, fwd) < DALTETEC.Math.DALTETECMath.SqrEpsilon)
			fwd = player.transform.forward;
		Vector3 fwdHorz = new Vector3(fwd.x, 0, fwd.z);
		fwd.Normalize();
		fwdHorz.Normalize();
		Quaternion fwdPitch = Quaternion.FromToRotation(fwdHorz, fwd);
		if (Quaternion.Dot(fwdPitch, fwdPitch) > float.Epsilon)
		{
			// The pitch rotation from the horizontal heading to the real tangent has its w scaled
			// by pitchMult. fwd is then rebuilt from fwdHorz with that altered rotation.
			fwdPitch.w *= pitchMult;
			fwd = fwdPitch * fwdHorz;
		}
		Quaternion targetR = Quaternion.LookRotation(fwd, Vector3.up);
		Quaternion deltaR = targetR * Quaternion.Inverse(prevRotation);
		float angle;
		Vector3 axis;
		deltaR.ToAngleAxis(out angle, out axis);
		// Target change in angular velocity: the rotation still needed, limited to maxVelocity
		// times the player speed factor in degrees per second, converted to radians, minus the
		// current velocity. For example, 90° left at dt 0.02 wants 4500°/s, which is capped at
		// 30°/s (0.52 rad/s).
		Vector3 tgtAngularVel = axis * Mathf.Min(maxVelocity * player.GetSpeedFactor(), angle * invDT) * Mathf.Deg2Rad - w;
		// only do SIMPLE accel capping, not full bilinear yet...
		if (tgtAngularVel.x * w.x < 0)
		{
			// On any axis where the change opposes the current spin, that spin component is
			// dropped at once and folded into the change, so reversals stop immediately instead of
			// decelerating.
			tgtAngularVel.x += w.x;
			w.x = 0;
		}
		if (tgtAngularVel.y * w.y < 0)
		{
			tgtAngularVel.y += w.y;
			w.y = 0;
		}
		if (tgtAngularVel.z * w.z < 0)
		{
			tgtAngularVel.z += w.z;
			w.z = 0;
		}
		tgtAngularVel *= invDT;
		float accelMagnitude = Mathf.Min(maxAcceleration * player.GetSpeedFactor() * Mathf.Deg2Rad, tgtAngularVel.NormalizeRetMag(ref tgtAngularVel));
		Vector3 deltaW = tgtAngularVel * accelMagnitude * dt;
		w += deltaW;
		// Integrates the rotation as q += 0.5·dt·(w as a pure quaternion)·q, then renormalizes to
		// keep prevRotation a unit quaternion.
		Quaternion dr = new Quaternion(w.x, w.y, w.z, 0) * prevRotation;
		dr.ScaleBy(dt2, ref dr);
		prevRotation.Add(dr, ref prevRotation);
		prevRotation.Normalize(ref prevRotation);
		GetSourceAndTarget(out lastSourceOffset, out lastTargetOffset);
		prevSource = nextPivot + prevRotation * lastSourceOffset;
		prevTarget = nextPivot + prevRotation * lastTargetOffset;
		// Lowers the camera toward evadeDownOffset while evading or down, more slowly (0.4 s) when
		// down, and eases back to zero otherwise, with speed capped at 8.
		if (player.IsEvadingDown() || player.IsDown())
			heightOffset = Mathf.SmoothDamp(heightOffset, evadeDownOffset, ref heightVel, player.IsDown() ? 0.4f : 0.2f, 8, dt);
		else
			heightOffset = Mathf.SmoothDamp(heightOffset, 0, ref heightVel, 0.2f, 8, dt);
		prevSource.y -= heightOffset;
		prevTarget.y -= heightOffset;

		float t = TimeManager.Instance.MasterSource.TotalTime;
		// Shake strength rises toward noiseTarget in about 0.15 s until noiseEndTime, then fades
		// to zero in about 0.3 s.
		if (t <= noiseEndTime)
			noiseStrength = Mathf.SmoothDamp(noiseStrength, noiseTarget, ref noiseStrengthVel, 0.15f, 6, dt);
		else
			noiseStrength = Mathf.SmoothDamp(noiseStrength, 0, ref noiseStrengthVel, 0.3f, 3, dt);
		if (noiseStrength > 0)
		{
			Vector3 dn = Random.onUnitSphere;
			// The noise vector drifts toward a fresh random unit direction each frame, moving 8·dt
			// of the way (16% at dt 0.02), which gives a smooth wobble rather than jitter.
			noise += (dn - noise) * 8 * dt;
		}
		else
			noise = Vector3.zero;

		transform.position = prevSource + noise * noiseStrength;
		transform.LookAt(prevTarget, Vector3.up);
	}

	public void StartNoise(float strength, float duration)
	{
		// Strength only ever rises to the largest requested value, while each call resets the end
		// time from now, which can shorten an earlier, longer shake.
		noiseTarget = Mathf.Max(noiseTarget, strength);
		noiseEndTime = TimeManager.Instance.MasterSource.TotalTime + duration;
	}

	public void EndNoise()
	{
		// noiseEndTime starts at -1, so this only acts after some StartNoise; the shake then fades
		// out instead of stopping abruptly.
		if (noiseEndTime > 0)
			noiseEndTime = TimeManager.Instance.MasterSource.TotalTime;
	}

	public void FinishStartScene()
	{
		InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.0f);
	}

	void StartGame(StrawberryGame.StartGameFlags flags)
	{
		showStartScene = (StrawberryGame.StartGameFlags.WithStartScene == (flags & StrawberryGame.StartGameFlags.WithStartScene));
	}

	void StartRunning()
	{
		// Snaps every smoothed value to the current frame with no lag, so the first
		// UpdateTransform starts from rest.
		Matrix4x4 frame = player.GetCameraFrame(ref currTrasv, ref trasvVel);
		Vector3 pivot = player.GetCameraPivot(currTrasv);
		Matrix4x4 frameInvRot = frame.GetFastInverse();
		Vector3 localPivot = frameInvRot.MultiplyPoint3x4(pivot);
		prevLocalPivot = localPivot;
		pivot = frame.MultiplyPoint3x4(prevLocalPivot);
		Quaternion rot = Quaternion.LookRotation(frame.GetZAxis(), Vector3.up);
		sourceOffset = lastSourceOffset = showStartScene ? startSceneSourceOffset : defaultSourceOffset;
		targetOffset = lastTargetOffset = showStartScene ? startSceneTargetOffset : defaultTargetOffset;
		// Without an active puppy, the sideways start-scene offset is removed so the camera is
		// centred.
		if (showStartScene && !player.puppy.gameObject.activeInHierarchy)
		{
			sourceOffset.x = targetOffset.x = 0;
			lastSourceOffset.x = lastTargetOffset.x = 0;
		}
		prevSource = pivot + rot * sourceOffset;
		prevTarget = pivot + rot * targetOffset;
		heightOffset = 0;
		prevRotation = rot;
		noiseStrength = 0;
		w.Set(0, 0, 0);

		transform.position = prevSource + noise * noiseStrength;
		transform.LookAt(prevTarget, Vector3.up);

		dustFx = gameObject.GetComponent<CameraDustEffect>();
		if (dustFx != null)
		{
			Vector3 currentPosition = transform.position;
			Quaternion currentRotation = transform.rotation;

			// The transform briefly takes the default running view so the dust effect starts from
			// that placement; the start-scene pose is restored afterwards.
			transform.position = pivot + rot * defaultSourceOffset;
			transform.LookAt(pivot + rot * defaultTargetOffset, Vector3.up);
			dustFx.PlayDust(StrawberryTrack.Instance.GetRootBranchData().currentEnvData.dustType);

			transform.position = currentPosition;
			transform.rotation = currentRotation;
		}

		if (showStartScene)
		{
			Vector3 source = startSceneSourceOffset2;
			Vector3 target = startSceneTargetOffset2;
			if (!player.puppy.gameObject.activeInHierarchy)
			{
				source.x = target.x = 0;
			}
			// The start scene then swings from the first start-scene offsets to the second over
			// 1.5 seconds; FinishStartScene later blends back to the defaults.
			InterpolateTo(source, target, 1.5f);
		}
		else
			interpolating = false;
	}

	void EndRunning()
	{
		if (dustFx != null)
		{
			dustFx.StopAnyDust();
		}
	}

	void OnButterflyStart()
	{
		// Duration shrinks as the player speeds up: at speed factor 2 the blend takes 0.8 s.
		InterpolateTo(butterflySourceOffset, butterflyTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void OnButterflyEnd()
	{
		InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void OnRainbowBridgeStart()
	{
		InterpolateTo(rainbowBridgeSourceOffset, rainbowBridgeTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void OnRainbowBridgeEnd()
	{
		InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void OnSlidePlantStart()
	{
	}

	void OnSlidePlantJump()
	{
	}

	void OnSlidePlantEnd()
	{
	}

	void OnWateringCanStart()
	{
		InterpolateTo(wateringCanSourceOffset, wateringCanTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void OnWateringCanEnd()
	{
		InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
	}

	void Awake()
	{
		// player must be assigned before Awake, since its character component is read here and
		// used every frame.
		character = player.gameObject.GetComponent<StrawberryCharacter>();
		// The unrefitted field of view is kept so UpdateFieldOfView always scales from the same
		// base.
		baseFov = camera.fieldOfView;
		UpdateFieldOfView();
	}

	void Start()
	{
		// The inspector offsets are captured as the defaults that later blends return to.
		lastSourceOffset = defaultSourceOffset = sourceOffset;
		lastTargetOffset = defaultTargetOffset = targetOffset;
	}

	void OnPreRender()
	{
		// Nothing moves when the fixed time step is near zero.
		if (Time.fixedDeltaTime < float.Epsilon)
			return;
		UpdateTransform(TimeManager.Instance.MasterSource.DeltaTime);
	}
};
