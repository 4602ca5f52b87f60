/*
 * After use, finds the hand of the character at the owner indices of the active character's deck.
 * If that hand holds at least one card, a DiscardToKeepCard play state is staged with the values 0
 * and 1 and the used action card.
 */
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Flow;

namespace MIMELIO.Card
{
	public class DiscardToKeepCard : ActionSpecial
	{
		public DiscardToKeepCard()
		{
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			GameState gameState = Session.Instance.GameState;
			int num;
			int num2;
			gameState.FindOwnerOfDeck(Session.Instance.GameState.ActiveCharacterId, out num, out num2);
			CharacterId characterId = gameState.GetCharacterId(num, num2);
			List<PlayerCardId> handForCharacterId = gameState.GetHandForCharacterId(characterId);
			int num3 = 0;
			List<PlayerCardId> list = new List<PlayerCardId>();
			for (int i = 0; i < handForCharacterId.Count; i++)
			{
				PlayerCardId item = handForCharacterId[i];
				list.Add(item);
				num3++;
			}
			// An empty hand skips the play state entirely.
			if (num3 < 1)
			{
				return;
			}
			MIMELIO.Flow.PlayState.DiscardToKeepCard state = new MIMELIO.Flow.PlayState.DiscardToKeepCard(0, 1, actionCard);
			PlaySequencer.Instance.StageState(state);
		}
	}
}
