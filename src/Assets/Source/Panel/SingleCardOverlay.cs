/*
 * Shows one card with a title and a message, plus a callback that runs when the overlay is closed
 * with OK or the back button. The card is an action card, or a character's stunt or talent card.
 * Each Set method allocates its view from CardViewFactory, places it in the card area and turns on
 * hover and zoom, and OnDestroy returns the view. Only the action card path can show a dice roll
 * row or hide the OK button.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.View;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class SingleCardOverlay : Overlay
    {
        [SerializeField] private TextMeshProUGUI _title = null;
        [SerializeField] private TextMeshProUGUI _message = null;
        [SerializeField] private OverlayCardSlots _cardArea = null;
        [SerializeField] private RectTransform _rollRow = null;
        [SerializeField] private TextMeshProUGUI _diceRoll = null;

        [SerializeField] private Button _okButton = null;

        private ActionCardView _actionCardView;
        private StuntCardView _stuntCardView;
        private TalentCardView _talentCardView;
        private Action _okButtonCallback;

        public void SetActionCard(CharacterId deckId, int cardId, string title, string text, List<int> fpRoll, bool splash, Action callback)
        {
            // The table action view is placed through AssignCard, while the stunt and talent
            // detail views below are parented into Slots[0] by hand.
            _actionCardView = CardViewFactory.AllocateTableActionCard(deckId, cardId);
            _cardArea.AssignCard(_actionCardView);

            // The roll row is shown only for a non-empty roll; null or an empty list hides it.
            if ((fpRoll != null) && (fpRoll.Count > 0))
            {
                _diceRoll.text = Util.ConvertRollToString(fpRoll);
            }
            else
            {
                _rollRow.gameObject.SetActive(false);
            }

            _title.text = title;
            _message.text = text;
            _okButtonCallback = callback;

            _cardArea.CanHover = true;
            _cardArea.CanZoom = true;
            _cardArea.RegisterAllCardEvents();

            // In splash mode OK is hidden, but the back button still reaches OnOK through
            // BackButtonHandler.
            _okButton.gameObject.SetActive(!splash);
        }
        public void SetStuntCard(CharacterId deckId, string title, string text, Action callback)
        {
            _stuntCardView = CardViewFactory.AllocateDetailStuntCard(deckId);
            _stuntCardView.transform.SetParent(_cardArea.Slots[0], false);
            _stuntCardView.Slot = _cardArea.Slots[0];
            // Reset after reparenting, so the card sits centred in the slot at unit scale whatever
            // its previous transform was.
            _stuntCardView.transform.localPosition = Vector3.zero;
            _stuntCardView.transform.localScale = Vector3.one;
            _stuntCardView.ShadowEnabled = true;
            // Only the dice text is hidden here, not the roll row itself.
            _diceRoll.gameObject.SetActive(false);

            _title.text = title;
            _message.text = text;
            _okButtonCallback = callback;

            _cardArea.CanHover = true;
            _cardArea.CanZoom = true;
            _cardArea.RegisterAllCardEvents();
        }

        public void SetTalentCard(CharacterId deckId, string title, string text, Action callback)
        {
            _talentCardView = CardViewFactory.AllocateDetailTalentCard(deckId);
            _talentCardView.transform.SetParent(_cardArea.Slots[0], false);
            _talentCardView.Slot = _cardArea.Slots[0];
            _talentCardView.transform.localPosition = Vector3.zero;
            _talentCardView.transform.localScale = Vector3.one;
            _talentCardView.ShadowEnabled = true;
            _diceRoll.gameObject.SetActive(false);

            _title.text = title;
            _message.text = text;
            _okButtonCallback = callback;

            _cardArea.CanHover = true;
            _cardArea.CanZoom = true;
            _cardArea.RegisterAllCardEvents();
        }

        protected void OnEnable()
        {
            Core.AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        protected void OnDisable()
        {
            Core.AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
        }

        private void BackButtonHandler()
        {
            // Back acts like OK, so Cleanup and the callback also run on this path.
            OnOK();
        }

        public void OnOK()
        {
            Cleanup();
            if (_okButtonCallback != null)
            {
                _okButtonCallback();
            }
        }

        private void OnDestroy()
        {
            // The checks run in the order action, stunt, talent, and only the first non-null view
            // is freed, so one Set call per overlay is expected.
            if (_actionCardView != null)
            {
                CardViewFactory.FreeTableActionCard(_actionCardView);
            }
            else if (_stuntCardView != null)
            {
                CardViewFactory.FreeDetailStuntCard(_stuntCardView);
            }
            else if (_talentCardView != null)
            {
                CardViewFactory.FreeDetailTalentCard(_talentCardView);
            }
        }
    }
}
