/*
 * Dresses the player in a costume. AttachToPlayer parents the costume under the player, hands its
 * star and foot particle systems and its Animator to the player's effects and character
 * components, and moves the foot-trail under the costume's head after recording where it was.
 * DetachFromPlayer clears those references and puts the trail back at its recorded parent and
 * pose. OnDestroy detaches a costume that is still attached.
 */
using UnityEngine;
using TorroVex;
using TorroVex.Shop;

[AddComponentMenu("TorroVex/Misc/StrawberryDress")]
public class StrawberryDress : MonoBehaviour {

    public FruitType fruitType;
    public ParticleSystem starsFX;
    public ParticleSystem footFX_L;
    public ParticleSystem footFX_R;
    protected StrawberryPlayer player;
    protected StrawberryPlayerFX playerFx;
    protected StrawberryCharacter playerChar;
    protected bool inShop;
    protected Vector3 prevLocalPos;
    protected Quaternion prevLocalRot;
    protected Vector3 prevLocalScale;
    protected UIScroller scroller;
    protected int indexInScroller;
    protected float[] prevMipmapBias;
    
    protected Transform prevTrailParent;
    protected Vector3 prevTrailLocalPos;
    protected Quaternion prevTrailLocalRot;
    
    public void AttachToPlayer()
    {
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<StrawberryPlayer>();
        playerFx = player.gameObject.GetComponent<StrawberryPlayerFX>();
        playerChar = player.gameObject.GetComponent<StrawberryCharacter>();
        transform.parent = player.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        playerFx.starsFX = starsFX;
        playerFx.footFX_L = footFX_L;
        playerFx.footFX_R = footFX_R;
        
        playerChar.animator = gameObject.GetComponent<Animator>();
        
        Transform trailTransform = playerFx.footsTrail.transform;
        
        // Saved so DetachFromPlayer can put the trail back, which means Attach must run before
        // Detach.
        prevTrailParent = trailTransform.parent;
        prevTrailLocalPos = trailTransform.localPosition;
        prevTrailLocalRot = trailTransform.localRotation;
        
        // Setting parent keeps the trail's world position, so only its hierarchy changes here.
        trailTransform.parent = transform.FindChild("head");
        
        inShop = false;
    }
    
    public void DetachFromPlayer()
    {
        playerChar.animator = null;
        
        playerFx.starsFX = null;
        playerFx.footFX_L = null;
        playerFx.footFX_R = null;
        
        // The trail may already be destroyed, in which case its pose is not restored.
        Transform trailTransform = (playerFx.footsTrail == null) ? null : playerFx.footsTrail.transform;
        
        if (trailTransform != null)
        {
            trailTransform.parent = prevTrailParent;
            trailTransform.localPosition = prevTrailLocalPos;
            trailTransform.localRotation = prevTrailLocalRot;
        }
        
        // Clearing player lets OnDestroy tell that a detach has already happened.
        playerFx = null;
        player = null;
    }
    
    private void Awake()
    {
    }
    
    private void OnDestroy()
    {
        // A null player means the costume was never attached or has already been detached.
        if (player != null)
        {
            DetachFromPlayer();
        }
    }
}
