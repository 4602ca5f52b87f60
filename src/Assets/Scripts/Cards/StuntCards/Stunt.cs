// A character's stunt card rules (implemented by BlastingRod, Eureka, ...): who can play it and the play state it starts.
namespace MIMELIO.Card
{
	public interface Stunt
	{
		// True when the stunt resolves without the player picking targets.
		bool IsAutomatic { get; }

		bool CanBePlayedBy(CharacterId characterId);

		Flow.PlayStateNode CreatePlayState(CharacterId characterId);
	}
}
