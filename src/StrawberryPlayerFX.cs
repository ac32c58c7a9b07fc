/*
 * Drives the player's visual effects: particle bursts for hits, landings and foot pushes, and a
 * foot trail whose lifetime and width ease toward targets. Evade, jump and landing messages only
 * set those targets and flags. Update smooths the trail toward them each frame on the master time
 * source, and ends an evade once the character is near its lateral target. Awake leaves the trail
 * disabled, so StartGame must run before any trail shows; StartGame also finds the finger bone
 * that a flourish jump attaches the trail to.
 */
using UnityEngine;

/// <summary>
/// Class that handle player special FX
/// </summary>
[AddComponentMenu("TorroVex/Player/StrawberryPlayerFX")]
public class StrawberryPlayerFX : MonoBehaviour
{
	#region Public members
	
	#region Particle systems
	
	public ParticleSystem hitFX;
	public ParticleSystem landingFX;
	public ParticleSystem starsFX;
	public ParticleSystem footFX_L;
	public ParticleSystem footFX_R;
	
	public TrailRenderer footsTrail;
	/// <summary>
	/// Material put on the trail while the watering can is active; the material in place before it
	/// is kept in footsTrailPrevMat.
	/// </summary>
	public Material		wateringCanTrailMat;
	
	#endregion
	
	#endregion
	
	#region Protected members
	
	protected StrawberryPlayer		player;
	protected StrawberryCharacter	character;
	
	/// <summary>
	/// Target trail lifetime in seconds; trailTargetTimeVel is the SmoothDamp velocity state for it
	/// and is reset along with it in StartGame.
	/// </summary>
	protected float				trailTargetTime;
	protected float				trailTargetTimeVel;
	
	/// <summary>
	/// Target width, applied to both ends of the trail.
	/// </summary>
	protected float				trailTargetWidth;
	protected float				trailTargetWidthVel;
	
	/// <summary>
	/// isJumping stops OnEndEvade from collapsing the trail during a jump; isEvading makes Update
	/// watch for the end of an evade.
	/// </summary>
	protected bool				isJumping;
	protected bool				isEvading;
	
	/// <summary>
	/// Right-hand finger bone of the current dress, found in StartGame; the trail is parented to it
	/// during a flourish jump.
	/// </summary>
	protected Transform			finger_R;
	protected Transform			footsTrailTr;
	protected Material			footsTrailPrevMat;
	
	#endregion
	
	#region Mono
	
	void	Awake()
	{
		// Get components.
		player		= gameObject.GetComponent<StrawberryPlayer>();
		character	= gameObject.GetComponent<StrawberryCharacter>();
		
		footsTrailTr	= footsTrail.transform;
		
		// Kept off until StartGame, so Update does no trail smoothing before a run starts.
		footsTrail.enabled = false;
	}
	
	void	Update()
	{
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
		// While enabled, the trail lifetime eases toward trailTargetTime over about 0.08 s and
		// changes by at most 6 seconds per second.
		if (footsTrail.enabled)
		{
			// Setting the parent keeps the world position, so after a reparent this eases the
			// trail back to 0.03 above its parent's origin at 2 units per second.
			footsTrailTr.localPosition = Vector3.MoveTowards(footsTrailTr.localPosition, Vector3.up * 0.03f, 2f * dt);
			
			//Smooths trail time
			footsTrail.time = Mathf.SmoothDamp(footsTrail.time, trailTargetTime, ref trailTargetTimeVel, 0.08f, 6f, dt);
			//Smooths trail width
			float currWidth = footsTrail.endWidth;
			// Width uses the 0.08 smoothing without a max speed, on the master time source as the
			// trail's time and position do.
			currWidth = Mathf.SmoothDamp(currWidth, trailTargetWidth, ref trailTargetWidthVel, 0.08f, Mathf.Infinity, dt);
			// Both ends share one width, which is why reading endWidth back gives the current
			// value on the next frame.
			footsTrail.startWidth = footsTrail.endWidth = currWidth;
		}
		
		// Once the character is within 0.3 of its lateral target, OnEndEvade is sent to every
		// component on this object, this one included; clearing isEvading first makes it fire once
		// per evade.
		if (isEvading && character.GetTargetTrasversalDistance() <= 0.3f)
		{
			isEvading = false;
			gameObject.SendMessage("OnEndEvade");
		}
	}
	
	#endregion
	
	#region Protected methods
	
	#region Messages from player game manager
	
	private void	StartGame(StrawberryGame.StartGameFlags flags)
	{
		// Stop then Clear removes stars left over from a hit in a previous run.
		starsFX.Stop();
		starsFX.Clear();
		
		// Zeroing the lifetime, width and both SmoothDamp velocities means the run starts with no
		// trail and no leftover easing momentum.
		footsTrail.time			= 0f;
		footsTrail.startWidth	= 0f;
		footsTrail.endWidth		= 0f;
		
		trailTargetTime				= 0f;
		trailTargetTimeVel			= 0f;
		
		trailTargetWidth			= 0f;
		trailTargetWidthVel			= 0f;
		
		isJumping					= false;
		isEvading					= false;
		
		// Looked up by name under the first StrawberryDress child, so a dress changed between runs
		// is found again here.
		finger_R = gameObject.GetComponentInChildren<StrawberryDress>().transform.FindChild("finger_R_1");
		footsTrail.enabled = true;
	}
	
	private void	QuitGame(StrawberryGame.QuitGameFlags flags)
	{
		footsTrail.enabled = false;
		
		finger_R = null;
		
		// Restores the trail to the player with its default local pose, covering a flourish jump
		// that was still active when the game ended.
		footsTrailTr.parent			= transform;
		footsTrailTr.localPosition	= Vector3.up * 0.03f;
		footsTrailTr.localRotation	= Quaternion.identity;
		footsTrailTr.localScale		= Vector3.one;
		
		starsFX.Stop();
	}
	
	#endregion
	
	#region character state
	
	private void	OnObstacleHit(Vector3 hitPoint)
	{
		// Moves the hit burst to the contact point and restarts it; the stars keep playing until
		// StartGame or QuitGame stops them.
		hitFX.transform.position = hitPoint;
		hitFX.Clear();
		hitFX.Play();
		starsFX.Play();
	}
	
	private void	OnLanding()
	{
		// In the StartScene state a landing plays no dust and leaves the trail targets as they
		// are; the null check covers a missing StrawberryCharacter.
		if (character != null && character.GetState() != StrawberryCharacter.State.StartScene)
		{
			landingFX.Clear();
			landingFX.Play();
			
			trailTargetTime		= 0f;
			trailTargetWidth	= 0f;
		}
		
		isJumping = false;
		
		// Only rotation and scale are reset here; the world position is kept on reparenting and
		// Update eases the local position back.
		footsTrailTr.parent			= transform;
		footsTrailTr.localRotation	= Quaternion.identity;
		footsTrailTr.localScale		= Vector3.one;
	}
	
	#endregion
	
	#region Evading
	
	private void	OnEvadeLeft()
	{
		// Swiping left pushes off the right foot, hence footFX_R. The burst plays at half the
		// player's speed factor and only on the ground, while the evade flag is set either way.
		if (character.IsOnGround())
		{
			footFX_R.playbackSpeed = player.GetHalfSpeedFactor();
			footFX_R.Clear();
			footFX_R.Play();
			
			trailTargetTime		= 0.3f;
			trailTargetWidth	= 0.6f;
		}
		
		isEvading = true;
	}
	
	private void	OnEvadeRight()
	{
		// Mirror of OnEvadeLeft: the left foot pushes off when swiping right.
		if (character.IsOnGround())
		{
			footFX_L.playbackSpeed = player.GetHalfSpeedFactor();
			footFX_L.Clear();
			footFX_L.Play();
			
			trailTargetTime		= 0.3f;
			trailTargetWidth	= 0.6f;
		}
		
		isEvading = true;
	}
	
	private void	OnEndEvade()
	{
		// During a jump the trail stays; OnLanding clears the targets instead.
		if (!isJumping)
		{
			trailTargetTime		= 0f;
			trailTargetWidth	= 0f;
		}
	}
	
	#endregion
	
	#region Jumping
	
	private void	OnJump()
	{
		// A non-negative jump leg picks the right foot, a negative one the left.
		if (character.GetJumpLeg() >= 0f)
		{
			footFX_R.playbackSpeed = player.GetHalfSpeedFactor();
			footFX_R.Clear();
			footFX_R.Play();
		}
		else
		{
			footFX_L.playbackSpeed = player.GetHalfSpeedFactor();
			footFX_L.Clear();
			footFX_L.Play();
		}
		
		// Jump trail has the same 0.3 s lifetime as an evade but is narrower, 0.4 against 0.6.
		trailTargetTime		= 0.3f;
		trailTargetWidth	= 0.4f;
		isJumping			= true;
	}
	
	private void	OnFlourishJump()
	{
		// Uses the bone found in StartGame; OnLanding puts the trail back under the player.
		footsTrailTr.parent			= finger_R;
		footsTrailTr.localRotation	= Quaternion.identity;
		footsTrailTr.localScale		= Vector3.one;
	}
	
	#endregion
	
	#region Watering can
	
	private void	OnWateringCanStart()
	{
		// Keeps the current material so OnWateringCanEnd can put it back; sharedMaterial swaps the
		// renderer's material without creating an instance.
		footsTrailPrevMat = footsTrail.sharedMaterial;
		footsTrail.sharedMaterial = wateringCanTrailMat;
	}
	
	private void	OnWateringCanEnd()
	{
		footsTrail.sharedMaterial = footsTrailPrevMat;
		footsTrailPrevMat = null;
	}
	
	#endregion
	
	#endregion
}
