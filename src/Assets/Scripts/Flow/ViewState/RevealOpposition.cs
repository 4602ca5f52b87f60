/*
 * Deals the opposition's target cards onto the upper and lower board rows. Start makes a card view
 * for each non-negative card id; negative ids mark empty slots. Each view either flies from its
 * row's start position to its slot or, when immediate, is parented straight to the slot. A
 * countdown in _totalCards decides when every flight has landed, after which card events are
 * registered and the state ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.TutorialScreen;
using MIMELIO.View;

namespace MIMELIO.Flow.ViewState {

    public class RevealOpposition : ViewStateNode {

        private const float TravelDuration = 1.0f;

        private readonly int[] _lowerRow;
        private readonly int[] _upperRow;
        private readonly int _totalFoes;
        /// <summary>
        /// Starts at 12; each empty slot and each landed card subtracts one, and the state ends at
        /// zero. Example: with 3 empty slots, nine arrivals are needed.
        /// </summary>
        private          int _totalCards;
        private          bool _immediate;

        public RevealOpposition(int[] upperRow, int[] lowerRow, int totalFoes, bool immediate = false) {
            _upperRow  = upperRow;
            _lowerRow  = lowerRow;
            _totalFoes = totalFoes;
            _immediate = immediate;
        }

        public override void Start() {
            var table       = Table.Instance;
            var targetBoard = table.TargetBoard;

            _totalCards = 12;
            for (int slot = 0; slot < GameState.MaxTargetSlots; slot++) {
                RevealCard(_upperRow[slot], table.UpperTargetStart, targetBoard.UpperCardSlots[slot], targetBoard.UpperCards);
                RevealCard(_lowerRow[slot], table.LowerTargetStart, targetBoard.LowerCardSlots[slot], targetBoard.LowerCards);
            }

            table.DefeatedFoeCounter.text = _totalFoes.ToString();

            // If we're reconnecting after the reveal, this is needed to kick off pick/hover
            // events and set focus and client states
            if (_immediate || _totalCards == 0) {
                Table.Instance.TargetBoard.RegisterAllCardEvents();
                End();
            }
        }

        private void RevealCard(int card, RectTransform startPosition, RectTransform slot, List<TargetCardView> cardList) {
            if (card < 0) {
                _totalCards--;
                return;
            }

            var cardView = CardViewFactory.AllocateTableTargetCard(card);
            cardView.transform.SetParent(_immediate ? slot : startPosition);
            cardView.FitToParent();
            cardView.Slot       = slot;
            cardView.FocusLayer = Table.Instance.FocusLayer;
            // The view joins the row's card list now, before its flight lands.
            cardList.Add(cardView);

            if (TutorialManager.Exists) {
                TutorialManager.Instance.RegisterTutorialElement($"{cardView.Deck.StringKey}-Card-{cardView.Index}",
                                                                 cardView.transform as RectTransform);
            }

            if (!_immediate)
                cardView.FlyHome(true, TravelDuration, LeanTweenType.easeOutCirc, true, CardArrived);
        }

        private void CardArrived(CardView card, RectTransform destination) {
            _totalCards--;
            if (_totalCards != 0)
                return;

            Table.Instance.TargetBoard.RegisterAllCardEvents();
            End();
        }

    }

}
