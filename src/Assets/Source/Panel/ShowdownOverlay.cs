/*
 * Shows the card at the game state's showdown index in one slot and offers two exits: close, or
 * ask for a showdown. Set CanStartShowdown before calling Initialize, because the flag is read
 * only then to decide whether the button is shown. Both exits call Cleanup first. Closing then
 * runs CloseAction, while starting sends a RequestShowdown message through the view sequencer.
 */
using System;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class ShowdownOverlay : Overlay
    {
        [SerializeField] private ShowdownCardView _cardPrefab = null;
        [SerializeField] private RectTransform _cardSlot = null;
        [SerializeField] private Color _cardHighlightColor = Color.white;
        [SerializeField] private Button _showdownButton = null;

        public Action CloseAction { get; set; }
        public bool CanStartShowdown { get; set; }

        public void Initialize()
        {
            Debug.Log("Initializing ShowdownOverlay");
            var session = Session.Instance;
            var gameState = session.GameState;
            var idx = gameState.ShowdownIdx;
            var bookDeck = gameState.BookDeck;
            var showdownCardView = Instantiate(_cardPrefab, _cardSlot);
            // The prefab must have a child named Highlight that carries an Image. Otherwise Find
            // returns null and this line throws.
            var highlightImage = showdownCardView.transform.Find("Highlight").GetComponent<Image>();
            highlightImage.color = _cardHighlightColor;
            showdownCardView.Initialize(idx, bookDeck, Core.AssetBundleWrangler.Instance.BookAssets[gameState.BookId]);
            _showdownButton.gameObject.SetActive(CanStartShowdown);
        }

        protected void OnEnable()
        {
            // The handler is added on enable and removed on disable, so the back button closes
            // this overlay only while it is active.
            Core.AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        protected void OnDisable()
        {
            Core.AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
        }

        private void BackButtonHandler()
        {
            OnClose();
        }

        public void OnClose()
        {
            Cleanup();
            CloseAction?.Invoke();
        }

        public void OnStartShowdown()
        {
            Cleanup();
            Flow.ViewSequencer.Instance.DispatchMessage(new RequestShowdown());
        }
    }
}
