/*
 * Shows the result of a showdown roll: a title, a message, the dice as text, and the target card,
 * which can be hovered and zoomed. The card view is allocated from CardViewFactory in Initialize
 * and handed back in OnDestroy. OK runs Cleanup and then the callback.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.View;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MIMELIO.UI
{
    // Shown when a showdown roll happens
    public class ShowdownRollDialog : Overlay
    {
        [SerializeField] private TextMeshProUGUI _title = null;
        [SerializeField] private TextMeshProUGUI _message = null;
        [SerializeField] private TextMeshProUGUI _diceRoll = null;
        [SerializeField] private OverlayCardSlots _targetCardArea = null;

        // The card that the player has called showdown on
        private TargetCardView _targetCardView;
        private Action _okButtonCallback;

        public void Initialize(List<int> diceRoll, int targetId, string title, string text, Action callback)
        {
            _okButtonCallback = callback;
            _title.text = title;
            _message.text = text;
            _diceRoll.text = Util.ConvertRollToString(diceRoll);

            // Allocated here and freed in OnDestroy, so each dialog holds one factory card for its
            // lifetime.
            _targetCardView = CardViewFactory.AllocateTableTargetCard(targetId);
            _targetCardArea.AssignCard(_targetCardView);
            _targetCardArea.CanHover = true;
            _targetCardArea.CanZoom = true;
            _targetCardArea.RegisterAllCardEvents();
        }

        public void OnOK()
        {
            Cleanup();
            if (_okButtonCallback != null)
            {
                _okButtonCallback();
            }
        }

        public void OnDestroy()
        {
            // Skipped when Initialize never ran, since then no view was allocated.
            if(_targetCardView != null)
            {
                CardViewFactory.FreeTableTargetCard(_targetCardView);
            }
        }
    }
}
