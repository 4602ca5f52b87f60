// A character's talent card rules (implemented by AgnosticKnight, WizardPI, ...): whether it can be played and the play state it starts.
namespace MIMELIO.Card
{
	public interface Talent
	{
		// True when the talent must be readied again after each use.
		bool RequiresReady { get; }

		bool CanBePlayed { get; }

		Flow.PlayStateNode CreatePlayState();
	}
}
