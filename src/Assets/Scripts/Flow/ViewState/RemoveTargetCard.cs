/*
 * Moves a defeated, solved or overcome target card off the board. Start plays a sound chosen by
 * card type, flies the card view over half a second to the foe counter, the case counter or the
 * misc discard slot, and closes its slot straight away. FinishMove then writes _newCount into the
 * matching counter, unregisters the card's tutorial element, returns the view to CardViewFactory
 * and ends the state.
 */
using System;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.Local;
using MIMELIO.Sound;
using MIMELIO.TutorialScreen;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.Flow.ViewState {
    class RemoveTargetCard : ViewStateNode {

        private TargetCard _card;
        /// <summary>
        /// Value written to the defeated-foe or solved-case counter when the flight ends; it is
        /// ignored for other target types.
        /// </summary>
        private int        _newCount;

        public RemoveTargetCard(TargetCard card, int newCount) {
            _card     = card;
            _newCount = newCount;
        }

        public override void Start() {
            var targetBoard = Table.Instance.TargetBoard;
            TargetRow row;
            int       slot;
            targetBoard.FindCardSlot(_card.Id, out row, out slot);

            var cardView = targetBoard.GetCardsForRow(row)[slot];

            var target = _card.Type == TargetType.Foe ? Table.Instance.DefeatedFoeCounter.rectTransform :
                         _card.Type == TargetType.Case ? Table.Instance.SolvedCaseCounter.rectTransform :
                         (_card.Type == TargetType.Advantage ? Table.Instance.MiscDiscardSlot : Table.Instance.MiscDiscardSlot);

            if ( _card.Type == TargetType.Foe ) {
                SoundLibrary.Instance.PlayFxSound(FxSound.DefeatFoe);
            }
            else if ( _card.Type == TargetType.Case ) {
                SoundLibrary.Instance.PlayFxSound(FxSound.SolveCase);
            }
            else {
                if ( _card.Type == TargetType.Advantage ) {
                    SoundLibrary.Instance.PlayFxSound(FxSound.TakeAdvantage);
                }
                else {
                    SoundLibrary.Instance.PlayFxSound(FxSound.OvercomeObstacle);
                }
            }
            
            cardView.FlyTo(target,
                true, 
                0.5f, 
                LeanTweenType.linear, 
                true,
                FinishMove);
            // Runs while the card is still flying, so the board slot is freed before FinishMove.
            targetBoard.CloseSlot(row, slot);
        }

        private void FinishMove(CardView cardView, RectTransform target) {
            switch (_card.Type) {
                case TargetType.Foe:
                    Table.Instance.DefeatedFoeCounter.text = _newCount.ToString();
                    break;
                case TargetType.Case:
                    Table.Instance.SolvedCaseCounter.text = _newCount.ToString();
                    break;
            }

            var targetCard = cardView as TargetCardView;
            // The key matches the one RevealOpposition registers: deck string key plus "-Card-"
            // plus index.
            if (TutorialManager.Exists) {
                TutorialManager.Instance.UnregisterTutorialElement($"{targetCard.Deck.StringKey}-Card-{targetCard.Index}",
                                                                   targetCard.transform as RectTransform);
            }
            // Freed only after the flight, since the view is needed until FinishMove runs.
            CardViewFactory.FreeTableTargetCard(targetCard);
            End();
        }

    }

}
