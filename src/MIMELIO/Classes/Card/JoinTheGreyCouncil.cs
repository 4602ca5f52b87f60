/*
 * Removing this target stages a fate die roll through the shared die-roll removal. When the roll
 * finishes, it stages one card draw for the active character and a fate gain, in that order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIMELIO.Card {
    public class JoinTheGreyCouncil : TargetSpecialWithDieRoll {
        public JoinTheGreyCouncil() {
            BaseAmount = 4;
            Dice = 1;
            RollType = DiceRollType.Fate;
        }

        public override void OnRemove() {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal) {
            Session session = Session.Instance;
            Data.GameState gameState = session.GameState;

            // Draw 1 card, and add fate equal to 4 + roll
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
            // The literal 4 matches the BaseAmount set in the constructor; changing one does not
            // change the other.
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(4 + diceRollTotal, false));
        }
    }
}
