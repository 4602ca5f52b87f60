/*
 * Lets the player split a fixed number of points among targets using number spinners. Activate
 * collects targets of the requested type that are guaranteed valid, gives each regular target one
 * point when there are enough points, and admits threshold targets only when the spare flex points
 * could cover their threshold. It then highlights those targets and, unless fate is short, spawns
 * a spinner on each card. Every spinner step updates the remaining and flex counts, and
 * UpdateSpinners recomputes each spinner's maximum and whether assignment is done. Activate
 * appends to the target lists, so Deactivate, which destroys the spinners and clears both
 * collections, belongs between activations.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.UI
{
	[Serializable]
	public class LuccioDistributor
	{
		/// <summary>
		/// The number picker prefab to use for each eligible target.
		/// </summary>
		[SerializeField] private NumberSpinner _numberSpinnerPrefab = null;

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<EligibleTarget> EligibleTargets
		{
			get { return _eligibleTargets; }
		}

		private TargetType _targetType;
		
		private List<EligibleTarget> _eligibleTargets = new List<EligibleTarget>();

		/// <summary>
		/// Card IDs of the included targets, used by IsValidTarget to decide highlighting.
		/// </summary>
		private HashSet<int> _targetSet = new HashSet<int>();

		// Total points to distribute.
		private int _pointsRemaining;

		// Additional points to distribute not covered by thresholds.
		private int _flexPoints;

		// Additional points to distribute not covered by thresholds. Some of these may be placed with thresholds.
		private int _flexPointsRemaining;

		// Cached state.
		private bool _assignmentsDone;
		private bool _insufficientFate;
		private string _instructionsTemplate;

		public void Activate(CharacterId characterId, int actionCardId, int points, TargetType targetType, bool ignoreFate)
		{
			Table table = Table.Instance;
			TargetBoard targetBoard = table.TargetBoard;
			GameState gameState = Session.Instance.GameState;
			ActionCard actionCard = StaticData.CharacterDecks[(int)characterId].Cards[actionCardId];

			_targetType = targetType;
			_pointsRemaining = points;
			// When fate is short, targets are still highlighted but no spinners or instructions
			// are created.
			_insufficientFate = !ignoreFate && Session.Instance.GameState.AvailableFate < actionCard.FPs-actionCard.FPDice;

			// The template receives the remaining points as its first format argument in
			// UpdateInstructions.
			_instructionsTemplate = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-" + (_targetType == TargetType.Foe ? "Foe" : "Case") + "-For-Distribute-Damage-Prompt");

			List<EligibleTarget> thresholdTargets = new List<EligibleTarget>();

			for (int i = 0; i < Constants.TargetRows; ++i)
			{
				for (int j = 0; j < GameState.MaxTargetSlots; ++j)
				{
					TargetState targetState = gameState.GetTargetState(i, j);

					if (targetState == null)
						continue;

					TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
					
					if (!targetCard.MatchesTargetType(_targetType))
						continue;

					TargetValidity tv = RuleCalculator.CheckValidTarget(characterId, actionCardId, (TargetRow) i, j);

					if (tv != TargetValidity.Guaranteed)
						continue;

					EligibleTarget target = new EligibleTarget(targetState, targetCard);

					// Threshold targets are held aside and added later only if the flex points
					// allow.
					if (target.UseThreshold)
					{
						thresholdTargets.Add(target);
					}
					else
					{
						_eligibleTargets.Add(target);
						_targetSet.Add(target.TargetState.CardId);
					}
				}
			}

			// Flex is the points beyond one per regular target; 5 points with 3 regular targets
			// gives flex 2, and the loop below leaves 2 points remaining.
			_flexPointsRemaining = _flexPoints = Mathf.Max(0, points - _eligibleTargets.Count);

			// With fewer points than regular targets, they keep a minimum and allocation of 0 and
			// no threshold target is added.
			if (points >= _eligibleTargets.Count)
			{
				// We can satisfy all the regular targets' minimum requirement.

				for (int i = 0; i < _eligibleTargets.Count; ++i)
				{
					_eligibleTargets[i].HardMin = 1;
					_eligibleTargets[i].Allocation = 1;

					_pointsRemaining--;
				}

				if (_flexPoints > 0)
				{
					// Add any special threshold targets that need no more than the flex remaining points to satisfy.

					// ReSharper disable once ForCanBeConvertedToForeach
					// ReSharper disable once LoopCanBeConvertedToQuery
					for (int i = 0; i < thresholdTargets.Count; ++i)
					{
						EligibleTarget target = thresholdTargets[i];
						// Each threshold is compared with the whole flex pool, so several targets
						// can qualify even when their thresholds together exceed it.
						if (target.Threshold <= _flexPoints)
						{
							_eligibleTargets.Add(target);
							_targetSet.Add(target.TargetState.CardId);
						}
					}
				}
			}

			table.HighlightValidTargets(IsValidTarget, _insufficientFate);

			if (!_insufficientFate)
			{
				for (int i = 0; i < _eligibleTargets.Count; ++i)
				{
					EligibleTarget target = _eligibleTargets[i];
					TargetCardView cardView = targetBoard.GetCardView(target.TargetState.CardId);
					target.NumberSpinner = UnityEngine.Object.Instantiate(_numberSpinnerPrefab);
					target.NumberSpinner.transform.SetParent(cardView.transform, false);
					// Cancels the card view's scale so the spinner keeps its size; a card scaled
					// 0.5 gets a spinner scaled 2.
					target.NumberSpinner.transform.localScale = new Vector3(1f / cardView.transform.localScale.x, 1f / cardView.transform.localScale.y, 1f);
					target.NumberSpinner.Min = target.HardMin;
					// Initial cap of one point plus all flex; UpdateSpinners refines it
					// immediately.
					target.NumberSpinner.Max = Mathf.Min(target.HardMax, 1 + _flexPoints);
					target.NumberSpinner.OnIncrement.AddListener(newValue => OnSpinnerIncrement(target, newValue));
					target.NumberSpinner.OnDecrement.AddListener(newValue => OnSpinnerDecrement(target, newValue));
				}

				UpdateSpinners();
				UpdateInstructions();
			}
		}

		public void Deactivate()
		{
			for (int i = 0; i < _eligibleTargets.Count; ++i)
			{
				EligibleTarget target = _eligibleTargets[i];

				if (target.NumberSpinner != null)
				{
					target.NumberSpinner.OnIncrement.RemoveAllListeners();
					target.NumberSpinner.OnDecrement.RemoveAllListeners();
					UnityEngine.Object.Destroy(target.NumberSpinner.gameObject);
				}
			}

			_eligibleTargets.Clear();
			_targetSet.Clear();

			Table table = Table.Instance;

			table.HidePromptButton();
			table.HideInstructions();

			Table.Instance.EndPromptForATarget();
		}

		private void UpdateInstructions()
		{
			Table table = Table.Instance;

			if (_assignmentsDone)
			{
				table.HideInstructions();
				table.ShowPromptButton(Table.CloseButtonType.Done, PromptButtonPosition.Top);
			}
			else
			{
				table.HidePromptButton();
				table.ShowInstructionsWithString(string.Format(_instructionsTemplate, _pointsRemaining));
			}
		}

		private TargetValidity IsValidTarget(TargetState targetState)
		{
			return _targetSet.Contains(targetState.CardId) ? TargetValidity.Guaranteed : TargetValidity.Failure;
		}

		private void OnSpinnerIncrement(EligibleTarget target, int newValue)
		{
			if (target.UseThreshold && newValue == 1)
			{
				// Snap to threshold.
				target.NumberSpinner.Value = newValue = target.Threshold;
				// A threshold target leaving 0 jumps straight to its threshold and charges all of
				// it to flex; with threshold 3, a step from 0 to 1 becomes 3 and flex drops by 3.
				_flexPointsRemaining -= newValue;
			}
			else if (target.Allocation > 0)
			{
				// Was not at the target minimum, so we're pulling from flex.
				_flexPointsRemaining--;
			}

			// Points spent by this change.
			int delta = newValue - target.Allocation;
			// A regular target going from 0 to 1 charges the remaining points but not flex,
			// because that point is its base allocation.
			_pointsRemaining -= delta;

			target.Allocation = newValue;

			UpdateSpinners();
			UpdateInstructions();
		}

		private void OnSpinnerDecrement(EligibleTarget target, int newValue)
		{
			if (target.UseThreshold && newValue == target.Threshold-1)
			{
				// Snap below threshold.
				target.NumberSpinner.Value = newValue = 0;
				// Stepping a threshold target below its threshold drops it to 0 and returns its
				// whole allocation to flex; at threshold 3 and allocation 3, a step to 2 becomes 0
				// and flex rises by 3.
				_flexPointsRemaining += target.Allocation;
			}
			else if (target.Allocation > 1)
			{
				// Will be above the threshold, so we goin' flexy.
				_flexPointsRemaining++;
			}

			// Points returned by this change.
			int delta = target.Allocation - newValue;
			_pointsRemaining += delta;

			target.Allocation = newValue;

			UpdateSpinners();
			UpdateInstructions();
		}

		private void UpdateSpinners()
		{
			_assignmentsDone = true;

			for (int i = 0; i < _eligibleTargets.Count; ++i)
			{
				EligibleTarget target = _eligibleTargets[i];

				// The cap is the current allocation plus the remaining flex, plus one for an
				// unallocated regular target while points remain, since its base point does not
				// come from flex, limited by HardMax.
				target.NumberSpinner.Max = Mathf.Min(target.HardMax, target.Allocation + _flexPointsRemaining + (!target.UseThreshold && target.Allocation == 0 && _pointsRemaining > 0 ? 1 : 0));

				// An unallocated threshold target cannot start unless the flex points cover its
				// full threshold.
				if (target.UseThreshold && target.Allocation == 0 && _flexPointsRemaining < target.Threshold)
					target.NumberSpinner.Max = 0;

				if (target.UseThreshold)
					_assignmentsDone &= target.Allocation == target.HardMax || _pointsRemaining < target.Threshold;
				else
					_assignmentsDone &= target.Allocation == target.HardMax;
			}

			// Spending every point ends assignment whatever the individual targets hold.
			_assignmentsDone |= _pointsRemaining == 0;
		}

		public class EligibleTarget
		{
			public TargetState TargetState;
			public TargetCard TargetCard;

			public int HardMin;
			public int HardMax;

			public int Threshold;
			public bool UseThreshold;

			public NumberSpinner NumberSpinner;
			public int Allocation;

			public EligibleTarget(TargetState targetState, TargetCard targetCard)
			{
				TargetState = targetState;
				TargetCard = targetCard;

				HardMin = 0;
				// The damage the card can still take; a card valued 5 with 2 damage accepts at
				// most 3.
				HardMax = TargetCard.Value - TargetState.Damage;
				Allocation = 0;

				if (TargetCard.Special is MinThreshold minThresholdSpecial)
				{
					UseThreshold = true;
					Threshold = minThresholdSpecial.MinimumValue;
					Allocation = 0;
				}
				else
				{
					UseThreshold = false;
					// Regular targets use a threshold of 1, so any single point counts.
					Threshold = 1;
				}
			}
		}
	}
}
