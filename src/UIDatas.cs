// The screens' shared data: each fruit's icon, character icon and colour, and the shop tab to open next.
using System;
using UnityEngine;
using TorroVex.Shop;

[AddComponentMenu("TorroVex/UI/UIDatas")]
public class UIDatas : Manager<UIDatas>
{
	[Serializable]
	public class FruitData
	{
		public FruitType fruitType;
		public Sprite fruitSprite;
		public Sprite charSpriteIcon;
		public Color color = Color.white;
	}

	public FruitData[] fruits;

	/// <summary>
	/// The tab the shop opens on; set before going to the shop, and put back to Dress by the shop
	/// once it has opened.
	/// </summary>
	[NonSerialized]
	public UIShopPage.ShopType wantedShopPage = UIShopPage.ShopType.Dress;

	public Sprite GetFruitSprite(FruitType fruitType)
	{
		FruitData data = GetFruitData(fruitType);
		return (null == data) ? null : data.fruitSprite;
	}

	public Sprite GetCharSpriteIcon(FruitType fruitType)
	{
		FruitData data = GetFruitData(fruitType);
		return (null == data) ? null : data.charSpriteIcon;
	}

	public Color GetFruitColor(FruitType fruitType)
	{
		FruitData data = GetFruitData(fruitType);
		return (null == data) ? Color.white : data.color;
	}

	/// <summary>
	/// The entry for the fruit, or null when the inspector has none.
	/// </summary>
	protected FruitData GetFruitData(FruitType fruitType)
	{
		if (null == fruits)
		{
			return null;
		}

		foreach (FruitData data in fruits)
		{
			if (data.fruitType == fruitType)
			{
				return data;
			}
		}

		return null;
	}
}
