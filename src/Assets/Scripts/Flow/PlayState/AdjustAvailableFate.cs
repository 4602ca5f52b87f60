// Adds (or, with a negative amount, takes away) available fate, kept between 0 and 13, and shows the new amount.
using System;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class AdjustAvailableFate : PlayStateNode
	{
		private const int MaxFate = Constants.TotalFate;

		[SerializeField]
		private int _amount;

		[SerializeField]
		private bool _immediate;

		public AdjustAvailableFate(int amount, bool immediate = false)
		{
			_amount = amount;
			_immediate = immediate;
		}

		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;
			// Clamped to the range 0..MaxFate, so an amount that overshoots in either direction
			// stops at the bound instead of failing.
			int newFate = Math.Max(0, Math.Min(gameState.AvailableFate + _amount, MaxFate));
			gameState.AvailableFate = newFate;
			// Spent fate is always the complement, so available plus spent equals MaxFate after
			// this node runs.
			gameState.SpentFate = MaxFate - newFate;
			ViewSequencer.Instance.EnqueueState(new ShowFateChange(newFate, _immediate));
			End();
		}
	}
}
