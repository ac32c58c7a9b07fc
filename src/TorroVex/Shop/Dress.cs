using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class	Dress : ShopItemBase
	{
		// Public members.
		public StrawberryDress	dressReference;
		
		// Constructor.
		internal Dress()
			: base()
		{
			type = ItemType.Dress;
		}
		
		/// <summary>
		/// Buy and equip this instance.
		/// </summary>
		/// <param name='currency'>Currency.</param>
		public override void	Buy(ref int currency)
		{
			base.Buy(ref currency);
			// Tracked before equipping, using the fruit type as the event value.
			StrawberryAchievements.Instance.TrackEvent(StrawberryAchievements.Event.BuyOutfit, (int)fruitType);
			Equip();
		}
		
		/// <summary>
		/// Equip this instance.
		/// </summary>
		public override void	Equip()
		{
			base.Equip();
			StrawberryShopItemsManager manager = StrawberryShopItemsManager.Instance;
			// The manager may be missing, for example while items are being set up; equipping
			// still happens locally.
			if (manager != null)
			{
				manager.OnDressEquipped(this);
			}
		}
	}
}
