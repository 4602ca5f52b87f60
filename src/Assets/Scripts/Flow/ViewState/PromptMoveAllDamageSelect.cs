/*
 * Runs a two-step pick for moving all damage from one target card to another of the same type. The
 * first pick must be a Foe or Case that can be healed of its current damage. That card's row,
 * slot, view, type and damage are stored, and the prompt changes to one that names the card and
 * the amount. A second pick of a different, damageable card of the same type broadcasts
 * MoveDamagePlayed with both card ids. Picking the first card again clears the selection, and
 * cancelling broadcasts MoveDamagePlayed with only the character id.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptMoveAllDamageSelect : ViewStateNode
    {
        private TargetRow _row;
        /// <summary>
        /// -1 means no source card has been picked yet; both IsValidTarget and the SelectTargetCard
        /// handler branch on it.
        /// </summary>
        private int _firstTargetCard = -1;
        private int _firstTargetSlot = -1;
        private TargetCardView _firstCardView = null;
        private TargetType _firstCardType;
        /// <summary>
        /// The damage on the source card when it was picked. It is used in the second-step prompt
        /// and as the amount each destination is checked against.
        /// </summary>
        private int _damage = 0;
        private readonly CharacterId _characterId;

        public PromptMoveAllDamageSelect( CharacterId characterId )
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            this.RegisterHandlers( this );

            var table = Table.Instance;

            var promptKey = "Play-Pick-CaseOrFoe-Target-Prompt";
            table.PromptForATargetWithKey( promptKey, IsValidTarget, Table.CloseButtonType.Cancel );

            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            var table = Table.Instance;
            table.EndPromptForATarget();
            
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        /// <summary>
        /// What counts as valid depends on the step: before a source is picked it filters sources,
        /// and afterwards it filters destinations, so one delegate serves both prompts.
        /// </summary>
        private TargetValidity IsValidTarget( TargetState targetState )
        {
            TargetValidity validity = TargetValidity.Invalid;
            var gameState = Session.Instance.GameState;
            var targetCard = gameState.BookDeck.Cards[targetState.CardId];
            
            if (_firstTargetCard == -1)
            {
                if(targetCard.Type != TargetType.Foe && targetCard.Type != TargetType.Case)
                {
                    return TargetValidity.Invalid;
                }
                //Must at least have a method that we can be damaged by (and healed by for move)
                validity = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage) ? TargetValidity.Valid : TargetValidity.Invalid;
            }
            else
            {
                if(targetCard.Type != _firstCardType)
                {
                    return TargetValidity.Invalid;
                }
                // For example, if the source had 3 damage, a destination of the same type is
                // checked with its own current damage and the source's 3.
                validity = gameState.CanTargetBeDamagedByEffect(targetState, _characterId, targetState.Damage, _damage) ? TargetValidity.Valid : TargetValidity.Invalid;
            }
            
            return validity;
        }

        public void HandleMessage( SelectTargetCard message )
        {
            var table = Table.Instance;
            var tableBoard = table.TargetBoard;

            if (_firstTargetCard == -1)
            {
                var gameState = Session.Instance.GameState;

                _firstTargetCard = message.CardId;
                // The row found here is reused later to find the destination slot, so that lookup
                // searches the same row.
                tableBoard.FindCardSlot(_firstTargetCard, out _row, out _firstTargetSlot);
                _firstCardView = tableBoard.GetCardView(_row, _firstTargetSlot);
                _firstCardType = gameState.BookDeck.Cards[message.CardId].Type;

                var targetState = gameState.FindTargetState(message.CardId);
                _damage = targetState.Damage;
                    
                var typeKey = _firstCardType == TargetType.Foe ? "Foe" : "Case";
                var promptKey = "Play-Pick-" + typeKey + "-For-Move-Damage-Prompt";
                var prompt = LocalizationManager.GetString(StringDomain.UI, promptKey);
                // The title key is the book deck's string key, then -Card-, the card id and
                // -Title.
                var keyString = Session.Instance.GameState.BookDeck.StringKey + "-Card-" + _firstTargetCard + "-Title";
                Debug.LogFormat("Card title key: {0}", keyString);
                var cardName = LocalizationManager.GetString(StringDomain.BookDeck, keyString);
                    
                table.PromptForATargetWithString( string.Format(prompt, _damage, cardName), IsValidTarget, Table.CloseButtonType.Cancel );
                table.HighlightSpecificRelevantTarget(_row, _firstTargetSlot);
            }
            else if(message.CardId == _firstTargetCard)
            {
                // Resets every source field, so IsValidTarget goes back to filtering sources and
                // the first prompt is shown again.
                _firstTargetCard = -1;
                _firstTargetSlot = -1;
                _firstCardView = null;
                _firstCardType = TargetType.Any;
                var promptKey = "Play-Pick-CaseOrFoe-Target-Prompt";
                table.PromptForATargetWithKey( promptKey, IsValidTarget, Table.CloseButtonType.Cancel );
            }
            else
            {                    
                int destination = -1;
                tableBoard.FindCardSlot(message.CardId, _row, out destination );
                _firstCardView.UnSelect();
                Session.Instance.Bridge.BroadcastMessage( new MoveDamagePlayed( _characterId, _firstTargetCard, message.CardId) );
            }
        }

        public void HandleMessage( CancelBack message )
        {
            // Both branches broadcast MoveDamagePlayed with only the character id. The second
            // branch also unselects the stored source view.
            if (_firstTargetCard == -1)
            {
                Table.Instance.EndPromptForATarget();
                Session.Instance.Bridge.BroadcastMessage( new MoveDamagePlayed( _characterId ) );
            }
            else
            {
                _firstTargetCard = -1;
                _firstCardView.UnSelect();
                _firstCardView = null;
                Table.Instance.EndPromptForATarget();
                Session.Instance.Bridge.BroadcastMessage( new MoveDamagePlayed( _characterId ) );
            }
        }

        public void HandleMessage( CancelTargetCard message )
        {
            // Handled like a cancel after a source was picked: the source is cleared, the prompt
            // is closed and MoveDamagePlayed is sent without cards.
            _firstTargetCard = -1;
            _firstCardView.UnSelect();
            _firstCardView = null;
            Table.Instance.EndPromptForATarget();
            Session.Instance.Bridge.BroadcastMessage( new MoveDamagePlayed( _characterId ) );
        }
    }
}
