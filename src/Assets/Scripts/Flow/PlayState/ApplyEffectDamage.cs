// Deals hits (a foe) or clues (a case) from a card effect to one target card, if it is still on the table and can be damaged by effects.
using MIMELIO.Data;
using MIMELIO.Gameplay;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class ApplyEffectDamage : PlayStateNode
	{
		[SerializeField]
		private int _targetCardId;

		[SerializeField]
		private int _damage;

		public ApplyEffectDamage(int targetCardId, int damage)
		{
			_targetCardId = targetCardId;
			_damage = damage;
		}

		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;
			TargetState targetState = gameState.FindTargetState(_targetCardId);
			if (targetState != null
				&& !targetState.Inactive
				&& gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, _damage))
			{
				TargetCard card = gameState.BookDeck.Cards[_targetCardId];
				GameLog.Instance.LogDamageTarget(gameState.ActiveCharacterId, _targetCardId, _damage);
				PlayerActionHelper.DamageTarget(card, targetState, _damage);
			}
			End();
		}
	}
}
