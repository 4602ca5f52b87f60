/*
 * Turns a character's armed-talent icon on or off on the table and ends when the table calls back.
 */
using MIMELIO.Data;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class EnableTalentArmedIcon : ViewStateNode
    {
        private readonly CharacterId _characterId;
        private readonly bool _enable;
        
        public EnableTalentArmedIcon(CharacterId characterId, bool enable)
        {
            _characterId = characterId;
            _enable = enable;
        }

        public override void Start()
        {
            Table.Instance.EnableTalentArmedIcon(_characterId, _enable, true, End);
        }
    }
}
