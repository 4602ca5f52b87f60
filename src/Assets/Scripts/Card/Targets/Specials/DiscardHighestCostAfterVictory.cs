/*
 * Outside a showdown, discards the active character's highest-FP hand card, optionally limited to
 * one action type. A single highest card is discarded directly. Ties stage a DiscardCardFromList
 * choice over the tied card ids. No matching card means no effect.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using System.Collections.Generic;
using UnityEngine;

namespace MIMELIO.Card
{
    public class DiscardHighestCostAfterVictory : TargetSpecial
    {
        private readonly ActionType _cardType;

        /// <summary>
        /// This constructor considers every action type.
        /// </summary>
        public DiscardHighestCostAfterVictory()
        {
            _cardType = ActionType.Any;
        }

        public DiscardHighestCostAfterVictory(ActionType cardType)
        {
            _cardType = cardType;
        }

        public override void OnRemove()
        {
            GameState gameState = Session.Instance.GameState;
            if (gameState.InShowdown) return;

            CharacterId activePlayer = gameState.ActiveCharacterId;
            Data.Character chr = gameState.GetCharacterForId(activePlayer);

            List<int> maxFPCardId = new List<int>();
            // Because the maximum starts at 0, cards costing 0 are collected until something
            // higher appears. Negative costs are never collected.
            int maxFPValue = 0;
            for (int i = 0; i < chr.Hand.Count; i++)
            {
                PlayerCardId handCard = chr.Hand[i];
                ActionCard card = StaticData.CharacterDecks[(int)handCard.DeckId].Cards[handCard.CardId];
                int cost = card.FPs;
                if (_cardType != ActionType.Any && _cardType != card.Type) continue;
                // Example: costs 2, 3, 3 give a maximum of 3. The list holding the 2 is cleared
                // when the first 3 arrives, so it ends with both 3s.
                if (cost > maxFPValue)
                {
                    maxFPValue = cost;
                    maxFPCardId.Clear();
                }

                if (cost == maxFPValue)
                {
                    maxFPCardId.Add(handCard.CardId);
                }
            }

            // if no cards with the appropriate FP cost found, move on
            if (maxFPCardId.Count == 0) return;
            if (maxFPCardId.Count == 1)
            {
                PlayerActionHelper.DiscardCard(activePlayer, maxFPCardId[0]);
                return;
            }

            PlaySequencer.Instance.StageState(new PlayState.DiscardCardFromList(activePlayer, maxFPCardId));
        }
    }
}
