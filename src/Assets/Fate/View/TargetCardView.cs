/*
 * Displays one target card from a BookDeck and animates changes to its damage count. Initialize
 * fills the localized texts, artwork, value display and influence markers from deck.Cards[index].
 * Index and Deck keep pointing at that entry afterwards, and Data, sorting, detail cards and the
 * card back all use them. The damage marker is set either instantly through Damage or through
 * AnimateDamageUpdate, which runs several LeanTween phases and calls the caller back once all
 * counted phases end. Card backs and detail cards are borrowed from CardViewFactory and returned
 * to it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.UI;

namespace MIMELIO.View
{
	public class TargetCardView : CardView, IComparable<TargetCardView>
	{
		[SerializeField]
		private CardBackView			_backView;
		[SerializeField]
		private CardValueDisplay		_valueDisplay;

		[SerializeField]
		private InfluenceMarker			_affectsMarker;
		[SerializeField]
		private InfluenceMarker			_affectsMarker2;

		[SerializeField]
		private InfluenceMarker			_affectedByMarker;
		[SerializeField]
		private InfluenceMarker			_affectedByMarker2;

		// Assigned/maximum damage display...

		[SerializeField]
		private GameObject				_damageMarker;
		[SerializeField]
		private TextMeshProUGUI			_damageAmount;
		[SerializeField]
		private GameObject				_addDamageMarker;
		[SerializeField]
		private TextMeshProUGUI			_addDamageAmount;

		[SerializeField]
		private TextMeshProUGUI			_untilText;

		public int Index 	{ get; private set; }
		public BookDeck Deck	{ get; private set; }
		/// <summary>
		/// Indexes the deck on every access instead of keeping the TargetCard captured in
		/// Initialize.
		/// </summary>
		public TargetCard Data	{ get { return Deck.Cards[Index]; } }

		private int						_damage;
		/// <summary>
		/// Number of LeanTween phases of the current damage animation still to report; the combined
		/// callback fires when it drops to zero.
		/// </summary>
		private int						_damageAnimationPhaseCounter;
		/// <summary>
		/// Incremented by each AnimateDamageUpdate; delayed handlers compare against it so work
		/// from an interrupted run is dropped.
		/// </summary>
		private int						_damageAnimationId;
		private Action					_animationCompleteCallback;

		private const float				DamageBounceTime = 0.25f;

		private const float				FlipTime    = 0.1f;
		private const float				PreHoldTime = 0.1f;
		private const float				PostHoldTime = 0;

		public int Damage {
			get { return _damage; }
			set {
				if (_damage == value) {
					return;
				}
				// Negative values are stored as 0 and hide the marker; for example, setting -2
				// stores 0 and turns the marker off.
				_damage = Mathf.Max(value, 0);

				if (_damage == 0) {
					_damageMarker.gameObject.SetActive(false);
				} else {
					_damageMarker.gameObject.SetActive(true);
					_damageAmount.text = value.ToString();
				}
			}
		}

		public void Initialize(int index, BookDeck deck, BookDeckAssets assets)
		{
			Index = index;
			Deck = deck;

			string deckKey = deck.StringKey;
			// Localization keys derive from the deck key; for index 3 the title key is deckKey +
			// "-Card-3-Title" and the effect text key ends in "-Card-3-Desc".
			string cardKey = deckKey + "-Card-" + index;

			// Title

			if (_deckNameText != null) {
				_deckNameText.text = LocalizationManager.GetString(StringDomain.BookDeck, deckKey + "-Title");
			}

			TargetCard cardData = deck.Cards[index];

			// Mechanical flavor text

			if (_descText != null) {
				_descText.text = string.Empty;
			}

			// Class text

			if (_typeText != null) {
				switch (cardData.Type) {
				case TargetType.Obstacle:
					_typeText.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Obstacle");
					if (_untilText != null) {
						_untilText.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Until-Obstacle");
					}
					break;
				case TargetType.Foe:
					_typeText.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Foe");
					break;
				case TargetType.Case:
					_typeText.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Case");
					break;
				case TargetType.Advantage:
					_typeText.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Advantage");
					break;
				}
			}

			string cardName = LocalizationManager.GetString(StringDomain.BookDeck, cardKey + "-Title");

			// Title

			_titleText.text = cardName;
			name = cardName;			// Unity name is used for debug purposes only

			// Artwork

			_artwork.sprite = assets.CardArt[index];


			// Card effect text

			if (_descText != null) {
				// Effect text appears only for cards with a Special, prefixed with a star when
				// MarkSpecial is set.
				if (cardData.Special != null) {
					_descText.SetText((cardData.MarkSpecial ? "★ " : string.Empty) + LocalizationManager.GetString(StringDomain.BookDeck, cardKey + "-Desc"));
				} else {
                    _descText.SetText(string.Empty);
				}
			}

			if (_valueDisplay != null) {
				_valueDisplay.Initialize(cardData.Value, 0, cardData.MarkSpecial);
			}

			// Apply influence markers

			if (string.IsNullOrEmpty(cardData.Affects)) {
				_affectsMarker.gameObject.SetActive(false);
				_affectsMarker2.gameObject.SetActive(false);
			} else {
				_affectsMarker.gameObject.SetActive(true);
				// Each character of Affects is one group: the first feeds the first marker and a
				// second character feeds the second. A one-character string hides the second
				// marker, and characters past the second are not shown.
				_affectsMarker.Group = cardData.Affects.Substring(0, 1);
				if (cardData.Affects.Length > 1) {
					_affectsMarker2.gameObject.SetActive(true);
					_affectsMarker2.Group = cardData.Affects.Substring(1, 1);
				} else {
					_affectsMarker2.gameObject.SetActive(false);
				}
			}

			if (string.IsNullOrEmpty(cardData.AffectedBy)) {
				_affectedByMarker.gameObject.SetActive(false);
				_affectedByMarker2.gameObject.SetActive(false);
			} else {
				_affectedByMarker.gameObject.SetActive(true);
				_affectedByMarker.Group = cardData.AffectedBy.Substring(0, 1);
				if (cardData.AffectedBy.Length > 1) {
					_affectedByMarker2.gameObject.SetActive(true);
					_affectedByMarker2.Group = cardData.AffectedBy.Substring(1, 1);
				} else {
					_affectedByMarker2.gameObject.SetActive(false);
				}
			}

			// Start with no damage or added damage (i.e. clear any previous damage values) 

			if (_damageMarker != null) {
				// Hides both markers without touching _damage, so the Damage setter's early return
				// still compares against the last stored value.
				_damageMarker.gameObject.SetActive(false);
			}
			if (_addDamageMarker != null) {
				_addDamageMarker.gameObject.SetActive(false);
			}
		}

		public int CompareTo(TargetCardView other)
		{
			// Orders by deck id, then by position within the deck, so sorting groups cards by deck
			// in deck order.
			if (Deck.Id < other.Deck.Id) {
				return -1;
			}
			if (Deck.Id > other.Deck.Id) {
				return 1;
			}
			if (Index < other.Index) {
				return -1;
			}
			if (Index > other.Index) {
				return 1;
			}
			return 0;
		}

		public void AnimateDamageUpdate(int newDamageValue, Action callback)
		{
			if (_damage == newDamageValue) {
				callback();  // WARNING reentrant, can change _callback pointer!
				return;
			}

			// Instantly clear the displayed number if we're on the zero => non-zero transition

			if (_damage <= 0) {
				// A marker that was at zero is shown reading "0" and then switches to the new
				// value during the bounce.
				_damageAmount.text = "0";
				_damageMarker.SetActive(true);
				_damage = 0;
			}

			// Set the _damage level even if the UI animation is skipped (needed for replays)

			_damage = newDamageValue;						

			// Timing example with AnimationScale 1: scale is 0.25 s, the pop-out starts at 0.1375
			// s and lasts 0.1125 s, the number changes at 0.1125 s, and the final phase runs at
			// 0.1875 s.
			float scale = DamageBounceTime * AppManager.Instance.AnimationScale;

			// Cancelling the marker's tweens stops the previous pop-in and pop-out, whose
			// completion handlers carry no id check. The shake tweens on the card itself are not
			// cancelled, so their handlers check animationId instead.
			LeanTween.cancel(_damageMarker);
			_damageAnimationPhaseCounter = 0;
			int animationId = ++_damageAnimationId;

			// Callbacks are chained, not replaced, so a caller whose animation was interrupted is
			// still called back when the newest run finishes.
			_animationCompleteCallback += callback;

			// Pop in

			_damageAnimationPhaseCounter++;
			// Five phases are counted in all: pop-in, pop-out, horizontal shake, vertical shake
			// and the final delayed call; the number change is not counted.
			LeanTween.scale(_damageMarker.transform as RectTransform, new Vector3(1.55f, 1.55f, 1.55f), scale * ZoomTime * 0.45f).setEase(LeanTweenType.easeOutBack).setOnComplete(DamageAnimationPhaseComplete);

			// Pop-out

			_damageAnimationPhaseCounter++;
			LeanTween.scale(_damageMarker.transform as RectTransform, new Vector3(1f, 1f, 1f), scale * 0.45f).setDelay(scale * 0.55f).setOnComplete(DamageAnimationPhaseComplete);

			// Target Card hit

			_damageAnimationPhaseCounter++;
			LeanTween.moveX(transform as RectTransform, 6, 0.03f).setEase(LeanTweenType.easeShake).setRepeat(4).setDelay(scale * ZoomTime).setOnComplete(() => { if (animationId == _damageAnimationId) DamageAnimationPhaseComplete(); });
			_damageAnimationPhaseCounter++;
			LeanTween.moveY(transform as RectTransform, 9, 0.04f).setEase(LeanTweenType.easeShake).setRepeat(5).setDelay(scale * 0.59f).setOnComplete(() => { if (animationId == _damageAnimationId) DamageAnimationPhaseComplete(); });

			// Change the number once the bounce animation gets large enough

			LeanTween.delayedCall(scale * 0.45f, () => {
				if (animationId == _damageAnimationId) {
					_damageAmount.text = newDamageValue.ToString();
				}
			});

			// End animation & call handler

			_damageAnimationPhaseCounter++;
			LeanTween.delayedCall(scale * 0.75f, () => {
				if (animationId != _damageAnimationId) {
					return;
				}
				// A new value of zero hides the marker only at the end, after the number has shown
				// 0 during the bounce.
				if (newDamageValue == 0) {
					_damageMarker.SetActive(false);
				}
				DamageAnimationPhaseComplete();
			});
		}

		private void DamageAnimationPhaseComplete()
		{
			// Completions that arrive after the count reaches zero are ignored, so the callback
			// runs once per finished run.
			if (_damageAnimationPhaseCounter <= 0) {
				return;
			}
			_damageAnimationPhaseCounter--;
			if (_damageAnimationPhaseCounter == 0) {
				_animationCompleteCallback?.Invoke();
				_animationCompleteCallback = null;
			}
		}

		public void SetAssignedDamage(int amount)
		{
			if (_addDamageMarker != null) {
				// Any non-zero amount, negative included, shows the marker with that number; zero
				// hides it.
				if (amount != 0) {
					_addDamageMarker.gameObject.SetActive(true);
					_addDamageAmount.text = amount.ToString();
				} else {
					_addDamageMarker.gameObject.SetActive(false);
				}
			}
		}

		// CardView methods

		protected override void CreateDetailCard()
		{
			_detailCard = CardViewFactory.AllocateDetailTargetCard(Index);
		}
		protected override void DestroyDetailCard()
		{
			// Detached and deactivated before going back to the factory.
			_detailCard.transform.SetParent(null);
			_detailCard.gameObject.SetActive(false);
			CardViewFactory.FreeDetailTargetCard((TargetCardView)_detailCard);
		}

		public override void ShowFront() {

			// Destroying the backview shows the the artwork, effectively showing the front of the card

			if (_backView != null) {
				// Does nothing when no back view is attached, so calling it twice is harmless.
				CardViewFactory.FreeCardBack(_backView);
				_backView = null;
			}
		}
		public override void ShowBack() {

			// Create a backview with the same placement as ourselves

			if (_backView == null) {
				// The back matches this card's deck and copies its slot and shadow setting so it
				// sits over the face.
				_backView = CardViewFactory.AllocateBookBackFromDeck(Deck.Id);
				_backView.transform.SetParent(gameObject.transform);
				_backView.Slot = Slot;
				_backView.ShadowEnabled = ShadowEnabled;
				_backView.FitToParent();
			}

		}
		public override void FlipToFront(Action flipEnd, bool interruptible = false) {
			Flip(ShowFront, flipEnd);
		}
		public override void FlipToBack(Action flipEnd, bool interruptible = false) {
			Flip(ShowBack, flipEnd);
		}

		private void Flip(Action appearanceSwap, Action flipEnd)
		{
			var rectTrans = transform as RectTransform;
			float x = rectTrans.localScale.x;
			float scale = FlipTime * AppManager.Instance.AnimationScale;

			// Squashes the width to 0 after PreHoldTime, swaps appearance when the card is
			// edge-on, then restores both axes to the starting x scale. With AnimationScale 1 each
			// half takes 0.1 s, so the flip ends at 0.3 s, which is also the fixed delay before
			// flipEnd runs at any scale.
			LeanTween.scale(rectTrans, new Vector3(0f, x, 1f), scale).setDelay(PreHoldTime).setOnComplete(appearanceSwap);
			LeanTween.scale(rectTrans, new Vector3(x, x, 1f), scale).setDelay(PreHoldTime + scale);
			LeanTween.delayedCall(0.3f, flipEnd);
		}


	}
}
