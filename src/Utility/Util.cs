using MIMELIO;
using MIMELIO.Data;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MIMELIO.Gameplay
{
	/// <summary>
	/// Various utility methods.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Character code of the first die face symbol.
		/// </summary>
		private const int FirstDieFace = 0x2680;

		/// <summary>
		/// Converts the dice roll to a string where each integer is converted to its corresponding dice face string
		/// based on the value.
		/// </summary>
		/// <param name="roll">The dice roll.</param>
		public static string ConvertRollToString(this List<int> roll)
		{
			if (roll.Count == 0)
			{
				Debug.Log("ConvertRollToString called with an empty dice roll.");
				return string.Empty;
			}
			// Capacity hint of one character per die plus separating spaces: 3 dice give 5.
			StringBuilder outString = new StringBuilder(2 * roll.Count - 1);
			for (int i = 0; i < roll.Count; i++)
			{
				if (i > 0)
				{
					outString.Append(" ");
				}
				outString.Append(DiceChar.LookupRoll(roll[i]));
			}
			return outString.ToString();
		}

		/// <summary>
		/// Converts a string of die characters separated by blanks into a dice roll.
		/// </summary>
		/// <returns>The dice roll.</returns>
		/// <param name="diceText">Dice string.</param>
		public static List<int> ConvertStringToRoll(string diceText)
		{
			// Expects single characters split by single spaces; a double space yields an empty
			// piece, which is logged and skipped.
			var strs = diceText.Split(' ');
			var newRoll = new List<int>(strs.Length);
			for (int i = 0; i < strs.Length; i++)
			{
				if (strs[i].Length == 1)
				{
					char c = strs[i][0];
					int roll = GetRollFromChar(c);
					// Only offsets -1 to 1 from FirstDieFace are accepted; others are logged and
					// dropped.
					if (roll < -1 || roll > 1)
					{
						Debug.LogErrorFormat("Failed to convert {0} into a roll.", c);
					}
					else
					{
						newRoll.Add(roll);
					}
				}
				else
				{
					Debug.LogErrorFormat("String at position {0} in list is length {1}", i, strs[i].Length);
				}
			}
			return newRoll;
		}

		/// <summary>
		/// Gives the the string representation of a value assuming it's good with the given number of extra dice.
		/// If the base value is zero it won't be included. If the dice value is zero, no dice will be included.
		/// </summary>
		/// <param name="baseValue">Value.</param>
		/// <param name="dice">Dice.</param>
		public static string FormatValueWithDice(int baseValue, int dice)
		{
			// (3, 0) gives "3", (3, 2) gives "3" then a space and the die for 2, (0, 0) gives an
			// empty string.
			if (baseValue != 0)
			{
				StringBuilder output = new StringBuilder(3);
				output.Append(baseValue);
				if (dice != 0)
				{
					output.Append(" ");
					output.Append(GetDieChar(dice));
				}
				return output.ToString();
			}
			else
			{
				if (dice != 0)
				{
					return GetDieChar(dice).ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the number represented by a die character.
		/// </summary>
		public static int GetRollFromChar(char dieChar)
		{
			// FirstDieFace itself reads as 0 and the next character as 1.
			return dieChar - FirstDieFace;
		}

		/// <summary>
		/// Gets the die character representing a number on the dice. 
		/// </summary>
		/// <param name="dice">Dice.</param>
		public static char GetDieChar(int dice)
		{
			// Offset by one: a die value of 1 gives FirstDieFace itself.
			return (char)(FirstDieFace + dice - 1);
		}

		/// <summary>
		/// Maps from a card's action type to its corresponding target type.
		/// </summary>
		/// <returns>The target type for action.</returns>
		/// <param name="actionType">Action type.</param>
		public static TargetType GetTargetTypeForAction(ActionType actionType)
		{
			// Combined action types map both ways to their paired target types; anything else maps
			// to Any.
			switch (actionType)
			{
				case ActionType.Attack:
					return TargetType.Foe;
				case ActionType.Investigate:
					return TargetType.Case;
				case ActionType.Overcome:
					return TargetType.Obstacle;
				case ActionType.TakeAdvantage:
					return TargetType.Advantage;
				case ActionType.AttackOrInvestigate:
					return TargetType.CaseOrFoe;
				case ActionType.OvercomeOrTakeAdvantage:
					return TargetType.AdvantageOrObstacle;
				default:
					return TargetType.Any;
			}
		}

		/// <summary>
		/// Maps from a card's target type to its corresponding action type. 
		/// </summary>
		/// <returns>The action type for target.</returns>
		/// <param name="targetType">Target type.</param>
		public static ActionType GetActionTypeForTarget(TargetType targetType)
		{
			switch (targetType)
			{
				case TargetType.Foe:
					return ActionType.Attack;
				case TargetType.Case:
					return ActionType.Investigate;
				case TargetType.Obstacle:
					return ActionType.Overcome;
				case TargetType.Advantage:
					return ActionType.TakeAdvantage;
				case TargetType.CaseOrFoe:
					return ActionType.AttackOrInvestigate;
				case TargetType.AdvantageOrObstacle:
					return ActionType.OvercomeOrTakeAdvantage;
				default:
					return ActionType.Any;
			}
		}

		public static string SanitizeName( string name )
		{
			// Note: The order of replace operations is important!
			name = name.Replace("<", "&lt;");
			name = name.Replace(">", "&gt;");
			// These codes are handled before the loop, which would otherwise turn them all into
			// '*'; this is how LF and tab become spaces.
			name = name.Replace((char)13, '*'); // CR
			name = name.Replace((char)10, ' '); // LF
			name = name.Replace((char)9, ' '); // paste char
			name = name.Replace((char)8, '*'); // paste char
			name = name.Replace((char)7, '*'); // paste char
			name = name.Replace((char)11, '*'); // paste char
			for (char i = (char)0; i < 31; ++i)
			{
				name = name.Replace(i, '*');
			}
			return name;
		}
	}
}
