/*
 * Runs a pooled swarm of butterflies placed at a point on the track. Placement freezes the named
 * clip on its first frame, sets every wing pair to a rest pose and registers for the game's quit
 * notification. Once the player comes within triggerDistance of that point, the clip starts and
 * all wings flap in mirror each frame. When the clip stops, or the game quits while the swarm is
 * in use, the object returns to its pool.
 */
using UnityEngine;
using TorroVex;
using DALTETEC.Core;
using DALTETEC.Neverending;

[AddComponentMenu("TorroVex/Misc/StrawberryButterflies")]
public class StrawberryButterflies : MonoBehaviour {
    public string clip;
    public float triggerDistance;
    
    protected StrawberryPoolObject poolObject;
    protected float trackPos;
    protected bool triggered;
    protected float triggerTime;
    
    /// <summary>
    /// One pair per direct child, taken from its children named "left" and "right"; filled in
    /// Awake.
    /// </summary>
    protected Tuple<Transform,Transform>[] wingsList;
    
    private void OnButterfliesPlaced(float _trackPos)
    {
        trackPos = _trackPos;

        animation.Play(clip, PlayMode.StopAll);
        // Speed 0 and time 0 hold the clip on its first frame until the trigger fires.
        animation[clip].speed = 0;
        animation[clip].normalizedTime = 0;
        triggered = false;
        
        foreach (var p in wingsList) {
            p.First.localRotation = Quaternion.Euler(0, 0, -65);
            p.Second.localRotation = Quaternion.Euler(0, 0, 65);
        }

        // Registered on each placement and removed in the handler, so each use listens only once.
        StrawberryGame.Instance.onQuitGame.AddTarget(gameObject, "Butterflies_OnQuitGame");
    }
    
    private void Butterflies_OnQuitGame(StrawberryGame.QuitGameFlags flags)
    {
        StrawberryGame.Instance.onQuitGame.RemoveTarget(gameObject);

        // The swarm may already be back in the pool by the time quit arrives.
        if (poolObject.IsUsed) {
            poolObject.PoolCollection.Free(poolObject);
        }
        
    }
    
    private void Awake()
    {
        poolObject = gameObject.GetComponent<StrawberryPoolObject>();
        
        wingsList = new Tuple<Transform,Transform>[transform.childCount];
        int i = 0;
        foreach (Transform ch in transform) {
            wingsList[i++] = new Tuple<Transform, Transform>(ch.FindChild("left"), ch.FindChild("right"));
        }
        
    }

    private void Update()
    {
        if (!triggered) {
            float triggerPosition = StrawberryGame.Instance.player.GetTrackPosition() + triggerDistance;
            // Fires once the player's track position plus triggerDistance reaches the swarm:
            // placed at 120 with distance 30, it triggers when the player reaches 90.
            if (trackPos <= triggerPosition) {
                triggered = true;
                triggerTime = TimeManager.Instance.MasterSource.TotalTime;
                animation[clip].speed = 1;
            }
        }
        else {
            
            float time = TimeManager.Instance.MasterSource.TotalTime - triggerTime;
            // The wings mirror each other, swinging between -65 and 65 degrees about 3.2 times
            // per second (20 rad/s), from the placed pose (left -65, right 65).
            float leftWingAngle = Mathf.Cos(time * 20.0f) * -65;
            float rightWingAngle = -leftWingAngle;

            foreach (var p in wingsList) {
                p.First.localRotation = Quaternion.Euler(0, 0, leftWingAngle);
                p.Second.localRotation = Quaternion.Euler(0, 0, rightWingAngle);
            }

            // Returns to the pool once the animation is no longer playing.
            if (!animation.isPlaying)
            {
                poolObject.PoolCollection.Free(poolObject);
            }
        }
    }
}
