/*
 * Asks a yes/no question in a text dialog, broadcasts the answer as BooleanResultSelected and
 * ends. Yes sends true through MoveKal, and No sends false through DontMoveKal. The title comes
 * from a fixed book deck card key, and the body and button labels come from the UI domain.
 */
using MIMELIO.Core;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptSpeedPotion : ViewStateNode
    {
        public PromptSpeedPotion()
        {
        }

        public override void Start()
        {
            // The No label and its handler are passed first, followed by the Yes label and its
            // handler.
            OverlayManager.Instance.ShowTextDialog(LocalizationManager.GetString(StringDomain.BookDeck, "SF-Card-1-Title"),
                                                   LocalizationManager.GetString(StringDomain.UI, "Play-Prompt-Move-Kal"),
                                                   LocalizationManager.GetString(StringDomain.UI, "Dialog-No"), DontMoveKal,
                                                   LocalizationManager.GetString(StringDomain.UI, "Dialog-Yes"), MoveKal);
        }

        private void MoveKal()
        {
            Session.Instance.Bridge.BroadcastMessage(new BooleanResultSelected(true));
            End();
        }

        private void DontMoveKal()
        {
            Session.Instance.Bridge.BroadcastMessage(new BooleanResultSelected(false));
            End();
        }
    }
}
