using UnityEngine;
using System;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class ShopItemBase : IShopItem, IComparable
	{
		// properties
		public string id { get; internal set; }
		// type of item
		public ItemType type { get; internal set; }
		// fruit required to unlock this item
		public FruitType fruitType { get; internal set; }
		// currency required to buy this item
		public CurrencyType currencyType { get; internal set; }
		// the price of the item
		public int price { get; internal set; }
		// flag saying if the item has been already bought
		public bool owned { get; internal set; }
		// flag saying if the item is consumable
		public bool consumable { get { return ShopUtils.IsItemConsumable(this.type); } }
		// flag saying if the item is equipped
		public bool equipped { get; internal set; }
		// flag saying of the item can be equipped
		public bool equippable { get { return ShopUtils.IsItemEquippable(this.type); } }
		// flag saying if the item is locked and unlockable by collecting a fruit
		public bool locked { get; internal set; }
		// flag saying if the item is new (just unlocked)
		public bool isNew { get; internal set; }
		
		
		// methods
		// internal methos to read the shop item info
		internal virtual void ReadFromXml (XMLNode xmlNode)
		{
			// A missing "id" is not defaulted here, and the id becomes the prefix of every saved
			// key for this item.
			this.id = xmlNode.GetAttributeAsString ("id");
			// A missing or unknown name parses to index -1, which is not a named FruitType.
			this.fruitType = ShopUtils.ParseFruitType (xmlNode.GetAttributeAsString ("fruitType", string.Empty));
			this.currencyType = ShopUtils.ParseCurrencyType (xmlNode.GetAttributeAsString ("currencyType", string.Empty));
			this.price = xmlNode.GetAttributeAsInt ("price");

			// Start unowned, unequipped and unlocked; LoadData is what applies the saved state on
			// top of this.
			this.owned = false;
			this.equipped = false;
			this.locked = false;
		}
		
		// public method to load the local player data
		public virtual void LoadData ()
		{
            // The state is stored as a bit mask of ItemState flags. With no saved value, skins and
            // fruit boxes start Locked and other types start with no flags set.
            ItemState state = (ItemState) EncryptedPlayerPrefs.GetInt(this.id + "_state", ShopUtils.IsItemLockedAtStart(this.type) ? (int) ItemState.Locked : 0);
			
			this.locked = (int)ItemState.Locked == ((int)state & (int)ItemState.Locked);
			this.owned = (int)ItemState.Owned == ((int)state & (int)ItemState.Owned);
			this.equipped = (int)ItemState.Equipped == ((int)state & (int)ItemState.Equipped);
            // With no saved value, items that start locked are not new and the rest are new, so
            // unlocking later is what marks a locked item as new.
            this.isNew = 1 == EncryptedPlayerPrefs.GetInt(this.id + "_isNew", ShopUtils.IsItemLockedAtStart(this.type) ? 0 : 1);
		}
		
		// public method to save the local player data
		public virtual void SaveData ()
		{
			// The mask is rebuilt from the three flags, so any other bits in the saved value are
			// dropped on save.
			ItemState state = (ItemState)0;
			
			if (this.locked)
			    state |= ItemState.Locked;
			if (this.owned)
				state |= ItemState.Owned;
			if (this.equipped)
				state |= ItemState.Equipped;
		
			EncryptedPlayerPrefs.SetInt(this.id + "_state", (int)state);
			EncryptedPlayerPrefs.SetInt(this.id + "_isNew", this.isNew ? 1 : 0);
		}
		
		// public method to unlock the item
		public virtual void Unlock ()
		{
			this.locked = false;
			this.isNew = true;
		}
		
		// public method to buy the item
		// return the amount of currency left
		public virtual void Buy (ref int currency)
		{
			// No check that currency covers the price; the caller has to check, and the value can
			// go negative.
			currency -= this.price;
			
			// Consumables are never marked owned, so they can be bought again.
			if (!this.consumable)
				this.owned = true;
		}
		
		// public method to equip the item
		public virtual void Equip ()
		{
			this.equipped = true;
		}
		
		// public method to unequip the item
		public virtual void Unequip ()
		{
			this.equipped = false;
		}
		
		// public method to call when the item is removed from the shop
		// for example the item has been bought
		public virtual void OnRemovedFromShop ()
		{
			this.isNew = false;
		}
		
		// methods (IComparable)
		// base implementation of IComparable compares items by their fruit type
		public int CompareTo (object other)
		{
			// A fruit that is missing from fruitsOrder gets -1 and sorts before every listed
			// fruit. LoadFruitsOrder must run first, or fruitsOrder is null here.
			int t0 = Array.IndexOf (ShopUtils.fruitsOrder, this.fruitType);
			// Throws when other is not a ShopItemBase.
			int t1 = Array.IndexOf (ShopUtils.fruitsOrder, ((ShopItemBase) other).fruitType);
			
			return t0.CompareTo (t1);
		}
		
		// static methods
		// public static method to compare two fruit types
		public static int CompareFruitTypes (FruitType t0, FruitType t1)
		{
			int x0 = Array.IndexOf (ShopUtils.fruitsOrder, t0);
			int x1 = Array.IndexOf (ShopUtils.fruitsOrder, t1);
			
			return x0.CompareTo (x1);
		}
	}
}
