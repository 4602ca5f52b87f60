/*
 * Runs a talent that swaps two target cards in one row, with the player choosing the slots. Start
 * registers the message handler and queues either a selection prompt for a local active player or
 * a wait view for a remote one. When WizardPiPlayed arrives, the swap is applied to the game state
 * and shown on the table unless the talent was skipped. The view and the node are ended either
 * way.
 */
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState
{
    /// <summary>
    /// Waits for a local player to click two targets and then tells the gameplay system to apply the effect.
    /// </summary>
    [System.Serializable]
    public class UseTalentWizardPi : PlayStateNode
    {
        /// <summary>
        /// Prompt or wait view queued by Start; it is ended and cleared by HandleMessage or
        /// EndGame.
        /// </summary>
        [SerializeField]
        private ViewStateNode _promptOrWaitState;

        public UseTalentWizardPi()
        {
        }

        public override void Start()
        {
            this.RegisterHandlers<UseTalentWizardPi>(this);

            Session session = Session.Instance;

            if (session.ActivePlayerIsLocal)
            {
                _promptOrWaitState = new PromptWizardPISelect();
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
            else
            {
                _promptOrWaitState = new WaitForRemoteTalent(CharacterId.HarryDresden);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
        }

        public override void EndGame()
        {
            // Ends the wait and the node only when the active player is remote.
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

        // Receive message confirming wizard PI has been played
        public void HandleMessage(Net.Payload.WizardPiPlayed payload)
        {
            if (!payload.Skip)
            {

                // The card in Slot0 is read before the swap so the log names the card that moves
                // out of that slot.
                var fromState =  Session.Instance.GameState.GetTargetState(payload.Row, payload.Slot0);
                GameLog.Instance.LogMoveCard(CharacterId.HarryDresden, fromState.CardId, payload.Slot0, payload.Slot1);

                // Both slots share payload.Row, so the swap never moves a card between rows.
                Session.Instance.GameState.SwapCards(payload.Row, payload.Slot0, payload.Row, payload.Slot1);

                // The visible swap is queued only after the game state has changed.
                ViewSequencer.Instance.EnqueueState(new ShowWizardPIResult(payload.Row, payload.Slot0, payload.Slot1));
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
