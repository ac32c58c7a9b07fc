/*
 * Drives a pooled butterfly that rides along with the player. Each physics step it moves to the
 * player's predicted position but keeps its own height, and each frame the animator's root motion
 * is added on top, with the vertical part scaled by yMultiplier. Animation callbacks reveal it,
 * start its sound and fade the in-game music. When the player jumps off, the End state plays and
 * the sound fades over one second, and once End has run through the object returns itself to its
 * pool. Evade messages tilt it briefly to one side and back.
 */
using TorroVex;
using TorroVex.Shop;
using DALTETEC.Core;
using DALTETEC.Lifetime;
using DALTETEC.Neverending;
using UnityEngine;
using DALTETEC.Math;
using Ionic.Zlib;

[AddComponentMenu("TorroVex/Misc/StrawberryBigButterfly")]
[RequireComponent(typeof(AudioSource))]
public class StrawberryBigButterfly : MonoBehaviour
{
    
    protected Animator animator;
    protected StrawberryPlayer player;
    protected StrawberryPoolObject poolObject;
    /// <summary>
    /// Full-path state hashes are compared against nameHash in Update; the trigger hash is set on
    /// jump-off and cleared in OnEnable.
    /// </summary>
    public static int startState = Animator.StringToHash("Base Layer.Start");
    public static int loopState = Animator.StringToHash("Base Layer.Loop");
    public static int endState = Animator.StringToHash("Base Layer.End");
    public static int playerJumpsOffTrigger = Animator.StringToHash("PlayerJumpsOffTrigger");
    protected float startEvadeTime;
    protected int evadeLeftOrRight;
    protected AudioSource audioSource;
    protected float prevVolume;
    public float yMultiplier =1.0f;

    /// <summary>
    /// A negative value means no fade is running; otherwise it holds the master-clock time when the
    /// fade began.
    /// </summary>
    protected float fadeOutTime = -1;

    public void OnQuitGame()
    {
        SoundsManager.Instance.StopSource(audioSource);
        poolObject.PoolCollection.Free(poolObject);
    }
    
    private void Awake()
    {
        animator = gameObject.GetComponent<Animator>();
        poolObject = gameObject.GetComponent<StrawberryPoolObject>();
        audioSource = gameObject.GetComponent<AudioSource>();
        // Captured once so that fades and restores always work from the volume the component
        // started with.
        prevVolume = audioSource.volume;
    }

    private void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<StrawberryPlayer>();
    }
    
    private void OnEnable()
    {
        // Pooled objects are enabled again and again, so a trigger left from a previous use must
        // not carry into the next one.
        animator.ResetTrigger(playerJumpsOffTrigger);
        animator.Play(startState);
        // Stays hidden until ShowGraphicsEvent turns the renderer back on.
        gameObject.GetComponentInChildren<Renderer>().enabled = false;
        startEvadeTime = 0;
        evadeLeftOrRight = 0;
    }
    
    private void FixedUpdate()
    {
        // Predicts one fixed step ahead: a player at x=10 moving at 5 units/s with a 0.02 s step
        // gives x=10.1.
        Vector3 playerPos = player.rigidbody.position + player.rigidbody.velocity * Time.fixedDeltaTime;
        playerPos.y = transform.position.y;
        transform.position = playerPos;
    }

    private void Update()
    {
        switch (evadeLeftOrRight)
        {
            case -1:
            case 1:
            {
                // Total tilt lasts 0.4 s: ease to -12*direction degrees in 0.2 s, then ease back
                // to zero in 0.2 s. OnEvadeLeft (-1) peaks at +12 degrees.
                float elapsed = TimeManager.Instance.MasterSource.TotalTime - startEvadeTime;
                if (elapsed >= 0.4f) {
                    evadeLeftOrRight = 0;
                    transform.rotation = Quaternion.identity;
                }
                else {
                    float angle = -12*evadeLeftOrRight;
                    float newAngle = (elapsed <= 0.2f)?
                        DALTETECEasing.EaseInQuad(elapsed, 0, angle, 0.2f) :
                        DALTETECEasing.EaseOutQuad(elapsed-0.2f, angle, -angle, 0.2f);
                    transform.rotation = Quaternion.AngleAxis(newAngle, Vector3.forward);
                }
                break;
            }
        }
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        // A normalizedTime of 1 or more in End means the clip has played through once.
        if (info.nameHash == endState && info.normalizedTime >= 1.0f) {
            poolObject.PoolCollection.Free(poolObject);
        }
    }

    private void LateUpdate()
    {
        // Root motion is added after FixedUpdate has already placed the butterfly on the player,
        // so the animation offsets that position.
        Vector3 delta = animator.deltaPosition;
        delta.y *= yMultiplier;
        transform.position += delta;
        TimeSource ts = TimeManager.Instance.MasterSource;
        // The fade is measured on the master clock, so nothing changes while the game is paused or
        // stopped.
        if (ts.IsPaused || ts.TimeMultiplier < float.Epsilon) {
            return;
        }
        if (fadeOutTime > 0)
        {
            float fadeElapsed = ts.TotalTime - fadeOutTime;
            if (fadeElapsed > 1.0f) {
                SoundsManager.Instance.StopSource(audioSource);
                fadeOutTime = -1;
            }
            else {
                // Linear fade from prevVolume to zero over one second: with prevVolume 0.8, half a
                // second in gives 0.4.
                audioSource.volume = DALTETECEasing.EaseNone(fadeElapsed, prevVolume, -prevVolume, 1.0f);
            }
        }
    }
    
    private void ShowGraphicsEvent()
    {
        gameObject.GetComponentInChildren<Renderer>().enabled = true;
        // Cancels any fade still in progress and restores the full volume before playing again.
        fadeOutTime = -1;
        audioSource.volume = prevVolume;
        SoundsManager.Instance.PlaySource(audioSource);
        // Music is faded with 0.3 here and with 1.0 in OnPlayerJumpsOffButterfly.
        StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().FadeIngameMusic(0.3f, 1.0f);
    }
    private void PlayerJumpsOnButterflyEvent()
    {
        player.gameObject.SendMessage("OnJumpsOnButterfly");
    }

    private void OnPlayerJumpsOffButterfly()
    {
        // Marks the fade start that LateUpdate measures against.
        fadeOutTime = TimeManager.Instance.MasterSource.TotalTime;
        animator.SetTrigger(playerJumpsOffTrigger);
        StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().FadeIngameMusic(1.0f, 1.0f);
    }

    private void OnEvadeLeft()
    {
        evadeLeftOrRight = -1;
        startEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
    }
    private void OnEvadeRight()
    {
        evadeLeftOrRight = 1;
        startEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
    }
}
