/*
 * Defines a shop item that unlocks a fruit type. Its settings come from XML attributes. Buying it
 * runs the base purchase, grants or equips a starting dress, sets the starting fruit amount, and
 * records the unlock both in memory and in encrypted player prefs. The unlocked flag is loaded
 * from and saved to prefs under a key built from the item id.
 */
using UnityEngine;

namespace TorroVex.Shop
{
	//////////////////////////////////////////////////////////////////////
	// UnlockFruit
	//////////////////////////////////////////////////////////////////////

	public class UnlockFruit : ShopItemBase
	{
		internal UnlockFruit() { type = ItemType.UnlockFruit; }

		public int firstAmount { get; internal set; }
		public string firstDress { get; internal set; }
		public bool unlocked { get; internal set; }
		public bool comingSoon { get; internal set; }
		public string packId { get; internal set; }

		/// <summary>
		/// Only a positive price makes the item purchasable.
		/// </summary>
		public bool buyable { get { return price > 0; } }
		public bool hasPack { get { return packId != null && packId.Length > 0; } }
		/// <summary>
		/// Looked up on every access from the data loader by packId.
		/// </summary>
		public Pack pack { get { return StrawberryDataLoader.Instance.GetPack(packId); } }

		internal override void ReadFromXml(DALTETEC.XML.XMLNode xmlNode)
		{
			base.ReadFromXml(xmlNode);
			firstAmount = xmlNode.GetAttributeAsInt("firstAmount");
			firstDress = xmlNode.GetAttributeAsString("firstDress");
			comingSoon = xmlNode.GetAttributeAsBool("comingSoon", false);
			packId = xmlNode.GetAttributeAsString("pack", string.Empty);
		}

		protected void AddFirstAmount()
		{
			StrawberryPersistentData data = StrawberryPersistentData.Instance;
			// When no persistent data instance exists, the starting amount is silently skipped.
			if (data != null)
				data.SetFruitQuantity(fruitType, firstAmount);
		}

		/// <summary>
		/// The order matters: the base purchase first, then the starting dress, if any, is equipped or
		/// bought, then the starting amount is added, and only then is the fruit marked unlocked
		/// and saved.
		/// </summary>
		public override void Buy(ref int currency)
		{
			base.Buy(ref currency);

			Dress dress = null;
			StrawberryDataLoader loader = StrawberryDataLoader.Instance;
			if (loader != null)
				dress = loader.GetDressFromId(firstDress);

			if (dress != null && dress.owned)
			{
				// An owned dress is only equipped if it is not already equipped; an unowned one is
				// bought with the same currency passed by reference.
				if (!dress.equipped)
					dress.Equip();
			}
			else if (dress != null)
			{
				dress.Buy(ref currency);
			}

			AddFirstAmount();

			unlocked = true;
			StrawberryShopItemsManager shopManager = Manager<StrawberryShopItemsManager>.Get();
			if (shopManager != null)
				shopManager.OnUnlockFruit(fruitType);

			EncryptedPlayerPrefs.SetInt("fju", (int)fruitType);
			// also add it to our persistent data
			int newFruits = EncryptedPlayerPrefs.GetInt(UIShopPage.kNewDressesFlags, 0);
			// The fruit type is masked to 0–31 so the shift stays within an int; for example, type
			// 3 sets bit value 8 in the new-item flags.
			newFruits |= (1 << ((int)fruitType & 0x1f));
			EncryptedPlayerPrefs.SetInt(UIShopPage.kNewDressesFlags, newFruits);
		}

		public void CheckDressOwnership()
		{
			Dress dress = null;
			StrawberryDataLoader loader = StrawberryDataLoader.Instance;
			if (loader != null)
				dress = loader.GetDressFromId(firstDress);

			// Grants the starting dress, if one is configured and not yet owned, by buying it with
			// a zero currency value.
			if (dress != null && !dress.owned)
			{
				int currency = 0;
				dress.Buy(ref currency);
			}
		}

		public override void LoadData()
		{
			base.LoadData();
			// Any stored value above zero counts as unlocked; a missing key reads as locked.
			unlocked = EncryptedPlayerPrefs.GetInt(id + "_unlocked", 0) > 0;
		}

		public override void SaveData()
		{
			base.SaveData();
			int unlockedInt = unlocked ? 1 : 0;
			EncryptedPlayerPrefs.SetInt(id + "_unlocked", unlockedInt);
		}
	}
}
