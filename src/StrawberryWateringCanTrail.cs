/*
 * While the watering can is active, scatters pooled flower objects just ahead of the player at a
 * jittered, roughly steady rate, and swaps the material on the first child TrailRenderer.
 * OnWateringCanStart arms the schedule and stores the old material; Update spawns at most one
 * flower per frame and sends it its SpawnData; OnWateringCanEnd or EndRunning stops spawning.
 * Every pooled instance gets UpdatePopping each frame, spawning or not, and the pool is destroyed
 * with the component.
 */
using UnityEngine;
using DALTETEC.Pool;

/// <summary>
/// Class that handle the watering can special effects
/// </summary>
[RequireComponent(typeof(StrawberryCharacter))]
[AddComponentMenu("TorroVex/Player/StrawberryWateringCanTrail")]
public class StrawberryWateringCanTrail : MonoBehaviour
{
	#region Sub classes
	
	/// <summary>
	/// Filled from random ranges in Update and sent to each new flower with OnSpawn.
	/// </summary>
	public struct SpawnData
	{
		public Vector3	position;
		public float	rotation;
		public float	scale;
		public float	easeDuration;
	}
	
	#endregion
	
	#region Public members
	
	public Material		trailMaterial;
	public WateringCanPopObject	hill;
	public WateringCanPopObject[]	flowers; // color 
	
	// Spawning
	public float	predictionTime		= 0.08f;
	/// <summary>
	/// Subtracted along world forward, so -3 places flowers 3 units further along +z.
	/// </summary>
	public float	backDistance		= -3.0f;
	
	// Flowers
	public Vector2	flowersSpawnDt		= new Vector2(0.025f, 0.035f);
	public Vector2	flowersScaleRange	= new Vector2(1.6f, 2.0f);
	public float	flowersDistance		= 1.2f;
	public float	flowersHeight		= 0.2f;
	
	#endregion
	
	#region Protected members
	
	protected Material				prevTrailMat;
	
	// Pools
	protected PoolCollection<WateringCanPopObject>	pools;
	/// <summary>
	/// Pool ids in the same order as flowers.
	/// </summary>
	protected uint[]				flowersId;
	
	// Player
	protected Rigidbody				rb;
	protected StrawberryPlayer		player;
	protected StrawberryCharacter	character;
	
	// Spawning
	protected bool	spawning;
	protected float	spawiningStartTime;
	protected int	flowersCounter;
	protected float nextFlowerSpawnTime;
	
	#endregion
	
	#region Unity loop
	
	void	Awake()
	{
		pools.Initialize();
		// Get prefab ids
		int i = 0;
		flowersId = new uint[flowers.Length];
		foreach (WateringCanPopObject go in flowers)
		{
			// Registered in array order, so flowersId[i] matches flowers[i].
			flowersId[i++] = pools.RegisterPrefab(go, 25);
		}
		
		// Get components
		rb				= rigidbody;
		player			= gameObject.GetComponent<StrawberryPlayer>();
		character		= gameObject.GetComponent<StrawberryCharacter>();
	}
	
	void	Update()
	{
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		// Update pool instances
		foreach (WateringCanPopObject go in pools)
		{
			go.UpdatePopping(time);
		}
		
		// An obstacle collision holds spawning for that frame without ending it.
		if (!spawning || player.HasCollidedWithObstacle())
		{
			return;
		}
		
		// Spawn flowers
		if (time >= nextFlowerSpawnTime)
		{
			// Spawn new flower
			nextFlowerSpawnTime = spawiningStartTime + ++flowersCounter * (flowersSpawnDt.x + flowersSpawnDt.y) * 0.5f;
			nextFlowerSpawnTime += Random.Range(flowersSpawnDt.x, flowersSpawnDt.y);
			
			// Get spawn point
			Vector3 dir = rb.velocity;
			// Leads the ground point by horizontal velocity * predictionTime * speed factor.
			Vector3 spawnPos = character.GetGroundPosition() + new Vector3(dir.x, 0f, dir.z) * predictionTime * player.GetSpeedFactor();
			// A random unit vector folded to non-negative y and z, then scaled so flowers land
			// within flowersDistance sideways and forward and flowersHeight up.
			Vector3 spawnOffset = Random.onUnitSphere;
			spawnOffset.y = Mathf.Abs(spawnOffset.y);
			spawnOffset.z = Mathf.Abs(spawnOffset.z);
			spawnOffset.Scale(new Vector3(flowersDistance, flowersHeight, flowersDistance));
			// Height is reset to world zero, not kept from the ground point.
			spawnPos.y = 0f;
			
			// Seed spawn data
			SpawnData data = new SpawnData();
			data.position = spawnPos + spawnOffset + Vector3.up * 0.1f - Vector3.forward * backDistance;
			data.rotation = Random.Range(0f, 360f);
			data.scale = Random.Range(flowersScaleRange.x, flowersScaleRange.y);
			data.easeDuration = Random.Range(0.6f, 0.8f);
			
			// Get random component
			WateringCanPopObject go = pools.Instantiate(flowersId[Random.Range(0, 1000) % flowersId.Length]);
			go.gameObject.SendMessage("OnSpawn", data);
		}
	}
	
	void	OnDestroy()
	{
		pools.Destroy();
	}
	
	#endregion
	
	#region Messages
	
	private void	EndRunning()
	{
		spawning = false;
	}
	
	#region Watering can
	
	private void	OnWateringCanStart()
	{
		spawning = true;
		
		// Start watering time
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		spawiningStartTime = time;
		flowersCounter = 0;
		
		nextFlowerSpawnTime = time + Random.Range(flowersSpawnDt.x, flowersSpawnDt.y);
		
		// Set trail material 
		TrailRenderer trail = gameObject.GetComponentInChildren<TrailRenderer>();
		// Stored so OnWateringCanEnd can put the previous material back.
		prevTrailMat = trail.sharedMaterial;
		trail.sharedMaterial = trailMaterial;
	}
	
	private void	OnWateringCanEnd()
	{
		TrailRenderer trail = gameObject.GetComponentInChildren<TrailRenderer>();
		trail.sharedMaterial = prevTrailMat;
		prevTrailMat = null;
		
		spawning = false;
	}
	
	#endregion
	
	#endregion
}
