/*
 * Adds a late damage check to an action. One die is rolled, run through the game state's
 * damage-roll modifiers, shown and logged, and a modified result of -1 cancels the damage. On that
 * failure the configured character discards from hand, excluding the played card. If no other card
 * remains nothing happens, a single remaining card is discarded automatically, and several cards
 * stage a discard choice. A discard character of Undefined skips the discard step.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class InfectedVariant : ActionSpecial
	{
		public InfectedVariant(CharacterId discardCharacter)
		{
			this.DiscardCharacterId = discardCharacter;
		}

		public override int LateModifyDamage(CharacterId deckId, int cardId, int targetId, int damage)
		{
			Session instance = Session.Instance;
			GameState gameState = instance.GameState;
			// list keeps the raw roll, while list2 starts empty and has to be filled by
			// ModifyDiceRoll, since list2[0] is read next.
			List<int> list = new List<int>(instance.GetDiceRoll(1));
			List<int> list2 = new List<int>(1);
			MIMELIO.Data.TargetState targetState;
			bool flag = gameState.ModifyDiceRoll(DiceRollType.Damage, list, list2, out targetState);
			int num = list2[0];
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new MIMELIO.Flow.ViewState.ShowDiceRoll(deckId, 1, list));
			GameLog.Instance.LogDiceRoll(deckId, list2);
			// When a modifier applied, its card and then the modified dice are shown after the raw
			// roll.
			if (flag)
			{
				MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new MIMELIO.Flow.ViewState.ShowDetailCard(targetState, true));
				MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new MIMELIO.Flow.ViewState.ShowDiceRoll(deckId, 1, list2));
			}
			if (num == -1)
			{
				this.FailedRoll(deckId, cardId);
				damage = 0;
			}
			return damage;
		}

		private void FailedRoll(CharacterId playedDeckId, int playedCardId)
		{
			if (this.DiscardCharacterId != CharacterId.Undefined)
			{
				GameState gameState = Session.Instance.GameState;
				int num;
				int num2;
				gameState.FindOwnerOfDeck(this.DiscardCharacterId, out num, out num2);
				CharacterId characterId = gameState.GetCharacterId(num, num2);
				List<PlayerCardId> handForCharacterId = gameState.GetHandForCharacterId(characterId);
				int num3 = 0;
				List<PlayerCardId> list = new List<PlayerCardId>(handForCharacterId.Count);
				for (int i = 0; i < handForCharacterId.Count; i++)
				{
					PlayerCardId playerCardId = handForCharacterId[i];
					// The played card itself is excluded, so it can never be the card discarded.
					if (playerCardId.DeckId != playedDeckId || playerCardId.CardId != playedCardId)
					{
						list.Add(playerCardId);
						num3++;
					}
				}
				if (num3 == 0)
				{
					return;
				}
				if (num3 == 1)
				{
					for (int j = 0; j < num3; j++)
					{
						PlayerCardId playerCardId2 = list[j];
						MIMELIO.Gameplay.PlayerActionHelper.DiscardPlayerCard(this.DiscardCharacterId, playerCardId2.DeckId, playerCardId2.CardId);
					}
				}
				else
				{
					MIMELIO.Flow.PlayState.PlayerDiscardTypeCard state = new MIMELIO.Flow.PlayState.PlayerDiscardTypeCard(ActionType.Any, this.DiscardCharacterId);
					MIMELIO.Flow.PlaySequencer.Instance.StageState(state);
				}
			}
		}

		public readonly CharacterId DiscardCharacterId;
	}
}
