// Stand-in for Prime31's Google in-app billing plugin (Prime31; not the real library). It answers
// unpaid: billing is supported and the inventory lists the products asked for, but no purchase
// completes unless a test sets GoogleIAB.paidPurchase; a refused one is logged ("[billing] ...").
// Answers come at the end of the frame, as the plugin's events come after the call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string price;
		public long priceAmountMicros;
		public string priceCurrencyCode;
	}

	public class GooglePurchase
	{
		public string productId;
		public string orderId;
		public string originalJson;
		public string signature;
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		/// <summary>The error text and the billing response code.</summary>
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
		internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void PurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
		internal static void ConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
		internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}

	public static class GoogleIAB
	{
		/// <summary>Set only by a test: the paid, not yet consumed purchase the store holds. Null: nothing is paid.</summary>
		public static GooglePurchase paidPurchase;

		const int ResponseUserCanceled = 1;

		public static void init(string publicKey) { EnginePlayer.RunOnMainThread(GoogleIABManager.BillingSupported); }

		/// <summary>The products asked for, titled by their ids, no price; the paid purchase if it is one of them.</summary>
		public static void queryInventory(string[] skus)
		{
			var infos = skus.Select(id => new GoogleSkuInfo { productId = id, title = id, price = string.Empty, priceCurrencyCode = string.Empty }).ToList();
			var purchases = new List<GooglePurchase>();
			if (paidPurchase != null && skus.Contains(paidPurchase.productId)) purchases.Add(paidPurchase);
			EnginePlayer.RunOnMainThread(() => GoogleIABManager.QueryInventorySucceeded(purchases, infos));
		}

		public static void purchaseProduct(string sku)
		{
			GooglePurchase purchase = paidPurchase;
			if (purchase != null && purchase.productId == sku) EnginePlayer.RunOnMainThread(() => GoogleIABManager.PurchaseSucceeded(purchase));
			else
			{
				Debug.Log("[billing] purchase of " + sku + " refused: unpaid");
				EnginePlayer.RunOnMainThread(() => GoogleIABManager.PurchaseFailed("unpaid", ResponseUserCanceled));
			}
		}

		/// <summary>Consuming the paid purchase uses it up.</summary>
		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = paidPurchase;
			if (purchase != null && purchase.productId == sku)
			{
				paidPurchase = null;
				EnginePlayer.RunOnMainThread(() => GoogleIABManager.ConsumePurchaseSucceeded(purchase));
			}
			else EnginePlayer.RunOnMainThread(() => GoogleIABManager.ConsumePurchaseFailed("not owned: " + sku));
		}
	}
}
