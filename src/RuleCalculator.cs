/*
 * Rates whether an action card from a character deck may target each slot of the two target rows
 * as Invalid, Provisional or Guaranteed. CalculateValidTargets fills two shared static arrays for
 * every slot and sets HasValidTargets, while CheckValidTarget rates one slot and returns the
 * result. Both add a range bonus from a ready Michael Carpenter and from a ModifyRange obstacle.
 * They then call the target-state overload of IsValidTarget, which rejects inactive or forbidden
 * targets before the card overload applies damage thresholds, range limiters and range dice.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Gameplay
{
	public static class RuleCalculator
	{
		/// <summary>
		/// Allocated once and reused, and the properties return these same instances, so an array a
		/// caller holds reflects the latest calculation.
		/// </summary>
		private static readonly TargetValidity[] _upperRowTargetValidity = new TargetValidity[GameState.MaxTargetSlots];
		private static readonly TargetValidity[] _lowerRowTargetValidity = new TargetValidity[GameState.MaxTargetSlots];

		/// <summary>
		/// If true, at least one card is valid to apply the selected action to. Set by CalculateValidTargets method.
		/// </summary>
		public static bool HasValidTargets { get; private set; }

		/// <summary>
		/// Indexed 0→5 left→right for validity of target on top row.
		/// </summary>
		public static TargetValidity[] UpperRowTargetValidity
		{
			get { return _upperRowTargetValidity; }
		}

		/// <summary>
		/// Indexed 0→5 left→right for validity of target on bottom row.
		/// </summary>
		public static TargetValidity[] LowerRowTargetValidity
		{
			get { return _lowerRowTargetValidity; }
		}

		public static TargetValidity[] TargetValidityForRow(TargetRow row)
		{
            return (row == TargetRow.Upper) ? _upperRowTargetValidity : _lowerRowTargetValidity;
		}

		public static TargetValidity[] TargetValidityForRow(int rowIndex)
		{
            // Index 0 selects the upper row, and every other index, negatives included, selects
            // the lower row.
            return (rowIndex == 0) ? _upperRowTargetValidity : _lowerRowTargetValidity;
		}

		/// <summary>
		/// Rates one slot without writing to the validity arrays, building the bonus the same way
		/// CalculateValidTargets does.
		/// </summary>
		public static TargetValidity CheckValidTarget(CharacterId characterId, int cardId, TargetRow row, int slot)
		{
			var actionCard = StaticData.CharacterDecks[(int)characterId].Cards[cardId];
			var gameState = Session.Instance.GameState;
			var targetCards = gameState.BookDeck.Cards;
			var bonusRange = 0;
			if (gameState.IsCharacterActive(CharacterId.MichaelCarpenter))
			{
				// A ready talent adds 2 to the reach at every slot, and an unready one adds
				// nothing.
				bonusRange += gameState.GetCharacterForId(CharacterId.MichaelCarpenter).TalentReady ? 2 : 0;
			}
            ModifyRange modifyRange;
            var hasRangeModifier = gameState.FindObstacle<ModifyRange>(out modifyRange);
			// Resets HasValidTargets to false as a side effect; this method never sets it back to
			// true.
			HasValidTargets = false;
			var locked = gameState.ActionCardLocked;

			var validity = TargetValidity.Guaranteed;
			// Slots are 0-based but ranges are 1-based, so slot 0 is range 1 and slot 5 is range
			// 6.
			int targetRange = slot + 1;
			int adjustedBonus = bonusRange;

			if (hasRangeModifier)
			{
				if (actionCard.Type == modifyRange.ActionType || actionCard.Type == ActionType.Any)
				{
					// The adjustment applies only from MinRange outward. For example, MinRange 3
					// with RangeAdjustment 1 gives ranges 3 to 6 one extra point of reach and
					// leaves ranges 1 and 2 unchanged.
					if (modifyRange.MinRange <= targetRange)
					{
						adjustedBonus += modifyRange.RangeAdjustment;
					}
				}
			}

			var targetState = gameState.GetTargetState(row, slot);
			validity = IsValidTarget(actionCard, targetState, characterId, targetCards, targetRange, adjustedBonus, locked);
			return validity;
		}

		/// <summary>
		/// Calculates the valid targets for a card played from a character deck.
		/// </summary>
		public static void CalculateValidTargets(CharacterId characterId, int cardId)
		{
			var actionCard = StaticData.CharacterDecks[(int)characterId].Cards[cardId];
			var gameState = Session.Instance.GameState;
			var targetCards = gameState.BookDeck.Cards;
			int bonusRange = 0;
            if (gameState.IsCharacterActive(CharacterId.MichaelCarpenter))
            {
                bonusRange += gameState.GetCharacterForId(CharacterId.MichaelCarpenter).TalentReady ? 2 : 0;
            }
            ModifyRange modifyRange;
            var hasRangeModifier = gameState.FindObstacle<ModifyRange>(out modifyRange);
			// Cleared first so the |= accumulation below starts fresh.
			HasValidTargets = false;
			var locked = gameState.ActionCardLocked;

			// Both rows use the same range and bonus for a slot index; only the target state read
			// from each row differs.
			for (int i = 0; i < GameState.MaxTargetSlots; ++i)
			{
				int targetRange = i + 1;
				int adjustedBonus = bonusRange;

				if (hasRangeModifier)
				{
					if (actionCard.Type == modifyRange.ActionType || actionCard.Type == ActionType.Any)
					{
						if (modifyRange.MinRange <= targetRange)
						{
							adjustedBonus += modifyRange.RangeAdjustment;
						}
					}
				}

				// Set for top row.
				_upperRowTargetValidity[i] = IsValidTarget(actionCard, gameState.GetTargetState(TargetRow.Upper, i), characterId, targetCards,
					targetRange, adjustedBonus, locked);

				// Set for bottom row.
				_lowerRowTargetValidity[i] = IsValidTarget(actionCard, gameState.GetTargetState(TargetRow.Lower, i), characterId, targetCards,
					targetRange, adjustedBonus, locked);

				// Becomes true once any slot in either row rates as anything other than Invalid.
				HasValidTargets |= _upperRowTargetValidity[i] != TargetValidity.Invalid ||
					_lowerRowTargetValidity[i] != TargetValidity.Invalid;
			}
		}

		/// <summary>
		/// Target checks run first, and each rejection returns Invalid at once without evaluating
		/// damage or range.
		/// </summary>
		private static TargetValidity IsValidTarget(ActionCard actionCard, TargetState targetState, CharacterId characterId, TargetCard[] targetCards,
			int targetRange, int effectRangeBonus, bool useDice)
		{
            var gameState = Session.Instance.GameState;

			if (targetState == null || targetState.Inactive)
			{
				return TargetValidity.Invalid;
			}

			// The slot's CardId indexes the book deck to get the card definition.
			var targetCard = targetCards[targetState.CardId];

			if (!gameState.CanTargetBeActedOnBy(targetState, characterId, actionCard, targetState.Damage))
			{
				return TargetValidity.Invalid;
			}

            // special rule for harry, can't use Attack/Investigate cards on captured Harry, state doesn't exist yet during designation phase
			if (gameState.IsCharacterActive(CharacterId.HarryDresden))
			{
				if (actionCard.Type == ActionType.Attack || actionCard.Type == ActionType.Investigate)
				{
					// While this obstacle exists, every target is rejected for attack and
					// investigate cards, not just the captured one.
					if (gameState.HasObstacle<HarryCaptured>())
					{
						return TargetValidity.Invalid;
					}
				}

				if (targetCard.Special is ImmuneToHarry)
				{
					return TargetValidity.Invalid;
				}
			}
            

            // Such a card stays untargetable while NumberOfCardsOfType counts any card of its
            // TargetCardType.
            if (targetCard.Special is BlockedByAllTypeCard && gameState.NumberOfCardsOfType(((BlockedByAllTypeCard)targetCard.Special).TargetCardType, false) > 0)
            {
				return TargetValidity.Invalid;
			}

			return IsValidTarget(actionCard, targetCard, targetRange, effectRangeBonus, useDice);
		}

		/// <summary>
		/// Starts at Guaranteed and can only be downgraded, to Provisional or Invalid, by the
		/// damage threshold or the range check.
		/// </summary>
		private static TargetValidity IsValidTarget(ActionCard actionCard, TargetCard targetCard, int targetRange, int effectRangeBonus, bool useRolls)
		{
			var gameState = Session.Instance.GameState;
			TargetValidity validity = TargetValidity.Guaranteed;
            // min Damage Requirement
			if (targetCard.Special is MinThreshold && actionCard.Type == ((MinThreshold)targetCard.Special).Action && !(actionCard.Special is DivideHitsAmongTargets))
			{
				// Skipped for DivideHitsAmongTargets cards and for thresholds set on a different
				// action type.
				var damageThreshold = (MinThreshold)targetCard.Special;

				if (gameState.ActionCardLocked)
				{
					// Once locked, the damage roll is known, so the check is exact: base damage
					// plus the rolled sum, after ModifyAnyDamage, must reach MinimumValue.
					int sum = actionCard.Damage + gameState.LockedActionCardDamageRollSum;
					TargetState distractionTarget;
					sum = gameState.ModifyAnyDamage(actionCard.Type, sum, out distractionTarget);
                    if (sum < damageThreshold.MinimumValue)
					{
						return TargetValidity.Invalid;
					}
					else
					{
						validity = TargetValidity.Guaranteed;
					}
				}
				else
				{
                    // Unrolled dice widen damage by one point per die each way. For example,
                    // Damage 2 and DamageDice 1 with no modifier give 1 to 3, so threshold 3 makes
                    // the target Provisional and threshold 4 makes it Invalid.
                    int minimumDamage = actionCard.Damage - actionCard.DamageDice;
					int maximumDamage = actionCard.Damage + actionCard.DamageDice;
					TargetState distractionTarget;
					// The distraction target reported by ModifyAnyDamage is not used here.
					maximumDamage = gameState.ModifyAnyDamage(actionCard.Type, maximumDamage, out distractionTarget);
					minimumDamage = gameState.ModifyAnyDamage(actionCard.Type, minimumDamage, out distractionTarget);
					if (maximumDamage < damageThreshold.MinimumValue)
					{
						return TargetValidity.Invalid;
					}
					else if (minimumDamage < damageThreshold.MinimumValue)
					{
						validity = TargetValidity.Provisional;
					}
				}
            }

			// adjust here for limited range
			int adjustedRange = actionCard.Range;
			ActionRangeLimiter actionRangeLimiter;
			// The limiter covers only the four single card types listed below; combined card types
			// such as AttackOrInvestigate fall outside the switch and keep their own range.
			if (gameState.FindObstacle<ActionRangeLimiter>(out actionRangeLimiter))
			{
				var isAffectedType = false;

				switch (actionCard.Type)
				{
					case ActionType.Attack:
						isAffectedType = actionRangeLimiter.ActionType == ActionType.Attack
                            || actionRangeLimiter.ActionType == ActionType.AttackOrInvestigate
							|| actionRangeLimiter.ActionType == ActionType.Any;
						break;
					case ActionType.Investigate:
						isAffectedType = actionRangeLimiter.ActionType == ActionType.Investigate
							|| actionRangeLimiter.ActionType == ActionType.AttackOrInvestigate
							|| actionRangeLimiter.ActionType == ActionType.Any;
						break;
					case ActionType.Overcome:
						isAffectedType = actionRangeLimiter.ActionType == ActionType.Overcome
							|| actionRangeLimiter.ActionType == ActionType.OvercomeOrTakeAdvantage
							|| actionRangeLimiter.ActionType == ActionType.Any;
						break;
					case ActionType.TakeAdvantage:
						isAffectedType = actionRangeLimiter.ActionType == ActionType.TakeAdvantage
							|| actionRangeLimiter.ActionType == ActionType.OvercomeOrTakeAdvantage
							|| actionRangeLimiter.ActionType == ActionType.Any;
						break;
				}

				if (isAffectedType)
				{
					// A card range of 0 takes the limiter's range outright, otherwise the smaller
					// of the two wins; for example, range 3 under a limit of 2 becomes 2.
					adjustedRange = actionCard.Range > 0 ? Math.Min(actionCard.Range, actionRangeLimiter.Range) : actionRangeLimiter.Range;
				}
			}

			// range calc
			if (adjustedRange  > 0)
			{
				// No distance check is made when the adjusted range is 0. When the card is locked
				// and has range dice, the rolled sum gives an exact reach, so the target becomes
				// Invalid or keeps its validity.
				if (useRolls && actionCard.RangeDice > 0)
				{
					var targetValue = gameState.LockedActionCardRangeRollSum + adjustedRange + effectRangeBonus;
					validity = targetRange > targetValue ? TargetValidity.Invalid : validity;
				}
				else
				{
					// Otherwise each range die counts as ±1. For example, Range 2, bonus 2 and
					// RangeDice 1 keep ranges up to 3 as they were, make ranges 4 and 5
					// Provisional and make range 6 Invalid.
					if (targetRange > adjustedRange + effectRangeBonus + actionCard.RangeDice)
					{
						return TargetValidity.Invalid;
					}
					else if (targetRange > adjustedRange + effectRangeBonus - actionCard.RangeDice)
					{
						validity = TargetValidity.Provisional;
					}
				}
			}
			
			return validity;
		}
	}
}
