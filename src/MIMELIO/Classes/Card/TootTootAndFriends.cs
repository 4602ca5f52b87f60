/*
 * When removed, offers the active character, and then the next character in turn order, a choice
 * to draw from deck or discard. Each is offered the choice only if the check reports it has cards
 * to choose from. The hasDiscard and hasDraw results are not used here; only the returned bool
 * decides.
 */
using System;

using UnityEngine;

namespace MIMELIO.Card {
    public class TootTootAndFriends : TargetSpecial {
        public TootTootAndFriends() {
        }

        public override void OnRemove() {
            Session session = Session.Instance;
            Data.GameState gameState = session.GameState;

            bool hasDiscard, hasDraw;
            if (MIMELIO.Flow.PlayState.ChooseDrawFromDeckOrDiscard.CheckCharactersHasDiscardOrDeckCards(gameState.ActiveCharacterId, out hasDiscard, out hasDraw)) {
                MIMELIO.Flow.PlaySequencer.Instance.StageState(new MIMELIO.Flow.PlayState.ChooseDrawFromDeckOrDiscard(gameState.ActiveCharacterId));
            }

            // Repeat check for next character in turn order
            int nextTurnIdx = gameState.TurnIdx + 1;
            // Wraps past the end of the turn order: with 4 entries and TurnIdx 3, the next index
            // is 0.
            if (nextTurnIdx >= gameState.TurnOrder.Count) {
                nextTurnIdx = 0;
            }
            CharacterId nextCharacterId = gameState.GetCharacterIdForTurnIdx(nextTurnIdx);
            if (MIMELIO.Flow.PlayState.ChooseDrawFromDeckOrDiscard.CheckCharactersHasDiscardOrDeckCards(nextCharacterId, out hasDiscard, out hasDraw)) {
                MIMELIO.Flow.PlaySequencer.Instance.StageState(new MIMELIO.Flow.PlayState.ChooseDrawFromDeckOrDiscard(nextCharacterId));
            }
        }
    }
}
