// The pooled object every placed or instantiated thing of the run is (bonus visuals, fx, butterflies, bridge, flower): the runner's pool object over StrawberryObjects.
using UnityEngine;
using TorroVex;

/// <summary>
/// objectType names its pool; placeholder, IsUsed and PoolCollection (Free) come from the runner.
/// </summary>
[AddComponentMenu("TorroVex/Neverending/StrawberryPoolObject")]
public class StrawberryPoolObject : NeverendingPoolObject<StrawberryObjects>
{
}
