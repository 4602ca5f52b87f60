using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	/// <summary>
	/// Adds one available fate and ends.
	/// </summary>
	[System.Serializable]
	public class UseTalentAgnosticKnight : PlayStateNode
    {
	    public UseTalentAgnosticKnight()
	    {

		}

	    /// <summary>
	    /// The fate gain is staged as a separate play state, and this node ends immediately.
	    /// </summary>
	    public override void Start()
	    {
	        PlaySequencer.Instance.StageState(new AdjustAvailableFate(1, false));
	        End();
	    }
    }
}
