/*
 * Animates a pooled bonus graphic through a small state machine driven by UpdateTransform with
 * shared GfxData: Floating bobs and spins around a randomized start pose, GoingUp flies off while
 * shrinking and returns the object to its pool, and DoublingUpOrPopping plays a bounce before
 * returning to Floating. Messages move it between states: pool placement starts floating, bonus
 * setup randomizes the pose, and StartGoingUp, StartDoubling and StartPopping start the other
 * animations. It is registered with BonusesGfxManager while enabled, and disabling clears the
 * doubling state so a reused instance starts plain.
 */
using System.Collections.Generic;
using DALTETEC.Math;
using UnityEngine;

[RequireComponent(typeof(StrawberryPoolObject))]
[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusGfx")]
public class StrawberryBonusGfx : IntrusiveListNode<StrawberryBonusGfx>
{
    /// <summary>
    /// Disabled is set in OnEnable, so UpdateTransform moves nothing until PoolObject_AfterPlacing
    /// starts floating.
    /// </summary>
    public enum State
    {
        Disabled,
        Floating,
        GoingUp,
        DoublingUpOrPopping
    };

    /// <summary>
    /// frequency is radians per second of bobbing and amplitude is in world units; angularVelocity
    /// is degrees per second, while goingUpAngularVelocity is degrees per unit of eased rise
    /// progress; goingUpDuration is in seconds.
    /// </summary>
    public struct GfxData
    {
        public float frequency;
        public float amplitude;
        public float angularVelocity;
        public float goingUpAngularVelocity;
        public float goingUpDuration;
    };

    public bool rotateWhileFloating = true;
    public Color fxColor;

    // The untinted start colour of each pooled taken effect, by its particle system.
    static readonly Dictionary<ParticleSystem, Color> fxBaseColors = new Dictionary<ParticleSystem, Color>();

    UnityEngine.Vector3 startPosition;
    UnityEngine.Quaternion startRotation;

    protected State state;

    UnityEngine.Vector3 scaleBeforeGoingUp;

    UnityEngine.Vector3 prevShadowPos;

    /// <summary>
    /// Random phase between 0 and π so bonuses placed together do not bob in step.
    /// </summary>
    float phase;
    float spawnTime;
    UnityEngine.Vector3 playerPosAtSpawnTime;
    StrawberryPoolObject poolObject;
    UnityEngine.Transform shadow;
    bool fxSpawned;
    
    // Used to clear scale when back to pool
    UnityEngine.Vector3 startLocalScale;
    UnityEngine.Vector3 goingUpLinearSpeed;

    bool doubleBonusActive;
    bool bonusPopping;
    float startDoublingTime;
    /// <summary>
    /// Extra height left by a doubling bounce: 0.3 once it ends, 0 after popping or when disabled.
    /// </summary>
    float offsetY;

    public bool IsDoubled() { return doubleBonusActive; }

    /// <summary>
    /// Elapsed time is measured from spawnTime, which PoolObject_AfterPlacing and StartGoingUp
    /// reset, so each animation starts from zero.
    /// </summary>
    public void UpdateTransform(GfxData data)
    {
        if (state == State.Disabled)
            return;
            
        float time = TimeManager.Instance.MasterSource.TotalTime - spawnTime;
        switch (state)
        {
            case State.Floating:
            {
                // Bobs between −amplitude and +amplitude, for example ±0.1 for amplitude 0.1, on
                // top of any doubling height.
                Vector3 offset = Vector3.up * Mathf.Cos(phase + time * data.frequency) * data.amplitude;
                transform.position = startPosition + offset + Vector3.up * offsetY;
                if (rotateWhileFloating)
                {
                    Quaternion rotOffset = Quaternion.AngleAxis(data.angularVelocity * time, Vector3.up);
                    transform.rotation = rotOffset * startRotation;
                }
            }
            break;
            case State.GoingUp:
            {
                float t = time.EaseInQuad(0.0f, 1.0f, data.goingUpDuration);
        
                // Only the player's horizontal travel since StartGoingUp is added, so the rising
                // graphic keeps pace with the player without following jumps.
                Vector3 posDelta = StrawberryGame.Instance.player.transform.position - playerPosAtSpawnTime;
                posDelta.y = 0.0f;
                
                transform.position = startPosition + posDelta + Vector3.up * offsetY + goingUpLinearSpeed * t;
                transform.localScale = scaleBeforeGoingUp * (1.0f - Mathf.Clamp01(t));
                transform.rotation = Quaternion.AngleAxis(data.goingUpAngularVelocity * t, Vector3.up) * startRotation;
                // At 80% of goingUpDuration, 0.8 s for a 1 s rise, a taken effect tinted by
                // fxColor is spawned and parented to the player camera, so it moves with the view.
                if (!fxSpawned && time >= data.goingUpDuration * 0.8f)
                {
                    StrawberryPoolObject inst = (StrawberryPoolObject)StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.FxBonusTaken);
                    // Tints the effect's own colour, kept the first time the pooled instance is
                    // seen, so a reused instance is not tinted over its previous tint.
                    ParticleSystem fx = inst.gameObject.GetComponent<ParticleSystem>();
                    Color fxBaseColor;
                    if (!fxBaseColors.TryGetValue(fx, out fxBaseColor))
                    {
                        fxBaseColor = fx.startColor;
                        fxBaseColors.Add(fx, fxBaseColor);
                    }
                    fx.startColor = fxBaseColor * fxColor;
                    inst.transform.position = transform.position;
                    inst.transform.parent = StrawberryGame.Instance.playerCamera.transform;
                    fxSpawned = true;
                }
                
                // At the same threshold the scale is restored through EndGoingUp before the object
                // is freed back to its pool.
                if (time >= data.goingUpDuration * 0.8f)
                {
                    gameObject.SendMessage("EndGoingUp");
                    poolObject.PoolCollection.Free(poolObject);
                }
            }
            break;
            case State.DoublingUpOrPopping:
            {
                // Both bounces last 0.65 s; doubling lifts the height toward 0.3 while popping
                // keeps it at 0. When the time is up the end values are set exactly, scale 1.65
                // and height 0.3 for doubling or scale 1.5 and height 0 for popping, and Floating
                // resumes keeping them.
                float elapsed = TimeManager.Instance.MasterSource.TotalTime - startDoublingTime;
            
                Vector3 offset = Vector3.up * Mathf.Cos(phase + time * data.frequency) * data.amplitude;
                Quaternion rotOffset = Quaternion.AngleAxis(data.angularVelocity * time, Vector3.up);
                offsetY = bonusPopping ? 0.0f : elapsed.EaseOutBounce(0.0f, 0.3f, 0.65f);
                float bounceScale = elapsed.EaseOutBounce(bonusPopping ? 0.0f : 1.0f, bonusPopping ? 1.5f : 0.65f, 0.65f);
                transform.position = startPosition + offset + Vector3.up * offsetY;
                transform.rotation = rotOffset * startRotation;
                transform.localScale = startLocalScale * bounceScale;
                if (elapsed >= 0.65f)
                {
                    offsetY = bonusPopping ? 0.0f : 0.3f;
                    bounceScale = bonusPopping ? 1.5f : 1.65f;
                    transform.localScale = startLocalScale * bounceScale;
                    state = State.Floating;
                }
            }
            break;
        }
    }

    void PoolObject_AfterPlacing()
    {
        phase = Random.Range(0.0f, Mathf.PI);
        spawnTime = TimeManager.Instance.MasterSource.TotalTime;
        state = State.Floating;
    }

    void StrawberryBonus_AfterSetupBlockNode()
    {
        // A random offset inside a circle of radius randomDeltaPosition, moved from the circle's y
        // onto the horizontal z axis.
        Vector2 deltaPosition = Random.insideUnitCircle * BonusesGfxManager.Instance.randomDeltaPosition;
        Vector3 deltaPositionXZ = deltaPosition;
        deltaPositionXZ.z = deltaPositionXZ.y;
        deltaPositionXZ.y = 0.0f;
        if (poolObject.placeholder != null)
        {
            shadow = poolObject.placeholder.GetComponent<StrawberryBonus>().shadow;
            // Turned into the shadow's frame and applied to the shadow too, keeping it under the
            // graphic; the earlier position is saved for PoolObject_BeforeRemoving.
            deltaPositionXZ = shadow.TransformDirection(deltaPositionXZ);
            prevShadowPos = shadow.position;
            shadow.position += deltaPositionXZ;
        }

        startPosition = transform.position + deltaPositionXZ;
        // Tilts by 75% to 100% of randomDeltaRotation about a random axis, for example 15 to 20
        // degrees when it is 20.
        float angle = Random.Range(BonusesGfxManager.Instance.randomDeltaRotation * 0.75f, BonusesGfxManager.Instance.randomDeltaRotation);
        startRotation = transform.rotation * Quaternion.AngleAxis(angle, Random.onUnitSphere);

        transform.position = startPosition;
        transform.rotation = startRotation;
    }

    void PoolObject_BeforeRemoving()
    {
        if (shadow != null)
            shadow.position = prevShadowPos;
    }

    /// <summary>
    /// Starts the rise from the current pose. The flight direction is a random vector brought
    /// within 30 degrees of up, made non-negative in y, tilted 60 degrees about the world X axis
    /// and scaled per axis by the manager's goingUpLinearSpeed.
    /// </summary>
    void StartGoingUp()
    {
        spawnTime = TimeManager.Instance.MasterSource.TotalTime;
        startPosition = transform.position;
        startRotation = transform.rotation;
        scaleBeforeGoingUp = transform.localScale;
        playerPosAtSpawnTime = StrawberryGame.Instance.player.transform.position;
        goingUpLinearSpeed = Random.onUnitSphere;
        float angle;
        Vector3 axis;
        Quaternion.FromToRotation(Vector3.up, goingUpLinearSpeed).ToAngleAxis(out angle, out axis);
        goingUpLinearSpeed = Quaternion.AngleAxis(Mathf.Clamp(angle, -30.0f, 30.0f), axis) * Vector3.up;
        goingUpLinearSpeed.y = Mathf.Abs(goingUpLinearSpeed.y);
        goingUpLinearSpeed = Quaternion.AngleAxis(-60.0f, Vector3.right) * goingUpLinearSpeed;
        goingUpLinearSpeed.Scale(BonusesGfxManager.Instance.goingUpLinearSpeed);
        state = State.GoingUp;
        fxSpawned = false;
    }

    void EndGoingUp()
    {
        transform.localScale = scaleBeforeGoingUp;
    }

    /// <summary>
    /// Ignored while a bounce plays or once doubled. Setting doubleBonusActive makes IsDoubled
    /// true, which StrawberryBonus turns into increment 2.
    /// </summary>
    void StartDoubling()
    {
        if (state == State.DoublingUpOrPopping || doubleBonusActive)
            return;
    
        state = State.DoublingUpOrPopping;
        doubleBonusActive = true;
        bonusPopping = false;
        startDoublingTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    void StartPopping()
    {
        if (state == State.DoublingUpOrPopping || bonusPopping)
            return;
    
        state = State.DoublingUpOrPopping;
        doubleBonusActive = false;
        bonusPopping = true;
        startDoublingTime = TimeManager.Instance.MasterSource.TotalTime;
    }
    
    void Awake()
    {
        poolObject = gameObject.GetComponent<StrawberryPoolObject>();
        startLocalScale = gameObject.transform.localScale;
    }

    void OnEnable()
    {
        state = State.Disabled;
        BonusesGfxManager.Instance.AddBonusGfx(this);
    }

    /// <summary>
    /// Undoes the doubling flags, height and scale so a reused pooled instance starts undoubled.
    /// </summary>
    void OnDisable()
    {
        if (doubleBonusActive)
            doubleBonusActive = false;
        if (bonusPopping)
            bonusPopping = false;
        transform.localScale = startLocalScale;
        offsetY = 0.0f;
        if (BonusesGfxManager.Instance != null)
            BonusesGfxManager.Instance.RemoveBonusGfx(this);
    }
}
