/*
 * Opens a stunt card selection dialog, reports the result as CharactersSelected and ends. A chosen
 * turn is wrapped in a one-element list, and cancelling sends an empty list, so listeners get the
 * same message type as from the character selection prompt.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using System.Collections.Generic;

namespace MIMELIO.Flow.ViewState
{
    public class PromptSelectStuntCard : ViewStateNode
    {
        /// <summary>
        /// Passed through to the dialog unchanged.
        /// </summary>
        readonly bool _used;
        readonly StringDomain _promptTitleDomain;
        readonly string _promptTitleKey;
        readonly string _promptKey;
        readonly bool _canCancel;

        public PromptSelectStuntCard(StringDomain promptTitleDomain, string promptTitleKey, string promptKey, bool used, bool canCancel)
        {
            _used = used;
            _promptTitleDomain = promptTitleDomain;
            _promptTitleKey = promptTitleKey;
            _promptKey = promptKey;
            _canCancel = canCancel;
        }

        public override void Start()
        {
            OverlayManager.Instance.ShowStuntSelectDialog(LocalizationManager.GetString(_promptTitleDomain, _promptTitleKey),
                                                          LocalizationManager.GetString(StringDomain.UI, _promptKey), _used, _canCancel,
                                                          Finish, Cancel);
        }

        private void Finish(Turn turn)
        {
            List<Turn> turns = new List<Turn>() { turn };

            Session.Instance.Bridge.BroadcastMessage(new CharactersSelected(turns));
            End();
        }

        private void Cancel()
        {
            Session.Instance.Bridge.BroadcastMessage(new CharactersSelected(new List<Turn>()));
            End();
        }
    }
}
