/*
 * Builds the ShopItemBase subclass that matches an XML tag and fills it from that node. The
 * ItemType names are lower-cased once in the static constructor, and a tag's position in that list
 * is cast to ItemType. Matching is case-sensitive, so tags such as dress must be lower case.
 */
using UnityEngine;
using System;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public static class ShopItemsFactory
	{
		// private fields
		private static string [] itemNames;

		// static constructor
		static ShopItemsFactory ()
		{
			itemNames = Enum.GetNames (typeof (ItemType));
			
			for (int i = 0, e = itemNames.Length; i < e; i++)
				itemNames[i] = itemNames[i].ToLower ();
		}
		
		// internal static methods
		internal static ShopItemBase InternalCreate (XMLNode xmlNode)
		{
			// An unknown tag gives -1, which matches no case and reaches the null return.
			int n = Array.IndexOf (itemNames, xmlNode.tagName);
			
			switch ((ItemType) n)
			{
				case ItemType.Dress:
					return new Dress ();
				
				case ItemType.FruitBox:
					return new FruitBox ();
				
				case ItemType.PuppySkin:
					return new PuppySkin ();
				
				case ItemType.UnlockFruit:
					return new UnlockFruit ();
			}
			
			return null;
		}
		
		// public static methods
		public static IShopItem Create (XMLNode xmlNode)
		{
			ShopItemBase r = InternalCreate (xmlNode);
			r.ReadFromXml (xmlNode);
			
			return r;
		}
	}
}
