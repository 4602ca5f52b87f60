using System;
using System.Collections;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using MIMELIO.Expansions;

namespace MIMELIO.ShopScreen
{
	/// <summary>
	/// An entry on the Shop screen for use to display a specific expansion available for purchase.
	/// </summary>
	public class ShopExpansionEntry : MonoBehaviour
	{
		/// <summary>
		/// Per-entry string-table keys, set in the inspector; the defaults are placeholders for
		/// each entry to override.
		/// </summary>
		[Serializable]
		public class ExpansionInfo
		{
			/// <summary>
			/// The key into the string table for the number of this Expansion (not including Expansion 0).
			/// </summary>
			public string numberText = "Expansion-N-Title";
			/// <summary>
			/// The key into the string table for the name of this Expansion.
			/// </summary>
			public string titleText = "Expansion-N-Name";
			/// <summary>
			/// The key into the string table for the name of the first book in this Expansion.
			/// </summary>
			public string book1Title = "B1-Title";
			/// <summary>
			/// The key into the string table for the name of the second book in this Expansion.
			/// </summary>
			public string book2Title = "B2-Title";

			/// <summary>
			/// The key into the string table for the first character of this Expansion.
			/// </summary>
			public string character1Title = "C1-Name";
			/// <summary>
			/// The key into the string table for the second character of this Expansion.
			/// </summary>
			public string character2Title = "C2-Name";
			/// <summary>
			/// The key into the string table for the lead-in header of the Expansion flavor text.
			/// </summary>
			public string descriptionHeader = "Expansion-N-Flavor-Title";
			/// <summary>
			/// The key into the string table for the body of the Expansion flavor text.
			/// </summary>
			public string descriptionFlavor = "Expansion-N-Flavor-Body";

			/// <summary>
			/// The CharacterId of the main featured character used on the cover and stationery.
			/// </summary>
			public CharacterId featuredCharacterId = CharacterId.ThomasRaith;
		}


		[SerializeField] public PurchasableProductId productId;
		[SerializeField] private Image _unavailableOverlay;
		[SerializeField] private Image _inProgressOverlay;
		[SerializeField] public ExpansionInfo info;
		[SerializeField] public TextMeshProUGUI priceField;
		[SerializeField] public Button buyButton;
		[SerializeField] public RectTransform _purchasedIndicator;

		[Header("Cover & Sell Sheet")]
		[SerializeField] public Image coverImage;
		[SerializeField] public LocalizedText coverTitle;

		[Header("Expansion Pack")]
		[SerializeField] public LocalizedText expansionNumberText;
		[SerializeField] public LocalizedText expansionNameText;
		[SerializeField] public LocalizedText book1Title;
		[SerializeField] public LocalizedText book2Title;
		[SerializeField] public LocalizedText character1Title;
		[SerializeField] public LocalizedText character2Title;

		[SerializeField] public LocalizedText descriptionHeader;
		[SerializeField] public LocalizedText descriptionFlavor;

		private bool _available;
		private bool _purchased;
		private float _purchaseStartTime;


		// Start is called before the first frame update
		private void Start()
		{
			if (coverImage.sprite == null)
			{
				// The cover stays hidden until SetCardArt supplies a sprite.
				coverImage.gameObject.SetActive(false);
			}

			var inf = info;

			// The cover reuses the first character's name key.
			coverTitle.Key = inf.character1Title;
			expansionNumberText.Key = inf.numberText;
			expansionNameText.Key = inf.titleText;
			book1Title.Key = inf.book1Title;
			book2Title.Key = inf.book2Title;
			character1Title.Key = inf.character1Title;
			character2Title.Key = inf.character2Title;
			descriptionHeader.Key = inf.descriptionHeader;
			descriptionFlavor.Key = inf.descriptionFlavor;
			// The flavor body is filled from the two character names, the two book titles and a
			// fixed nickname key. Each entry takes the domain of the field that shows the same
			// key; the nickname uses CharDeck.
			descriptionFlavor.Substitutions = new LocalizedText.SubstitutionSpec[]
			{
				new LocalizedText.SubstitutionSpec(){key = inf.character1Title, domain = character1Title.Domain},
				new LocalizedText.SubstitutionSpec(){key = inf.character2Title, domain = character2Title.Domain},
				new LocalizedText.SubstitutionSpec(){key = inf.book1Title, domain = book1Title.Domain},
				new LocalizedText.SubstitutionSpec(){key = inf.book2Title, domain = book2Title.Domain},
				new LocalizedText.SubstitutionSpec(){key = "HD-Nickname", domain = StringDomain.CharDeck}
			};

			_inProgressOverlay.gameObject.SetActive(false);
			// The unavailable overlay shows only when the item is neither purchased nor available.
			_unavailableOverlay.gameObject.SetActive(!_purchased && !_available);
		}


		public void SetCardArt(CharacterBackAssets assetList)
		{
			// CardBacks is indexed by (int)featuredCharacterId, so it must cover that id.
			coverImage.sprite = assetList.CardBacks[(int)info.featuredCharacterId];
			coverImage.gameObject.SetActive(true);
		}


		public void SetAvailable(bool isAvailable)
		{
			_available = isAvailable;
			// The &= means this can only switch the buy button off, never back on.
			buyButton.interactable &= _available;

			_unavailableOverlay.gameObject.SetActive(!_purchased && !_available);
		}


		public void SetPurchased(bool isPurchased)
		{
			_purchased = isPurchased;

			if (_purchased)
			{
				buyButton.interactable = false;
				buyButton.gameObject.SetActive(false);
				// Ownership hides the unavailable overlay whatever the availability.
				_unavailableOverlay.gameObject.SetActive(false);
				_purchasedIndicator.gameObject.SetActive(true);
			}
			else
			{
				_unavailableOverlay.gameObject.SetActive(!_available);
				_purchasedIndicator.gameObject.SetActive(false);
			}
		}


		public void Purchase()
		{
			if (_available && !_purchased)
			{
				ProductDefinition def = StaticData.PurchaseableProducts[(int)productId];

				buyButton.interactable = false;
				// Start time lets the in-progress overlay keep a minimum display time.
				_purchaseStartTime = Time.unscaledTime;
				_inProgressOverlay.gameObject.SetActive(true);

				// Listeners are added for each attempt, and both callbacks remove both, so one
				// attempt leaves no subscription behind.
				PurchaseManager.Instance.PurchaseFailed.AddListener(OnPurchaseFailed);
				PurchaseManager.Instance.ProductPurchased.AddListener(OnPurchaseComplete);
				PurchaseManager.Instance.StartPurchase(def.InternalId);
			}
		}


		private void OnPurchaseFailed(string purchasedProductId, string reason)
		{
			PurchaseManager.Instance.PurchaseFailed.RemoveListener(OnPurchaseFailed);
			PurchaseManager.Instance.ProductPurchased.RemoveListener(OnPurchaseComplete);

			buyButton.interactable = true;
			_inProgressOverlay.gameObject.SetActive(false);
		}


		private void OnPurchaseComplete(string purchasedProductId)
		{
			PurchaseManager.Instance.PurchaseFailed.RemoveListener(OnPurchaseFailed);
			PurchaseManager.Instance.ProductPurchased.RemoveListener(OnPurchaseComplete);

			StartCoroutine(HidePurchaseInProgressOverlay(true));

			_inProgressOverlay.gameObject.SetActive(false);
		}


		private IEnumerator HidePurchaseInProgressOverlay(bool wasSuccess)
		{
			float elapsedTime = Time.unscaledTime - _purchaseStartTime;
			// Keeps the overlay up about 0.5 s in total, with a wait of at least 0.1 s. Example:
			// after 0.1 s elapsed it waits 0.4 s; after 0.45 s or after 2 s it waits 0.1 s.
			float delayTime = Mathf.Clamp(0.5f - elapsedTime, 0.1f, 0.5f);

			yield return new WaitForSeconds(delayTime);

			_inProgressOverlay.gameObject.SetActive(false);

			if (wasSuccess)
			{
				_purchased = true;
				buyButton.gameObject.SetActive(false);
			}
			else
			{
				buyButton.interactable = true;
			}
		}
	}
}
