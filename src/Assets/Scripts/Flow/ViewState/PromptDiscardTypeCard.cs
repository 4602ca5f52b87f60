/*
 * Asks the player to discard one card of a given action type, either straight from the hand view
 * or through a select-from-deck dialog. Without the dialog, the table's discard prompt is used and
 * SelectHandCard or SkipOptional messages finish it. With the dialog, the matching hand cards are
 * gathered and OnCardsSelected or OnCancelDiscard finish it. Every path broadcasts one
 * HandCardSelected and ends the node, using CharacterId.Undefined with card -1 when nothing was
 * chosen.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class PromptDiscardTypeCard : ViewStateNode
    {
        private readonly ActionType _actionType;
        private readonly CharacterId _characterId;
        private readonly bool _canCancel;
        private readonly bool _showDialog;

        public PromptDiscardTypeCard( ActionType actionType, CharacterId characterId, bool canCancel, bool showDialog )
        {
            _actionType = actionType;
            _characterId = characterId;
            _canCancel = canCancel;
            _showDialog = showDialog;
        }

        public override void Start()
        {
            this.RegisterHandlers( this );
            var session = Session.Instance;
            var gameState = session.GameState;

            if( !_showDialog )
            {
                var table = Table.Instance;
                table.HandView.CanZoom = true;
                table.HandView.CanPick = true;
                table.PromptDiscardOneCard( _actionType, _canCancel, null );
            }
            else
            {
                var character = gameState.GetCharacterForId( _characterId );
                // The prompt key is built from the action type's name, so each ActionType value is
                // looked up under its own Play-Discard-...-Card string.
                var prompt = LocalizationManager.GetString( StringDomain.UI, "Play-Discard-" + _actionType + "-Card" );
                List<PlayerCardId> cards;

                if( _actionType == ActionType.Any )
                {
                    // Any offers every hand card, so no filtering by type is done.
                    cards = character.Hand;
                }
                else
                {
                    cards = new List<PlayerCardId>();

                    for( var i = 0; i < character.Hand.Count; i++ )
                    {
                        var card = character.Hand[i];
                        // Each card's static info is found by casting its deck id to an index into
                        // CharacterDecks and using its card id as the index into that deck's
                        // cards. Only exact type matches are kept.
                        var info = StaticData.CharacterDecks[(int)card.DeckId].Cards[card.CardId];

                        if( info.Type == _actionType )
                        {
                            cards.Add( card );
                        }
                    }
                }

                // The 1 is the number of cards to pick. The cancel callback is passed whatever
                // _canCancel is.
                OverlayManager.Instance.ShowSelectFromDeckDialog( _characterId, prompt, cards, null, 1, OnCardsSelected, _canCancel, OnCancelDiscard );
            }
        }

        protected override void Cleanup()
        {
        }

        public void HandleMessage( SelectHandCard message )
        {
            var table = Table.Instance;
            table.HandView.CanZoom = false;
            table.HandView.CanPick = false;
            table.EndPromptDiscardOneCard();
            Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( message.DeckId, message.CardId ) );
            End();
        }
        
        public void OnCardsSelected( List<PlayerCardId> cards )
        {
            // An empty selection is reported the same way as a cancel, with an undefined deck and
            // card -1, so the receiver still gets exactly one HandCardSelected.
            if( cards.Count > 0 )
            {
                Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( cards[0].DeckId, cards[0].CardId ) );
            }
            else
            {
                Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( CharacterId.Undefined, -1 ) );
            }
            
            End();
        }
        
        public void OnCancelDiscard()
        {
            Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( CharacterId.Undefined, -1 ) );
            End();
        }
        
        public void HandleMessage( SkipOptional message )
        {
            // Resets the hand view and closes the prompt the same way SelectHandCard does, then
            // reports that no card was chosen.
            var table = Table.Instance;
            table.HandView.CanZoom = false;
            table.HandView.CanPick = false;
            table.EndPromptDiscardOneCard();
            Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( CharacterId.Undefined, -1 ) );
            End();
        }
    }
}
