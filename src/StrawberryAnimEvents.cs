/*
 * Forwards animation events to the interface sound component on the UI root, playing a berry pop
 * or a title swish.
 */
using UnityEngine;

public class StrawberryAnimEvents : MonoBehaviour
{
    private void BerryPopEvent()
    {
        UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayPopBerry();
    }

    private void SwishTitleEvent()
    {
        UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlaySwishTitle();
    }
}
