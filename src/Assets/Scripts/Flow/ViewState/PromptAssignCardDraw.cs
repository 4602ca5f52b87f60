/*
 * Has the player choose which characters or players draw cards, then reports the choice. Start
 * opens a single-select dialog when fewer than two cards are to be drawn and a multi-select dialog
 * otherwise. Both dialogs call back into Finish, which broadcasts CharactersSelected with the
 * chosen turns and ends the node.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptAssignCardDraw : ViewStateNode
    {
        private readonly int _numberOfCards;
        private readonly bool _includeSelf;
        private readonly bool _selectPlayer;

        public PromptAssignCardDraw( int numberOfCards, bool includeSelf, bool characters )
        {
            _numberOfCards = numberOfCards;
            _includeSelf = includeSelf;
            // Stored inverted so it can be passed as the select-player argument of the
            // single-select dialog; the multi-select dialog is not given this flag.
            _selectPlayer = !characters;
        }

        public override void Start()
        {
            // For example, 0 or 1 card goes to the single-select dialog, while 3 cards opens the
            // multi-select dialog with 3 also formatted into its prompt text.
            if( _numberOfCards < 2 )
            {
                OverlayManager.Instance.ShowCharacterSelectDialog( LocalizationManager.GetString( StringDomain.UI, "Play-Select-Character-Title" ),
                                                                   LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Character-Draw-Card" ),
                                                                   _includeSelf, _selectPlayer, 1, _numberOfCards, Finish, false, null );
            }
            else
            {
                OverlayManager.Instance.ShowCharacterMultiSelectDialog( LocalizationManager.GetString( StringDomain.UI, "Play-Select-Character-Title" ),
                                                                        string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Character-Draw-Cards"), _numberOfCards),
                                                                        _includeSelf, _numberOfCards, Finish );
            }
        }

        private void Finish( List<Turn> turns )
        {
            Session.Instance.Bridge.BroadcastMessage( new CharactersSelected( turns ) );
            End();
        }
    }
}
