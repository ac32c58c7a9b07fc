/*
 * Places a collectible on a track block and handles its pickup; its pooled graphics come from the
 * StrawberryPlaceholder on the same object. Block setup records its track position, projects its
 * shadow onto the ground below and has the graphics randomize their placement. While enabled it is
 * registered with BonusesManager, and UpdateMagnet pulls it toward the player once a magnet
 * applies. Trigger contact sends a BonusHit to the player, spawns a rising score effect and
 * deactivates the object until ResetBonus restores it.
 */
using System;
using DALTETEC.Core;
using DALTETEC.Math;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(StrawberryPlaceholder))]
[RequireComponent(typeof(SphereCollider))]
[AddComponentMenu("TorroVex/Bonuses/StrawberryBonus")]
public class StrawberryBonus : IntrusiveListNode<StrawberryBonus>
{
    public enum Type
    {
        Fruit,
        DoubleFruits,
        Butterfly,
        Coin,
        Rainbow,
        WateringCan,
    };

    /// <summary>
    /// Sent with OnBonusHit: Fruit and Coin carry increment 2 when their graphics are doubled and 1
    /// otherwise; other types carry 0.
    /// </summary>
    public struct BonusHit
    {
        public Type type;
        public int increment;
        public bool fromMagnet;
        public bool doubled;
    };

    /// <summary>
    /// sqRadius is compared with a squared distance; inverseMovementDuration turns elapsed seconds
    /// into pull progress, so a 0.5 second pull passes 2 and reaches progress 1 after 0.5 s.
    /// </summary>
    public struct MagnetData
    {
        public StrawberryPlayer player;
        public Transform targetTranform;
        public float sqRadius;
        public float inverseMovementDuration;
        public float currentTime;
    };
    
    public Type type;
    public Transform shadow;
    public LayerMask shadowGround;

    protected StrawberryPlaceholder placeholder;
    /// <summary>
    /// This object's own local position, since the placeholder shares its transform; ResetBonus
    /// restores it after a magnet pull.
    /// </summary>
    protected Vector3 startPlaceholderLocalPosition;
    protected Vector3 startShadowLocalPosition;
    protected Quaternion startShadowLocalRotation;
    /// <summary>
    /// -1 makes the next AfterSetupBlockNode project the shadow unless that call is itself passed
    /// -1.
    /// </summary>
    protected int lastConfIndex = -1;
    protected float startMagnetTime;

    protected Vector3 startMagnetPoint = Vector3.zero; 
    protected Vector3 startPlaceholderMagnetPoint = Vector3.zero;  
    /// <summary>
    /// Set on the first update inside the magnet radius and cleared only by ResetBonus, so a
    /// captured bonus keeps being pulled after the magnet stops applying to its type, and its hit
    /// is marked as a magnet pickup.
    /// </summary>
    protected bool magnetActivated;
    protected bool isAirBonus;
    protected float trackPos;
    
    public bool IsAirBonus() { return isAirBonus; }
    public float GetTrackPosition() { return trackPos; }

    public StrawberryPoolObject GetBonusInstance() { return placeholder.GetInstance(); }

    public void ResetBonus()
    {
        magnetActivated = false;
        startMagnetPoint = Vector3.zero;
        startMagnetTime = 0.0f;
        // Need to activate the magnet coin again
        gameObject.SetActive(true);
        if (placeholder != null)
            placeholder.transform.localPosition = startPlaceholderLocalPosition;
        shadow.localPosition = startShadowLocalPosition;
        shadow.localRotation = startShadowLocalRotation;
        // Makes the next setup re-project the shadow and re-notify the graphics, even for the same
        // configuration.
        lastConfIndex = -1;
    }

    /// <summary>
    /// The track position is refreshed on every call, but the shadow projection and graphics
    /// message run only when confIndex changes, so repeating a configuration leaves the shadow and
    /// randomized graphics untouched.
    /// </summary>
    public void AfterSetupBlockNode(int confIndex)
    {
        TokensManager.TokenHit hit = new TokensManager.TokenHit();
        TokensManager.Instance.GetToken(transform.position, ref hit);
        trackPos = hit.token.TrackBranch.GetTrackPosition(hit.token, hit.longitudinal);

        if (confIndex == lastConfIndex)
            return;
        
        lastConfIndex = confIndex;

        // Casting from one unit above with range 10 finds shadowGround surfaces from 1 unit above
        // the bonus down to 9 units below it.
        Vector3 raycastPos = transform.position + Vector3.up;
        RaycastHit hitInfo;
        if (Physics.Raycast(raycastPos, Vector3.down, out hitInfo, 10.0f, shadowGround.value))
        {
            Vector3 shadowDirection = transform.forward;
            Vector3 normal = hitInfo.normal;
            // The double cross product drops the normal component of the heading: for unit n,
            // (n×f)×n = f − n(f·n), so the shadow faces the bonus's heading laid flat on the
            // slope.
            shadowDirection = Vector3.Cross(Vector3.Cross(normal, shadowDirection), normal).normalized;

            // Lifted 0.05 along the normal so the shadow sits just above the surface.
            shadow.position = hitInfo.point + normal * 0.05f;
            shadow.rotation = Quaternion.LookRotation(shadowDirection, normal);
            // Stored only on a hit, so a miss keeps the earlier pose; ResetBonus restores this
            // pose after magnet moves.
            startShadowLocalPosition = shadow.localPosition;
            startShadowLocalRotation = shadow.localRotation;
        }
        
        // StrawberryBonusGfx answers by randomizing its start pose and shifting this bonus's
        // shadow to match.
        placeholder.GetInstance().gameObject.SendMessage("StrawberryBonus_AfterSetupBlockNode");
    }

    public void UpdateMagnet(MagnetData data)
    {
        if (!data.player.IsMagnetActiveFor(type) && !magnetActivated)
            return;

        Vector3 playerPos = data.targetTranform.position;
        Vector3 thisPos = transform.position;
        Vector3 diff = playerPos - thisPos;
        // Squared distance avoids a square root: radius 3 gives sqRadius 9, and an offset of (2,
        // 0, 2) gives 8, so the bonus is inside. Leaving the radius freezes the pull where it is.
        if (Vector3.Dot(diff, diff) <= data.sqRadius)
        {
            if (!magnetActivated)
            {
                magnetActivated = true;

                startMagnetPoint = thisPos;
                startPlaceholderMagnetPoint = placeholder.GetInstance().transform.position;
                startMagnetTime = data.currentTime;
            }

            // Move bonus towards player
            Vector3 bonusBottomMagnetPoint = playerPos;
            // The graphics aim 0.6 units above the player while the collider object heads for the
            // player's position itself.
            Vector3 placeholderTarget = playerPos + Vector3.up * 0.6f;

            // Progress since capture, for example 0.25 s elapsed times 2 gives 0.5 before easing.
            // The start points stay fixed while the target follows the player, and Vector3.Lerp
            // clamps progress, so past the duration both objects sit on their targets.
            float t = (data.currentTime - startMagnetTime) * data.inverseMovementDuration;
            t = t.EaseInOutQuint(0.0f, 1.0f, 1.0f);

            transform.position = Vector3.Lerp(startMagnetPoint, bonusBottomMagnetPoint, t);
            placeholder.GetInstance().transform.position = Vector3.Lerp(startPlaceholderMagnetPoint, placeholderTarget, t);

            // Update shadow
            Vector3 shadowRaycastPos = transform.position + Vector3.up;
            RaycastHit shadowHitInfo;
            if (Physics.Raycast(shadowRaycastPos, Vector3.down, out shadowHitInfo, 10.0f, shadowGround.value))
            {
                Vector3 shadowDirection = transform.forward;
                Vector3 normal = shadowHitInfo.normal;
                shadowDirection = Vector3.Cross(Vector3.Cross(normal, shadowDirection), normal).normalized;
                shadow.rotation = Quaternion.LookRotation(shadowDirection, normal);

                shadow.position = shadowHitInfo.point + normal * 0.05f;
            }
        }
    }

    /// <summary>
    /// Fruit and Coin read the doubling flag from the graphics instance's StrawberryBonusGfx, which
    /// must be present: doubled gives 2, otherwise 1. Every other type gets 0 and no doubling.
    /// </summary>
    protected void FillBonusHitFromTrigger(out BonusHit hit)
    {
        hit = new BonusHit();
        hit.type = type;
        hit.fromMagnet = false;

        switch (type)
        {
            case Type.Fruit:
            case Type.Coin:
            {
                hit.doubled = placeholder.GetInstance().gameObject
                    .GetComponent<StrawberryBonusGfx>().IsDoubled();
                hit.increment = hit.doubled ? 2 : 1;
            }
            break;
            default:
            {
                hit.increment = 0;
                hit.doubled = false;
            }
            break;
        }
    }

    /// <summary>
    /// Same rules as FillBonusHitFromTrigger, but the hit is marked as coming from the magnet.
    /// </summary>
    protected void FillBonusHitFromMagnet(out BonusHit hit)
    {
        hit = new BonusHit();
        hit.type = type;
        hit.fromMagnet = true;

        switch (type)
        {
            case Type.Fruit:
            case Type.Coin:
                {
                    hit.doubled = placeholder.GetInstance().gameObject
                        .GetComponent<StrawberryBonusGfx>().IsDoubled();
                    hit.increment = hit.doubled ? 2 : 1;
                }
                break;
            default:
                {
                    hit.increment = 0;
                    hit.doubled = false;
                }
                break;
        }
    }

    /// <summary>
    /// Handles the OnBonusTaken message. Every type but Rainbow spawns a pooled effect matching the
    /// graphics instance's pose and scale and sends it StartGoingUp with the type, which
    /// StrawberryBonusGfx and StrawberryBonusSounds handle; the four boost types also track a
    /// TakeBoost achievement event with the type's integer value.
    /// </summary>
    void OnBonusTaken(bool fromMagnet)
    {
        // Play corresponding vfx/score animation
        switch (type)
        {
            case Type.Fruit:
            {
                var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusFruit);
                instance.transform.position = placeholder.GetInstance().transform.position;
                instance.transform.rotation = placeholder.GetInstance().transform.rotation;
                instance.transform.localScale = placeholder.GetInstance().transform.localScale;
                instance.gameObject.SendMessage("StartGoingUp", type);
            }
            break;
            case Type.DoubleFruits:
            {
                StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, (int)type);
            
                var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusDoubleFruits);
                instance.transform.position = placeholder.GetInstance().transform.position;
                instance.transform.rotation = placeholder.GetInstance().transform.rotation;
                instance.transform.localScale = placeholder.GetInstance().transform.localScale;
                instance.gameObject.SendMessage("StartGoingUp", type);
                
                // Everything put on the ground is doubled from now on
                StrawberryTrack.Instance.StartDoublingFruits();
            }
            break;
            case Type.Butterfly:
            {
                StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, (int)type);
            
                var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusButterfly);
                instance.transform.position = placeholder.GetInstance().transform.position;
                instance.transform.rotation = placeholder.GetInstance().transform.rotation;
                instance.transform.localScale = placeholder.GetInstance().transform.localScale;
                instance.gameObject.SendMessage("StartGoingUp", type);

                StrawberryTrack.Instance.ShowAirBonuses();
            }
            break;
            case Type.WateringCan:
            {
                StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, (int)type);
            
                var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusWateringCan);
                instance.transform.position = placeholder.GetInstance().transform.position;
                instance.transform.rotation = placeholder.GetInstance().transform.rotation;
                instance.transform.localScale = placeholder.GetInstance().transform.localScale;
                instance.gameObject.SendMessage("StartGoingUp", type);
            }
            break;
            case Type.Rainbow:
            {
                StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.TakeBoost, (int)type);
            }
            break;
            case Type.Coin:
            {
                var instance = StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusCoin);
                instance.transform.position = placeholder.GetInstance().transform.position;
                instance.transform.rotation = placeholder.GetInstance().transform.rotation;
                instance.transform.localScale = placeholder.GetInstance().transform.localScale;
                instance.gameObject.SendMessage("StartGoingUp", type);
            }
            break;
        }
    }

    /// <summary>
    /// Marks the bonus as an air bonus when the block layer at its StrawberryBlockObject's
    /// blockLayer index is named AirBonuses in the parent StrawberryBlock's data; both parent
    /// components must exist.
    /// </summary>
    void Awake()
    {
        placeholder = gameObject.GetComponent<StrawberryPlaceholder>();
        startPlaceholderLocalPosition = placeholder.transform.localPosition;
        StrawberryBlock block = GameObjectExtensions.GetComponentInParents<StrawberryBlock>(gameObject);
        int layer = GameObjectExtensions.GetComponentInParents<StrawberryBlockObject>(gameObject).blockLayer;
        isAirBonus = (block.data.layers[layer] == "AirBonuses");
    }

    /// <summary>
    /// Registration follows the active state, so a taken, deactivated bonus drops out of
    /// BonusesManager until ResetBonus reactivates it.
    /// </summary>
    void OnEnable()
    {
        BonusesManager.Instance.AddBonus(this);        
    }

    void OnDisable()
    {
        if (BonusesManager.Instance != null)
            BonusesManager.Instance.RemoveBonus(this);
    }

    /// <summary>
    /// The hit takes the magnet form once the bonus has been captured. Messages go out before
    /// deactivation, which also unregisters the bonus through OnDisable.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        BonusHit hit;
        if (magnetActivated)
            FillBonusHitFromMagnet(out hit);
        else
            FillBonusHitFromTrigger(out hit);

        // A Puppy contact reports the hit to the game's player, not to the Puppy, and leaves
        // Butterflies in place; any other collider receives OnBonusHit itself.
        if (collider.gameObject.CompareTag("Puppy"))
        {
            if (type != Type.Butterfly)
            {
                // Send message to player
                StrawberryGame.Instance.player.gameObject.SendMessage("OnBonusHit", hit);
                // Send message to bonus
                gameObject.SendMessage("OnBonusTaken", false, SendMessageOptions.DontRequireReceiver);
                gameObject.SetActive(false);
            }
        }
        else
        {
            // Send message to player
            collider.gameObject.SendMessage("OnBonusHit", hit);
            // Send message to bonus
            gameObject.SendMessage("OnBonusTaken", false, SendMessageOptions.DontRequireReceiver);
            gameObject.SetActive(false);
        }
    }
}
