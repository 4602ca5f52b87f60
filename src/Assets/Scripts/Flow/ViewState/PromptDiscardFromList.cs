/*
 * Lets the player discard one hand card chosen from a fixed list of card ids in one deck. Start
 * turns on hand zoom and pick and opens the discard prompt with IsValidOption as its filter. A
 * SelectHandCard message broadcasts HandCardSelected, turns hand interaction off, closes the
 * prompt and ends the node. OnCardsSelected is a separate path that broadcasts CardsSelected for a
 * whole list and ends.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class PromptDiscardFromList : ViewStateNode
    {
        private readonly CharacterId _deckId;
        private readonly List<int> _options;
	
        public PromptDiscardFromList( CharacterId deckId, List<int> options )
        {
            _deckId = deckId;
            _options = options;
        }
							
        public override void Start()
        {
            this.RegisterHandlers( this );
            var table = Table.Instance;
            table.HandView.CanZoom = true;
            table.HandView.CanPick = true;
            table.PromptDiscardHandCard( IsValidOption );
        }
        							
        protected override void Cleanup()
        {
        }
        
        private bool IsValidOption( PlayerCardId cardId )
        {
            // Both parts must match: card 5 from another deck is rejected even when 5 is in the
            // options list.
            return cardId.DeckId == _deckId && _options.Contains( cardId.CardId );
        }
						
        public void HandleMessage( SelectHandCard message )
        {
            // The selection is reported before the hand view is reset and the prompt is closed.
            Session.Instance.Bridge.BroadcastMessage( new HandCardSelected( message.DeckId, message.CardId ) );

			var table = Table.Instance;
            table.HandView.CanZoom = false;
            table.HandView.CanPick = false;
            table.EndPromptDiscardHandCard();
            End();
        }

        public void OnCardsSelected(List<PlayerCardId> cards)
        {
            Session.Instance.Bridge.BroadcastMessage( new CardsSelected(cards) );
            End();
        }
    }
}
