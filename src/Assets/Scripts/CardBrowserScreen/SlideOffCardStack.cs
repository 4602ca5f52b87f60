using MIMELIO.View;
using UnityEngine;
using UnityEngine.EventSystems;


namespace MIMELIO.CardBrowserScreen
{
  /// <summary>
  /// Allows for flinging cards from a CardStackView and returning them.
  /// </summary>
  [RequireComponent(typeof(CardStackView))]
  public class SlideOffCardStack : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
  {
    /// <summary>
    /// The card browser screen manager.
    /// </summary>
    [SerializeField]
    private ScreenManager _screenManager;

    /// <summary>
    /// The card stack being manipulated.
    /// </summary>
    private CardStackView _cardStackView;

    /// <summary>
    /// The visible card that is being flung in a drag begin / end event.
    /// </summary>
    private CardView _slidingCard;

    /// <summary>
    /// The offset of the pointer's position relative to _slidingCard's position.
    /// </summary>
    private Vector2 _pointerOffset;

    /// <summary>
    /// Handle on drag begin.
    /// </summary>
    /// <param name="eventData">The input event.</param>
    public void OnBeginDrag(PointerEventData eventData)
    {

      // With one card or none there is nothing to fling. _slidingCard stays null, so the later
      // drag and end handlers do nothing.
      if (_cardStackView.CardCount <= 1)
      {
        return;
      }

      _slidingCard = _screenManager.RemoveCard();
      _slidingCard.ShadowEnabled = true;
      // Keeps the grab point under the pointer instead of snapping the card's centre to it.
      _pointerOffset = (Vector2)_slidingCard.transform.position - eventData.position;
    }

    /// <summary>
    /// Grab the card stack view.
    /// </summary>
    private void Awake()
    {
      _cardStackView = GetComponent<CardStackView>();
    }

    /// <summary>
    /// Handle a drag event.
    /// </summary>
    /// <param name="eventData">The input event.</param>
    public void OnDrag(PointerEventData eventData)
    {
      if (_slidingCard == null)
      {
        return;
      }

      // Pretend we're not dragging with the mouse at the center of the card
      _slidingCard.transform.position = eventData.position + _pointerOffset;
    }

    /// <summary>
    /// Handle the end of a drag event.
    /// </summary>
    /// <param name="eventData">The input event.</param>
    public void OnEndDrag(PointerEventData eventData)
    {
      if (_slidingCard == null)
      {
        return;
      }

      var moveDir = (Vector2)_slidingCard.transform.position - (Vector2)_cardStackView.transform.position;
      // Only a mostly rightward drop throws the card. An offset of (100, 40) throws, while (-100,
      // 0) or (30, 50) returns it to the stack.
      if (moveDir.x > Mathf.Abs(moveDir.y))
      {
        Throw();
      }
      else
      {
        Return();
      }
      // Cleared so that a drag that started on a one-card stack cannot move or throw the previous
      // card.
      _slidingCard = null;
    }

    /// <summary>
    /// Return a card to the top of the stack.
    /// </summary>
    private void Return()
    {
      _screenManager.OnPrevCard();
    }

    /// <summary>
    /// Throw a card into the discard pile.
    /// </summary>
    private void Throw()
    {
      _slidingCard.FlyTo(_screenManager.Discard, 
      true,
        duration: 0.25f,
        easeType: LeanTweenType.linear);
    }
  }
}
