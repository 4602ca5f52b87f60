// Readies (arms) a character's talent so it can be fired later, as the Carpenters' talents do, and shows it.
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class ArmTalent : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		public ArmTalent(CharacterId characterId)
		{
			_characterId = characterId;
		}

		public override void Start()
		{
			Character character = Session.Instance.GameState.GetCharacterForId(_characterId);
			if (!character.TalentReady)
			{
				character.TalentReady = true;
				ViewSequencer.Instance.EnqueueState(new FlipTalentCard(_characterId, true));
				if (Session.Instance.ActivePlayerIsLocal)
				{
					ViewSequencer.Instance.EnqueueState(new EnableTalentArmedIcon(_characterId, true));
				}
			}
			End();
		}
	}
}
