/*
 * Lets a character take one card back from another character's discard pile. A local player first
 * picks one character whose discards hold an attack card with range above zero, then picks one
 * such card from that pile. CharactersSelected stores the chosen turn, and CardsSelected uses it
 * to move the card into _characterId's hand and advance the turn. An empty character choice
 * cancels the stunt; an empty card choice reopens the character prompt and keeps the node running.
 * Remote copies open no prompts and only apply the incoming messages.
 */
using System;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayStuntImbuedFire : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;

        /// <summary>
        /// Written by HandleMessage(CharactersSelected) and read by HandleMessage(CardsSelected),
        /// so the two messages must arrive in that order; it is not serialized.
        /// </summary>
        Turn _selectedDiscardTurn;
        /// <summary>
        /// Only set on a local turn; on a remote turn it stays null, so nothing is ended there.
        /// </summary>
        ViewStateNode _promptOrWaitState;

        public PlayStuntImbuedFire(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var session = Session.Instance;
            var game = Session.Instance.GameState;

            if (session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(
                    StringDomain.CharDeck,
                    "RA-Stunt-Title",
                    "Play-Pick-Character-Draw-From-Discard",
                    1, false, true, true, FilterCharactersWithDiscards));
            }
        }

        public override void EndGame()
        {
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                End();
            }
        }

        /// <summary>
        /// With more than one player, characters owned by the same player as _characterId are
        /// rejected; a one-player game skips that check. The character passes if any card in its
        /// discards passes the attack filter, so an empty pile returns false.
        /// </summary>
        public bool FilterCharactersWithDiscards(CharacterId characterId)
        {
            var game = Session.Instance.GameState;

            if (game.NumberOfPlayers != 1)
            {
                int playerIdx;
                int characterIdx;
                game.FindOwnerOfDeck(_characterId, out playerIdx, out characterIdx);

                int characterPlayerIdx;
                int characterIdx2;
                game.FindOwnerOfDeck(characterId, out characterPlayerIdx, out characterIdx2);
                if (characterPlayerIdx == playerIdx)
                {
                    return false;
                }
            }

            var character = game.GetCharacterForId(characterId);

            for (var discardIdx = 0; discardIdx < character.Discards.Count; ++discardIdx)
            {
                var playerCardId = character.Discards[discardIdx];

                if (FilterAttackCardsWithNonInfiniteRange(playerCardId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Static so it can also filter the card prompt. True only for an AttackCard with Range
        /// above zero; a Range of 0 or any non-attack card is rejected.
        /// </summary>
        public static bool FilterAttackCardsWithNonInfiniteRange(PlayerCardId playerCard)
        {
            var actionCard = StaticData.CharacterDecks[(int)playerCard.DeckId].Cards[playerCard.CardId];

            bool result = actionCard is AttackCard && actionCard.Range > 0;

            return result;
        }

        public void HandleMessage(CharactersSelected message)
        {
            var session = Session.Instance;
            var game = Session.Instance.GameState;

            Debug.LogFormat("Characters selected: {0}", message.Characters.Count);

            if (message.Characters.Count > 0)
            {
                // Only the first selected character is used.
                var turn = message.Characters[0];
                _selectedDiscardTurn = turn;

                if (session.ActivePlayerIsLocal)
                {
                    _promptOrWaitState = new PromptDrawFromDiscardToHand(
                        turn.PlayerIdx,
                        turn.CharacterIdx,
                        1,
                        FilterAttackCardsWithNonInfiniteRange,
                        true
                    );

                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                }
                else
                {
                    _promptOrWaitState = null;
                }
            }
            else
            {
                PlayerActionHelper.CancelStuntUse();
                End();
            }
        }

        public void HandleMessage(CardsSelected message)
        {
            var session = Session.Instance;
            var game = Session.Instance.GameState;

            Debug.LogFormat("Cards selected: {0}", message.Cards.Count);

            if (message.Cards.Count > 0)
            {
                // The stunt is marked used only once a card is actually chosen, and only when Ra
                // is the one playing.
                if (_characterId == CharacterId.Ra)
                {
                    var stuntCharacter = game.GetCharacterForId(_characterId);
                    stuntCharacter.StuntUsed = true;
                    ViewSequencer.Instance.EnqueueState(new FlipStuntCard(_characterId, true));
                }

                var hostCharacterId = game.GetCharacterId(_selectedDiscardTurn.PlayerIdx, _selectedDiscardTurn.CharacterIdx);

                PlayerActionHelper.DrawFromDiscardsToHand(
                    hostCharacterId,
                    _characterId,
                    message.Cards);

                PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
            }
            else
            {
                // An empty card choice reopens the character prompt for the local player, ends the
                // card prompt, and returns without End so the node waits for a new character
                // selection.
                if (session.ActivePlayerIsLocal)
                {
                    Debug.LogFormat("Active player is local - re-enqueue select characters");
                    ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(
                    StringDomain.CharDeck,
                    "RA-Stunt-Title",
                    "Play-Pick-Character-Draw-From-Discard",
                    1, false, true, true, FilterCharactersWithDiscards));
                }

                if (_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                }

                return;
            }

            //! Kill the waiting or prompt state if it's still around
            if (_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
            }
            End();
        }


    }
}
