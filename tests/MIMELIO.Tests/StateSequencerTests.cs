/*
 * Tests StateSequencer with a Step state that logs its name on Start, stages its child steps and
 * then ends at once. The first test checks that staged steps run right after their parent, ahead
 * of queued states, and that a locked state holds the sequencer until unlocked. The second checks
 * that a state ended before it starts is skipped.
 */
using System.Collections.Generic;
using MIMELIO.Gameplay;
using Xunit;

namespace MIMELIO.Tests
{
	public class StateSequencerTests
	{
		private class Step : State<Step>
		{
			private readonly List<string> _log;
			private readonly string _name;
			private readonly Step[] _staged;

			public Step(List<string> log, string name, params Step[] staged)
			{
				_log = log;
				_name = name;
				_staged = staged;
			}

			public override void Start()
			{
				_log.Add(_name);
				foreach (var s in _staged)
				{
					// Staging comes before End, so these children are run before the next queued
					// state.
					StageState(s);
				}
				End();
			}
		}

		[Fact]
		public void StagedStatesRunBeforeTheQueueInStagingOrderAndLockedStatesWait()
		{
			var log = new List<string>();
			var sequencer = new StateSequencer<Step>();
			sequencer.EnqueueState(new Step(log, "a", new Step(log, "a1"), new Step(log, "a2")));
			sequencer.EnqueueState(new Step(log, "b"));

			for (int i = 0; i < 10; i++)
			{
				sequencer.AdvanceIfReady();
			}
			Assert.Equal(new[] { "a", "a1", "a2", "b" }, log);

			var locked = new Step(log, "c");
			sequencer.EnqueueState(locked);
			sequencer.EnqueueState(new Step(log, "d"));
			locked.Lock("animating");
			sequencer.AdvanceIfReady();
			sequencer.AdvanceIfReady();
			// Even after two advances while locked, c stays current and d has not started.
			Assert.Same(locked, sequencer.CurrentState);
			locked.Unlock();
			sequencer.AdvanceIfReady();
			Assert.Equal("d", log[log.Count - 1]);
		}

		[Fact]
		public void AStateEndedBeforeItStartsIsSkipped()
		{
			var log = new List<string>();
			var sequencer = new StateSequencer<Step>();
			var skipped = new Step(log, "skipped");
			sequencer.EnqueueState(skipped);
			sequencer.EnqueueState(new Step(log, "next"));
			// Ending before any advance means Start never runs, so "skipped" is never logged.
			skipped.End();
			sequencer.AdvanceIfReady();
			Assert.Equal(new[] { "next" }, log);
		}
	}
}
