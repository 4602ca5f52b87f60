/*
 * Asks the player to pick between two given cards, an upper one and a lower one, and broadcasts a
 * OneDamageTalentPlayed with the character and the picked card id. The prompt text embeds a report
 * template formatted with 1. Picking and zoom are turned on at start and off in cleanup.
 */
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptOneDamageTalent : ViewStateNode
    {
        readonly CharacterId _characterId;
        readonly TargetType _type;
        readonly int _upperCardId;
        readonly int _lowerCardId;

        public PromptOneDamageTalent(CharacterId characterId, TargetType type, int upperCardId, int lowerCardid)
        {
            _characterId = characterId;
            _type = type;
            _upperCardId = upperCardId;
            _lowerCardId = lowerCardid;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            var table = Table.Instance;
            var prompt = LocalizationManager.GetString(StringDomain.UI, "Special-Add-One-Damage-Prompt");
            // Foe uses the hits template; every other type uses the clues template.
            var reportTemplate = _type == TargetType.Foe ? AppManager.Instance.HitsReportTemplate : AppManager.Instance.CluesReportTemplate;
            table.SelectTalentTarget(string.Format(prompt, string.Format(reportTemplate, 1)), _upperCardId, _lowerCardId);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            var table = Table.Instance;
            table.EndSelectTalentTargetPrompt();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        /// <summary>
        /// Broadcasts on each pick; this handler does not call End.
        /// </summary>
        public void HandleMessage(SelectTargetCard message)
        {
            Session.Instance.Bridge.BroadcastMessage(new OneDamageTalentPlayed(_characterId, message.CardId));
        }
    }
}
