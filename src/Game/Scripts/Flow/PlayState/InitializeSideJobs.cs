/*
 * Sets up a side-jobs game. It picks one enabled showdown at random, then rolls two dice to decide
 * how many case, foe, obstacle and advantage cards to deal. It draws that many enabled cards of
 * each type, shuffles them, and lays them across the upper and lower target rows. Game state is
 * filled in before any view work. After that, a roll summary, the opposition reveal and the
 * showdown reveal are queued with one-second pauses between them.
 */
using System.Collections.Generic;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class InitializeSideJobs : PlayStateNode
	{
		public InitializeSideJobs()
			: base()
		{
		}

		public override void Start()
		{
			Session session = Session.Instance;
			GameState state = session.GameState;
			BookDeck book = state.BookDeck;

			// Only indices listed in SideJobsOptions.Showdowns are candidates. At least one must
			// be enabled, because the random result is used directly as an index into this list.
			List<int> valid_showdowns = new List<int>();
			for (int ii = 0; ii < book.Showdowns.Length; ii++)
			{
				if (CheckShowdownEnabled(ii))
					valid_showdowns.Add(ii);
			}
			// showdown_count is a position in valid_showdowns, not a showdown index; the chosen
			// showdown is valid_showdowns[showdown_count].
			int showdown_count = session.GetRandom(0, valid_showdowns.Count);
			Debug.LogFormat("<color=\"white\">Selected showdown {0}</color>", Core.LocalizationManager.GetString(StringDomain.BookDeck, "SJ-Showdown-" + valid_showdowns[showdown_count] + "-Title"));
			state.ShowdownIdx = valid_showdowns[showdown_count];

			List<int> roll = session.GetDiceRoll(2);
			int case_count = 0;
			int foe_count = 0;
			int obstacle_count = 0;
			int advanatage_count = 0;
			// Every branch below deals 12 cards in total; for example, a sum of -1 gives 5 cases,
			// 5 foes, 1 advantage and 1 obstacle. Any sum other than -2, -1, 0 or 1 takes the
			// final branch.
			int dice_sum = roll[0] + roll[1];
			if(dice_sum == -2)
			{
				case_count = 3;
				foe_count = 3;
				advanatage_count = 3;
				obstacle_count = 3;
			}
			else if(dice_sum == -1)
			{
				case_count = 5;
				foe_count = 5;
				advanatage_count = 1;
				obstacle_count = 1;
			}
			else if(dice_sum == 0)
			{
				// A zero sum is split on the first die. When it is 0, the case-heavy setup is
				// used; when the two dice cancel each other out, the even 4/4/2/2 split is used.
				if(roll[0] == 0)
				{
					case_count = 5;
					foe_count = 3;
					advanatage_count = 1;
					obstacle_count = 3;
				}
				else
				{
					case_count = 4;
					foe_count = 4;
					advanatage_count = 2;
					obstacle_count = 2;
				}
			}
			else if(dice_sum == 1)
			{
				case_count = 3;
				foe_count = 5;
				advanatage_count = 3;
				obstacle_count = 1;
			}
			else
			{	// dice_sum == 2
				case_count = 2;
				foe_count = 6;
				advanatage_count = 4;
				obstacle_count = 0;
			}
			Debug.LogFormat("<color=\"white\">Deck setup {0} {1} {2} {3}</color>", case_count, foe_count, obstacle_count, advanatage_count);

			List<int> card_selection = new List<int>();
			List<int> advantages = new List<int>();
			List<int> cases = new List<int>();
			List<int> foes = new List<int>();
			List<int> obstacles = new List<int>();
			// Cards are bucketed by their runtime class, so an enabled card of none of the four
			// classes lands in no bucket.
			for (int ii = 0; ii < book.Cards.Length; ii++)
			{
				if(CheckCardEnabled(ii))
				{
					TargetCard card = book.Cards[ii];
					if(card is AdvantageCard)
						advantages.Add(ii);
					else if (card is CaseCard)
						cases.Add(ii);
					else if (card is FoeCard)
						foes.Add(ii);
					else if (card is ObstacleCard)
						obstacles.Add(ii);
				}
			}

			// No draw may ask for more cards than its bucket holds. The order of these calls only
			// affects the order of card_selection, which is shuffled again below.
			SelectCards(advantages, advanatage_count, ref card_selection);
			SelectCards(cases, case_count, ref card_selection);
			SelectCards(foes, foe_count, ref card_selection);
			SelectCards(obstacles, obstacle_count, ref card_selection);

			// Entries 0 to MaxTargetSlots-1 of this permutation fill the upper row and the next
			// MaxTargetSlots entries fill the lower row, so the selection must hold at least 2 *
			// MaxTargetSlots cards.
			List<int> random_order = new List<int>(card_selection.Count);
			session.GetRandomPermutation(card_selection.Count, ref random_order);

			for (int ii = 0; ii < GameState.MaxTargetSlots; ii++)
			{
				int selection = random_order[ii];
				state.AddTargetState(TargetRow.Upper, card_selection[selection]);
				selection = random_order[GameState.MaxTargetSlots + ii];
				state.AddTargetState(TargetRow.Lower, card_selection[selection]);
			}
			// Foe counting and obstacle registration run only once both rows are fully placed.
			state.CountFoes();
			state.RegisterObstacles();

			int[] upper = new int[GameState.MaxTargetSlots];
			int[] lower = new int[GameState.MaxTargetSlots];
			for (int ii = 0; ii < GameState.MaxTargetSlots; ii++)
			{
				upper[ii] = state.GetTargetState(TargetRow.Upper, ii).CardId;
				lower[ii] = state.GetTargetState(TargetRow.Lower, ii).CardId;
			}

			string roll_msg = string.Format(Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Roll"), Gameplay.Util.ConvertRollToString(roll));
			roll_msg += "\n\n";
			// Each count uses its singular string only when it is exactly 1; every other count, 0
			// included, goes through the plural format.
			roll_msg += case_count == 1 ? Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Cases-Singular") : string.Format(Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Cases"), case_count);
			roll_msg += "\n";
			roll_msg += foe_count == 1 ? Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Foes-Singular") : string.Format(Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Foes"), foe_count);
			roll_msg += "\n";
			roll_msg += obstacle_count == 1 ? Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Obstacles-Singular") : string.Format(Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Obstacles"), obstacle_count);
			roll_msg += "\n";
			roll_msg += advanatage_count == 1 ? Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Advantages-Singular") : string.Format(Core.LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Advantages"), advanatage_count);

			ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(false, roll_msg));
			ViewSequencer.Instance.EnqueueState(new Delay(1.0f));
			ViewSequencer.Instance.EnqueueState(new RevealOpposition(upper, lower, state.FoesRemaining, false));
			ViewSequencer.Instance.EnqueueState(new Delay(1.0f));
			ViewSequencer.Instance.EnqueueState(new RevealSideJobsShowdown());

			End();
		}

		private bool CheckShowdownEnabled(int showdownIdx)
		{
			GameState state = Session.Instance.GameState;
			for (int ii = 0; ii < state.SideJobsOptions.Showdowns.Length; ii++)
			{
				if (state.SideJobsOptions.Showdowns[ii] == showdownIdx)
					return true;
			}
			return false;
		}

		private bool CheckCardEnabled(int cardId)
		{
			GameState state = Session.Instance.GameState;
			for (int ii = 0; ii < state.SideJobsOptions.Cards.Length; ii++)
			{
				if (state.SideJobsOptions.Cards[ii] == cardId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the first count positions of a random permutation of cardSet's indices and appends
		/// the card ids found there. For example, a bucket [10, 14, 22] with permutation [2, 0, 1]
		/// and count 2 appends 22 then 10. A count of 0 appends nothing.
		/// </summary>
		private void SelectCards(List<int> cardSet, int count, ref List<int> selections)
		{
			Session session = Session.Instance;
			List<int> random = new List<int>(cardSet.Count);
			session.GetRandomPermutation(cardSet.Count, ref random);
			for (int ii = 0; ii < count; ii++)
			{
				int selection = random[ii];
				selections.Add(cardSet[selection]);
			}
		}
	}
}
