/*
 * After use, enqueues a play state that draws the configured number of cards for the configured
 * character. Which card or target was involved makes no difference.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class DrawCard : ActionSpecial
	{
		public DrawCard(CharacterId characterId, int numberOfCards)
		{
			this._characterId = characterId;
			this._numberOfCards = numberOfCards;
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			MIMELIO.Flow.PlayState.DrawCards state = new MIMELIO.Flow.PlayState.DrawCards(this._characterId, this._numberOfCards);
			MIMELIO.Flow.PlaySequencer.Instance.EnqueueState(state);
		}

		private readonly int _numberOfCards;

		private readonly CharacterId _characterId;
	}
}
