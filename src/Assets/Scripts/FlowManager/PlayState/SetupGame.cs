/*
 * Builds the opening state of a game. It fills TurnOrder, clears and starts the game log and
 * queues the hero view. It then stages, in this order: the book-specific setup (side jobs or
 * opposition), the range-six rule, the starting hand draws for the player count, the starting fate
 * for the difficulty and pre-game planning. Draw piles for every character are filled before the
 * draws are staged.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class SetupGame : PlayStateNode
	{
		public override void Start()
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;

			//Generate the turn order
			if(gameState.NumberOfPlayers == 2)
			{
				// With two players the order is fixed: one turn each, both for character 0.
				gameState.TurnOrder.Add(new Turn(0, 0));
				gameState.TurnOrder.Add(new Turn(1, 0));
			}
			else
			{
				// For any other player count, every character of every player gets one turn.
				List<Turn> combined = new List<Turn>();
				for(int player = 0; player < gameState.Players.Length; ++player)
				{
					for(int character = 0; character < gameState.Players[player].Characters.Length; ++character)
					{
						combined.Add(new Turn(player, character));
					}
				}

				List<int> permutation = new List<int>(combined.Count);
				session.GetRandomPermutation(combined.Count, ref permutation);
				// Each pass takes a random remaining entry and removes it, so every turn appears
				// exactly once in TurnOrder.
				while(combined.Count > 0)
				{
					int index = session.GetRandom(0, combined.Count);
					gameState.TurnOrder.Add(combined[index]);
					combined.RemoveAt(index);
				}
			}

			GameLog.Instance.Clear();
			GameLog.Instance.LogStartGame(gameState.NumberOfPlayers, gameState.BookId, gameState.GameType);

			ViewSequencer.Instance.EnqueueState(new ShowHeroes());

			if(gameState.BookId == BookId.SideJobs)
			{
				StageState(new PlayState.InitializeSideJobs());
			}
			else
			{
				StageState(new PlayState.InitializeOpposition());
			}

			StageState(new PlayState.EnforceRangeSixRule());

			//Draw each character's hand
			for(int i = 0; i < gameState.NumberOfPlayers; ++i)
			{
				Character[] characters = gameState.Players[i].Characters;
				for(int j = 0; j < characters.Length; ++j)
				{
					characters[j].FillDrawPile();
				}
			}

			// Hand sizes depend on the player count: 6 (or 7 with SolitaireExtraCard) for each of
			// the first three turns of player 0, 9 for two players after consolidating their draw
			// piles, and 7, 5 or 4 for three, four or five players. For two to five players the
			// draws go to character 0 of each turn's player. Any other count draws nothing here.
			switch(gameState.NumberOfPlayers)
			{
				case 1:
					int startingHandSize = 6;
					if(gameState.SolitaireExtraCard)
					{
						++startingHandSize;
					}
					for(int i = 0; i < 3; ++i)
					{
						StageState(new DrawCards(0, gameState.TurnOrder[i].CharacterIdx, startingHandSize));
					}

					break;

				case 2:
					for(int i = 0; i < 2; ++i)
					{
						gameState.Players[i].ConsolidateDrawPile();
						StageState(new DrawCards(gameState.TurnOrder[i].PlayerIdx, 0, 9));
					}
					break;

				case 3:
					for(int i = 0; i < 3; ++i)
					{
						StageState(new DrawCards(gameState.TurnOrder[i].PlayerIdx, 0, 7));
					}
					break;

				case 4:
					for(int i = 0; i < 4; ++i)
					{
						StageState(new DrawCards(gameState.TurnOrder[i].PlayerIdx, 0, 5));
					}
					break;

				case 5:
					for(int i = 0; i < 5; ++i)
					{
						StageState(new DrawCards(gameState.TurnOrder[i].PlayerIdx, 0, 4));
					}
					break;

				default:
					break;
			}

			// Starting fate is 13, 8 or 4 by difficulty; a difficulty not listed stages no fate.
			switch(gameState.Difficulty)
			{
				case Difficulty.Apprentice:
					StageState(new AdjustAvailableFate(13, true));
					break;

				case Difficulty.Wizard:
					StageState(new AdjustAvailableFate(8, true));
					break;

				case Difficulty.Merlin:
					StageState(new AdjustAvailableFate(4, true));
					break;
			}

			StageState(new PreGamePlanning());
			End();
		}
	}
}
