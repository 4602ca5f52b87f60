/*
 * Outside a showdown, makes the player who owns HarryDresden's deck discard up to NumberOfCards
 * hand cards of a chosen action type. Matching cards are collected from that owner's hand. If
 * there are no more than NumberOfCards, all of them are discarded at once. Otherwise a
 * PlayerDiscardTypeCard prompt is staged so the player can choose.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using MIMELIO.Gameplay;

namespace MIMELIO.Card
{
    public class HarryDiscardAfterVictory : TargetSpecial
    {
        public HarryDiscardAfterVictory(ActionType cardType, int numberOfCards)
        {
            CardType = cardType;
            NumberOfCards = numberOfCards;
        }

        public ActionType CardType
        {
            get;
            private set;
        }

        public int NumberOfCards
        {
            get;
            private set;
        }

        public override void OnRemove()
        {
            GameState gameState = Session.Instance.GameState;
            if (gameState.InShowdown) return;

            int ownerPlayerIdx, ownerCharacterIdx;
            // The deck owner is resolved first, and its character id selects the hand that is
            // searched.
            gameState.FindOwnerOfDeck(CharacterId.HarryDresden, out ownerPlayerIdx, out ownerCharacterIdx);
            CharacterId ownerCharacterId = gameState.GetCharacterId(ownerPlayerIdx, ownerCharacterIdx);

            var hand = gameState.GetHandForCharacterId(ownerCharacterId);

            int matchingCards = 0;
            var matchingCardIndexes = new System.Collections.Generic.List<PlayerCardId>();

            CharacterDeck[] decks = StaticData.CharacterDecks;
            for (int i = 0; i < hand.Count; i++)
            {
                PlayerCardId cardId = hand[i];
                ActionCard card = decks[(int)cardId.DeckId].Cards[cardId.CardId];
                // ActionType.Any matches every card.
                if (card.Type == CardType || CardType == ActionType.Any)
                {
                    matchingCardIndexes.Add(cardId);
                    matchingCards++;
                }
            }

            // With no matching card, the effect ends without a prompt.
            if (matchingCards == 0) return;

            // Example: with NumberOfCards 2, one or two matches are discarded directly, while
            // three matches stage the prompt.
            if (matchingCards <= NumberOfCards)
            {
                for (int i = 0; i < matchingCards; i++)
                {
                    PlayerCardId cardId = matchingCardIndexes[i];
                    PlayerActionHelper.DiscardPlayerCard(CharacterId.HarryDresden, cardId.DeckId, cardId.CardId);
                }
                return;
            }

            PlaySequencer.Instance.StageState(new PlayState.PlayerDiscardTypeCard(CardType, CharacterId.HarryDresden));
        }
    }
}
