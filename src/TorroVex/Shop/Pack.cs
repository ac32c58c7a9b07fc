/*
 * Describes a pack read from an XML node. It holds shop items looked up by id through
 * StrawberryDataLoader and a list of coin or fruit amounts. GiveToPlayer buys every item not yet
 * owned, without touching the player's balance, and adds the currencies to
 * StrawberryPersistentData. Ownership is stored in EncryptedPlayerPrefs under a key built from the
 * id, unless the pack is given at start.
 */
using System.Collections.Generic;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class Pack
	{
		// tmp collections
		private static List <IShopItem> tmpItems = new List <IShopItem> (8);
		private static List <Currency> tmpCurrencies = new List <Currency> (8);
		
		// public static fields
		public static bool hasDonePurchase = true;
		
		// properties
		public string id { get; internal set; }
		public bool giveAtStart { get; internal set; }
		public bool consumable { get; internal set; }
		public string price { get; internal set; }
		public bool comingSoon { get; internal set; }

		// is pack active according to ABTest?
		public bool abtestActive { get; internal set; }
			
		/// <summary>
		/// The key is "pack_&lt;id&gt;_owned"; a stored 1 means owned, and a missing key reads as
		/// 0. The setter always stores 1.
		/// </summary>
		public bool owned {
			get {
				// allways return true if the item is given at start
				if (this.giveAtStart)
					return true;
					
				return 1 == EncryptedPlayerPrefs.GetInt ("pack_" + this.id + "_owned", 0);
			}
						
			set {
				EncryptedPlayerPrefs.SetInt ("pack_" + this.id + "_owned", 1);
			}
		}
		
		// internal fields
		internal IShopItem [] items = null;
		internal Currency [] currencies = null;
		
		// internal methods
		internal Pack ()
		{
		}
		
		/// <summary>
		/// Item children add the shop item with that id, and the item is dropped when the id is
		/// unknown. Currency children add a Currency whose fruit type is parsed only for fruit
		/// currencies and is Strawberry otherwise. Other tags are ignored, and abtestActive always
		/// starts false.
		/// </summary>
		internal void ReadFromXML (XMLNode xmlNode)
		{
			this.id = xmlNode.GetAttributeAsString ("id");
			this.giveAtStart = xmlNode.GetAttributeAsBool ("giveAtStart");
			this.consumable = xmlNode.GetAttributeAsBool ("consumable");
			this.price = xmlNode.GetAttributeAsString ("price", "0.0");
			this.comingSoon = xmlNode.GetAttributeAsBool ("comingSoon", false);
			this.abtestActive = false;

			StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;
			
			foreach (XMLNode n in xmlNode.children)
			{
				if (n.tagName.Equals ("item"))
				{
					IShopItem item = dataLoader.GetItemFromId (n.GetAttributeAsString ("id"));
					
					if (null != item)
						tmpItems.Add (item);
				}
				
				if (n.tagName.Equals ("currency"))
				{
					Currency currency = new Currency ();
					
					currency.type = ShopUtils.ParseCurrencyType (n.GetAttributeAsString ("type", string.Empty));
					currency.fruitType = CurrencyType.Fruits == currency.type ? ShopUtils.ParseFruitType (n.GetAttributeAsString ("fruitType", string.Empty)) : FruitType.Strawberry;
					currency.quantity = n.GetAttributeAsInt ("quantity");
					
					tmpCurrencies.Add (currency);
				}
			}
			
			this.items = tmpItems.ToArray ();
			this.currencies = tmpCurrencies.ToArray ();
			
			tmpItems.Clear ();
			tmpCurrencies.Clear ();
		}
		
		// public methods
		public void GiveToPlayer ()
		{
			if (!hasDonePurchase)
				hasDonePurchase = true;
			
			// Buy subtracts prices from this local value instead of the player's coins. For
			// example, a 100-cost item leaves it at int.MaxValue - 100.
			int dummy = int.MaxValue;
			
			foreach (IShopItem item in this.items)
			{
				// Items already owned are skipped, so only missing items are given.
				if (!item.owned)
					item.Buy (ref dummy);
			}

			// A pack with no currencies returns before reaching persistent data.
			if (0 == this.currencies.Length)
				return;
				
			StrawberryPersistentData data = StrawberryPersistentData.Instance;
				
			foreach (Currency currency in this.currencies)
			{
				switch (currency.type)
				{
					case CurrencyType.Coins:
						// Adds to the stored total, so 250 coins plus a quantity of 100 stores
						// 350.
						int coins = data.GetTotalCoins () + currency.quantity;
						data.SetTotalCoins (coins);
						break;
						
					case CurrencyType.Fruits:
						int fruits = data.GetFruitQuantity (currency.fruitType) + currency.quantity;
						data.SetFruitQuantity (currency.fruitType, fruits);
						break;
				}
			}
		}
		
		// public static methods
		public static Pack Create (XMLNode xmlNode)
		{
			Pack p = new Pack ();
			p.ReadFromXML (xmlNode);
			
			return p;
		}
	}
}
