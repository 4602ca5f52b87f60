/*
 * Deals the opening target rows. It shuffles indexes into the book deck and places the shuffled
 * cards into the upper and lower rows. It then counts foes, registers obstacles, and queues the
 * reveal view with both rows' card ids.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class InitializeOpposition : PlayStateNode {
        public InitializeOpposition() { }
        
        public override void Start() {
            var session = Session.Instance;
            var gameState = session.GameState;
            var cardIndexes = new List<int>();
            var deck = gameState.BookDeck;
            for (int i = 0; i < deck.Cards.Length; i++) {
                cardIndexes.Add(i);
            }

            var randomIndexes = new List<int>(cardIndexes.Count);
            // cardIndexes holds 0 to Count-1 in order, so looking up a permuted position gives
            // that same index.
            session.GetRandomPermutation(cardIndexes.Count, ref randomIndexes);
            
            for (int i = 0; i < GameState.MaxTargetSlots; i++) {
                var randomIdx = randomIndexes[i];
                gameState.AddTargetState(TargetRow.Upper, cardIndexes[randomIdx]);
                // Example: slot 0 takes shuffled entry 0 for the upper row and entry 6 for the
                // lower row.
                randomIdx = randomIndexes[i + 6];
                gameState.AddTargetState(TargetRow.Lower, cardIndexes[randomIdx]);
            }

            // Foe counting and obstacle registration run after both rows are filled, so they see
            // every dealt target.
            gameState.CountFoes();
            gameState.RegisterObstacles();
            var upperRow = new int[GameState.MaxTargetSlots];
            var lowerRow = new int[GameState.MaxTargetSlots];
            for (int i = 0; i < GameState.MaxTargetSlots; i++) {
                upperRow[i] = gameState.GetTargetState(TargetRow.Upper, i).CardId;
                lowerRow[i] = gameState.GetTargetState(TargetRow.Lower, i).CardId;
            }
            
            ViewSequencer.Instance.EnqueueState(new RevealOpposition(upperRow, lowerRow, gameState.FoesRemaining, false));
            End();
        }
    }
}
