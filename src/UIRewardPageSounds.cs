/*
 * Plays the reward-panel and recipe-branch interface sounds, fetching the
 * StrawberryInterfaceSounds component from the UIRoot manager on each call.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIRewardPageSounds")]
public class UIRewardPageSounds : MonoBehaviour
{
    private void PlayPanelSound()
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardPanel();
    }

    private void PlayBranchesSound()
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRecipeBranches();
    }
}
