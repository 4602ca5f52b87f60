/*
 * Shows one action card and one target card, with a title and a message, and reports dismissal
 * through a callback. Initialize borrows both views from CardViewFactory and places each in slot 0
 * of its area. OnOK runs the base Cleanup and then the callback. OnDestroy returns both views to
 * the factory. Splash mode hides the OK button and skips the back-button handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.View;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class ActionToTargetOverlay : Overlay
    {
        [SerializeField]
        private TextMeshProUGUI _title;

        [SerializeField]
        private TextMeshProUGUI _message;

        [SerializeField]
        private OverlayCardSlots _actionCardArea;

        [SerializeField]
        private OverlayCardSlots _targetCardArea;

        [SerializeField]
        private Button _okButton;

        private ActionCardView _actionCardView;
        private TargetCardView _targetCardView;

        private Action _okButtonCallback;

        private bool _splash;

        public void Initialize(CharacterId characterId, int actionId, int targetId, string title, string text, bool splash, Action callback)
        {
            _okButtonCallback = callback;

            _title.text = title;
            _message.text = text;

            _actionCardView = CardViewFactory.AllocateTableActionCard(characterId, actionId);
            _actionCardArea.AssignCard(_actionCardView, 0);
            _targetCardView = CardViewFactory.AllocateTableTargetCard(targetId);
            _targetCardArea.AssignCard(_targetCardView, 0);

            _actionCardArea.CanHover = true;
            _actionCardArea.CanZoom = true;
            _actionCardArea.RegisterAllCardEvents();

            _targetCardArea.CanHover = true;
            _targetCardArea.CanZoom = true;
            _targetCardArea.RegisterAllCardEvents();

            _splash = splash;
            _okButton.gameObject.SetActive(!splash);
            // Registration uses the same splash check as OnDisable, so a splash overlay never
            // removes a handler it did not add.
            if(_splash == false) { AppManager.Instance.AddBackButtonHandler(BackButtonHandler); }
        }

        private void OnDisable()
        {
            if(_splash == false) { AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler); }
        }

        private void BackButtonHandler()
        {
            // The device back button acts exactly like pressing OK.
            OnOK();
        }

        public void OnOK()
        {
            Cleanup();
            if (_okButtonCallback != null) { _okButtonCallback(); }
        }

        public void OnDestroy()
        {
            // Each view is freed only if Initialize allocated it, so destroying an overlay that
            // was never initialized frees nothing.
            if(_actionCardView != null) { CardViewFactory.FreeTableActionCard(_actionCardView); }
            if(_targetCardView != null) { CardViewFactory.FreeTableTargetCard(_targetCardView); }
        }
    }
}
