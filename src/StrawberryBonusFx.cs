/*
 * Spawns a pooled FxDoubleBonus effect at this object's position when it receives either
 * StartDoubling or StartPopping; both messages produce the same effect.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusFx")]
public class StrawberryBonusFx : MonoBehaviour
{
    void StartDoubling()
    {
        var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.FxDoubleBonus);
        instance.transform.position = transform.position;
    }
    
    void StartPopping()
    {
        var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.FxDoubleBonus);
        instance.transform.position = transform.position;
    }
}
