// The play-side state sequencer: runs the game-logic PlayStateNodes; payloads reach its current state through Session.Bridge.
using System.Collections.Generic;
using MIMELIO.Gameplay;

namespace MIMELIO.Flow
{
	public class PlaySequencer : StateSequencer<PlayStateNode>
	{
		public static PlaySequencer Instance { get; private set; }

		public PlaySequencer()
		{
			Instance = this;
		}

		public void DiscardInstance()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		// Staged states in the order they were staged (the order they will run in), for saving a game.
		public List<PlayStateNode> GetStagedStates()
		{
			var states = new List<PlayStateNode>(_stagingStack);
			states.Reverse();
			return states;
		}

		// Replaces the staged states with the given ones, in the order GetStagedStates lists them.
		public void SetStagedStates(List<PlayStateNode> states)
		{
			_stagingStack.Clear();
			for (int i = 0; i < states.Count; ++i)
			{
				states[i].Sequencer = this;
				_stagingStack.Push(states[i]);
			}
		}

		// Queued states from the front (next to run) to the back.
		public List<PlayStateNode> GetSequenceStates()
		{
			return new List<PlayStateNode>(_sequenceDeque);
		}

		public void SetSequenceStates(List<PlayStateNode> states)
		{
			_sequenceDeque.Clear();
			for (int i = 0; i < states.Count; ++i)
			{
				states[i].Sequencer = this;
				_sequenceDeque.AddBack(states[i]);
			}
		}
	}
}
