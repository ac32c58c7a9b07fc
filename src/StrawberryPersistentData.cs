// The player's wallet: total coins, the fruits of each kind and the best distance, kept through EncryptedPlayerPrefs.
using TorroVex.Shop;

public class StrawberryPersistentData
{
	private const string kTotalCoinsKey = "totalCoins";
	private const string kFruitQuantityKey = "fruits_";
	private const string kBestMetersKey = "bestMeters";

	private static StrawberryPersistentData instance;

	// Singleton
	public static StrawberryPersistentData Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new StrawberryPersistentData();
			}
			return instance;
		}
	}

	/// <summary>
	/// The values live in EncryptedPlayerPrefs and every setter writes there at once, so there is
	/// nothing to read ahead and nothing set before a Load is lost.
	/// </summary>
	public void Load()
	{
	}

	/// <summary>
	/// Writes the prefs to disk.
	/// </summary>
	public void Save()
	{
		EncryptedPlayerPrefs.Save();
	}

	public int GetTotalCoins()
	{
		return EncryptedPlayerPrefs.GetInt(kTotalCoinsKey, 0);
	}

	public void SetTotalCoins(int coins)
	{
		EncryptedPlayerPrefs.SetInt(kTotalCoinsKey, coins);
	}

	public int GetFruitQuantity(FruitType fruitType)
	{
		return EncryptedPlayerPrefs.GetInt(kFruitQuantityKey + fruitType.ToString().ToLower(), 0);
	}

	public void SetFruitQuantity(FruitType fruitType, int quantity)
	{
		EncryptedPlayerPrefs.SetInt(kFruitQuantityKey + fruitType.ToString().ToLower(), quantity);
	}

	public int GetBestMeters()
	{
		return EncryptedPlayerPrefs.GetInt(kBestMetersKey, 0);
	}

	/// <summary>
	/// Called with every run's distance; keeps the longest.
	/// </summary>
	public void SetBestMeters(int meters)
	{
		if (meters > GetBestMeters())
		{
			EncryptedPlayerPrefs.SetInt(kBestMetersKey, meters);
		}
	}
}
