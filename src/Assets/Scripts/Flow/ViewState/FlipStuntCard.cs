/*
 * Shows the stunt-card flip overlay and ends when the overlay finishes. The local feature-card
 * display also flips, but only when the deck's owner is the current local player and the display
 * shows this character.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class FlipStuntCard : ViewStateNode
    {
        private readonly CharacterId _characterId;
        private readonly bool _flipToBack;
        
        public FlipStuntCard(CharacterId characterId, bool flipToBack)
        {
            _characterId = characterId;
            _flipToBack = flipToBack;
        }

        public override void Start()
        {
            OverlayManager.Instance.ShowFlipStuntOverlay(_characterId, _flipToBack, End);
            
            // Only the owning player index is used here; the character index is ignored.
            Session.Instance.GameState.FindOwnerOfDeck(_characterId, out int playerIdx, out int charIdx);

            if (playerIdx == Session.Instance.CurrentLocalPlayerIdx && Table.Instance.LocalHeroFeatureCards.CharacterId == _characterId)
            {
                Table.Instance.LocalHeroFeatureCards.FlipStuntCard(_flipToBack);
            }
        }
    }
}
