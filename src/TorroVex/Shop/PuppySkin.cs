using UnityEngine;

namespace TorroVex.Shop
{
	public class PuppySkin : ShopItemBase
	{
		// properties
        public bool isNewShopSession { get; protected set; }

        // constructor
		internal PuppySkin ()
		{
			this.type = ItemType.PuppySkin;
		}
		
		// base class override methods
		public override void Buy (ref int currency)
		{
			// Buying a skin always equips it as well, but other equipped skins are not unequipped
			// here.
			base.Buy (ref currency);
			
			// track the event
			StrawberryAchievements.Instance.TrackEvent (StrawberryAchievements.Event.BuyPuppy, (int)this.fruitType);
			
			// equip the item
			this.Equip ();
		}
		
		// public custom method to call when entering the shop scene
		public void OnEnterShop ()
		{
            // Takes a snapshot of isNew when the shop opens, so the skin still shows as new for
            // this session after OnRemovedFromShop clears the flag.
            this.isNewShopSession = this.isNew;
		}
	}
}
