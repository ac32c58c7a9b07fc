/*
 * Drives a purchasable puppy skin's head tracking through an Animator and hooks the skin onto the
 * scene's puppy. Each frame Update picks a look target: a fixed point near the UI camera while in
 * the shop, a point near the player camera during the start scene state, or a touch dragged in the
 * shop. Otherwise the look layer fades out. LookAt and StopLookAt ease the weight of animator
 * layer 1 and the LookAtH and LookAtV parameters toward their targets. AttachToPuppy and
 * DetachFromPuppy swap the puppy's animator and head references.
 */
using UnityEngine;




[AddComponentMenu("TorroVex/Misc/StrawberryPuppySkin")]
public class StrawberryPuppySkin : MonoBehaviour
{
	protected StrawberryPuppy puppy;
	
	protected StrawberryShopItem shopItem;
	
	protected Animator animator;
	
	protected Transform head;
	
	protected float lookAtWeight;
	
	protected Vector2 lookAt;
	
	protected bool followingFinger;
	
	protected int followingFingerId;
	
	

	public TorroVex.Shop.FruitType fruitType;
	

	public Vector3 headTrackingRotationOffset = Vector3.zero;
	
	public float headTrackingWeight = 0.8f;
	
	public Vector3 fxBarkLocalRotation = new Vector3(90, 0, 90);
	
	public Vector3 fxBarkLocalPostion = Vector3.zero;
	
	

	static public int lookAtH = Animator.StringToHash("LookAtH");
	
	
	
	static public int lookAtV = Animator.StringToHash("LookAtV");
	
	
	
	static public int startSceneState = Animator.StringToHash("Base Layer.StartScene1");
	
	
	
	public void AttachToPuppy()
	{
		// Requires an object tagged Puppy that has a StrawberryPuppy component; the skin becomes
		// its child with zero offset and rotation.
		puppy = GameObject.FindGameObjectWithTag("Puppy").GetComponent<StrawberryPuppy>();
		
		transform.parent = puppy.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		
		puppy.animator = gameObject.GetComponent<Animator>();
		puppy.head = head;
		
		// The bark effect is briefly parented to the head to take its configured offset and
		// rotation from the head, then handed back to the puppy so it no longer follows head
		// animation.
		Transform fxBark = puppy.fxBark.transform;
		
		fxBark.parent = head;
		fxBark.localRotation = Quaternion.Euler(fxBarkLocalRotation);
		fxBark.localPosition = fxBarkLocalPostion;
		fxBark.parent = puppy.transform;
		
	}
	
	
	
	public void DetachFromPuppy()
	{
		puppy.fxBark.transform.parent = null;
		
		puppy.animator = null;
		
		puppy = null;
	}
	
	
	
	protected void LookAt(Vector3 target)
	{
		
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		
		
		
		// The layer weight moves at 2 per second, so going from 0 to the default 0.8 takes 0.4
		// seconds.
		lookAtWeight = Mathf.MoveTowards(lookAtWeight, headTrackingWeight, deltaTime*2);
		
		animator.SetLayerWeight(1, lookAtWeight);
		
		

		Vector3 lookDir = target - head.position;
		
		// The direction is brought into the skin's local space and turned by
		// headTrackingRotationOffset; its x and y then drive the horizontal and vertical
		// parameters.
		lookDir = Quaternion.Euler(headTrackingRotationOffset) * transform.InverseTransformDirection(lookDir);
		
		lookDir.Normalize();
		
		// Scaling by 1.5 lets a component of about 0.67 already reach the clamp of 1; the value
		// moves at 5 units per second.
		lookAt = Vector2.MoveTowards(lookAt, lookDir*1.5f, deltaTime*5);
		
		lookAt.x = Mathf.Clamp(lookAt.x, -1f, 1f);
		
		lookAt.y = Mathf.Clamp(lookAt.y, -1f, 1f);
		
			
		
		animator.SetFloat(lookAtH, lookAt.x);
		
		animator.SetFloat(lookAtV, lookAt.y);
		
		
		
	}

	
	
	protected void StopLookAt()
	{
		
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		
		
		
		lookAtWeight = Mathf.MoveTowards(lookAtWeight, 0f, deltaTime*2);
		lookAt = Vector2.MoveTowards(lookAt, Vector2.zero, deltaTime*2);
		

	
		animator.SetLayerWeight(1, lookAtWeight);

	}
	
	
	
	void Awake()
	{
		shopItem = gameObject.GetComponent<StrawberryShopItem>();
		
		animator = gameObject.GetComponent<Animator>();
		
		head = transform.FindChild("head");
		
		lookAtWeight = 0f;
	}

	
	
	void Update()
	{
		
		bool isInShop = shopItem.IsInShop();
		
		
		
		if (isInShop && !followingFinger)
		{
			LookAt(UIManager.Instance.UICamera.transform.TransformPoint(Vector3.up*1f - Vector3.right*0.4f));
		}
		
		else if (animator.GetCurrentAnimatorStateInfo(0).nameHash == StrawberryPuppySkin.startSceneState)
		{
			
			LookAt(StrawberryGame.Instance.playerCamera.transform.TransformPoint(Vector3.up*0.5f - Vector3.right*0.4f));
			
		}
		
		else if (!followingFinger)
		{
			StopLookAt();
			return;
		}
		
		
		
		// Touches are followed only in the shop; outside it, the start scene branch ends here
		// without reading input.
		if (!isInShop)
		{
			followingFinger = false;
			return;
		}
		
		
		
		Vector2 fingerPos = Vector2.zero;
		
		
		
		int touchesCount = Input.touchCount;
		
		Touch touch;
		
		for (int i=0; i<touchesCount; ++i)
		{
			
			touch = Input.GetTouch(i);
			
			
			
			// Only finger ids 0 to 3 are considered.
			if (touch.fingerId < 0 || touch.fingerId >= 4)
			{
				continue;
			}
			
			
			
			switch (touch.phase)
			{
				case TouchPhase.Began:
					Vector3 viewportPoint = UIManager.Instance.UICamera.ScreenToViewportPoint(touch.position);
					// A new touch is followed only if it starts in the upper part of the UI
					// viewport, with y at least 0.4.
					followingFinger = (viewportPoint.y >= 0.4f && viewportPoint.x <= 1f);
					followingFingerId = touch.fingerId;
					break;
				
				
				
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					if (touch.fingerId == followingFingerId)
					{
						followingFinger = false;
					}
					break;
			}
			
			
			
			if (followingFinger && touch.fingerId == followingFingerId)
			{
				fingerPos = touch.position;
			}
		}

		if (followingFinger)
		{
			// The finger's screen point is pushed 3 units in front of the UI camera to give a
			// world target.
			LookAt(UIManager.Instance.UICamera.ScreenToWorldPoint((Vector3)fingerPos + Vector3.forward*3f));
		}

	}
	

	
	void OnDestroy()
	{
		
		animator.SetLayerWeight(1, 0f);
		
		
		
		if (puppy != null)
		{
			DetachFromPuppy();
		}
	}
		
}
