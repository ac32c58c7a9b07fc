// One timed coin of the watering-can spring flower: it pops in at its time after the flower sprang up and is credited when the player comes near it.
using UnityEngine;
using TorroVex;

[AddComponentMenu("TorroVex/Misc/SpringFlowerCoin")]
public class SpringFlowerCoin : MonoBehaviour
{
	/// <summary>
	/// Seconds after the flower's spawn at which the coin appears (scaled by the spawn's time multiplier).
	/// </summary>
	public float timeOffset;

	/// <summary>
	/// The player takes the coin within this distance of it.
	/// </summary>
	public float collectRadius = 1.5f;

	protected float spawnAt = -1.0f;
	protected StrawberryPoolObject coin;
	protected bool collected;

	public void Initialize(float spawnTime, float timeMultiplier)
	{
		Clear();
		spawnAt = spawnTime + timeOffset * timeMultiplier;
	}

	/// <summary>
	/// Frees a coin that was not taken; a taken coin finishes its rise and frees itself.
	/// </summary>
	public void Clear()
	{
		if (coin != null && !collected && coin.IsUsed)
			coin.PoolCollection.Free(coin);
		coin = null;
		collected = false;
		spawnAt = -1.0f;
	}

	public void SpawnCoinIfNeeded(float now)
	{
		if (spawnAt >= 0.0f && now >= spawnAt)
		{
			spawnAt = -1.0f;

			// Set up through the same messages a track-placed bonus visual receives, then popped in.
			coin = (StrawberryPoolObject)StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusCoin);
			coin.transform.position = transform.position;
			coin.transform.rotation = transform.rotation;
			coin.gameObject.SendMessage("PoolObject_AfterPlacing");
			coin.gameObject.SendMessage("StrawberryBonus_AfterSetupBlockNode");
			coin.gameObject.SendMessage("StartPopping");
			collected = false;
		}

		if (coin != null && !collected)
		{
			StrawberryPlayer player = StrawberryGame.Instance.player;
			// Measured from a point at the height of the player's body, as the magnet aims.
			Vector3 diff = player.transform.position + Vector3.up * 0.6f - coin.transform.position;
			if (diff.sqrMagnitude <= collectRadius * collectRadius)
			{
				collected = true;

				StrawberryBonus.BonusHit hit;
				hit.type = StrawberryBonus.Type.Coin;
				hit.increment = 1;
				hit.fromMagnet = false;
				hit.doubled = false;
				player.gameObject.SendMessage("OnBonusHit", hit);

				coin.gameObject.SendMessage("StartGoingUp", StrawberryBonus.Type.Coin);
			}
		}
	}
}
