/*
 * Shows the dice rolls for the current action card and recomputes which targets are valid, passing
 * the ignore-fate flag to both calls, then ends at once.
 */
using MIMELIO.Data;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState {
    public class RollActionCardModifiers : ViewStateNode {

        [UnityEngine.SerializeField]
        private CharacterId _deckId;

        [UnityEngine.SerializeField]
        private int _cardId;

        [UnityEngine.SerializeField]
        private bool _ignoreFate;

        public RollActionCardModifiers(CharacterId deckId, int cardId, bool ignoreFate, bool showAsChange = false) {
            _deckId     = deckId;
            _cardId     = cardId;
            _ignoreFate = ignoreFate;
        }

        public override void Start() {
            
            var table = Table.Instance;
            table.ShowActionCardDiceRolls(_ignoreFate);
            table.UpdateValidTargetsAfterRolls(_deckId, _cardId, _ignoreFate);
            End();
        }

        protected override void Cleanup() {
            
        }

    }

}
