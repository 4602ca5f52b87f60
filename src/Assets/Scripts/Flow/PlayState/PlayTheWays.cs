/*
 * Lets the active player move target cards within a single row as many times as wanted. The first
 * move may be in any row; from then on the row is locked to the last moved row, and each CardMoved
 * applies the move, logs it, shows it and reopens the local prompt with that lock. The node ends
 * only on a CardMoved marked Skip. A remote turn shows a wait message for the whole time. The lock
 * state is serialized so Restart resumes with the same row restriction.
 */
using System;
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Events;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayTheWays : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;
        /// <summary>
        /// Tells Restart whether to reopen the prompt locked to _lockedTargetRow or unrestricted
        /// with TargetRow.Undefined.
        /// </summary>
        [SerializeField] bool _hasMovedCards;
        [SerializeField] TargetRow _lockedTargetRow;

        /// <summary>
        /// The wait view on a remote turn; on a local turn it is null after each prompt, so the
        /// prompt itself is not tracked here.
        /// </summary>
        ViewStateNode _promptOrWaitState;

        public PlayTheWays(CharacterId characterId)
        {
            _characterId = characterId;
            _hasMovedCards = false;
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var session = Session.Instance;

            if (session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptMoveTargetCardWithinRow(TargetRow.Undefined));
            }
            else
            {
                _promptOrWaitState = new WaitWithMessage("Play-Wait-Move-Card", _characterId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
        }

        /// <summary>
        /// Rebuilds the view after a resume: a local player gets the prompt, locked if a move was
        /// already made, and a remote player gets a new wait view.
        /// </summary>
        protected override void Restart()
        {
            this.RegisterHandlers(this);

            var session = Session.Instance;

            if (session.ActivePlayerIsLocal)
            {
                _promptOrWaitState = null;

                if (_hasMovedCards)
                {
                    ViewSequencer.Instance.EnqueueState(new PromptMoveTargetCardWithinRow(_lockedTargetRow));
                }
                else
                {
                    ViewSequencer.Instance.EnqueueState(new PromptMoveTargetCardWithinRow(TargetRow.Undefined));
                }
            }
            else
            {
                _promptOrWaitState = new WaitWithMessage("Play-Wait-Move-Card", _characterId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
        }

        public override void EndGame()
        {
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

        bool FilterAnySource(TargetState targetState)
        {
            return true;
        }

        bool FilterLockedRowSource(TargetState targetState)
        {
            var game = Session.Instance.GameState;

            TargetRow targetRow;
            int slotIdx;
            game.FindTargetCard(targetState.CardId, out targetRow, out slotIdx);

            return targetRow == _lockedTargetRow;
        }

        bool FilterDestination(int sourceCardId, TargetState targetState)
        {
            var game = Session.Instance.GameState;

            TargetRow sourceTargetRow;
            int sourceSlotIdx;
            game.FindTargetCard(sourceCardId, out sourceTargetRow, out sourceSlotIdx);

            TargetRow destTargetRow;
            int destSlotIdx;
            game.FindTargetCard(targetState.CardId, out destTargetRow, out destSlotIdx);

            return sourceTargetRow == destTargetRow && sourceSlotIdx != destSlotIdx;
        }

        public void HandleMessage(CardMoved payload)
        {
            // Skip closes any tracked wait view and ends the node; this is the only way it
            // finishes apart from EndGame.
            if (payload.Skip)
            {
                if (_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                    _promptOrWaitState = null;
                }

                End();
                return;
            }

            // The lock follows the row of the latest move.
            _lockedTargetRow = payload.Row;
            _hasMovedCards = true;

            var game = Session.Instance.GameState;
            var sourceTargetState = game.GetTargetState(payload.Row, payload.Slot0);

            GameLog.Instance.LogMoveCard(game.ActiveCharacterId, sourceTargetState.CardId, payload.Slot0, payload.Slot1);
            // The card moves from Slot0 to Slot1 within the same row; the source card id is read
            // first so the log names the card being moved.
            Session.Instance.GameState.MoveCard(payload.Row, payload.Slot0, payload.Row, payload.Slot1);

            ViewSequencer.Instance.EnqueueState(new ShowMoveTypeCardResult(
                payload.Row,
                payload.Slot0,
                payload.Slot1
            ));

            //? Prompt again
            var session = Session.Instance;
            // The field is cleared and the next prompt queued before the old view is ended; on a
            // remote turn the wait view stays up across moves.
            if (session.ActivePlayerIsLocal)
            {
                var oldPromptOrWaitState = _promptOrWaitState;

                _promptOrWaitState = null;
                ViewSequencer.Instance.EnqueueState(new PromptMoveTargetCardWithinRow(_lockedTargetRow));

                //! End the old one
                if (oldPromptOrWaitState != null)
                {
                    oldPromptOrWaitState.End();
                }
            }
        }
    }

}
