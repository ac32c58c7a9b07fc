/*
 * Plays bonus audio through SoundsManager on an AudioSource this component adds in Awake.
 * StartGoingUp picks the clip by bonus type, StartDoubling and StartPopping both play popDoubling,
 * and each message reassigns the clip on the one shared source before playing it.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusSounds")]
public class StrawberryBonusSounds : MonoBehaviour
{
    public AudioClip scoreBonus;
    public AudioClip scoreBonusDouble;
    public AudioClip bonusX2;
    public AudioClip popDoubling;
    public AudioClip scoreCoin;

    protected AudioSource bonusSource;

    void StartGoingUp(StrawberryBonus.Type t)
    {
        PlayScoreBonusSound(t);
    }

    void StartDoubling()
    {
        PlayDoublingSound();
    }

    void StartPopping()
    {
        PlayDoublingSound();
    }

    void PlayScoreBonusSound(StrawberryBonus.Type t)
    {
        // Fruit picks the double clip from the StrawberryBonusGfx doubling flag on this object;
        // types not listed keep the source's current clip.
        switch (t)
        {
            case StrawberryBonus.Type.DoubleFruits:
            case StrawberryBonus.Type.Butterfly:
            {
                bonusSource.clip = bonusX2;
            }
                break;
            case StrawberryBonus.Type.Fruit:
            {
                bool doubled = (gameObject.GetComponent<StrawberryBonusGfx>().IsDoubled());
                bonusSource.clip = (doubled ? scoreBonusDouble : scoreBonus);
            }
                break;
            case StrawberryBonus.Type.Coin:
            {
                bonusSource.clip = scoreCoin;
            }
                break;
        }

        SoundsManager.Instance.PlaySource(bonusSource);
    }

    void PlayDoublingSound()
    {
        bonusSource.clip = popDoubling;
        SoundsManager.Instance.PlaySource(bonusSource);
    }

    void Awake()
    {
        // playOnAwake is off, so the source sounds only when PlaySource is called.
        bonusSource = gameObject.AddComponent<AudioSource>();
        bonusSource.volume = 1.0f;
        bonusSource.loop = false;
        bonusSource.playOnAwake = false;
    }
}
