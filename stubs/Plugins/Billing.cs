// Stand-in for the platform service: in-app billing (store purchases, restore, product prices, test-build flag).
using System;
using System.Collections.Generic;

public static class AndroidInAppPurchase
{
	public delegate void ProductEvent(string productName);
	public delegate void FinishTransactionEvent(bool success);

	// Plain delegates rather than events, so that a test can raise or clear them.
	public static ProductEvent BeginProcessing;
	public static ProductEvent ProvideContent;
	public static ProductEvent RestoreContent;
	public static FinishTransactionEvent FinishTransaction;

	// For tests only: when true a purchase is paid; nothing else sets it.
	public static bool TestPays = false;

	// Product ids given to Init, with their consumable flag.
	public static Dictionary<string, bool> products = new Dictionary<string, bool>();
	// Product names asked for, in order.
	public static List<string> purchases = new List<string>();
	// Names of the non-consumable products the account owns.
	public static List<string> ownedProductsNames = new List<string>();

	public static void Init(Dictionary<string, bool> productIdsConsumable)
	{
		products = new Dictionary<string, bool>(productIdsConsumable);
	}

	public static void PurchaseProduct(string productName)
	{
		purchases.Add(productName);

		if (BeginProcessing != null)
		{
			BeginProcessing(productName);
		}

		if (!TestPays)
		{
			if (FinishTransaction != null)
			{
				FinishTransaction(false);
			}
			return;
		}

		bool consumable = false;
		products.TryGetValue(InAppUtils.GetProductId(productName), out consumable);
		if (!consumable)
		{
			if (!ownedProductsNames.Contains(productName))
			{
				ownedProductsNames.Add(productName);
			}
		}

		if (ProvideContent != null)
		{
			ProvideContent(productName);
		}
		if (FinishTransaction != null)
		{
			FinishTransaction(true);
		}
	}
}

public static class InAppPurchase
{
	public static int restoreCount = 0;

	// Answers each owned product through RestoreContent.
	public static void RestorePurchases()
	{
		restoreCount++;

		List<string> owned = new List<string>(AndroidInAppPurchase.ownedProductsNames);
		foreach (string productName in owned)
		{
			if (AndroidInAppPurchase.RestoreContent != null)
			{
				AndroidInAppPurchase.RestoreContent(productName);
			}
		}
	}
}

public static class InAppUtils
{
	public class Product
	{
		public string price;
	}

	public static Func<string, string> GetProductIdFromName;
	public static Func<string, string> GetProductNameFromId;

	public static Action<string> PurchaseProduct = AndroidInAppPurchase.PurchaseProduct;

	// For tests only: the store's prices by product id. The store answers no price otherwise.
	public static Dictionary<string, string> TestPrices = new Dictionary<string, string>();

	internal static string GetProductId(string productName)
	{
		return GetProductIdFromName != null ? GetProductIdFromName(productName) : productName;
	}

	// Null when the store does not know the product.
	public static Product GetProductFromName(string productName)
	{
		string price;
		if (!TestPrices.TryGetValue(GetProductId(productName), out price))
		{
			return null;
		}

		Product product = new Product();
		product.price = price;
		return product;
	}
}

public static class MCUtilsBindings
{
	// The game never runs as the limited test build here.
	public static bool IsMassiveTestBuild()
	{
		return false;
	}

	public static void ShowCorporateInfo()
	{
	}
}
