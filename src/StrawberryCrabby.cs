/*
 * Gives each crab a randomized placement and gait every time it is enabled. Its scale is 1 to
 * 1.25, it sits within a 0.6-radius circle around its original spot and is turned up to 12 degrees
 * either way. Its animation speed varies, and it blends from Idle into a walk left or right.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Misc/StrawberryCrabby")]
public class StrawberryCrabby : MonoBehaviour
{
    protected Animator animator;
    protected Vector3 startLocalPos;
    protected Quaternion startLocalRot;
    
    protected static int idleState = Animator.StringToHash("Base Layer.Idle");
    protected static int walkLeftState = Animator.StringToHash("Base Layer.WalkLeft");
    protected static int walkRightState = Animator.StringToHash("Base Layer.WalkRight");

    public bool walkLeft = true;
    
    private void Awake()
    {
        animator = gameObject.GetComponent<Animator>();
        // Base pose is stored once so that random offsets do not build up over repeated enables.
        startLocalPos = transform.localPosition;
        startLocalRot = transform.localRotation;
    }
    
    private void OnEnable()
    {
        Vector2 offset = Random.insideUnitCircle;
        transform.localScale = Vector3.one * Random.Range(1.0f, 1.25f);
        // Larger crabs are raised slightly: scale 1.25 lifts by 0.25*0.05*0.6 = 0.0075.
        transform.localPosition = startLocalPos + new Vector3(offset.x, (transform.localScale.x - 1.0f) * 0.05f, offset.y) * 0.6f;
        transform.localRotation = startLocalRot * Quaternion.AngleAxis(Random.Range(-12.0f, 12.0f), Vector3.up);
        animator.speed = Random.Range(0.75f, 1.25f);
        animator.Play(idleState, 0, 0);
        animator.CrossFade(walkLeft ? walkLeftState : walkRightState, 0.2f, 0, 0);
    }
}
