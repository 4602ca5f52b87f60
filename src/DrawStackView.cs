using UnityEngine;

namespace MIMELIO.View
{
    public sealed class DrawStackView : CardStackView
    {
        /// <summary>
        /// The card back shown on top of the pile is kept and re-initialized rather than recreated.
        /// </summary>
        [SerializeField]
        private CardBackView _cardBack;

        #region Methods

        /// <summary>
        /// Sets the draw pile's card back from the selected assets.
        /// </summary>
        /// <remarks>
        /// This method will be called if an existing draw pile needs to be changed to display new art.
        /// </remarks>
        public void SetCardBack(Sprite sprite, string text)
        {
            _cardBack.Initialize(sprite, text);
        }

        /// <summary>
        /// This method shows the stack of cards and the back card image.
        /// </summary>
        protected override void ShowStack()
        {
            // The base stack is shown first, and then the card back above it.
            base.ShowStack();
            _cardBack.gameObject.SetActive(true);
        }

        /// <summary>
        /// This method hides the stack of cards and the back card image for cases when the stack
        /// or deck is empty.
        /// </summary>
        protected override void HideStack()
        {
            base.HideStack();
            // The card back is hidden along with the stack, so an empty pile shows nothing.
            _cardBack.gameObject.SetActive(false);
        }

        #endregion
    }
}
