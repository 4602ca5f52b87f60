/*
 * Prompts for a card whose current damage is to be multiplied, then broadcasts its id as
 * TargetSelected and ends. The allowed type may be a single type or a combined pair. The card must
 * already hold at least one damage, and the active character must be able to add the extra damage
 * the multiplication would bring. No close button is offered.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptPickTargetForDamageMultiplier : ViewStateNode
    {
        private readonly TargetType _targetType;
        private readonly int _damageMultiplier;

        public PromptPickTargetForDamageMultiplier(TargetType targetType, int damageMultiplier)
        {
            _targetType = targetType;
            _damageMultiplier = damageMultiplier;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            // Foe selects the Foe text; every other type, including the combined ones, falls to
            // the Case text.
            string key = "Play-Pick-" + (_targetType == TargetType.Foe ? "Foe" : "Case") + "-For-Damage-Multiply-Prompt";
            string targetPrompt = LocalizationManager.GetString(StringDomain.UI, key);

            table.PromptForATargetWithString(string.Format(targetPrompt, _damageMultiplier), IsValidTarget, Table.CloseButtonType.None);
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

            // Single types need an exact match, and combined values accept either member. A type
            // not listed here skips the type check entirely.
            switch (_targetType)
            {
            case TargetType.Advantage:
            case TargetType.Case:
            case TargetType.Foe:
            case TargetType.Obstacle:
                if (card.Type != _targetType) return TargetValidity.Invalid;
                break;

            case TargetType.AdvantageOrObstacle:
                if (card.Type != TargetType.Advantage && card.Type != TargetType.Obstacle) return TargetValidity.Invalid;
                break;

            case TargetType.CaseOrFoe:
                if (card.Type != TargetType.Case && card.Type != TargetType.Foe) return TargetValidity.Invalid;
                break;
            }

            // Zero damage would multiply to zero added damage, so such cards are rejected up
            // front.
            if (targetState.Damage < 1)
            {
                return TargetValidity.Invalid;
            }

            // The added amount is damage × multiplier − damage. For example, 3 damage with
            // multiplier 2 asks whether 3 more can be added, reaching 6.
            return gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage,
                                                        targetState.Damage * _damageMultiplier - targetState.Damage)
                   ? TargetValidity.Guaranteed : TargetValidity.Invalid;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            Session.Instance.Bridge.BroadcastMessage(new TargetSelected(message.CardId));
            End();
        }
    }
}
