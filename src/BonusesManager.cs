// The bonuses' manager: keeps every bonus in the world, counts them per type, pulls them to the magnet target each frame, and places the butterfly stripes.
using UnityEngine;
using DALTETEC.Core;

[AddComponentMenu("TorroVex/Managers/BonusesManager")]
public class BonusesManager : Manager<BonusesManager>
{
	/// <summary>
	/// A magnetised bonus nearer than magnetRadius to the target is pulled to it in
	/// magnetMovementDuration seconds.
	/// </summary>
	public float magnetRadius = 8.0f;
	public float magnetMovementDuration = 0.35f;

	/// <summary>
	/// Shown where the air bonuses of a butterfly ride begin and end (optional).
	/// </summary>
	public GameObject butterflyStripesStartPrefab;
	public GameObject butterflyStripesEndPrefab;

	protected IntrusiveList<StrawberryBonus> bonuses = new IntrusiveList<StrawberryBonus>();

	// Indexed by StrawberryBonus.Type.
	protected int[] spawnCounts = new int[System.Enum.GetValues(typeof(StrawberryBonus.Type)).Length];

	protected Transform magnetTarget;

	protected GameObject butterflyStripesStart;
	protected GameObject butterflyStripesEnd;

	public static BonusesManager Instance { get { return Manager<BonusesManager>.Get(); } }

	/// <summary>
	/// A bonus enters the world (it is enabled on a shown block layer).
	/// </summary>
	public void AddBonus(StrawberryBonus bonus)
	{
		bonuses.Add(bonus);
		spawnCounts[(int)bonus.type]++;
	}

	public void RemoveBonus(StrawberryBonus bonus)
	{
		bonuses.Remove(bonus);
	}

	public bool IsInWorld(StrawberryBonus.Type type)
	{
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.type == type)
				return true;
		}
		return false;
	}

	/// <summary>
	/// How many bonuses of the type entered the world since the game started.
	/// </summary>
	public int GetSpawnCount(StrawberryBonus.Type type)
	{
		return spawnCounts[(int)type];
	}

	/// <summary>
	/// Where magnetised bonuses go; null means the player itself.
	/// </summary>
	public void SetMagnetTarget(Transform target)
	{
		magnetTarget = target;
	}

	public void PlaceButterflyStripesAtStart(Vector3 position, Quaternion rotation)
	{
		if (null == butterflyStripesStart && butterflyStripesStartPrefab != null)
			butterflyStripesStart = (GameObject)Instantiate(butterflyStripesStartPrefab);
		PlaceStripes(butterflyStripesStart, position, rotation);
	}

	public void PlaceButterflyStripesAtEnd(Vector3 position, Quaternion rotation)
	{
		if (null == butterflyStripesEnd && butterflyStripesEndPrefab != null)
			butterflyStripesEnd = (GameObject)Instantiate(butterflyStripesEndPrefab);
		PlaceStripes(butterflyStripesEnd, position, rotation);
	}

	public void RemoveButterflyStripes()
	{
		if (butterflyStripesStart != null)
			butterflyStripesStart.SetActive(false);
		if (butterflyStripesEnd != null)
			butterflyStripesEnd.SetActive(false);
	}

	protected void PlaceStripes(GameObject stripes, Vector3 position, Quaternion rotation)
	{
		if (null == stripes)
			return;
		stripes.transform.position = position;
		stripes.transform.rotation = rotation;
		stripes.SetActive(true);
	}

	/// <summary>
	/// Sent by StrawberryGame when a new game starts (not on a save-me resume): the counts start over.
	/// </summary>
	void OnStartGame()
	{
		for (int i = 0; i < spawnCounts.Length; i++)
			spawnCounts[i] = 0;
	}

	// After the visuals' float (BonusesGfxManager.Update), so a pulled visual ends the frame where the magnet put it.
	void LateUpdate()
	{
		StrawberryGame game = StrawberryGame.Instance;
		if (null == game || null == game.player)
			return;

		StrawberryBonus.MagnetData data;
		data.player = game.player;
		data.targetTranform = (magnetTarget != null ? magnetTarget : game.player.transform);
		data.sqRadius = magnetRadius * magnetRadius;
		data.inverseMovementDuration = 1.0f / magnetMovementDuration;
		data.currentTime = TimeManager.Instance.MasterSource.TotalTime;

		foreach (StrawberryBonus bonus in bonuses)
			bonus.UpdateMagnet(data);
	}
}
