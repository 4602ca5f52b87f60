/*
 * Focuses the given hand card on the table and ends right away, without waiting for any animation.
 */
using UnityEngine;
using MIMELIO.Data;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Show a card being focused
    /// </summary>
    public class FocusHandCard : ViewStateNode
    {
        private CharacterId _deckId;
        private int _cardId;

        public FocusHandCard(CharacterId deckId, int cardId)
        {
            _deckId = deckId;
            _cardId = cardId;
        }

        public override void Start()
        {
            UI.Table.Instance.FocusHandCard(_deckId, _cardId);
            End();
        }
    }
}
