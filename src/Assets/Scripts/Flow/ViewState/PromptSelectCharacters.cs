/*
 * Opens a character selection dialog with a localized title, prompt, selection bounds and filter.
 * The result is broadcast as CharactersSelected and the node ends. Finishing sends the turns
 * chosen in the dialog, and cancelling sends an empty list, so listeners receive the same message
 * type either way. The title comes from a caller-chosen string domain, while the prompt always
 * comes from the UI domain.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using System;
using System.Collections.Generic;

namespace MIMELIO.Flow.ViewState
{
    public class PromptSelectCharacters : ViewStateNode
    {
        readonly int _minSelections;
        readonly int _maxSelections;
        readonly bool _includeSelf;
        readonly bool _selectPlayers;
        readonly StringDomain _promptTitleDomain;
        readonly string _promptTitleKey;
        readonly string _promptKey;
        readonly bool _canCancel;
        readonly Func<CharacterId, bool> _filter;

        /// <summary>
        /// Exact-count form: min and max are both set to numberOfCharacters.
        /// </summary>
        public PromptSelectCharacters(StringDomain promptTitleDomain, string promptTitleKey, string promptKey, int numberOfCharacters,
                                      bool includeSelf, bool selectPlayers, bool canCancel, Func<CharacterId, bool> filter)
        {
            _minSelections = numberOfCharacters;
            _maxSelections = numberOfCharacters;
            _includeSelf = includeSelf;
            _selectPlayers = selectPlayers;
            _promptTitleDomain = promptTitleDomain;
            _promptTitleKey = promptTitleKey;
            _promptKey = promptKey;
            _canCancel = canCancel;
            _filter = filter;
        }

        /// <summary>
        /// Range form with separate lower and upper bounds on the number of selections.
        /// </summary>
        public PromptSelectCharacters(StringDomain promptTitleDomain, string promptTitleKey, string promptKey, int minSelections, int maxSelections,
                                      bool includeSelf, bool selectPlayers, bool canCancel, Func<CharacterId, bool> filter)
        {
            _minSelections = minSelections;
            _maxSelections = maxSelections;
            _includeSelf = includeSelf;
            _selectPlayers = selectPlayers;
            _promptTitleDomain = promptTitleDomain;
            _promptTitleKey = promptTitleKey;
            _promptKey = promptKey;
            _canCancel = canCancel;
            _filter = filter;
        }

        public override void Start()
        {
            OverlayManager.Instance.ShowCharacterSelectDialog(LocalizationManager.GetString(_promptTitleDomain, _promptTitleKey),
                                                              LocalizationManager.GetString(StringDomain.UI, _promptKey),
                                                              _includeSelf, _selectPlayers, _minSelections, _maxSelections,
                                                              Finish, _canCancel, Cancel, _filter);
        }

        private void Finish(List<Turn> turns)
        {
            Session.Instance.Bridge.BroadcastMessage(new CharactersSelected(turns));
            End();
        }

        /// <summary>
        /// An empty turn list is what a cancelled selection broadcasts.
        /// </summary>
        private void Cancel()
        {
            Session.Instance.Bridge.BroadcastMessage(new CharactersSelected(new List<Turn>()));
            End();
        }
    }
}
