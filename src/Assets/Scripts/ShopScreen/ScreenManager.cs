/*
 * Shows one purchasable expansion at a time and lets the user page through them with left and
 * right buttons, counting only entries whose product definition is Enabled. Start asks for card
 * backs to decorate the entries, subscribes to product-list updates, refreshes every entry's
 * price, availability and ownership, counts the enabled entries and shows the first. Availability
 * matches each entry against the store's products by InternalId. The back-button handler is added
 * in OnEnable and removed in OnDisable or OnDestroy, with _handlerRegistered preventing a second
 * removal.
 */
using System.Collections.Generic;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using MIMELIO.Expansions;

namespace MIMELIO.ShopScreen
{
	using Product = MIMELIO.Expansions.Product;

	/// <summary>
	/// The main screen manager for the Shop Screen.
	/// </summary>
	public class ScreenManager : MonoBehaviour
	{
		/// <summary>
		/// Array order sets page order; each productId indexes StaticData.PurchaseableProducts.
		/// </summary>
		[SerializeField] private ShopExpansionEntry[] _expansions; // Not including Expansion 0

		[SerializeField] private Button _restorePurchasesButton;
		[SerializeField] private Image _purchaseOverlay;
		[SerializeField] private Button _leftButton;
		[SerializeField] private Button _rightButton;

		/// <summary>
		/// A page position among enabled entries, not an index into _expansions.
		/// </summary>
		private int _currentExpansionIndex;
		/// <summary>
		/// Computed once in Start; used to bound OnRightButton.
		/// </summary>
		private int _activeExpansionCount;

		private bool _handlerRegistered;


		private void Awake()
		{

		}

		// Start is called before the first frame update
		private void Start()
		{
			// The callback hands the loaded card backs to each entry.
			AssetBundleWrangler.Instance.LoadCharacterBacks(InitializeCardBacks);

			PurchaseManager.Instance.OnProductList.AddListener(OnProductListUpdated);

			UpdateProductAvailabilty();

			// The overlay covers the screen while purchasing is unavailable, and is refreshed on
			// each product-list update.
			_purchaseOverlay.gameObject.SetActive(!PurchaseManager.Instance.IsPurchasingAvailable);

			_activeExpansionCount = 0;
			for (int i=0; i<_expansions.Length; ++i)
			{
				ProductDefinition def = StaticData.PurchaseableProducts[(int)_expansions[i].productId];
				bool enabled = def.Enabled;
				if (enabled)
				{
					_activeExpansionCount++;
				}
			}

			ShowExpansionEntry(0);
		}


		private void OnEnable()
		{
			_handlerRegistered = true;
			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
		}


		private void OnDisable()
		{
			if (_handlerRegistered)
			{
				AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
				_handlerRegistered = false;
			}
		}


		private void OnDestroy()
		{
			// AppManager may already be gone during teardown.
			if (_handlerRegistered && AppManager.Instance != null)
			{
				AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
				_handlerRegistered = false;
			}

			AssetBundleWrangler.Instance.UnloadCharacterBacks();
		}


		/// <summary>
		/// dispIdx counts enabled entries passed, so after the loop it equals the enabled count and
		/// the right button turns off on the last page. E.g. four entries with the second disabled:
		/// asking for 2 shows the fourth, dispIdx ends at 3 = 2+1.
		/// </summary>
		private void ShowExpansionEntry(int idx)
		{
			_currentExpansionIndex = idx;
			int dispIdx = 0;
			for (int i=0; i<_expansions.Length; ++i)
			{
				ProductDefinition def = StaticData.PurchaseableProducts[(int)_expansions[i].productId];
				bool enabled = def.Enabled;
				bool show = enabled && _currentExpansionIndex == dispIdx;
				_expansions[i].gameObject.SetActive(show);
				if (show)
				{
					UpdateProductAvailabilty(_expansions[i]);
				}

				if (enabled)
				{
					dispIdx++;
				}
			}

			_rightButton.interactable = dispIdx != _currentExpansionIndex+1;
			_leftButton.interactable = _currentExpansionIndex > 0;
		}


		/// <summary>
		/// Same paging as the index overload, but finds the page by product id and derives
		/// _currentExpansionIndex from that entry's position.
		/// </summary>
		private void ShowExpansionEntry(PurchasableProductId productId)
		{
			int dispIdx = 0;
			for (int i=0; i<_expansions.Length; ++i)
			{
				ProductDefinition def = StaticData.PurchaseableProducts[(int)_expansions[i].productId];
				bool enabled = def.Enabled;
				bool show = enabled && def.Id == productId;
				_expansions[i].gameObject.SetActive(show);
				if (show)
				{
					UpdateProductAvailabilty(_expansions[i]);
				}

				if (def.Id == productId)
				{
					_currentExpansionIndex = dispIdx;
				}

				if (enabled)
				{
					dispIdx++;
				}
			}

			_rightButton.interactable = dispIdx != _currentExpansionIndex+1;
			_leftButton.interactable = _currentExpansionIndex > 0;
		}


		private void OnProductListUpdated(ProductCollection products)
		{
			UpdateProductAvailabilty();

			_purchaseOverlay.gameObject.SetActive(!PurchaseManager.Instance.IsPurchasingAvailable);
		}


		private void InitializeCardBacks(CharacterBackAssets assetList)
		{
			for (int i=0; i<_expansions.Length; ++i)
			{
				_expansions[i].SetCardArt(assetList);
			}
		}


		/// <summary>
		/// Availability needs both a store listing with the same InternalId and def.Available; a
		/// price is shown only when above zero.
		/// </summary>
		private void UpdateProductAvailabilty(ShopExpansionEntry entry)
		{
			List<Product> storeProducts = PurchaseManager.Instance.StoreProducts;

			ProductDefinition def = StaticData.PurchaseableProducts[(int)entry.productId];
			bool available = false;

			for (int j=0; j<storeProducts.Count; ++j)
			{
				Product product = storeProducts[j];
				if (product.definition.productId == def.InternalId)
				{
					available = true;
					entry.SetPurchased(PurchaseManager.Instance.OwnsProduct(product.definition.productId));

					if (product.metadata.localizedPrice > 0)
					{
						entry.priceField.gameObject.SetActive(true);
						entry.priceField.text = product.metadata.localizedPriceString;
					}
					else
					{
						entry.priceField.gameObject.SetActive(false);
					}

					break;
				}
			}

			entry.SetAvailable(available && def.Available);
			// Ownership is set again after the search, so it applies even when the product is not
			// listed.
			entry.SetPurchased(PurchaseManager.Instance.OwnsProduct(def.InternalId));
		}


		private void UpdateProductAvailabilty()
		{
			List<Product> storeProducts = PurchaseManager.Instance.StoreProducts;

			for (int i=0; i<_expansions.Length; ++i)
			{
				ShopExpansionEntry entry = _expansions[i];
				UpdateProductAvailabilty(entry);
			}
		}


		public void OnLeftButton()
		{
			if (_currentExpansionIndex > 0)
			{
				ShowExpansionEntry(_currentExpansionIndex-1);
			}
		}


		/// <summary>
		/// The right button's interactable state from ShowExpansionEntry also gates this.
		/// </summary>
		public void OnRightButton()
		{
			if (_currentExpansionIndex < _activeExpansionCount)
			{
				ShowExpansionEntry(_currentExpansionIndex+1);
			}
		}


		public void RestoreButton()
		{
			PurchaseManager.Instance.RestorePurchases();
		}

		private void BackButtonHandler()
		{
			BackButton();
		}

		public void BackButton()
		{
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
		}
	}
}
