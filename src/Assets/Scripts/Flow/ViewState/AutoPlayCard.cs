/*
 * Plays a preset hand card without waiting for input. It focuses the card on the local table,
 * broadcasts a LockHandCard message with the same card and fate flag, and ends at once.
 */
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Helper state for auto-playing a pre-specified card.
    /// </summary>
    public class AutoPlayCard : ViewStateNode 
    {
        private readonly CharacterId _character;
        private readonly int _cardId;
        private readonly bool _ignoreFate;

        public AutoPlayCard(CharacterId character, int cardId, bool ignoreFate)
        {
            _character = character;
            _cardId = cardId;
            _ignoreFate = ignoreFate;
        }

        public override void Start()
        {
            UI.Table.Instance.FocusHandCard(_character, _cardId, _ignoreFate);
            Session.Instance.Bridge.BroadcastMessage(new LockHandCard(_character, _cardId, _ignoreFate));
            End();
        }
    }
}
