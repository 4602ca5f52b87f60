// The game's purchases: lists the expansions with the store, says which are owned, starts purchases and restores; completed purchases are kept in ProductStatusCache.
using System.Collections.Generic;
using Billing;
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.Events;

namespace MIMELIO.Expansions
{
	public class PurchaseManager
	{
		private static PurchaseManager _instance;

		/// <summary>
		/// Created on first use: the constructor loads the status cache, then RefreshProducts fills
		/// the product list and IsPurchasingAvailable before any caller gets the instance.
		/// </summary>
		public static PurchaseManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PurchaseManager();
					_instance.RefreshProducts();
				}
				return _instance;
			}
		}

		public readonly UnityEvent<ProductCollection> OnProductList = new UnityEvent<ProductCollection>();
		/// <summary>
		/// Carries the product id after CompletePurchase has run, for new purchases and for each
		/// restored one.
		/// </summary>
		public readonly UnityEvent<string> ProductPurchased = new UnityEvent<string>();
		/// <summary>
		/// Carries the product id and a reason; the reason is "PurchasingUnavailable" when the last
		/// refresh found no store.
		/// </summary>
		public readonly UnityEvent<string, string> PurchaseFailed = new UnityEvent<string, string>();

		private readonly ProductCollection _products = new ProductCollection();
		private readonly ProductStatusCache _statusCache = new ProductStatusCache();

		private PurchaseManager()
		{
			_statusCache.Load();
		}

		/// <summary>
		/// Set only by RefreshProducts; StartPurchase refuses every purchase while it is false.
		/// </summary>
		public bool IsPurchasingAvailable { get; private set; }

		public List<Product> StoreProducts
		{
			// A new list each call, so callers can change it without changing _products; the
			// Product objects themselves are shared.
			get { return new List<Product>(_products.all); }
		}

		public bool OwnsProduct(global::MIMELIO.Product.Id productId)
		{
			// Unknown is never owned; any other id is turned into its store tag and checked there.
			if (productId == global::MIMELIO.Product.Id.Unknown)
			{
				return false;
			}
			return OwnsProduct(global::MIMELIO.Product.GetTagForId(productId));
		}

		// Owned when the store has a receipt for it.
		public bool OwnsProduct(string productId)
		{
			// A null or empty id is not owned; otherwise ownership comes from the store's receipt,
			// not from _statusCache.
			if (string.IsNullOrEmpty(productId))
			{
				return false;
			}
			string receipt;
			return StoreStandIn.TryGetReceipt(productId, out receipt);
		}

		// Asks the store for the enabled expansions and announces the list.
		public void RefreshProducts()
		{
			var ids = new List<string>();
			foreach (ProductDefinition def in StaticData.PurchaseableProducts)
			{
				if (def.Enabled && !string.IsNullOrEmpty(def.InternalId))
				{
					ids.Add(def.InternalId);
				}
			}

			IsPurchasingAvailable = StoreStandIn.IsAvailable;
			foreach (StoreListing listing in StoreStandIn.ListProducts(ids))
			{
				// The listing id serves as both ids of the spec, and every product is registered
				// as a consumable.
				var spec = new ProductSpec(listing.Id, listing.Id, true, ProductType.Consumable);
				var metadata = new ProductMetadata(listing.PriceString, listing.Title, string.Empty, listing.CurrencyCode, listing.Price);
				_products.Add(new Product(spec, metadata, true, listing.Receipt, listing.TransactionId));
			}
			OnProductList.Invoke(_products);
		}

		public void StartPurchase(string productId)
		{
			if (!IsPurchasingAvailable)
			{
				PurchaseFailed.Invoke(productId, "PurchasingUnavailable");
				return;
			}

			string receipt;
			string reason;
			if (StoreStandIn.TryPurchase(productId, out receipt, out reason))
			{
				CompletePurchase(productId, receipt);
			}
			else
			{
				Debug.LogFormat("Purchase of {0} failed: {1}", productId, reason);
				PurchaseFailed.Invoke(productId, reason);
			}
		}

		public void RestorePurchases()
		{
			// Each pair is a product id and its receipt, and each goes through CompletePurchase,
			// so ProductPurchased fires once per restored product.
			foreach (KeyValuePair<string, string> restored in StoreStandIn.RestorePurchases())
			{
				CompletePurchase(restored.Key, restored.Value);
			}
		}

		private void CompletePurchase(string productId, string receipt)
		{
			// The receipt is cached and the event fires even when the product is not in the
			// current list; only the listed Product is marked.
			_statusCache.AddProduct(productId, receipt);
			Product product = _products.WithId(productId);
			if (product != null)
			{
				product.SetPurchased(receipt, receipt);
			}
			ProductPurchased.Invoke(productId);
		}
	}
}
