/*
 * Options section whose Setup, Show and Hide do nothing. HandleBackButton returns false, so a back
 * press while this section is visible closes the whole overlay.
 */
using MIMELIO.Core;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class OptionsSectionGameLog : IOptionsSection
    {
        public override void Setup(bool isGameInProgress) {
        }

        public override void Show() {
        }

        public override void Hide() {
        }

        public override bool HandleBackButton() {
            return false;
        }
    }
}
