/*
 * Shows an option dialog for a character, broadcasts the chosen index as OptionSelected and ends.
 * Start copies only the text of each OptionSpec into a string list in the same order. The index
 * sent back therefore matches the position in the original option list.
 */
using MIMELIO.Core;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using System;
using System.Collections.Generic;

namespace MIMELIO.Flow.ViewState
{
    public class PromptSelectOptionFromList : ViewStateNode
    {
        public class OptionSpec
        {
            public string Option;
        }

        readonly CharacterId _characterId;
        readonly string _promptTitle;
        readonly string _prompt;
        readonly List<OptionSpec> _options;

        public PromptSelectOptionFromList(CharacterId characterId, string promptTitle, string prompt, List<OptionSpec> options)
        {
            _characterId = characterId;
            _promptTitle = promptTitle;
            _prompt = prompt;
            _options = options;
        }

        public override void Start()
        {
            List<string> options = new List<string>(_options.Count);

            for (int i=0; i<_options.Count; i++)
            {
                options.Add(_options[i].Option);
            }

            OverlayManager.Instance.ShowSelectOptionDialog(_characterId, _promptTitle, _prompt, options, OnOptionSelected);
        }

        private void OnOptionSelected(int selectedIdx)
        {
            Session.Instance.Bridge.BroadcastMessage(new OptionSelected(selectedIdx));
            End();
        }
    }
}
