/*
 * Lets the active player spread an action card's damage over eligible target cards through the
 * Luccio distributor, then plays the card. Start enables zooming, offers Molly's talent under
 * narrow conditions and activates the distributor. A Done message turns the nonzero allocations
 * into a play message, and fires Michael's talent if any used target lies outside the card's
 * normal range. CancelHandCard returns to action selection unless the card is locked. Choosing
 * Molly's talent ends the node without playing the card. Cleanup always deactivates the
 * distributor, removes the Molly talent button and turns zoom off.
 */
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.UI;
using UnityEngine;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Waits for someone to finish playing an action card on one or more targets. Enables selection of targets and a
    /// Luccio target distributor. When the local player is ready delegates to play action card on targets.
    /// </summary>
    public class DistributeHitsToActionCardTargets : ViewStateNode
    {
        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly TargetType _targetType;
        private readonly int _cardId;
        private readonly bool _ignoreFate;

        private int _damage;
        private int _normalRangeTargetsRemaining;
        private int _baseRange;
        private int _maxRange;
        private readonly ActionCard _action;

        public DistributeHitsToActionCardTargets(int playerIdx, CharacterId deckId, int cardId, TargetType targetType, int damage, int minDamagePerTarget, bool ignoreFate = false)
        {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _targetType = targetType;
            _cardId = cardId;
            _ignoreFate = ignoreFate;
            _damage = damage;
            // The action card is looked up once by deck and card id; Start reads it to see whether
            // dice rolls are needed.
            _action = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
        }

        public override void Start()
        {
            this.RegisterHandlers<DistributeHitsToActionCardTargets>(this);

            GameState gameState = Session.Instance.GameState;
            Table table = Table.Instance;

            table.TargetBoard.CanZoom = true;

            // If the action card is locked, requires a dice roll and Molly is active with her talent ready, display the option to use Molly's talent
            if (gameState.ActionCardLocked && _action.RequiresDiceRolls && gameState.IsCharacterActive(CharacterId.MollyCarpenter) &&
                gameState.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
            {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }

            // The distributor is given the full damage total and the target type; it holds the
            // per-target allocations read back in HandleMessage(Done).
            table.LuccioDistributor.Activate(_deckId, _cardId, _damage, _targetType, _ignoreFate);
        }

        protected override void Cleanup()
        {
            // Runs for every exit path, whether Done, cancel or Molly's talent, so the distributor
            // never stays active after this node.
            EndInteraction();
            Table.Instance.TargetBoard.CanZoom = false;
        }

        private void OnMollyTalentRequest()
        {
            Session session = Session.Instance;
            if (session.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
            {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }

            // A broadcast request replaces playing the card; no PlayHandCardOnTargetsWithDamage is
            // sent on this path.
            session.Bridge.BroadcastMessage(new MollyTalentRequested());

            // Instead of continuing, jump here and end right away
            End();
        }

        private void EndInteraction()
        {
            Table table = Table.Instance;
            if (Session.Instance.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
            {
                table.DisableFireTalent(CharacterId.MollyCarpenter);
            }

            table.LuccioDistributor.Deactivate();
        }

        public void HandleMessage(Done message)
        {
            LuccioDistributor distributor = Table.Instance.LuccioDistributor;
            List<LuccioDistributor.EligibleTarget> eligibleTargets = distributor.EligibleTargets;
            // Collects only targets with a positive allocation. Example: allocations of 2, 0 and 1
            // produce two entries, with damage 2 and 1.
            List<TargetAndDamage> usedTargetsAndDamage = new List<TargetAndDamage>();

            Session session = Session.Instance;
            GameState gameState = session.GameState;

            // Check if Michael's talent should be fired
            bool checkMichael = gameState.IsCharacterActive(CharacterId.MichaelCarpenter) &&
                                gameState.TalentForCharacterIsReady(CharacterId.MichaelCarpenter);

            bool foundOutlyingTarget = false;

            for (int i = 0; i < eligibleTargets.Count; i++)
            {
                LuccioDistributor.EligibleTarget eligibleTarget = eligibleTargets[i];
                if (eligibleTarget.Allocation > 0)
                {
                    usedTargetsAndDamage.Add(new TargetAndDamage
                    {
                        CardId = eligibleTarget.TargetCard.Id,
                        Damage = eligibleTarget.Allocation
                    });

                    if (checkMichael && PlayerActionHelper.IsTargetOutsideNormalActionRange(eligibleTarget.TargetCard.Id, _deckId, _cardId))
                    {
                        foundOutlyingTarget = true;
                    }
                }
            }

            if (foundOutlyingTarget)
            {
                // Sent before the play message, so Michael's talent is announced ahead of the card
                // being played on targets.
                session.Bridge.BroadcastMessage(new MichaelTalentFired());
            }

            session.Bridge.BroadcastMessage(new PlayHandCardOnTargetsWithDamage(_deckId, _cardId, usedTargetsAndDamage));
            // The hand card is unfocused after the play broadcast, and this node ends without
            // waiting for the result.
            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            End();
        }

        public void HandleMessage(CancelHandCard message)
        {
            // A locked action card can't be cancelled, so the message is ignored and the node
            // stays active.
            if (Session.Instance.GameState.ActionCardLocked)
            {
                return;
            }

            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            // Returns control to action selection for the same player, after unfocusing the card.
            ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
            End();
        }
    }
}
