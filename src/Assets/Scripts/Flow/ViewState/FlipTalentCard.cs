/*
 * Shows the talent-card flip overlay and ends when the overlay finishes. The local feature-card
 * display also flips, but only when the deck's owner is the current local player and the display
 * shows this character.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class FlipTalentCard : ViewStateNode
    {
        private readonly CharacterId _characterId;
        private readonly bool _toReady;
        
        public FlipTalentCard(CharacterId characterId, bool toReady)
        {
            _characterId = characterId;
            _toReady = toReady;
        }

        public override void Start()
        {
            OverlayManager.Instance.ShowFlipTalentOverlay(_characterId, _toReady, End);
            
            // Only the owning player index is used here; the character index is ignored.
            Session.Instance.GameState.FindOwnerOfDeck(_characterId, out int playerIdx, out int charIdx);

            if (playerIdx == Session.Instance.CurrentLocalPlayerIdx && Table.Instance.LocalHeroFeatureCards.CharacterId == _characterId)
            {
                Table.Instance.LocalHeroFeatureCards.FlipTalentCard(_toReady);
            }
        }
    }
}
