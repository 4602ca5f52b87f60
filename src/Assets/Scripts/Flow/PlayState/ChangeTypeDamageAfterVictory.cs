/*
 * Changes damage on target cards of one TargetType by a fixed amount: a positive _adjustment
 * damages and a negative one heals. If no target in the upper or lower row qualifies, the node
 * ends at once. With _all set, every qualifying target is changed without a prompt. Otherwise the
 * local active player picks one through PromptPickTargetForDamage while other clients wait, and
 * the TargetSelected reply is applied before the node ends.
 */
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class ChangeTypeDamageAfterVictory : PlayStateNode
    {
        [SerializeField]
        private TargetType _targetType;

        /// <summary>
        /// This is a signed amount: for example, -2 heals two damage and 3 deals three.
        /// </summary>
        [SerializeField]
        private int _adjustment;

        [SerializeField]
        private bool _all;

        private ViewStateNode _waitState;

        public ChangeTypeDamageAfterVictory(TargetType targetType, int adjustment, bool all)
        {
            _targetType = targetType;
            _adjustment = adjustment;
            _all = all;
        }

        public override void Start()
        {
            this.RegisterHandlers();

            if(ValidTargetsRemaining())
            {
                if(_all)
                {
                    GameState gameState = Session.Instance.GameState;
                    for(int i = 0; i < GameState.MaxTargetSlots; ++i)
                    {
                        if(IsValidTarget(gameState.GetTargetState(TargetRow.Upper, i), _targetType))
                        {
                            ApplyEffect(gameState.GetTargetState(TargetRow.Upper, i).CardId);
                        }

                        if(IsValidTarget(gameState.GetTargetState(TargetRow.Lower, i), _targetType))
                        {
                            ApplyEffect(gameState.GetTargetState(TargetRow.Lower, i).CardId);
                        }
                    }

                    End();
                }
                else
                {
                    PromptForTarget();
                }
            }
            else
            {
                End();
            }
        }

        /// <summary>
        /// Resuming skips both the _all branch and the check for valid targets, and goes straight
        /// back to the target prompt.
        /// </summary>
        protected override void Restart()
        {
            this.RegisterHandlers();

            PromptForTarget();
        }

        public override void EndGame()
        {
            if(!Session.Instance.ActivePlayerIsLocal)
            {
                if(_waitState != null)
                {
                    _waitState.End();
                    _waitState = null;
                }

                End();
            }
        }

        private void PromptForTarget()
        {
            Session session = Session.Instance;
            if(session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptPickTargetForDamage(_targetType, _adjustment));
            }
            else
            {
                _waitState = new WaitWithMessage("Play-Wait-Select-Target", session.GameState.ActiveCharacterId);
                ViewSequencer.Instance.EnqueueState(_waitState);
            }
        }

        private bool ValidTargetsRemaining()
        {
            GameState gameState = Session.Instance.GameState;

            // Scans slot indices 0 to MaxTargetSlots - 1 in both rows and stops at the first valid
            // target.
            for(int i = 0; i < GameState.MaxTargetSlots; ++i)
            {
                if(IsValidTarget(gameState.GetTargetState(TargetRow.Upper, i), _targetType) || IsValidTarget(gameState.GetTargetState(TargetRow.Lower, i), _targetType))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsValidTarget(TargetState targetState, TargetType type)
        {
            // Empty or inactive slots never qualify.
            if(targetState == null || targetState.Inactive)
            {
                return false;
            }

            GameState gameState = Session.Instance.GameState;
            TargetCard card = gameState.BookDeck.Cards[targetState.CardId];

            if(card.Type != type)
            {
                return false;
            }

            // A target whose damage already reaches its card value is excluded, for example damage
            // 4 on a card of value 4.
            if(targetState.Damage >= card.Value)
            {
                return false;
            }

            // Positive amounts ask whether the active character's effect may damage the target.
            // Zero or negative amounts ask whether it may be healed.
            if(_adjustment > 0)
            {
                return gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, _adjustment);
            }
            else
            {
                return gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
            }
        }

        public void HandleMessage(TargetSelected message)
        {
            if(_waitState != null)
            {
                _waitState.End();
                _waitState = null;
            }

            ApplyEffect(message.TargetId);

            End();
        }

        /// <summary>
        /// Rechecks the heal or damage rule before changing anything, so a target that fails it is
        /// left untouched and nothing is logged.
        /// </summary>
        private void ApplyEffect(int targetId)
        {
            GameState gameState = Session.Instance.GameState;
            TargetCard card = gameState.BookDeck.Cards[targetId];
            TargetState targetState = gameState.FindTargetState(targetId);

            if(_adjustment < 0)
            {
                if(gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage))
                {
                    // The heal amount is the negated adjustment, so an adjustment of -2 logs and
                    // heals 2.
                    GameLog.Instance.LogHealTarget(gameState.ActiveCharacterId, targetId, -_adjustment);
                    PlayerActionHelper.HealTarget(card, targetState, -_adjustment);
                }
            }
            else
            {
                if(gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, _adjustment))
                {
                    GameLog.Instance.LogDamageTarget(gameState.ActiveCharacterId, targetId, _adjustment);
                    PlayerActionHelper.DamageTarget(card, targetState, _adjustment);
                }
            }
        }
    }
}
