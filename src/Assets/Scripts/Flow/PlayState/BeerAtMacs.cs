/*
 * Hands out draws so that the active character takes one card and the chosen characters take the
 * rest. In a two-player game the opponent's first character in turn order is picked automatically.
 * Otherwise the local active player chooses through PromptBeerAtMacs, and the choice returns as
 * CharactersSelected.
 */
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class BeerAtMacs : PlayStateNode
    {
        public BeerAtMacs()
        {
        }

        public override void Start()
        {
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = session.GameState;

            // With two players there is only one opponent, so no prompt is needed.
            if(Session.Instance.GameState.NumberOfPlayers == 2)
            {
                var characters = new List<Turn>();
                int opponentIdx = gameState.ActivePlayerIdx == 0 ? 1 : 0;
                for(int i = 0; i < gameState.TurnOrder.Count; i++)
                {
                    if(gameState.TurnOrder[i].PlayerIdx == opponentIdx)
                    {
                        characters.Add(gameState.TurnOrder[i]);
                        break;
                    }
                }

                DistributeCards(characters);
            }
            else if(Session.Instance.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptBeerAtMacs());
            }
        }

        public override void EndGame()
        {
            if(!Session.Instance.ActivePlayerIsLocal)
            {
                End();
            }
        }

        public void HandleMessage(CharactersSelected message)
        {
            DistributeCards(message.Characters);
        }

        private void DistributeCards(List<Turn> characters)
        {
            GameState gameState = Session.Instance.GameState;
            PlaySequencer.Instance.StageState(new DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
            // A lone selected character draws two cards, and when several are selected each draws
            // one. For example, two picks stage 1 + 1 + 1 draws, counting the active character's
            // own card. An empty list leaves only the active character's single draw.
            int opponentCards = characters.Count == 1 ? 2 : 1;
            for(int i = 0; i < characters.Count; ++i)
            {
                Turn character = characters[i];
                PlaySequencer.Instance.StageState(new DrawCards(character.PlayerIdx, character.CharacterIdx, opponentCards));
            }

            End();
        }
    }
}
