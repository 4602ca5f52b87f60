/*
 * Updates the damage shown on a target card's view. The view ends at once if the card has no view
 * or if the change is immediate. Otherwise it plays a sound when damage rises, a clue sound for
 * Case cards and a hit sound for any other type, and ends when the damage animation finishes.
 */
using System;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class ChangeTargetDamage : ViewStateNode
    {
        private TargetCard _card;
        private int _newDamageValue;
        private bool _immediate;

        public ChangeTargetDamage(TargetCard card, int newDamageValue, bool immediate = false)
        {
            _card = card;
            _newDamageValue = newDamageValue;
            _immediate = immediate;
        }

        public override void Start()
        {
            TargetCardView cardView = Table.Instance.TargetBoard.GetCardView(_card);
            // A card with no view on the board gets no update, and the node must still end so the
            // sequence keeps moving.
            if (cardView == null)
            {
                End();
                return;
            }

            if (_immediate)
            {
                cardView.Damage = _newDamageValue;
                End();
            }
            else
            {
                // Lowering damage animates without sound; only an increase plays one.
                if (cardView.Damage < _newDamageValue)
                {
                    if (cardView.Data.Type == TargetType.Case)
                    {
                        SoundLibrary.Instance.PlayFxSound(FxSound.AddClue);
                    }
                    else
                    {
                        SoundLibrary.Instance.PlayFxSound(FxSound.AddHit);
                    }
                }
                // End is the animation's completion callback, so the next view state waits for the
                // animation.
                cardView.AnimateDamageUpdate(_newDamageValue, End);
            }
        }
    }
}
