/*
 * Shows the showdown card options with zoom enabled while the node runs, then hides them and
 * disables zoom in cleanup; it registers no message handlers.
 */
using MIMELIO.Data;
using MIMELIO.UI;


namespace MIMELIO.Flow.ViewState
{
    public class PromptShowdownRoll : ViewStateNode
    {

        public PromptShowdownRoll()
        {
        }

        public override void Start()
        {
            Table.Instance.TargetBoard.ShowShowdownCardOptions(true);
            Table.Instance.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            Table.Instance.TargetBoard.HideShowdownCardOptions();
            Table.Instance.TargetBoard.CanZoom = false;
        }
    }
}
