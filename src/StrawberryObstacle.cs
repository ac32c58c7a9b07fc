/*
 * Holds per-obstacle data: the evade moves that avoid it and an evade time.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/StrawberryObstacle")]
public class StrawberryObstacle : MonoBehaviour {
    public StrawberryCharacter.Evade[] validEvadeMoves;
    public float evadeTime = 0.15f;
}
