using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.UI;
using MIMELIO.Util;

namespace MIMELIO.Flow.ViewState
{
    public class WaitForTalentedHolomancerStunt : ViewStateNode
    {
        public WaitForTalentedHolomancerStunt() { }

        public override void Start() { }
    }
}
