/*
 * Lets the local player pick which eligible target card receives a talent's extra damage. Start
 * gets the candidate targets from UseAddDamageTalent.FindTargets using the character, target type,
 * minimum starting damage and damage amount. It reduces them to card ids and shows a formatted
 * prompt on the table, with picking and zooming turned on. A SelectTargetCard message then
 * broadcasts OneDamageTalentPlayed for the chosen card, and Cleanup closes the prompt and turns
 * picking and zooming off again.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptAddDamageTalent : ViewStateNode
    {
        private readonly CharacterId _characterId;
        private readonly TargetType _type;
        private readonly int _minStartingDamage;
        private readonly int _damage;

        public PromptAddDamageTalent(CharacterId characterId, TargetType type, int minStartingDamage, int damage)
        {
            _characterId = characterId;
            _type = type;
            _minStartingDamage = minStartingDamage;
            _damage = damage;
        }

        public override void Start()
        {
            this.RegisterHandlers( this );

            var table = Table.Instance;
            List<TargetState> targets;
            UseAddDamageTalent.FindTargets(_type, _characterId, _minStartingDamage, _damage, out targets);

            // The table is given only card ids, so the list is presized to the number of targets
            // found.
            var targetIdList = new List<int>(targets.Count);
            for (var i = 0; i < targets.Count; i++)
            {
                targetIdList.Add(targets[i].CardId);
            }

            var localizedPrompt = LocalizationManager.GetString(StringDomain.UI, "Special-Add-One-Damage-Prompt");
            // Foe targets use the hits template and every other type uses the clues template. The
            // chosen template is filled with the damage amount first, and that text is then put
            // into the localized prompt: with damage 2 and a Foe type, the hits template receives
            // 2.
            var hitOrClue = _type == TargetType.Foe ? AppManager.Instance.HitsReportTemplate : AppManager.Instance.CluesReportTemplate;
            table.SelectTalentTargetFromList( string.Format( localizedPrompt, string.Format( hitOrClue, _damage ) ), targetIdList );
            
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
        
        public void HandleMessage( SelectTargetCard message )
        {
            // Apply damage to the card.
            Session.Instance.Bridge.BroadcastMessage( new OneDamageTalentPlayed( _characterId, message.CardId) );
        }
    }
}
