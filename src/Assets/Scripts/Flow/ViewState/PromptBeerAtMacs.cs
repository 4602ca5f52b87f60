/*
 * Shows a character-select dialog titled with a book-deck card title and the Play-Beer-At-Macs
 * prompt. When the dialog calls Finish, the node broadcasts CharactersSelected with the chosen
 * turns and ends.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptBeerAtMacs : ViewStateNode
    {
        public PromptBeerAtMacs() { }

        public override void Start()
        {
            // Unlike the card-draw prompt, every argument here is fixed: self is excluded and the
            // select-player flag is true.
            OverlayManager.Instance.ShowCharacterSelectDialog( LocalizationManager.GetString( StringDomain.BookDeck, "SF-Card-0-Title" ),
                                                               LocalizationManager.GetString(StringDomain.UI, "Play-Beer-At-Macs" ),
                                                               false, true, 1, 2, Finish, false, null );
        }

        private void Finish( List<Turn> turns )
        {
            Session.Instance.Bridge.BroadcastMessage( new CharactersSelected( turns ) );
            End();
        }
    }
}
