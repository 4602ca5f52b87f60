/*
 * The default hooks for action card specials do nothing or pass their input through. The exception
 * is target selection, which enqueues a single-card selection view state. Subclasses override only
 * the hooks their card changes.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class ActionSpecial
	{
		public virtual void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
		}

		public virtual bool CanUseOn(MIMELIO.Data.TargetCard card)
		{
			return true;
		}

		public virtual void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Flow.ViewState.SelectActionCardTarget state = new MIMELIO.Flow.ViewState.SelectActionCardTarget(playerIdx, deckId, cardId, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		public virtual int LateModifyDamage(CharacterId deckId, int cardId, int targetId, int damage)
		{
			return damage;
		}
	}
}
