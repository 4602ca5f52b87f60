/*
 * Removes the book-deck target card with the given id as soon as it starts, then ends; its
 * StateName carries the id, for example "RemoveTargetCard (7)" for card 7.
 */
using System;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class RemoveTargetCard : PlayStateNode
    {
        [SerializeField] int _targetCardId;

        string _stateName = "RemoveTargetCard";
        public override string StateName { get { return _stateName; } }

        public RemoveTargetCard(int cardId)
        {
            _targetCardId = cardId;
            _stateName = "RemoveTargetCard (" + cardId + ")";
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var game = Session.Instance.GameState;

            // The id indexes game.BookDeck.Cards directly.
            PlayerActionHelper.RemoveTarget(game.BookDeck.Cards[_targetCardId]);
            End();
        }

        /// <summary>
        /// Resuming only registers handlers again; the removal in Start is not repeated.
        /// </summary>
        protected override void Restart()
        {
            this.RegisterHandlers(this);
        }
    }
}
