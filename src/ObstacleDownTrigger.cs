/*
 * Marks a StrawberryPlayer as under an obstacle while its collider is inside this trigger, and
 * clears the mark when it leaves.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/ObstacleDownTrigger")]
public class ObstacleDownTrigger : MonoBehaviour {
	private void OnTriggerEnter(Collider collider) {
		StrawberryPlayer strawberryPlayer = collider.gameObject.GetComponent<StrawberryPlayer>();
		// Colliders without a StrawberryPlayer component are ignored.
		if(strawberryPlayer != null) {
			strawberryPlayer.underObstacle = true;
		}
	}
	
	private void OnTriggerExit(Collider collider) {
		StrawberryPlayer strawberryPlayer = collider.gameObject.GetComponent<StrawberryPlayer>();
		if(strawberryPlayer != null) {
			strawberryPlayer.underObstacle = false;
		}
	}
}
