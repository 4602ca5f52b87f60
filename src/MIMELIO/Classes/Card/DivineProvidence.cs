/*
 * Removing this target stages a fate die roll. When the roll finishes, it adds fate equal to the
 * base amount plus the roll. It then finds the characters with the fewest cards in hand and stages
 * draws for them. A single lowest character draws up to five cards, and tied characters each draw
 * one.
 */
using System.Collections.Generic;

namespace MIMELIO.Card {
    public class DivineProvidence : TargetSpecialWithDieRoll {
        public DivineProvidence() {
            // Base fate of 4, plus one die rolled as a fate roll, gives the total passed to
            // Finish.
            BaseAmount = 4;
            Dice = 1;
            RollType = DiceRollType.Fate;
        }

        public override void OnRemove() {
            // CardId was stored by TargetSpecialWithDieRoll.BeforeRemove, so BeforeRemove must run
            // before this call.
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal) {
            Data.GameState gameState = Session.Instance.GameState;

            // Example: a roll total of 3 stages a fate gain of 4 + 3 = 7.
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(BaseAmount + diceRollTotal, false));

            List<CharacterId> noHandCards = new List<CharacterId>(6);
            // Sentinel larger than any real hand, so the first character examined always sets the
            // minimum.
            int leastAmountOfHandCards = 999;
            for (int pIdx = 0; pIdx < gameState.NumberOfPlayers; ++pIdx) {
                MIMELIO.Data.Player player = gameState.Players[pIdx];
                // In two-player games only each player's first character is compared; otherwise
                // every character of every player is.
                int characterCount = (gameState.NumberOfPlayers == 2) ? 1 : player.Characters.Length;
                for (int cIdx = 0; cIdx < characterCount; ++cIdx) {
                    Data.Character character = player.Characters[cIdx];
                    int handCount = character.Hand.Count;
                    // A strictly smaller hand restarts the list, and an equal hand joins it, so
                    // the list ends up holding every character tied at the minimum.
                    if (handCount < leastAmountOfHandCards) {
                        leastAmountOfHandCards = handCount;
                        noHandCards.Clear();
                        noHandCards.Add(character.Id);
                    }
                    else if (handCount == leastAmountOfHandCards) {
                        noHandCards.Add(character.Id);
                    }
                }
            }

            if (noHandCards.Count == 1) {
                // Tops the hand up to five: a hand of 2 draws 3, and a hand of 5 or more draws
                // nothing.
                int cardsToDraw = 5 - leastAmountOfHandCards;
                if (cardsToDraw > 0) {
                    int playerIdx, characterIdx;
                    gameState.FindOwnerOfDeck(noHandCards[0], out playerIdx, out characterIdx);
                    MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(playerIdx, characterIdx, cardsToDraw));
                }
            }
            else {
                // Draw one card per character
                for (int idx = 0; idx < noHandCards.Count; ++idx) {
                    int playerIdx, characterIdx;
                    gameState.FindOwnerOfDeck(noHandCards[idx], out playerIdx, out characterIdx);
                    MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(playerIdx, characterIdx, 1));
                }
            }
        }
    }
}
