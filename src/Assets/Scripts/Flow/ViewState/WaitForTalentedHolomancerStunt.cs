/*
 * A view state whose Start does nothing, so it changes no table settings.
 */
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class WaitForTalentedHolomancerStunt : ViewStateNode
    {
        public WaitForTalentedHolomancerStunt() { }

        public override void Start() { }
    }
}
