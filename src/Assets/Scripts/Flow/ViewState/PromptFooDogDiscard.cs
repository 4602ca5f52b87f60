/*
 * Asks the player to discard one hand card of any type, with a prompt that names the playing
 * character by nickname. Start turns on hand zoom and pick and opens a cancellable discard prompt.
 * SelectHandCard reports the chosen card, while SkipOptional, OnCancelDiscard and an empty
 * OnCardsSelected report CharacterId.Undefined with card -1. Each path broadcasts a single
 * HandCardSelected and ends the node.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptFooDogDiscard : ViewStateNode
    {
        private readonly CharacterId _playingCharacterId;
        public PromptFooDogDiscard(CharacterId discardCharacterId, CharacterId playingCharacterId)
        {
            _playingCharacterId = playingCharacterId;
        }

        public override void Start()
        {
            this.RegisterHandlers( this );
            
            var table = Table.Instance;
            table.HandView.CanZoom = true;
            table.HandView.CanPick = true;

            // The playing character's id is cast to an index into the static deck table. That
            // deck's string key plus -Nickname is the localization key whose text goes into the
            // prompt.
            var characterDeck = StaticData.CharacterDecks[(int) _playingCharacterId];
            var nickName = LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Nickname");

            var promptString = LocalizationManager.GetString(StringDomain.UI, "Play-Discard-FooDog-Card");
            // ActionType.Any lets every hand card qualify, and true allows cancelling. The
            // nickname-formatted text is passed as the prompt.
            table.PromptDiscardOneCard( ActionType.Any, true, string.Format(promptString, nickName) );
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

        public void OnCardsSelected(List<PlayerCardId> cards)
        {
            // An empty list is reported like a cancel, with an undefined deck and card -1.
            if ( cards.Count > 0 )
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
            var table = Table.Instance;
            table.HandView.CanZoom = false;
            table.HandView.CanPick = false;
            table.EndPromptDiscardOneCard();
            Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( CharacterId.Undefined, -1 ) );
            End();
        }
    }
}
