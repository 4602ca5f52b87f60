/*
 * Runs a talent that deals damage to one target card, chosen automatically from the first column
 * that holds an active card of the requested type. Start registers the message handler and asks
 * FindTargets for the nearest such column, scanning from slot 0 when forward is set and down from
 * slot 5 otherwise. A single eligible card is damaged at once and the node ends. When both rows
 * qualify, BreakTie queues a prompt for a local active player or a wait view for a remote one, and
 * the node stays active until HandleMessage receives the chosen card, damages it, ends the view
 * and ends itself.
 */
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using CharacterId = MIMELIO.CharacterId;

namespace MIMELIO.Flow.PlayState
{
    /// <summary>
    /// Waits for a local player to click a target and then tells the gameplay system to apply the effect.
    /// </summary>
    [System.Serializable]
    public class UseOneDamageTalent : PlayStateNode
    {
        /// <summary>
        /// Character whose talent is used; it is passed to the damage-eligibility check, the game
        /// log and the prompt or wait view.
        /// </summary>
        [SerializeField]
        private CharacterId _characterId;

        /// <summary>
        /// True scans columns from slot 0 upward; false scans from slot 5 down to 0.
        /// </summary>
        [SerializeField]
        private bool _forward;

        [SerializeField]
        private TargetType _targetType;
        
        /// <summary>
        /// Set only by BreakTie; while true, Start leaves the node running so HandleMessage can end
        /// it once a choice arrives.
        /// </summary>
        [SerializeField]
        private bool _breakTie;

        [SerializeField]
        private int _damage;
        
        /// <summary>
        /// Prompt or wait view queued by BreakTie; HandleMessage and EndGame end it and clear it.
        /// </summary>
        private ViewStateNode _promptOrWaitState;
        
        /// <summary>
        /// Uses the default damage of one, so this matches the four-argument overload called with
        /// damage 1.
        /// </summary>
        public UseOneDamageTalent(CharacterId characterId, bool forward, TargetType type)
        {
            _characterId = characterId;
            _forward = forward;
            _targetType = type;
            _damage = 1;
        }

        public UseOneDamageTalent(CharacterId characterId, bool forward, TargetType type, int damage)
        {
            _characterId = characterId;
            _forward = forward;
            _targetType = type;
            _damage = damage;
        }

        public override void Start()
        {
            // Registration comes before any branch so an incoming OneDamageTalentPlayed message
            // reaches HandleMessage when a tie is pending.
            this.RegisterHandlers<UseOneDamageTalent>(this);
            
            // Look for an eligible target in the first column holding a card of the right type.  If none is
            // found, end this node.
            if (FindTargets(_targetType, _forward, _characterId, _damage, out TargetState upperTargetState, out TargetState lowerTargetState))
            {
                // If both rows hold an eligible target, let the active player pick one.
                if (upperTargetState != null && lowerTargetState != null)
                {
                    BreakTie(upperTargetState, lowerTargetState);
                }
                // Only the upper row holds an eligible target, apply it
                else if (upperTargetState != null)
                {
                    ApplyEffect(upperTargetState.CardId);
                }
                // Only the lower row holds an eligible target, apply it
                else if (lowerTargetState != null)
                {
                    ApplyEffect(lowerTargetState.CardId);
                }
            }

            // A tie defers the end to HandleMessage. With zero or one eligible target the node
            // ends here, after any damage has been applied.
            if (!_breakTie)
            {
                // Otherwise, end
                End();
            }
        }

        public override void EndGame()
        {
            // Only a remote active player's wait view is torn down here; with a local active
            // player this node is left running.
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                if (_promptOrWaitState!= null)
                {
                    _promptOrWaitState.End();
                    _promptOrWaitState = null;
                }
                End();
            }
        }

        /// <summary>
        /// Returns true when at least one of the two outputs holds a card that can take the damage.
        /// Example: forward scanning finds a matching card only in the lower row of column 2; if it
        /// can take the damage, lowerTargetState is set, upperTargetState stays null and the result
        /// is true.
        /// </summary>
        public static bool FindTargets(TargetType type, bool forward, CharacterId characterId, int damage, out TargetState upperTargetState, out TargetState lowerTargetState)
        {
            upperTargetState = null;
            lowerTargetState = null;
            bool atLeastOneTypeMatch = false;
            bool foundEligibleTarget = false;

            if (forward)
            {
                // The loop stops at the first column with any type match, so later columns are
                // never checked, even if the matches in that column turn out to be unable to take
                // the damage.
                for (int i = 0; i < GameState.MaxTargetSlots && !atLeastOneTypeMatch; i++)
                {
                    // Look for an upper and/or lower target in this slot
                    atLeastOneTypeMatch = FindColumnTargets(i, type, characterId, out upperTargetState, out lowerTargetState);
                }
            }
            else
            {
                for (int i = 5; i >= 0 && !atLeastOneTypeMatch; i--)
                {
                    // Look for an upper and/or lower target in this slot
                    atLeastOneTypeMatch = FindColumnTargets(i, type, characterId, out upperTargetState, out lowerTargetState);
                }
            }

            // A non-null output means only a type match at this point. The block below clears any
            // output that can't take the damage and keeps foundEligibleTarget true if either one
            // remains.
            if (atLeastOneTypeMatch)
            {
                // Keep only the targets that can receive the damage
                if(upperTargetState != null)
                {
                    foundEligibleTarget = CanReceiveDamage(upperTargetState, characterId, damage);
                    if(!foundEligibleTarget)
                    {
                        upperTargetState = null;
                    }
                }
                if(lowerTargetState != null)
                {
                    bool lowerTargetEligible = CanReceiveDamage(lowerTargetState, characterId, damage);
                    // OR-ing keeps a true result from the upper row when the lower target is
                    // rejected.
                    foundEligibleTarget |= lowerTargetEligible;
                    if(!lowerTargetEligible)
                    {
                        lowerTargetState = null;
                    }
                }
            }

            return foundEligibleTarget;
        }

        /// <summary>
        /// Checks both rows of one column and reports each active card of the requested type.
        /// Returns true if either row matches, so the caller can stop scanning.
        /// </summary>
        private static bool FindColumnTargets(int column, TargetType type, CharacterId characterId, out TargetState upperTargetState, out TargetState lowerTargetState)
        {
            GameState gameState = Session.Instance.GameState;
            TargetState upperState = gameState.GetTargetState(TargetRow.Upper, column);
            TargetState lowerState = gameState.GetTargetState(TargetRow.Lower, column);

            upperTargetState = null;
            lowerTargetState = null;
            bool foundMatch = false;

            if (IsRightType(upperState, type))
            {
                upperTargetState = upperState;
                foundMatch = true;
            }

            if (IsRightType(lowerState, type))
            {
                lowerTargetState = lowerState;
                foundMatch = true;
            }

            return foundMatch;
        }

        private static bool IsRightType(TargetState targetState, TargetType targetType)
        {
            // Empty slots and inactive cards never match; otherwise the card's type is read from
            // the book deck by card id.
            return (targetState != null)
                && !targetState.Inactive
                && (Session.Instance.GameState.BookDeck.Cards[targetState.CardId].Type == targetType);

        }

        private static bool CanReceiveDamage(TargetState targetState, CharacterId characterId, int damage = 1)
        {
            // Passes the card's current damage together with the new amount, so the game state can
            // judge whether the effect may add that much.
            return Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, characterId, targetState.Damage, damage);
        }

        private void ApplyEffect(int targetCardId)
        {
            GameState gameState = Session.Instance.GameState;
            TargetCard targetCard = gameState.BookDeck.Cards[targetCardId];
            TargetState targetState =  gameState.FindTargetState(targetCardId);

            // The damage is logged before it is applied, using the stored talent amount rather
            // than anything taken from the target.
            GameLog.Instance.LogDamageTarget(_characterId, targetCardId, _damage);
            Gameplay.PlayerActionHelper.DamageTarget(targetCard, targetState, _damage);
        }

        private void BreakTie(TargetState upperTargetState, TargetState lowerTargetState)
        {                        
            Session session = Session.Instance;
            if (session.ActivePlayerIsLocal)
            {
                // Only the local active player gets a prompt offering both card ids; a remote
                // player's choice arrives later as a message.
                _promptOrWaitState = new PromptOneDamageTalent(_characterId, _targetType, upperTargetState.CardId, lowerTargetState.CardId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
            else
            {
                _promptOrWaitState = new WaitForRemoteTalent(_characterId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
            // Keeps Start from ending the node once it returns.
            _breakTie = true;
        }

        public void HandleMessage(Net.Payload.OneDamageTalentPlayed message)
        {
            // The card id comes from the message, so the same path applies a choice made locally
            // or by a remote player.
            ApplyEffect(message.TargetCardId);

            if (_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }

            End();
        }        
    }
}
