/*
 * Shows one action card beside a row of target cards, with a title and a message, and reports
 * dismissal through a callback. Initialize borrows card views from CardViewFactory and places them
 * in the overlay's slots. OnOK runs the base Cleanup and then the callback. OnDestroy returns
 * every borrowed view to the factory. In splash mode the OK button is hidden and no back-button
 * handler is registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.View;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class ActionToRowOverlay : Overlay
    {
        [SerializeField]
        private TextMeshProUGUI _title;

        [SerializeField]
        private TextMeshProUGUI _message;

        [SerializeField]
        private OverlayCardSlots _actionCardArea;

        [SerializeField]
        private OverlayCardSlots _targetCardArea;

        /// <summary>
        /// Entry k is switched on when target k+1 is added. The array therefore needs at least one
        /// fewer entry than the longest target list.
        /// </summary>
        [SerializeField]
        private GameObject[] _targetSpacers;

        [SerializeField]
        private Button _okButton;

        private ActionCardView _actionCardView;
        private List<TargetCardView> _targetCardViews = new List<TargetCardView>();

        private Action _okButtonCallback;

        private bool _splash;

        public void Initialize(CharacterId characterId, int actionId, List<int> targets, string title, string text, bool splash, Action callback)
        {
            _okButtonCallback = callback;

            _title.text = title;
            _message.text = text;

            _actionCardView = CardViewFactory.AllocateTableActionCard(characterId, actionId);


            _actionCardArea.AssignCard(_actionCardView, 0);
            // Each target takes the next free slot, and from the second target on the spacer
            // before it is switched on. For three targets the slots are 0, 1 and 2, and spacers 0
            // and 1 become active.
            for(int i = 0; i < targets.Count; i++) {
                TargetCardView view = CardViewFactory.AllocateTableTargetCard(targets[i]);
                _targetCardArea.AssignCard(view, _targetCardViews.Count);
                if(_targetCardViews.Count > 0) { _targetSpacers[_targetCardViews.Count - 1].gameObject.SetActive(true); }
                _targetCardViews.Add(view);
            }

            _actionCardArea.CanHover = true;
            _actionCardArea.CanZoom = true;
            _actionCardArea.RegisterAllCardEvents();

            _targetCardArea.CanHover = true;
            _targetCardArea.CanZoom = true;
            _targetCardArea.RegisterAllCardEvents();

            // The splash flag is kept so that OnDisable removes the back-button handler only when
            // Initialize added it.
            _splash = splash;
            _okButton.gameObject.SetActive(!splash);
            if(_splash == false) { AppManager.Instance.AddBackButtonHandler(BackButtonHandler); }
        }

        private void OnDisable()
        {
            if(_splash == false) { AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler); }
        }

        private void BackButtonHandler()
        {
            OnOK();
        }

        public void OnOK()
        {
            // Cleanup comes first; a null callback only skips the notification.
            Cleanup();
            if (_okButtonCallback != null) { _okButtonCallback(); }
        }

        private void OnDestroy()
        {
            // Views go back to the factory here rather than in OnOK, so they stay allocated until
            // the object is destroyed. The null check covers destruction before Initialize ran.
            if(_actionCardView != null) { CardViewFactory.FreeTableActionCard(_actionCardView); }
            for(int i = 0; i < _targetCardViews.Count; i++) { CardViewFactory.FreeTableTargetCard(_targetCardViews[i]); }
            _targetCardViews.Clear();
        }
    }

}
