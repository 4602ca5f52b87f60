/*
 * Discards one known card from a given deck right away, with no prompt, and ends in the same call.
 */
using System;
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Gameplay;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class DiscardCard : PlayStateNode {
        [SerializeField]
        private CharacterId _deckId;
        [SerializeField]
        private int _cardId;

        private string _stateName = "DiscardCard";
        public override string StateName => _stateName;

        public DiscardCard(CharacterId deckId, int cardId) {
            _deckId = deckId;
            _cardId = cardId;
            // The name includes the deck's enum name and the card id, so each instance shows which
            // card it discards.
            _stateName = String.Format("DiscardCard ({0}: {1})", _deckId.ToString(), _cardId);
        }

        public override void Start() {
            PlayerActionHelper.DiscardCard(_deckId, _cardId);
            End();
        }
    }
}
