/*
 * Plays the assigned particle effect when the object receives OnPlayerHit.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/StrawberryObstacleFx")]
public class StrawberryObstacleFx : MonoBehaviour {
	public ParticleSystem obstacleFx;
	
	private void OnPlayerHit() {
		obstacleFx.Play();
	}
}
