namespace MIMELIO.Card {
    public class Naagloshii : TargetSpecial {
        public Naagloshii() {
        }

        public override void OnAttack(int damage) {
            // Apply a discard to the current character since the attack will be assigned to the active character
            MIMELIO.Data.GameState gameState = Session.Instance.GameState;
            CharacterId characterId = gameState.ActiveCharacterId;
            Data.Character character = gameState.GetCharacterForId(characterId);
            int handSize = 0;
            // This default ID is only read when the hand holds exactly one card.
            Data.PlayerCardId playerCardId = new Data.PlayerCardId();
            handSize = character.Hand.Count;
            if (handSize == 1) {
                playerCardId = character.Hand[0];
            }
            if (handSize == 0) {
                // No cards in the hand, so there is nothing to discard
            }
            else if (handSize == 1) {
                // Just discard the only card in the hand
                Gameplay.PlayerActionHelper.DiscardCard(playerCardId.DeckId, playerCardId.CardId);
            }
            else if (handSize > 1) {
                // Send the event that you need to discard 1 card in the hand
                Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DiscardTypeCard(ActionType.Any));
            }
        }
    }
}
