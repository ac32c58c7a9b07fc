/*
 * Converts names from data into FruitType, CurrencyType and StrawberryBonus.Type, states per-type
 * rules for consumable, equippable and locked-at-start items, and keeps the fruit display order.
 * Each Parse method lower-cases its input and casts the name's position in the enum's lower-cased
 * name list to the enum. A name not in the list therefore gives -1 cast to that enum.
 */
using System;
using UnityEngine;
using TorroVex;

namespace TorroVex.Shop
{
	public static class ShopUtils
	{
		// internal fields
		internal static string [] fruitNames;
		internal static string [] currencyNames;
		internal static string [] bonusNames;
		internal static FruitType [] fruitsOrder;

		// static constructor
		static ShopUtils ()
		{
			// Each array keeps the order of its enum's names, so a position in it is the enum's
			// position.
			fruitNames = Enum.GetNames (typeof (FruitType));
			currencyNames = Enum.GetNames (typeof (CurrencyType));
			bonusNames = Enum.GetNames (typeof (StrawberryBonus.Type));
			
			// set lower case
			for (int i = 0, e = fruitNames.Length; i < e; i++)
				fruitNames[i] = fruitNames[i].ToLower ();
			for (int i = 0, e = currencyNames.Length; i < e; i++)
				currencyNames[i] = currencyNames[i].ToLower ();
			for (int i = 0, e = bonusNames.Length; i < e; i++)
				bonusNames[i] = bonusNames[i].ToLower ();
		}
		
		// internal methods
		internal static FruitType ParseFruitType (string strFruitType)
		{
			// Case is ignored because both sides are lower case.
			int n = Array.IndexOf (fruitNames, strFruitType.ToLower ());
			return (FruitType)n;
		}
		
		internal static CurrencyType ParseCurrencyType (string strCurrencyType)
		{
			int n = Array.IndexOf (currencyNames, strCurrencyType.ToLower ());
			return (CurrencyType)n;
		}

        internal static StrawberryBonus.Type ParseBonusType(string strBonusType)
        {
            int n = Array.IndexOf(bonusNames, strBonusType.ToLower());
            return (StrawberryBonus.Type)n;
        }

		// internal method to check if an item type is consumable
		internal static bool IsItemConsumable (ItemType type)
		{
			// Only fruit boxes are consumable, so ShopItemBase.Buy never marks them owned.
			return ItemType.FruitBox == type;
		}
		
		// internal method to check if an item type is equippable
		internal static bool IsItemEquippable (ItemType type)
		{
			return ItemType.Dress == type || ItemType.PuppySkin == type;
		}
		
		// internal method to check if an item type is locked at game start
		internal static bool IsItemLockedAtStart (ItemType type)
		{
			// ShopItemBase.LoadData uses this when nothing is saved: these types start locked and
			// not new, all others start unlocked and new.
			return ItemType.PuppySkin == type || ItemType.FruitBox == type;
		}
		
		// public methods
		public static void LoadFruitsOrder (string order)
		{
			// Splits a comma-separated list such as "strawberry, Cherry", trimming spaces and
			// ignoring case. fruitsOrder is null until this runs, so the index helpers below and
			// ShopItemBase comparisons need it called first.
			string [] strFruits = order.Split (new char [] {','});
						
			fruitsOrder = new FruitType [strFruits.Length];
			int c = 0;
			
			foreach (string s in strFruits)
			{
				int i = Array.IndexOf (fruitNames, s.Trim ().ToLower ());
				fruitsOrder [c++] = (FruitType)i;
			}
		}

        public static bool IsFruitTypeIndexValid (int index)
        {
            // Valid indices run from 0 to GetFruitsCount() - 1.
            return index >= 0 && index < fruitsOrder.Length;
        }
		
		public static FruitType GetFruitTypeByIndex (int index)
		{
			return fruitsOrder [index];
		}
		
		public static int GetIndexFromFruitType (FruitType fruitType)
		{
			// Returns -1 when the fruit is not in the order.
			return Array.IndexOf (fruitsOrder, fruitType);
		}
		
		public static int GetFruitsCount ()
		{
			return fruitsOrder.Length;
		}
	}
}
