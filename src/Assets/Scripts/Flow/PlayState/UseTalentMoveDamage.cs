/*
 * Runs a talent that moves damage from one target card to another, with the player choosing both
 * cards. Start registers the message handler and queues either a selection prompt for a local
 * active player or a wait view for a remote one. The node then stays active until a
 * MoveDamagePlayed message arrives. Unless that message says the talent was skipped, it heals the
 * source card and damages the destination card before ending the view and the node.
 */
using MIMELIO.Core;
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    /// <summary>
    /// Waits for a local player to click a target and then tells the gameplay system to apply the effect.
    /// </summary>
    [System.Serializable]
    public class UseTalentMoveDamage : PlayStateNode
    {
        [SerializeField]
        private CharacterId _characterId;

        [SerializeField]
        private TargetType _fromType;

        /// <summary>
        /// Amount healed from the source card; _toDamage is the amount added to the destination
        /// card, and the two are applied separately.
        /// </summary>
        [SerializeField]
        private int _fromDamage;

        [SerializeField]
        private TargetType _toType;

        [SerializeField]
        private int _toDamage;

        /// <summary>
        /// Forwarded unchanged to the selection prompt; this node does not read it or
        /// _targetHighest itself.
        /// </summary>
        [SerializeField]
        private bool _sourceHighest;

        [SerializeField]
        private bool _targetHighest;

        private ViewStateNode _promptOrWaitState;

        public UseTalentMoveDamage(CharacterId characterId, TargetType fromType, int fromDamage, TargetType toType, int toDamage, bool sourceHighest, bool targetHighest)
        {
            _characterId = characterId;
            _fromType = fromType;
            _fromDamage = fromDamage;
            _toType = toType;
            _toDamage = toDamage;
            _sourceHighest = sourceHighest;
            _targetHighest = targetHighest;
        }

        public override void Start()
        {
            // Registers the handler before any view is queued so a MoveDamagePlayed reply is never
            // missed.
            this.RegisterHandlers<UseTalentMoveDamage>(this);

            Session session = Session.Instance;
          
            if (session.ActivePlayerIsLocal)
            {
                _promptOrWaitState = new PromptMoveDamageSelect(_characterId, _fromType, _fromDamage, _toType, _toDamage, _sourceHighest, _targetHighest);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
            else
            {
                _promptOrWaitState = new WaitForRemoteTalent(_characterId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
        }

        public override void EndGame()
        {
            // Only a remote active player's wait is ended here; with a local active player the
            // prompt and this node stay running.
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                if (_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                    _promptOrWaitState = null;
                }
                End();
            }
        }

        public void HandleMessage(MoveDamagePlayed payload)
        {
            // A skipped talent changes no damage, but the view and the node are still ended below.
            if (!payload.Skip)
            {
                GameState gameState = Session.Instance.GameState;

                // Healing runs before damage. Each step logs, looks up the card and its board
                // state by id, then applies the change through PlayerActionHelper.
                GameLog.Instance.LogHealTarget(_characterId, payload.FromCardId, _fromDamage);
                TargetCard targetCard = gameState.BookDeck.Cards[payload.FromCardId];
                TargetState targetState = gameState.FindTargetState(payload.FromCardId);
                PlayerActionHelper.HealTarget(targetCard, targetState, _fromDamage);

                GameLog.Instance.LogDamageTarget(_characterId, payload.ToCardId, _toDamage);
                targetCard = gameState.BookDeck.Cards[payload.ToCardId];
                targetState = gameState.FindTargetState(payload.ToCardId);
                PlayerActionHelper.DamageTarget(targetCard, targetState, _toDamage);
            }

            if (_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }

            End();
        }        
    }
}
