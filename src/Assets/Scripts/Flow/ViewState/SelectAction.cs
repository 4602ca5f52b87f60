/*
 * Lets the local player choose an action. Hand cards can be picked and played, and passing,
 * starting a showdown and using a stunt are allowed; Cleanup turns most of these back off. Picking
 * a hand card computes its valid targets, queues FocusHandCard, and then routes by card. Cards
 * needing dice go to ResolveActionCardRolls, cards with a Special hand target selection to it, and
 * the rest go to SelectActionCardTarget. Stunt requests are checked for playability before
 * UseStunt is broadcast.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState {
    public class SelectAction : ViewStateNode {

        private readonly int _playerIdx;

        public SelectAction(int playerIdx) => _playerIdx = playerIdx;

        public override void Start() {
            RegisterHandlers(this);

            var table = Table.Instance;
            table.TargetBoard.CanZoom = true;
            table.HandView.CanZoom    = true;
            table.HandView.CanPick    = true;
            table.HandView.CanHover   = true;
            table.HandView.CanPlay    = true;

            table.CanPass = true;

            OverlayManager.Instance.CanStartShowdown = true;
            OverlayManager.Instance.CanUseStunt      = true;
            table.LocalHeroFeatureCards.EnableStunt  = true;
        }

        protected override void Cleanup() {
            var table = Table.Instance;
            table.TargetBoard.CanZoom = false;
            table.HandView.CanZoom    = false;
            table.HandView.CanPick    = false;
            table.HandView.CanHover   = false;

            table.CanPass = false;

            OverlayManager.Instance.CanStartShowdown = false;
            OverlayManager.Instance.CanUseStunt      = false;
            table.LocalHeroFeatureCards.EnableStunt  = false;
        }

        public void HandleMessage(SelectHandCard message) {
            var card = StaticData.CharacterDecks[(int)message.DeckId].Cards[message.CardId];
            // Valid targets are computed before any follow-up state is queued. For a card with a
            // Special, no target state is queued here.
            RuleCalculator.CalculateValidTargets(message.DeckId, message.CardId);
            ViewSequencer.Instance.EnqueueState(new FocusHandCard(message.DeckId, message.CardId));
            if (card.RequiresDiceRolls)
                ViewSequencer.Instance.EnqueueState(new ResolveActionCardRolls(_playerIdx, message.DeckId, message.CardId));
            else if (card.Special != null)
                card.Special.SelectTarget(_playerIdx, message.DeckId, message.CardId, false);
            else
                ViewSequencer.Instance.EnqueueState(new SelectActionCardTarget(_playerIdx, message.DeckId, message.CardId));
            End();
        }

        public void HandleMessage(Passed message) { }

        public void HandleMessage(RequestShowdown message) {
            OverlayManager.Instance.ShowShowdownConfirmDialog();
        }

        /// <summary>
        /// Empty callback passed to SplashKeyMessage when nothing should follow the splash.
        /// </summary>
        public static void Noop() { }

        public void HandleMessage(RequestUseStunt message) {
            var    deck         = StaticData.CharacterDecks[(int)message.CharacterId];
            if (deck.Stunt.CanBePlayedBy(message.CharacterId)) {
                // The stunt button is turned off before broadcasting, so it cannot be pressed
                // again while UseStunt is handled.
                Table.Instance.LocalHeroFeatureCards.EnableStunt = false;
                Session.Instance.Bridge.BroadcastMessage(new UseStunt(message.CharacterId));
            }
            else {
                OverlayManager.Instance.SplashKeyMessage("Play-Stunt-Not-Playable",SelectAction.Noop);
            }
        }

    }

}
