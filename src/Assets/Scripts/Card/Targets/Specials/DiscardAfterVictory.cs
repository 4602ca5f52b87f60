/*
 * Outside a showdown, makes the active character discard one hand card of the given action type
 * after this target is removed. Matching hand cards are counted. Exactly one match is discarded
 * directly, several matches stage a DiscardTypeCard prompt, and no match only logs.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using UnityEngine;

namespace MIMELIO.Card
{
    public class DiscardAfterVictory : TargetSpecial
    {
        private readonly ActionType _cardType;

        public DiscardAfterVictory(ActionType cardType)
        {
            _cardType = cardType;
        }

        public override void OnRemove()
        {
            GameState gameState = Session.Instance.GameState;
            if (gameState.InShowdown) return;

            CharacterId activePlayer = gameState.ActiveCharacterId;
            CharacterDeck[] characterDecks = StaticData.CharacterDecks;
            Data.Character chr = gameState.GetCharacterForId(activePlayer);

            // index counts the matches. card keeps the last match, which is the card discarded
            // when the count is 1.
            int index = 0;
            PlayerCardId card = new PlayerCardId();
            // For Any, every hand card matches, so the count is the hand size. card is set only
            // when the hand holds exactly one card.
            if (_cardType == ActionType.Any)
            {
                index = chr.Hand.Count;
                if (index == 1)
                {
                    card = chr.Hand[0];
                }
            }
            else
            {
                for (int j = 0; j < chr.Hand.Count; j++)
                {
                    PlayerCardId handCard = chr.Hand[j];
                    // Each hand entry names a deck and a card id, which are resolved through the
                    // static character decks to read the card's type.
                    ActionCard c = characterDecks[(int)handCard.DeckId].Cards[handCard.CardId];
                    if (c.Type == _cardType)
                    {
                        card = handCard;
                        index++;
                    }
                }
            }

            if (index == 0)
            {
                Debug.LogFormat("{0} has no cards of type {1}", activePlayer, _cardType);
                return;
            }
            else if (index == 1)
            {
                Debug.LogFormat("{0} has only one card of type {1}: {2}", activePlayer, _cardType, card.CardId);
                PlayerActionHelper.DiscardCard(card.DeckId, card.CardId);
            }
            else
            {
                Debug.LogFormat("Prompting {0} to discard a card of type {1}", activePlayer, _cardType);
                PlaySequencer.Instance.StageState(new PlayState.DiscardTypeCard(_cardType));
            }
        }
    }
}
