// A trap placed on a track block; its block collects it and its StrawberryTrapsController shows it or not.
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/StrawberryTrap")]
public class StrawberryTrap : MonoBehaviour
{
}
