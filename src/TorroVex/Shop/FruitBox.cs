/*
 * Shop item for a fruit box: reads its quantity from the XML "quantity" attribute and, each time
 * the shop is entered, records whether the item counts as new for that session.
 */
using DALTETEC.XML;

namespace TorroVex.Shop
{
	/// <summary>
	/// Internal class that handle fruits box.
	/// </summary>
	public class	FruitBox : ShopItemBase
	{
		// Constructor.
		internal FruitBox()
			: base()
		{
			type = ItemType.FruitBox;
		}
		
		// Properties.
		public int	quantity
		{
			get;
			internal set;
		}
		public bool	isNewShopSession
		{
			get;
			protected set;
		}
		
		internal override void	ReadFromXml(XMLNode xmlNode)
		{
			base.ReadFromXml(xmlNode);
			quantity = xmlNode.GetAttributeAsInt("quantity");
		}
		
		public void	OnEnterShop()
		{
			isNewShopSession = isNew;
		}
	}
}
