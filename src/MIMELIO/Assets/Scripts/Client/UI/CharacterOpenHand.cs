using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Core;
using UnityEngine.Events;
using MIMELIO.View;

namespace MIMELIO.UI
{
    /// <summary>
    /// Shows the hand of cards for a character either in a detail screen or a selection
    /// screen.
    /// </summary>
    public class CharacterOpenHand : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _noCardsLabel;
        [SerializeField] private OverlayCardSlots _slots;

        // a scrollbar to enable scrolling the cards if there are too many
        [SerializeField] private Scrollbar _scrollbar;

        // highlight colors for selected or unselected cards
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _selectedColor;

        /// <summary>
        /// The character whose hand to display.
        /// </summary>
        public CharacterId CharacterId
        {
            get { return _characterId; }
            set
            {
                // Setting the same id is a no-op. Clear runs first because it resets _characterId
                // to Undefined.
                if (_characterId != value)
                {
                    Clear();
                    _characterId = value;
                    // While disabled, only the id is stored. OnEnable builds the hand later.
                    if (_ready)
                    {
                        Initialize();
                    }
                }
            }
        }
        private CharacterId _characterId = CharacterId.Undefined;

        /// <summary>
        /// Returns the ordered list of card IDs for the character hand.
        /// </summary>
        /// <remarks>
        /// Currently defaults to a function that uses the session's game state to return the
        /// cards in the character's hand, but may be changed to display other data.
        /// </remarks>
        public Func<CharacterId, List<PlayerCardId>> Hand
        {
            private get { return _hand; }
            set
            {
                // Assigning null restores the session-based default. Unlike CharacterId, every
                // assignment rebuilds at once, even while the component is disabled.
                if(value == null) {
                    _hand = DefaultHandFunc;
                } else {
                    _hand = value;
                }
                Initialize();
            }
        }
        private Func<CharacterId, List<PlayerCardId>> _hand = DefaultHandFunc;

        private List<ActionCardView> _handCards = new List<ActionCardView>();

        private bool _ready;

        /// <summary>
        /// Provides a default function that uses the session game state to supply a character's hand.
        /// </summary>
        /// <param name="characterId">The character for whom to return the hand.</param>
        /// <returns>The ordered list of cards in the character's hand.</returns>
        private static List<PlayerCardId> DefaultHandFunc(CharacterId characterId)
        {
            return Session.Instance.GameState.GetHandForCharacterId(characterId);
        }

        private void OnEnable()
        {
            _ready = true;
            Initialize();
        }

        private void OnDisable()
        {
            _ready = false;
            Clear();
        }

        /// <summary>
        /// Initializes the hand display.
        /// </summary>
        private void Initialize()
        {
            // With no character, Initialize does nothing and any cards already shown stay as they
            // are.
            if (_characterId == CharacterId.Undefined) return;

            List<PlayerCardId> hand = Hand(_characterId);

            // Releases the previous views before rebuilding, so calling Initialize again does not
            // keep old cards. The selection is dropped because the views it refers to are gone.
            for (int i = 0; i < _handCards.Count; i++)
            {
                CardViewFactory.FreeDetailActionCard(_handCards[i]);
            }
            _handCards.Clear();
            _selectedCards.Clear();

            // An empty hand only shows the label and allocates no views.
            if (hand.Count == 0)
            {
                _noCardsLabel.gameObject.SetActive(true);
            }
            else
            {
                _noCardsLabel.gameObject.SetActive(false);
                _slots.Clear();

                for (int i = 0; i < hand.Count; i++)
                {
                    PlayerCardId id = hand[i];
                    ActionCardView cardView = CardViewFactory.AllocateDetailActionCard(id.DeckId, id.CardId);
                    // Slot indices follow hand order, so slot i shows hand[i].
                    _slots.AssignCard(cardView, i);
                    _handCards.Add(cardView);
                }

                _slots.CanZoom = true;
                _slots.RegisterAllCardEvents();
            }
        }

        /// <summary>
        /// Clears hand display.
        /// </summary>
        public void Clear()
        {
            // After Clear, selection is off and the listener is detached. EnableSelection must be
            // called again to re-enable it.
            for (int i = 0; i < _handCards.Count; i++)
            {
                CardViewFactory.FreeDetailActionCard(_handCards[i]);
            }
            _handCards.Clear();
            _selectedCards.Clear();
            _slots.HideSlots();
            _noCardsLabel.gameObject.SetActive(false);
            if (_enableSelection)
            {
                _slots.CardPickCallback.RemoveListener(OnCardToggle);
            }
            _enableSelection = false;
            _characterId = CharacterId.Undefined;
        }

        /// <summary>
        /// Called to enable card selection in the display.
        /// </summary>
        /// <param name="minSelections">The minimum number of selections allowed (controls OK/Done enabled).</param>
        /// <param name="maxSelections">The maximum number of selections allowed.</param>
        /// <param name="cardSelectedCallback">
        /// A callback handler that is called when a card is selected (true) or deselcted (false).
        /// The callback also takes a player card ID indicating the selected/deselected card's ID.
        /// </param>
        public void EnableSelection(int minSelections, int maxSelections, Action<PlayerCardId, bool> cardSelectedCallback)
        {
            // A second call while selection is on is ignored, even if the limits or the callback
            // differ.
            if (_enableSelection) return;

            // The callback is required because SelectCard and DeselectCard invoke it without a
            // null check.
            if (cardSelectedCallback == null)
            {
                throw new System.ArgumentNullException("cardSelectedCallback");
            }

            _maxSelections = maxSelections;
            _cardSelectedCallback = cardSelectedCallback;

            _enableSelection = true;
            _slots.CardPickCallback.AddListener(OnCardToggle);
        }

        /// <summary>
        /// Called to disable card selection.
        /// </summary>
        public void DisableSelection()
        {
            if (!_enableSelection) return;

            _slots.CardPickCallback.RemoveListener(OnCardToggle);
            _enableSelection = false;
        }

        private Action<PlayerCardId, bool> _cardSelectedCallback;
        private bool _enableSelection;

        // the number of options that the parent UI allows
        private int _maxSelections;
        private List<ActionCardView> _selectedCards = new List<ActionCardView>();
        private bool _suppressEvents;

        public void OnCardToggle(CardView selectedCardView)
        {
            if (!_enableSelection) return;
            if (_suppressEvents) return;
            // Blocks re-entry while highlight changes and callbacks run.
            _suppressEvents = true;

            // A view that is not an ActionCardView becomes null here.
            ActionCardView actionCardView = selectedCardView as ActionCardView;
            // Toggling follows four rules. A selected card is deselected. If there is room, the
            // card is selected. If full with a limit of 1, the old pick is replaced. If full with
            // a larger limit, nothing changes, e.g. with a limit of 2 and two picks, a third tap
            // is ignored.
            if (_selectedCards.Contains(actionCardView))
            {
                DeselectCard(actionCardView);
            }
            else if (_selectedCards.Count < _maxSelections)
            {
                SelectCard(actionCardView);
            } 
            else if(_maxSelections ==1) {
                // deselect previously selected
                while(_selectedCards.Count > 0)
                {
                    // Always takes index 0 because DeselectCard removes the card from the list.
                    DeselectCard(_selectedCards[0]);
                }
                SelectCard(actionCardView);
            } else {
            }
            _suppressEvents = false;
        }

        private void SelectCard(ActionCardView cardView)
        {
            PlayerCardId id = new PlayerCardId(cardView.Deck.Id, cardView.Id);
            List<PlayerCardId> hand = Hand(_characterId);
            cardView.HighlightColor = _selectedColor;
            cardView.HighlightEnabled = true;

            if(_maxSelections == 1 && _selectedCards.Count == 1)
            {
                // card groups are supposed to unhighlight old selection
                for (int i = 0; i < hand.Count; i++)
                {
                    if (_handCards[i] != cardView)
                    {
                        _handCards[i].HighlightColor = _normalColor;
                        _handCards[i].HighlightEnabled = true;
                    }
                }
            }
            // The card is added before the callback fires, so the callback sees the updated
            // selection.
            _selectedCards.Add(cardView);
            _cardSelectedCallback(id, true);
        }

        private void DeselectCard(ActionCardView cardView)
        {
            // Reverts the highlight, removes the card from the selection and reports false.
            cardView.HighlightColor = _normalColor;
            cardView.HighlightEnabled = false;
            _selectedCards.Remove(cardView);
            _cardSelectedCallback(new PlayerCardId(cardView.Deck.Id, cardView.Id), false);
        }
    }
}
