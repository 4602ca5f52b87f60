/*
 * Runs the pre-game planning phase. Start shows the planning instructions to a local player who
 * has not opted out, outside tutorials. It shows the start button only when the local player is
 * Harry's player, and turns on zooming and picking for the target board and the hand. Selecting a
 * hand card focuses it and highlights its modifiers, and cancelling undoes that. Picking a target
 * card is rejected with a sound and a bounce of the instructions. Cleanup turns the same
 * interactions off and resets the main hero counter to zero.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Coordinates several simultaneous actions and provides automatic state transition when each is
    /// finished.
    /// 
    /// 1. Highlights playable cards for the local player
    /// 2. Listens for the local player to play proper cards or exit early
    /// </summary>
    public class PlanPreGame : ViewStateNode
    {
        public PlanPreGame()
        {
           
        }

        public override void Start()
        {
            this.RegisterHandlers<PlanPreGame>(this);

            Debug.LogFormat("Current local player is {0}",Session.Instance.CurrentLocalPlayerIdx);
            
            Session session = Session.Instance;
            GameState gameState = session.GameState;
            
            // If a player is local, display the pre-game messaging unless they've opted out
            if (Session.Instance.CurrentLocalPlayerIdx >= 0 && AppManager.Instance.Options.ShowPlanningInstructions && !Session.Instance.GameState.IsTutorial)
            {
                DisplayPreGameDialog();
            }

            bool localPlayerIsHarry = (session.CurrentLocalPlayerIdx == gameState.HarryPlayer);
            UnityEngine.UI.Button startButton = Table.Instance.StartPlayButton;

            // Only Harry's player can start play, so everyone else has the button hidden rather
            // than just disabled.
            if (localPlayerIsHarry)
            {
                startButton.gameObject.SetActive(true);
                startButton.interactable = true;
            }
            else
            {
                startButton.gameObject.SetActive(false);
            }

            Table table = Table.Instance;

            table.TargetBoard.CanZoom = true;
            // These flags stay on until Cleanup clears them when the state ends.
            table.TargetBoard.CanPick = true;

            table.HandView.CanZoom = true;
            table.HandView.CanHover = true;
            table.HandView.CanPick = true;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;

            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;

            table.HandView.CanZoom = false;
            table.HandView.CanHover = false;
            table.HandView.CanPick = false;

            HeroButton heroButton = FindMainButton();
            // Resets the counter that DrawCardsToHand can animate on the main button before play
            // begins.
            heroButton.CounterValue = 0;
        }

        private void DisplayPreGameDialog()
        {

            Session session = Session.Instance;
            GameState gameState = session.GameState;
            
            bool isSolitaire = gameState.GameType == GameType.Solitaire;
            bool isHotseat = gameState.GameType == GameType.Hotseat;
            bool isHarry = session.CurrentLocalPlayerIdx == gameState.HarryPlayer;


            string title = LocalizationManager.GetString(StringDomain.UI, "Play-Plan-Title");
            string message;

            // Solitaire, hotseat or Harry's player get three parts: the opening, a middle part
            // chosen with solitaire first, then hotseat, then Harry, and the play-button hint.
            // Other players get only the opening and the Other text.
            if (isHarry || isSolitaire || isHotseat)
            {
                message = string.Format("{0} {1} {2}",
                    LocalizationManager.GetString(StringDomain.UI, "Play-Plan-Body-Start"),
                    LocalizationManager.GetString(StringDomain.UI, isSolitaire ? "Play-Plan-Body-Solitaire" : isHotseat ? "Play-Plan-Body-Hotseat" : isHarry ? "Play-Plan-Body-Harry" : "Play-Plan-Body-Other"),
                    LocalizationManager.GetString(StringDomain.UI, "Play-Plan-Body-Play-Button"));
            }
            else
            {
                message = string.Format("{0} {1}",
                    LocalizationManager.GetString(StringDomain.UI, "Play-Plan-Body-Start"),
                    LocalizationManager.GetString(StringDomain.UI, "Play-Plan-Body-Other"));
            }

            string okButton = LocalizationManager.GetString(StringDomain.UI, "Dialog-OK");

            // The final callback receives the dialog's opt-out toggle, which ChangedOptOutSetting
            // saves.
            UI.OverlayManager.Instance.ShowTextDialog(title, message, okButton, null, null, null, null, null, true, ChangedOptOutSetting);
        }

        public void HandleMessage(SelectHandCard message)
        {
            UI.Table table = UI.Table.Instance;
            // Focusing the card and highlighting its modifiers lets the player preview it; no card
            // is played in this state.
            table.FocusHandCard(message.DeckId, message.CardId);
            table.HighlightActionModifiers(StaticData.CharacterDecks[(int)message.DeckId].Cards[message.CardId]);
            table.ShowInstructionsWithKey("Play-Plan-Mode");
        }

        public void HandleMessage(CancelHandCard message)
        {
            UI.Table table = UI.Table.Instance;
            table.UnfocusHandCard();
            table.HideInstructions();
        }

        public void HandleMessage(SelectTargetCard message)
        {
            // Target cards can't be chosen while planning, so the pick is answered with an invalid
            // sound and the instructions bounce.
            Sound.SoundLibrary.Instance.PlayFxSound(Sound.FxSound.Invalid);
            Table.Instance.BounceInstructions();
        }

        private void ChangedOptOutSetting(bool newVal)
        {
            AppManager appManager = AppManager.Instance;
            appManager.Options.ShowPlanningInstructions = newVal;
            // The option is saved as soon as it changes, so it holds for later games.
            appManager.SaveOptions();
        }
    }
}
