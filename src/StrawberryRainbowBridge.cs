/*
 * Grows a rainbow arc along a circle, drops fruit bonuses along it as it grows, and awards them
 * when the player's bridge position passes them. Spawn scales the mesh, derives the circle's
 * radius, center and arc length, and restarts timing, texture, sparkles and sound. Update then
 * extends the front with an ease out curve and afterwards fades the bridge out. Bonus positions
 * are stored in bonusesSpaces in step with the bonuses list, and nextBonusToCheck marks the first
 * one not yet awarded. After OnRainbowBridgeEnd the object returns itself to its pool once its
 * sound has stopped or gone quiet.
 */
using SBS.Core;
using SBS.Math;
using SBS.Neverending;
using TorroVex;
using System.Collections.Generic;
using UnityEngine;




/// <summary>
/// This object should respect the following requirements:
/// 1 - It should either not contain rotations or a rotation on the X axis only.
/// 2 - The local origin should be located on the XZ plane
/// 3 - The default length of the object should be 17
/// 4 - The shape should go from 0 to 17 local units on Z
/// 5 - The default height of the shape should be 4
/// 6 - The shape should be centered on the origin along X (from -3 to +3)
/// </summary>
[AddComponentMenu("TorroVex/Misc/StrawberryRainbowBridge")]
[RequireComponent(typeof(AudioSource))]
public class StrawberryRainbowBridge : MonoBehaviour
{
	
	public enum State
	{
		Extending = 0,
		FadingOut = 1
	}
	
	
	
	protected const float sizeX = 6f;
	
	protected const float sizeY = 4f;
	
	protected const float sizeZ = 17f;
	
	protected const float radius = 11.03125f;
	
	
	
	public ParticleSystem fxSparkles;
	
	public float bonusesDistance = 3;
	
	
	
	protected StrawberryCharacter charRef;
	
	protected StrawberryPoolObject poolObject;
	
	protected Material material;
	
	/// <summary>
	/// Half the angle spanned by the arc, in radians, seen from the circle's center.
	/// </summary>
	protected static float angle = Mathf.Atan2(sizeZ*0.5f, radius - sizeY);
	
	protected float actualRadius;
	
	protected float oor;
	
	protected float actualLength;

	protected Vector3 actualCenter;
	
	protected float spawnTime;
	
	protected float fadeOutTime;
	
	protected float ood;
	
	protected Vector3 previousPosition;
	
	protected Vector3 currentPosition;
	
	protected State state;
	
	protected List<GameObject> bonuses = new List<GameObject>();
	
	protected List<float> bonusesSpaces = new List<float>();
	
	protected float nextBonusSpace;
	
	protected int nextBonusToCheck;
	
	protected AudioSource audioSource;
	
	protected bool canBeFreed;
	
	
	
	/// <summary>
	/// Adds at most one bonus per call, once the grown length s reaches the next mark. The
	/// overshoot is taken off the following gap: with bonusesDistance 3, a mark at 3 and s at 3.5,
	/// the next mark becomes 5.5.
	/// </summary>
	private void SpawnBonuses(float s)
	{
		
		if (s >= nextBonusSpace)
		{
			bonusesSpaces.Add(nextBonusSpace);
			
			nextBonusSpace += bonusesDistance + (nextBonusSpace - s);
			
			GameObject newBonus = (StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusFruit) as StrawberryPoolObject).gameObject;
			
			newBonus.transform.position = currentPosition + 1.5f*Vector3.up;
			
			newBonus.SendMessage("PoolObject_AfterPlacing");
			
			newBonus.SendMessage("StrawberryBonus_AfterSetupBlockNode");
			
			newBonus.SendMessage("StartDoubling");
			
			bonuses.Add(newBonus);
		}
		
	}
	
	
	
	private void UpdateBonuses()
	{
		
		// Relies on bonuses and bonusesSpaces sharing indices. Every bonus that the character's
		// bridge space has passed is awarded as a doubled fruit worth 2 and sent upward.
		while (nextBonusToCheck < bonusesSpaces.Count &&
				bonusesSpaces[nextBonusToCheck] <= charRef.GetBridgeSpace()
			)
		{
			
			StrawberryBonus.BonusHit bonusHit;
			
			bonusHit.doubled = true;
			
			bonusHit.fromMagnet = false;
			
			bonusHit.type = StrawberryBonus.Type.Fruit;
			
			bonusHit.increment = 2;
			
			StrawberryGame.Instance.player.gameObject.SendMessage("OnBonusHit", bonusHit);
			
			bonuses[nextBonusToCheck].SendMessage("StartGoingUp", StrawberryBonus.Type.Fruit);
			
		
		
			nextBonusToCheck++;
		}
		
	}
	
	
	
	private void FreeBonuses()
	{
		
		StrawberryPoolObject poolObject;
		
		// Only bonuses not yet awarded are returned to the pool here.
		for (int i=nextBonusToCheck, count=bonuses.Count; i<count; i++)
		{
			poolObject = bonuses[i].GetComponent<StrawberryPoolObject>();
			
			poolObject.PoolCollection.Free(poolObject);
		}
		
		bonuses.Clear();
		
		bonusesSpaces.Clear();
	}
	
	
	
	public void Spawn(Vector3 position, Quaternion rotation, float length, float duration)
	{
		
		gameObject.SetActive(true);
		
		transform.position = position;
		
		transform.rotation = Quaternion.identity;
		
		
		float scale = (length / sizeZ);
		
		// Example: a length of 34 gives scale 2, which doubles the radius and the arc length.
		transform.localScale = new Vector3(0.5f, scale, scale);
		
		actualRadius = radius*scale;
		
		oor = 1f / actualRadius;
		
		actualLength = actualRadius*angle*2f; 
		
		// The center sits below the mid point of the bridge, so the top of the arc lies at the
		// scaled height sizeY.
		actualCenter = transform.TransformPoint(new Vector3(0, 0, sizeZ*0.5f)) - Vector3.up*(actualRadius-sizeY*scale);
		
		
		spawnTime = TimeManager.Instance.MasterSource.TotalTime;
		
		ood = 1f / duration;
		
		state = State.Extending;
		
		
		// material is the shared material, so these settings show on every renderer that uses it;
		// OnDestroy puts them back to defaults.
		material.color = new Color(1,1,1,1);
		
		material.mainTextureOffset = new Vector2(0,1);
		
		
		fxSparkles.Clear();
		
		fxSparkles.Play();
		
		
		previousPosition = transform.position;
		
		
		nextBonusSpace = bonusesDistance;
		
		nextBonusToCheck = 0;
		
		
		audioSource.volume = 1f;
		
		SoundsManager.Instance.PlaySource(audioSource);
		

		canBeFreed = false;
		
		
		// Running Update once places the front and the sparkles at the start of the arc right
		// away.
		Update();
	}
	
	
	
	public float GetLength()
	{
		return actualLength;
	}
	
	
	
	public Vector3 GetCurrentPosition()
	{
		return currentPosition;
	}
	
	
	
	public Vector3 GetPositionAtSpace(float s)
	{
		s = Mathf.Clamp(s, 0f, actualLength);
		
		// Arc length divided by the radius gives the angle: s of 0 maps to minus angle, and s of
		// actualLength maps to plus angle.
		float a = -angle + s*oor;
		
		
		
		return actualCenter + Quaternion.AngleAxis(Mathf.Rad2Deg*a, transform.right) * Vector3.up*actualRadius;
	}

	
	
	public Vector3 GetTangentAtSpace(float s)
	{
		s = Mathf.Clamp(s, 0f, actualLength);
		
		float angle = -StrawberryRainbowBridge.angle + s*oor;
		
		
		
		// The derivative of the point on the circle, expressed in the bridge's local axes.
		return transform.TransformDirection(new Vector3(0, -Mathf.Sin(angle), Mathf.Cos(angle)));
	}
	
	
	
	private void OnRainbowBridgeEnd()
	{
		
		FreeBonuses();
		
		
		
		canBeFreed = true;
	}
	
	
	
	void Awake()
	{
		
		charRef = StrawberryGame.Instance.player.GetComponent<StrawberryCharacter>();
		
		poolObject = gameObject.GetComponent<StrawberryPoolObject>();
		
		material = renderer.sharedMaterial;
		
		audioSource = gameObject.GetComponent<AudioSource>();
	}
	
	
	
	void OnDestroy()
	{
		
		material.mainTextureOffset = Vector2.zero;
		
		material.color = new Color(1,1,1,1);
	}
	
	
	
	void Update()
	{

		if (canBeFreed && (!audioSource.isPlaying || audioSource.volume <= 0.01f))
		{
			poolObject.PoolCollection.Free(poolObject);
			
			return;
		}
		
		
		
		float timeNow = TimeManager.Instance.MasterSource.TotalTime;
		
		
		
		switch (state)
		{
			/// Extending the bridge ///
			case State.Extending:
			{
				// t reaches 1 after duration seconds; the sparkles stop at 0.8, and fading begins
				// at 1.
				float t = (timeNow - spawnTime) * ood;
				
				float progress = SBSEasing.EaseOutQuint(t, 0f, 1f, 1f);
				
				float currentSpace = Mathf.Lerp(0f, actualLength, Mathf.Clamp01(progress));
				
				float angle = - StrawberryRainbowBridge.angle + currentSpace*oor;
				
				
				
				Vector3 axis = transform.right;
				
				currentPosition = actualCenter + Quaternion.AngleAxis(Mathf.Rad2Deg*angle, axis) * Vector3.up*actualRadius;
				
				
				
				fxSparkles.transform.position = currentPosition + Vector3.up*0.05f;
				
				previousPosition = currentPosition;
				
				
				
				// The texture offset slides from 1 to 0 as progress goes from 0 to 1.
				material.mainTextureOffset = new Vector2(0,1f - progress);
				
				
				
				if (t >= 0.8f && fxSparkles.isPlaying)
				{
					fxSparkles.Stop();
				}
				
				if (t >= 1f)
				{
					fadeOutTime = TimeManager.Instance.MasterSource.TotalTime;
					
					state = State.FadingOut;
				}
				
				
				
				SpawnBonuses(currentSpace);
				
				break;
			}
			
			
			
			/// Fading out the Rainbow Bridge ///
			case State.FadingOut:
			{
				// Alpha drops by 2 per second, so the bridge and its sound reach zero half a
				// second after fading starts.
				float alpha = 1f - (timeNow - fadeOutTime) * 2f;
				
				audioSource.volume = Mathf.Max(0, alpha);
				
				material.color = new Color(1,1,1,Mathf.Max(0, alpha));
				
				break;
			}
		}
		
		
		
		UpdateBonuses();
	}
}
