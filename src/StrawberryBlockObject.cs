/*
 * Block object type for this game, adding nothing to NeverendingBlockObject.
 */
using UnityEngine;
using SBS.Neverending;

[AddComponentMenu("TorroVex/Neverending/StrawberryBlockObject")]
public class StrawberryBlockObject : NeverendingBlockObject
{

}
