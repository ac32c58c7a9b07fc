using UnityEngine;

/// <summary>
/// Special Obstacle which makes our player slide
/// and make the "camera" shake
/// </summary>
public class StrawberrySlidePlant : MonoBehaviour {

	protected const float depthBeforeSlide = 6; // Local distance where the slide plant will start
	protected const float depthBeforeJump = 13.5f; // Local distance where we start doing the jump shake
	
	protected StrawberryPlayer playerInside; // The Player touching the "plant"
	protected bool slideStarted; // Is the slide part already started
	protected bool playerJumped; // Is the jump part already done
	protected Vector3 localJumpPosition;

    private void Start() {
        // Calculate the relative jump position
        RaycastHit jumpHit;
        // Casts down 3 units from 3 units above the jump depth, against this object's layer only,
        // to find the ground where the jump begins; it is stored locally so it follows the plant
        // when moved.
        Physics.Raycast(transform.TransformPoint(0.0f, 3.0f, depthBeforeJump), Vector3.down, out jumpHit, 3.0f,
            1 << gameObject.layer);
        localJumpPosition = transform.InverseTransformPoint(jumpHit.point);
    }

	private void OnDisable() {
		playerInside = null;
	}
	
	/// <summary>
	/// Inputs stay disabled until the player leaves the trigger; each entry resets both stages so
	/// the plant can be used again.
	/// </summary>
	private void OnTriggerEnter(Collider collider) {
		GameObject gameObject = collider.gameObject;
		if(gameObject.CompareTag("Player")) {
			playerInside = gameObject.GetComponent<StrawberryPlayer>();
			slideStarted = false;
			playerJumped = false;
			playerInside.DisableAllInputs();
		}
	}

	private void OnTriggerExit(Collider collider) {
		GameObject gameObject = collider.gameObject;
		if(gameObject.CompareTag("Player")) {
			playerInside.EnableAllInputs();
			// Clears playerInside so FixedUpdate stops tracking the player.
			playerInside.gameObject.SendMessage("OnSlidePlantExit");
			playerInside = null;
		}
	}
		
	private void FixedUpdate() {
		if(null == playerInside) {
			return;
		}
		// Progress is the player's local z, so the stages follow the plant's orientation: the
		// slide starts at z 6, the jump at z 13.5.
		float localPlayerPos = transform.InverseTransformPoint(playerInside.rigidbody.position).z;
		if(!slideStarted) {
			if(localPlayerPos >= depthBeforeSlide) {
				playerInside.gameObject.SendMessage("OnSlidePlantStart");
                StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnSlidePlantStart");
				slideStarted = true;
			}
		} else if(!playerJumped && localPlayerPos >= depthBeforeJump) {
			playerInside.gameObject.SendMessage("OnSlidePlantJump", transform.TransformPoint(localJumpPosition));
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnSlidePlantJump");
			playerJumped = true;
		}
	}
}
