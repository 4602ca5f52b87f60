/*
 * Asks the player to pick a target card for the Amoracchius stunt, with Amoracchius.IsValidTarget
 * deciding which cards qualify and a Cancel button offered. Choosing a card broadcasts StuntUsed
 * with its id, cancelling broadcasts StuntCanceled, and both handlers then call End. Cleanup
 * closes the target prompt and turns off picking and zooming on the target board.
 */
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptAmoracchius : ViewStateNode
    {
        public PromptAmoracchius() { }

        public override void Start()
        {
            this.RegisterHandlers( this );

            var table = Table.Instance;
            table.PromptForATargetWithKey( "Special-Amoracchius-Prompt", Amoracchius.IsValidTarget, Table.CloseButtonType.Cancel );
            
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            var table = Table.Instance;
            table.EndPromptForATarget();
            
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }
        
        public void HandleMessage( SelectTargetCard message )
        {
            // End follows the broadcast in both handlers, so the node finishes as soon as one
            // choice has been reported.
            Session.Instance.Bridge.BroadcastMessage( new StuntUsed( message.CardId ) );

            End();
        }

        public void HandleMessage( CancelBack message )
        {
            Session.Instance.Bridge.BroadcastMessage( new StuntCanceled() );

            End();
        }
    }
}
