// Stand-in for the platform app store / billing service: lists the products it is asked for with a price, answers every purchase unpaid and restores nothing; only a test's own call marks a product bought.
using System.Collections.Generic;
using System.Globalization;

namespace Billing
{
	// One product as the store lists it; Receipt is null unless the store has recorded it as bought.
	public class StoreListing
	{
		public string Id;
		public string Title;
		public decimal Price;
		public string PriceString;
		public string CurrencyCode;
		public string Receipt;
		public string TransactionId;
	}

	public static class StoreStandIn
	{
		public const decimal ListPrice = 4.99m;
		public const string CurrencyCode = "USD";
		public const string UnpaidReason = "Unpaid";

		private static readonly Dictionary<string, string> _receipts = new Dictionary<string, string>();

		public static bool IsAvailable
		{
			get { return true; }
		}

		public static List<StoreListing> ListProducts(IEnumerable<string> productIds)
		{
			var listings = new List<StoreListing>();
			foreach (string id in productIds)
			{
				string receipt;
				_receipts.TryGetValue(id, out receipt);
				listings.Add(new StoreListing
				{
					Id = id,
					Title = id,
					Price = ListPrice,
					PriceString = "$" + ListPrice.ToString("0.00", CultureInfo.InvariantCulture),
					CurrencyCode = CurrencyCode,
					Receipt = receipt,
					TransactionId = receipt,
				});
			}
			return listings;
		}

		// Every purchase goes unpaid: no receipt, the reason is UnpaidReason.
		public static bool TryPurchase(string productId, out string receipt, out string failureReason)
		{
			receipt = null;
			failureReason = UnpaidReason;
			return false;
		}

		// The purchases the store has on record (product id to receipt): none unless a test granted some.
		public static Dictionary<string, string> RestorePurchases()
		{
			return new Dictionary<string, string>(_receipts);
		}

		public static bool TryGetReceipt(string productId, out string receipt)
		{
			receipt = null;
			return productId != null && _receipts.TryGetValue(productId, out receipt);
		}

		// For tests only: records productId as bought.
		public static void GrantForTest(string productId)
		{
			_receipts[productId] = "test-receipt-" + productId;
		}

		// For tests only: forgets every purchase recorded by GrantForTest.
		public static void ResetForTest()
		{
			_receipts.Clear();
		}
	}
}
