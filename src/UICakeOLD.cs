/*
 * Colours a single two-channel cake material: _Color0 is the frosting and _Color1 the paper. Awake
 * creates the three tappable parts and applies the first colour of each list. Update polls
 * touches, and a tap that begins and ends on the frosting or paper collider steps that colour
 * forward. Two keypad keys swap in test colours and restore the colours the material had before
 * Awake changed them.
 */
using UnityEngine;

[AddComponentMenu("Strawberry/UI/UICake OLD")]
public class UICakeOLD : MonoBehaviour
{
    public enum CakePartTypes { Frosting, Paper, Fruit, Decoration }

	public Color[] frostingColors;
	public Color[] paperColors;

    protected int frostingColorIndex;
    protected int paperColorIndex;

	public void ResetCake()
	{
		// This puts both channels back to the first entry of their lists and rewinds the indices.
		cakeMaterial.SetColor("_Color0", frostingColors[0]);
		cakeMaterial.SetColor("_Color1", paperColors[0]);
		frostingColorIndex = 0;
		paperColorIndex = 0;
	}

	[System.Serializable]
	public class CakePart
	{
		public CakePartTypes type;
		public Collider2D partCollider;
		public bool colliderHit;
		public Color startPartColor;
	}
	
	protected CakePart[] cakeParts = new CakePart[3];
	protected CakePart currentCakePart;
	protected Material cakeMaterial;
	protected Vector2  startTouchPosition;
	/// <summary>
	/// OverlapPointNonAlloc fills at most these six entries per touch.
	/// </summary>
	protected Collider2D[] colliderBuffer = new Collider2D[6];
	protected Camera UICamera;
	
	private void InitCakeParts()
	{
		// Fruit
		cakeParts[0] = new CakePart();
		cakeParts[0].type = CakePartTypes.Fruit;
		cakeParts[0].partCollider = transform.FindChild("CupFruit").GetComponent<Collider2D>();
		cakeParts[0].colliderHit = false;
		cakeParts[0].startPartColor = Color.white;
		
		// Frosting
		cakeParts[1] = new CakePart();
		cakeParts[1].type = CakePartTypes.Frosting;
		cakeParts[1].partCollider = transform.FindChild("CupIcing").GetComponent<Collider2D>();
		cakeParts[1].colliderHit = false;
		cakeParts[1].startPartColor = cakeMaterial.GetColor("_Color0");
		
		// Paper
		cakeParts[2] = new CakePart();
		cakeParts[2].type = CakePartTypes.Paper;
		cakeParts[2].partCollider = transform.FindChild("CupPaper").GetComponent<Collider2D>();
		cakeParts[2].colliderHit = false;
		cakeParts[2].startPartColor = cakeMaterial.GetColor("_Color1");
	}
	
	private void UpdateCake()
	{
		for (int i = 0, iMax = Input.touchCount; i < iMax; i++)
		{
			Touch t = Input.GetTouch(i);
			// Only finger ids 0 to 3 are handled.
			if (t.fingerId < 0 || t.fingerId >= 4)
			{
				continue;
			}
			Vector2 screenPosition = t.position;
			bool messageProcessed = false;
			switch (t.phase)
			{
			case TouchPhase.Began:
				{
					Vector2 worldPosition = (Vector2)UICamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
					startTouchPosition = worldPosition;
					currentCakePart = null;
					
					// The first buffered collider that belongs to a part becomes the current part;
					// other hits are ignored.
					int colliders = Physics2D.OverlapPointNonAlloc(worldPosition, colliderBuffer, (int) UIManager.Instance.uiLayers);
					for (int j = 0; j < colliders; ++j)
					{
						foreach (CakePart part in cakeParts)
						{
							if (part.partCollider == colliderBuffer[j])
							{
								currentCakePart = part;
								break;
							}
						}
						if (currentCakePart != null)
						{
							break;
						}
					}
				}
				break;
				
			case TouchPhase.Stationary:
				break;
				
			case TouchPhase.Ended:
				{
					Vector2 worldPosition = (Vector2)UICamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
					Vector2 deltaPosition = worldPosition - startTouchPosition;
					
					// A tap counts only if the finger moved at most 0.1 world units (squared
					// distance 0.01) and began on a part.
					if (deltaPosition.sqrMagnitude <= 0.01f && currentCakePart != null)
					{
						switch(currentCakePart.type)
						{
						case CakePartTypes.Fruit:
							Debug.Log("CHANGING BERRY");
							break;
							
						case CakePartTypes.Frosting:
							// The index is pre-incremented before the modulo, so with 3 colours it
							// goes 1, 2, then 3 % 3 = 0.
							cakeMaterial.SetColor("_Color0", frostingColors[++frostingColorIndex % frostingColors.Length]);
							break;
						
						case CakePartTypes.Paper:
							cakeMaterial.SetColor("_Color1", paperColors[++paperColorIndex % paperColors.Length]);
							break;
						}
					}
					messageProcessed = true;
				}
				break;
				
			case TouchPhase.Moved:
			case TouchPhase.Canceled:
				// Moving or cancelled touches drop the selection, so a drag never changes a
				// colour.
				currentCakePart = null;
				messageProcessed = true;
				break;
			}
			
			// Only Ended, Moved and Canceled set this flag, so the first such touch ends the
			// frame's scan, while Began touches let the scan continue.
			if(messageProcessed)
			{
				break;
			}
		}
	}
	
	void Awake()
	{
		UICamera = UIManager.Instance.UICamera;
		frostingColorIndex = 0;
		paperColorIndex = 0;
		cakeMaterial = gameObject.GetComponent<SpriteRenderer>().material;
		InitCakeParts();
		cakeMaterial.SetColor("_Color0", frostingColors[frostingColorIndex]);
		cakeMaterial.SetColor("_Color1", paperColors[paperColorIndex]);
		UIMovableManager.Instance.SetSpriteDestination(gameObject.GetComponent<PolygonCollider2D>());
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			cakeMaterial.SetColor("_Color0", Color.blue);
			cakeMaterial.SetColor("_Color1", Color.yellow);
		}
		if (Input.GetKeyDown(KeyCode.Keypad1))
		{
			// Restores the colours captured in InitCakeParts.
			cakeMaterial.SetColor("_Color0", cakeParts[1].startPartColor);
			cakeMaterial.SetColor("_Color1", cakeParts[2].startPartColor);
		}
		UpdateCake();
	}
}
