/*
 * Restarts the mushroom's jump-up animation and plays its particle effect, if one is set, when the
 * object receives OnJumpOnMushroom or OnPlayerHit; both handlers do the same thing.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/StrawberryMushroom")]
public class StrawberryMushroom : MonoBehaviour {
    public const string jumpUpAnimation = "OnJumpUp";
    public Animation mushroomAnimation;
    public ParticleSystem mushroomFx;

    private void OnJumpOnMushroom() {
        mushroomAnimation.Play(jumpUpAnimation, PlayMode.StopAll);
        // Setting normalizedTime to zero restarts the clip from its first frame, even if it was
        // already playing.
        mushroomAnimation[jumpUpAnimation].normalizedTime = 0.0f;
        if(mushroomFx != null) {
            mushroomFx.Play();
        }
    }

    private void OnPlayerHit() {
        mushroomAnimation.Play(jumpUpAnimation, PlayMode.StopAll);
        mushroomAnimation[jumpUpAnimation].normalizedTime = 0.0f;
        if(mushroomFx != null) {
            mushroomFx.Play();
        }
    }
}
