/*
 * Shows the early victory dialog and ends when it closes. A local player index of zero or above
 * gets a dialog with an OK button; otherwise a splash dialog is shown, and that dialog's
 * completion callback ends the node.
 */
using MIMELIO.Core;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Shows the early victory dialog and ends once it is dismissed.
    /// </summary>
    public class EarlyVictory : ViewStateNode
    {
        public EarlyVictory()
        {
        }

        public override void Start()
        {           
            if (Session.Instance.CurrentLocalPlayerIdx >= 0)
            {
                OverlayManager.Instance.ShowTextDialog(LocalizationManager.GetString(StringDomain.UI, "Play-Dialog-EarlyVictory-Title"),
                    LocalizationManager.GetString(StringDomain.UI, "Play-Dialog-EarlyVictory-Body"),
                    LocalizationManager.GetString(StringDomain.UI, "Dialog-OK"),
                    () => End());
            }
            else
            {
                OverlayManager.Instance.SplashTextDialog(LocalizationManager.GetString(StringDomain.UI, "Play-Dialog-EarlyVictory-Title"),
                    LocalizationManager.GetString(StringDomain.UI, "Play-Dialog-EarlyVictory-Body"),
                    () => End());
            }
        }

        /// <summary>
        /// Left empty because the dialog's own callback is the only thing that ends this state.
        /// </summary>
        protected override void Cleanup()
        {
        }
    }
}
