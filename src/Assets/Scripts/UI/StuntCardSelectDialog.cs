/*
 * A modal overlay lets the player pick one character's stunt card from the current turn order and
 * reports the chosen player and character through a callback. Initialize stores the callbacks and
 * builds card views from the session's game state. It drops active characters, characters whose
 * StuntUsed flag differs from the requested mode, and, when listing unused stunts, stunts the
 * active character cannot play. Clicking a card toggles a single highlighted selection that
 * enables OK. OK builds a Turn from two dictionaries keyed by card view, while Cancel or disabling
 * the object returns the pooled views and detaches the pick listener.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.View;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.UI {
    public class StuntCardSelectDialog : Overlay {
        [SerializeField]
        private TMPro.TextMeshProUGUI _title;
        [SerializeField]
        private TMPro.TextMeshProUGUI _body;
        [SerializeField]
        private Image[] _characterPortraits;
        [SerializeField]
        private OverlayCardSlots _slots;
        [SerializeField]
        private Color _normalColor;
        [SerializeField]
        private Color _selectedColor;
        [SerializeField]
        private Button _okButton;
        [SerializeField]
        private Button _cancelButton;
        /// <summary>
        /// Raised while Initialize builds views and while OnCardToggle runs, so picks fired in
        /// those windows are ignored and a toggle cannot re-enter itself.
        /// </summary>
        bool _suppressEvents;
        /// <summary>
        /// True lists characters whose stunt is already used; false lists unused stunts that the
        /// active character is allowed to play.
        /// </summary>
        bool _used;
        /// <summary>
        /// Both maps are filled together for every created view and cleared together, so OnOK can
        /// always look up both indices for the selected card.
        /// </summary>
        Dictionary<StuntCardView, int> _togglePlayerIdx = new Dictionary<StuntCardView, int>();
        Dictionary<StuntCardView, int> _toggleCharacterIdx = new Dictionary<StuntCardView, int>();
        List<StuntCardView> _stuntCards = new List<StuntCardView>();
        private Action<Turn> _okCallback;
        private Action _cancelCallback;

        StuntCardView _selectedCard;

        public void Initialize(string title, string body, bool used, Action<Turn> okCallback, bool canCancel, Action cancelCallback)
        {
            // Stops picks raised while cards are being assigned to slots from changing the
            // selection.
            _suppressEvents = true;
            _used = used;
            _okCallback = okCallback;
            _cancelCallback = cancelCallback;

            _title.text = title;
            _body.text = body;
            // OK stays disabled until OnCardToggle leaves a card selected.
            _okButton.interactable = false;

            // Create card views for this setup content
            InitializeCardViews();

            _suppressEvents = false;

            // Show/hide the cancel button
            _cancelButton.gameObject.SetActive(canCancel);
        }

        void InitializeCardViews()
        {
            Session session = Session.Instance;
            GameState gameState = session.GameState;
            List<Turn> turns = gameState.TurnOrder;

            // Counts only cards actually created, so slots and portraits stay packed; if the
            // second of three turns is skipped, the third card lands in slot 1.
            int characterNum = 0;

            _slots.Clear();

            // Force a rebuild of the layout before hiding the dummy slots
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);

            for (int t = 0; t < turns.Count; ++t) {
                Turn turn = turns[t];
                // With a player count other than two, each turn entry yields at most one card.
                // With two players, each entry yields cards for all of that player's characters,
                // and the character index comes from the inner loop rather than from the turn.
                if (gameState.NumberOfPlayers != 2) {
                    Character character = gameState.Players[turn.PlayerIdx].Characters[turn.CharacterIdx];
                    CharacterId characterId = character.Id;

                    // Skip this character if they are active
                    if (gameState.IsCharacterActive(characterId))
                        continue;

                    // Skip if this character is the wrong type (i.e. Stunts vs. Responses
                    if (character.StuntUsed != _used)
                        continue;

                    // The playability check applies only when unused stunts are being offered.
                    if (!_used && !StaticData.CharacterDecks[(int)characterId].Stunt.CanBePlayedBy(gameState.ActiveCharacterId))
                        continue;

                    // Create and initialize the card view
                    StuntCardView stuntCardView = CardViewFactory.AllocateDetailStuntCard(characterId);
                    stuntCardView.transform.localScale = Vector3.one;
                    _slots.AssignCard(stuntCardView, characterNum);
                    _stuntCards.Add(stuntCardView);

                    // Portrait image
                    _characterPortraits[characterNum].sprite = AppManager.Instance.GetSquarePortrait(characterId, character.SelectedVariants);

                    // These indices are what OnOK hands back, so they must match the slot this
                    // view occupies.
                    _togglePlayerIdx.Add(stuntCardView, turn.PlayerIdx);
                    _toggleCharacterIdx.Add(stuntCardView, turn.CharacterIdx);

                    ++characterNum;
                } else {
                    Player player = gameState.Players[turn.PlayerIdx];

                    for (int c = 0; c < player.Characters.Length; ++c) {
                        Character character = gameState.Players[turn.PlayerIdx].Characters[c];
                        CharacterId characterId = character.Id;

                        // Skip this character if they are active
                        if (gameState.IsCharacterActive(characterId))
                            continue;

                        // Skip if this character is the wrong type (i.e. Stunts vs. Responses
                        if (character.StuntUsed != _used)
                            continue;

                        if (!_used && !StaticData.CharacterDecks[(int)characterId].Stunt.CanBePlayedBy(gameState.ActiveCharacterId))
                            continue;

                        // Create and initialize the card view
                        StuntCardView stuntCardView = CardViewFactory.AllocateDetailStuntCard(characterId);
                        stuntCardView.transform.localScale = Vector3.one;
                        _slots.AssignCard(stuntCardView, characterNum);
                        _stuntCards.Add(stuntCardView);

                        // Portrait image
                        _characterPortraits[characterNum].sprite = AppManager.Instance.GetSquarePortrait(characterId, character.SelectedVariants);

                        _togglePlayerIdx.Add(stuntCardView, turn.PlayerIdx);
                        _toggleCharacterIdx.Add(stuntCardView, c);

                        ++characterNum;
                    }
                }
            }

            // Zoom, card events and the pick listener are set up only after every card is
            // assigned. The listener added here is removed in ClearCardViews, which keeps each
            // open and close balanced.
            _slots.CanZoom = true;
            _slots.RegisterAllCardEvents();

            _slots.CardPickCallback.AddListener(OnCardToggle);
        }

        /// <summary>
        /// Frees card views even when the dialog is closed without OK or Cancel. A call after
        /// Cleanup finds the lists already empty.
        /// </summary>
        void OnDisable()
        {
            ClearCardViews();
        }

        public void OnOK()
        {
            // With nothing selected, OK does nothing.
            if (_selectedCard != null)
            {
                Turn turn = new Turn
                {
                    PlayerIdx = _togglePlayerIdx[_selectedCard],
                    CharacterIdx = _toggleCharacterIdx[_selectedCard]
                };

                // The callback runs before Cleanup, while the card views are still in place.
                _okCallback?.Invoke(turn);
                Cleanup();
            }
        }

        public void OnCancel()
        {
            _cancelCallback?.Invoke();
            Cleanup();
        }

        /// <summary>
        /// Every view created in InitializeCardViews goes back to the pool and both index maps are
        /// emptied, so the next Initialize starts from nothing.
        /// </summary>
        void ClearCardViews()
        {
            // Free up our cards (which return them to the pool)
            for (int s = 0; s < _stuntCards.Count; ++s) {
                CardViewFactory.FreeDetailStuntCard(_stuntCards[s]);
            }

            _stuntCards.Clear();
            _togglePlayerIdx.Clear();
            _toggleCharacterIdx.Clear();

            _slots.HideSlots();

            // Cleanup
            _slots.CardPickCallback.RemoveListener(OnCardToggle);
        }

        public override void Cleanup()
        {
            ClearCardViews();
            base.Cleanup();
        }

        /// <summary>
        /// Picking the selected card again deselects it. Picking another card moves the highlight
        /// to it.
        /// </summary>
        public void OnCardToggle(CardView selectedCardView)
        {
            Debug.Log($"OnCardToggle");

            if (_suppressEvents)
                return;

            _suppressEvents = true;

            StuntCardView selectedStuntCardView = selectedCardView as StuntCardView;
            if (_selectedCard == selectedStuntCardView)                 // Deselecting this card
            {
                DeselectCard(selectedStuntCardView);
            } else {                                                      // Selecting a new card
                SelectCard(selectedStuntCardView);
            }

            // The OK state follows whether a selection remains after the toggle.
            _okButton.interactable = (_selectedCard != null);

            _suppressEvents = false;
        }

        /// <summary>
        /// Keeps the selection single by clearing the previous card's highlight before applying the
        /// selected colour to the new one.
        /// </summary>
        void SelectCard(StuntCardView cardView)
        {
            if (_selectedCard == cardView)
                return;

            if (_selectedCard != null)
                DeselectCard(_selectedCard);

            cardView.HighlightColor = _selectedColor;
            cardView.HighlightEnabled = true;

            _selectedCard = cardView;
        }

        /// <summary>
        /// Resets the highlight on the given card, but clears _selectedCard only if that card was
        /// the selected one.
        /// </summary>
        void DeselectCard(StuntCardView cardView)
        {
            cardView.HighlightColor = _normalColor;
            cardView.HighlightEnabled = false;

            if (_selectedCard == cardView)
                _selectedCard = null;
        }
    }
}
