/*
 * A view state that shows the target board's showdown card options, passing false, on Start and
 * hides them again in Cleanup.
 */
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class WaitShowdownRoll : ViewStateNode
    {
        public WaitShowdownRoll() : base()
        {

        }

        public override void Start()
        {
            Table.Instance.TargetBoard.ShowShowdownCardOptions(false);
        }

        override protected void Cleanup()
        {
            Table.Instance.TargetBoard.HideShowdownCardOptions();
        }
    }
}
