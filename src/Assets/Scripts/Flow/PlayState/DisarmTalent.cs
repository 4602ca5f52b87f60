/*
 * Unarms a character's talent if it is ready by clearing TalentReady and queuing a flip of the
 * talent card. For a local active player it also turns the armed icon off. The node ends
 * immediately whether or not anything changed.
 */
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class DisarmTalent : PlayStateNode
    {
        [SerializeField]
        private CharacterId _characterId;

        public DisarmTalent(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            Character targetCharacter = Session.Instance.GameState.GetCharacterForId(_characterId);
            if(targetCharacter.TalentReady)
            {
                targetCharacter.TalentReady = false;
                ViewSequencer.Instance.EnqueueState(new FlipTalentCard(_characterId, false));
                if(Session.Instance.ActivePlayerIsLocal)
                {
                    ViewSequencer.Instance.EnqueueState(new EnableTalentArmedIcon(_characterId, false));
                }
            }
            End();
        }
    }
}
