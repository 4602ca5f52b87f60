/*
 * On removal, stages one card draw for each of four consecutive turn slots, starting at the active
 * character's slot and wrapping around the turn order. Each draw goes to whoever owns that turn
 * character's deck.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class GainSummersAid : TargetSpecial
    {
        public GainSummersAid()
        {
        }

        public override void OnRemove()
        {
            GameState gameState = Session.Instance.GameState;
            int playerIdx = gameState.ActivePlayerIdx;
            int characterIdx = gameState.ActiveCharacterIdx;
            CharacterId characterId = gameState.GetCharacterId(playerIdx, characterIdx);
            int turn = gameState.GetTurnIdxForCharacterId(characterId);
            for (int i = 0; i < 4; i++)
            {
                int nextTurn = turn + i;
                // This loop wraps the index back into range. With three turns and a start at 2,
                // the draws go to turns 2, 0, 1 and 2, so one turn draws twice.
                while (nextTurn >= gameState.TurnOrder.Count)
                {
                    nextTurn -= gameState.TurnOrder.Count;
                }
                characterId = gameState.GetCharacterIdForTurnIdx(nextTurn);
                gameState.FindOwnerOfDeck(characterId, out playerIdx, out characterIdx);
                PlaySequencer.Instance.StageState(new PlayState.DrawCards(playerIdx, characterIdx, 1));
            }
        }
    }
}
