/*
 * Plays a spring flower's launch animation, scaled to the player's speed, and releases coins from
 * spawn points sorted by their time offset. Spawn shifts the coin placeholder root forward
 * according to speed and starts the coins' timing. Update fires the particle effect once past 60
 * percent of the clip, tells the player OnWateringCanJump once the clip stops, and lets each coin
 * spawn on time. Remove undoes the shift, clears the coins and returns the flower to its pool.
 */
using UnityEngine;
using SBS.Core;
using SBS.Neverending;




[AddComponentMenu("TorroVex/Misc/StrawberrySpringFlower")]
[RequireComponent(typeof(AudioSource))]
public class StrawberrySpringFlower : MonoBehaviour
{

	public Transform head;
	
	public Rigidbody placeholdersRoot;
	
	public ParticleSystem fx;

	
	
	protected SpringFlowerCoin[] coinsSpawnPoints;
	
	protected StrawberryPoolObject poolObject;
	
	protected Animation anim;
	
	protected bool animEnded;
	
	protected Vector3 prevRootLocalPos;
	
	protected bool fxPlayed;
	
	protected AudioSource audioSource;
	
	
	
	public void Spawn(Vector3 position, Quaternion rotation)
	{
		
		gameObject.SetActive(true);
		
		transform.position = position;
		
		transform.rotation = rotation;
		
		
		anim.Play();
		
		// Animation speed moves half as far as the half speed factor: a factor of 1.4 gives speed
		// 1.2.
		anim[anim.clip.name].speed = 1f+(StrawberryGame.Instance.player.GetHalfSpeedFactor()-1f)*0.5f;
		
		anim.Sample();
		
		
		animEnded = false;
		
		fxPlayed = false;
		
		fx.Stop();
		
		fx.Clear();
		
		
		
		float speedFactor = StrawberryGame.Instance.player.GetSpeedFactor();
		
		prevRootLocalPos = placeholdersRoot.transform.localPosition;
		
		// The root moves 4 world units forward per unit of speed factor above 1, for example 2
		// units at 1.5; the earlier local position is kept for Remove.
		placeholdersRoot.position += Vector3.forward * 4.0f * (speedFactor-1f);
		
		
		
		float spawnTime = TimeManager.Instance.MasterSource.TotalTime;
		
		float coinTimeMultiplier = 1f/speedFactor;
		
		foreach (SpringFlowerCoin sp in coinsSpawnPoints)
		{
			sp.Initialize(spawnTime, coinTimeMultiplier);
		}
		
		
		SoundsManager.Instance.PlaySource(audioSource);
	}
	
	
	
	public void Remove()
	{
		fx.Stop();
		
		fx.Clear();
		
		placeholdersRoot.transform.localPosition = prevRootLocalPos;
		
		foreach (SpringFlowerCoin sp in coinsSpawnPoints)
		{
			sp.Clear();
		}
		
		poolObject.PoolCollection.Free(poolObject);
	}

	
	
	void Awake()
	{
		anim = animation;
		
		poolObject = gameObject.GetComponent<StrawberryPoolObject>();
		
		audioSource = gameObject.GetComponent<AudioSource>();
		
		
		
		// Grab and order coin spawns
		coinsSpawnPoints = placeholdersRoot.gameObject.GetComponentsInChildren<SpringFlowerCoin>();
		
		// The search skips inactive spawn points; the order is ascending timeOffset.
		System.Array.Sort(coinsSpawnPoints, 
			delegate(SpringFlowerCoin p0, SpringFlowerCoin p1)
			{
				return p0.timeOffset.CompareTo(p1.timeOffset);
			}
		);
	}

	
	
	void Update()
	{
		if (!fxPlayed && anim.isPlaying && anim[anim.clip.name].normalizedTime > 0.6f)
		{
			fx.Play();
			
			fxPlayed = true;
		}
		
		
		if (!animEnded && !anim.isPlaying)
		{
			StrawberryGame.Instance.player.gameObject.SendMessage("OnWateringCanJump");
			
			animEnded = true;
		}
		
		
		
		float timeNow = TimeManager.Instance.MasterSource.TotalTime;
		
		foreach (SpringFlowerCoin sp in coinsSpawnPoints)
		{
			sp.SpawnCoinIfNeeded(timeNow);
		}
	}
}
