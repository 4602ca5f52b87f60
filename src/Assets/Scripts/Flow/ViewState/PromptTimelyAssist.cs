/*
 * Asks the player to pick a character for the Timely Assist stunt through a character select
 * dialog. It then broadcasts StuntUsed with the chosen turn, or StuntCanceled if the dialog is
 * cancelled; both paths end the state.
 */
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState {
    public class PromptTimelyAssist : ViewStateNode {

        public PromptTimelyAssist() { }

        public override void Start() {
            OverlayManager.Instance.ShowCharacterSelectDialog(
                LocalizationManager.GetString(StringDomain.CharDeck, "SR-Stunt-Title"),
                LocalizationManager.GetString(StringDomain.UI, "Special-TimelyAssist-Prompt"), 
                true, true, 1, 1, SelectCharacter, 
                true, Cancel
            );
        }

        private void SelectCharacter(List<Turn> selections) {
            var session = Session.Instance;
            // Only the first selection is sent.
            session.Bridge.BroadcastMessage(new StuntUsed(selections[0]));
            End();
        }

        private void Cancel() {
            Session.Instance.Bridge.BroadcastMessage(new StuntCanceled());
            End();
        }

    }

}
