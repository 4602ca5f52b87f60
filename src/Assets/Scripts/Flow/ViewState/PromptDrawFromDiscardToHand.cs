/*
 * Opens a dialog listing one character's discard pile so the player can pick cards to take back.
 * The character is found by player index and character index in the game state. A caller-supplied
 * filter decides which discards can be picked; when none is given, FilterActiveActionFromDiscards
 * hides the locked action card. Selecting broadcasts CardsSelected with the picks, and cancelling
 * broadcasts it with an empty list.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptDrawFromDiscardToHand : ViewStateNode
    {
        private readonly int _numCards;
        private readonly int _playerIdx;
        private readonly int _characterIdx;
        private readonly bool _canCancel;
        private readonly Func<PlayerCardId, bool> _customFilter;

        /// <summary>
        /// This three-argument form does not allow cancelling and uses the default filter.
        /// </summary>
        public PromptDrawFromDiscardToHand( int playerIdx, int characterIdx, int maxCardsToPick )
        {
            _playerIdx = playerIdx;
            _characterIdx = characterIdx;
            _numCards = maxCardsToPick;
            _customFilter = null;
            _canCancel = false;
        }

        public PromptDrawFromDiscardToHand( int playerIdx, int characterIdx, int numCards, Func<PlayerCardId, bool> customFilter, bool canCancel )
        {
            _playerIdx = playerIdx;
            _characterIdx = characterIdx;
            _numCards = numCards;
            _customFilter = customFilter;
            _canCancel = canCancel;
        }

        private bool FilterActiveActionFromDiscards( PlayerCardId playerCard )
        {
            // A card is excluded only when both its deck id and its card id match the locked
            // action card. A card that matches only one of them stays selectable.
            return Session.Instance.GameState.LockedActionCardDeckId != playerCard.DeckId ||
                   Session.Instance.GameState.LockedActionCardId != playerCard.CardId;
        }

        public override void Start()
        {
            Debug.LogFormat( "PromptDrawFromDiscard" );

            var character = Session.Instance.GameState.Players[_playerIdx].Characters[_characterIdx];

            var promptKey = "Play-Pick-Draw-From-Discard";
            var prompt = LocalizationManager.GetString( StringDomain.UI, promptKey );
            // The discard list is handed to the dialog directly, with _numCards as the pick count.
            OverlayManager.Instance.ShowSelectFromDeckDialog( character.Id, prompt, character.Discards,
                                                              _customFilter != null ? _customFilter : FilterActiveActionFromDiscards,
                                                              _numCards,
                                                              OnCardsSelected, _canCancel, OnCancelSelect );
        }

        protected override void Cleanup()
        {
        }

        public void OnCardsSelected( List<PlayerCardId> cards )
        {
            Debug.LogFormat( "OnCardsSelected" );
            Session.Instance.Bridge.BroadcastMessage( new CardsSelected( cards ) );
        }

        public void OnCancelSelect()
        {
            Debug.LogFormat( "CancelSelect" );
            Session.Instance.Bridge.BroadcastMessage( new CardsSelected( new List<PlayerCardId>() ) );
        }
    }
}
