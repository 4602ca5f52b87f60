/*
 * Runs a stunt that moves all damage from one target card to another. Start registers the message
 * handlers, then shows a PromptMoveAllDamageSelect on the local active player's client and a wait
 * message everywhere else. A MoveDamagePlayed message finishes the state on every client, either
 * moving the damage or cancelling the stunt when the payload is skipped.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayFocusOurEfforts : PlayStateNode
	{
		public PlayFocusOurEfforts(CharacterId characterId)
		{
			this._characterId = characterId;
		}

		public override void Start()
		{
			this.RegisterHandlers(this);
			Session session = Session.Instance;
			if (session.ActivePlayerIsLocal)
			{
				this._promptOrWaitState = new PromptMoveAllDamageSelect(this._characterId);
				ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
			}
			else
			{
				// The wait text gets two arguments, the acting character's localized nickname and
				// the stunt title.
				string characterDeckKey = StaticData.CharacterDecks[(int)this._characterId].StringKey;
				string nickname = MIMELIO.Core.LocalizationManager.GetString(StringDomain.CharDeck, characterDeckKey + "-Nickname");
				string localizedFocusOurEffortsKey = MIMELIO.Core.LocalizationManager.GetString(StringDomain.CharDeck, "AL-Stunt-Title");
				this._promptOrWaitState = new WaitWithMessage("Play-Wait-Play-Card", new string[]
				{
					nickname,
					localizedFocusOurEffortsKey
				});
				ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
			}
		}

		public override void EndGame()
		{
			// Only a remote-turn instance tears itself down here, ending its wait view first; when
			// the active player is local, the state keeps running.
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				if (this._promptOrWaitState != null)
				{
					this._promptOrWaitState.End();
					this._promptOrWaitState = null;
				}
				base.End();
			}
		}

		public void HandleMessage(MoveDamagePlayed payload)
		{
			if (!payload.Skip)
			{
				GameState gameState = Session.Instance.GameState;
				if (this._characterId == CharacterId.AnastasiaLuccio)
				{
					Character character = gameState.GetCharacterForId(this._characterId);
					character.StuntUsed = true;
				}
				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(this._characterId, true));
				TargetCard fromCard = gameState.BookDeck.Cards[payload.FromCardId];
				TargetState fromState = gameState.FindTargetState(payload.FromCardId);
				// The damage is captured before the heal call, so the amount applied to the
				// destination is the source's damage at the time of the move; for example, 3
				// damage on the source puts 3 on the destination.
				int damageAmount = fromState.Damage;
				GameLog.Instance.LogMoveDamage(this._characterId, payload.FromCardId, payload.ToCardId, damageAmount);
				PlayerActionHelper.HealTarget(fromCard, fromState, fromState.Damage);
				TargetCard toCard = gameState.BookDeck.Cards[payload.ToCardId];
				TargetState toState = gameState.FindTargetState(payload.ToCardId);
				PlayerActionHelper.DamageTarget(toCard, toState, damageAmount);
				PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			}
			else
			{
				PlayerActionHelper.CancelStuntUse();
			}
			// The prompt or wait view is ended on both the move path and the skip path, so it is
			// not left on screen either way.
			if (this._promptOrWaitState != null)
			{
				this._promptOrWaitState.End();
			}
			base.End();
		}

		[SerializeField]
		private CharacterId _characterId;

		private ViewStateNode _promptOrWaitState;
	}
}
