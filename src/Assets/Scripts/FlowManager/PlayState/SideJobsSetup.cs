/*
 * Start is empty: this node neither registers handlers nor calls End.
 */
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class SideJobsSetup : PlayStateNode
	{
		public override void Start()
		{
		}
	}
}
