/*
 * Prompts for one card of a given type that can take a damage change, then broadcasts its id as
 * TargetSelected and ends. There is no close button, so the node only ends through a pick. A
 * positive amount requires that the active character can add that damage. A zero or negative
 * amount instead requires that the card can be healed by its current damage.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptPickTargetForDamage : ViewStateNode
    {
        private readonly TargetType _targetType;
        private readonly int _damageAmount;

        public PromptPickTargetForDamage(TargetType targetType, int damageAmount)
        {
            _targetType = targetType;
            _damageAmount = damageAmount;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            // Foe selects the Foe text; every other type falls to the Case text.
            string key = "Play-Pick-" + (_targetType == TargetType.Foe ? "Foe" : "Case") + "-For-Damage-Prompt";
            string targetPrompt = LocalizationManager.GetString(StringDomain.UI, key);

            // Unlike the move-damage prompt, the amount is shown as given, without negation.
            table.PromptForATargetWithString(string.Format(targetPrompt, _damageAmount), IsValidTarget, Table.CloseButtonType.None);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        private TargetValidity IsValidTarget(TargetState targetState)
        {
            GameState gameState = Session.Instance.GameState;
            TargetCard card = gameState.BookDeck.Cards[targetState.CardId];

            if (card.Type != _targetType)
            {
                return TargetValidity.Invalid;
            }

            // Example: an amount of 2 asks whether 2 more damage fits on top of the current
            // damage. An amount of 0 or -1 falls to the heal check, which does not use the amount.
            if (_damageAmount > 0)
            {
                return gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, _damageAmount) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
            }

            return gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            Session.Instance.Bridge.BroadcastMessage(new TargetSelected(message.CardId));
            End();
        }
    }
}
