/*
 * Lays out and animates the current character's hand of action cards in a row of fixed slots
 * separated by spacers. Cards are dealt one at a time from the table's draw point, kept sorted,
 * and kept in the same order as the slots. While they move they are lifted onto an overlay, and
 * afterwards they are dropped back into their slots. Removing a card flies it back to the draw
 * point and frees it to the card factory, while switching characters rebuilds the whole hand at
 * once from game state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.View;
using MIMELIO.TutorialScreen;
using MIMELIO.Core;

namespace MIMELIO.UI {
    public class HandView : AbstractCardCollectionView {
        /// <summary>
        /// Seconds for one card flight; the waits multiply it by AppManager's AnimationScale.
        /// </summary>
        private const float DrawTime = 0.25f;

        /// <summary>
        /// Slot i holds card i, so the number of slots is the largest hand this view can show.
        /// </summary>
        [SerializeField]
        private RectTransform[] _slots;
        /// <summary>
        /// Spacer i follows slot i, so a hand of n cards shows n-1 spacers.
        /// </summary>
        [SerializeField]
        private GameObject[] _spacers;
        [SerializeField]
        private RectTransform _liftOverlay;

        public RectTransform[] Slots { get { return _slots; } }
        public GameObject[] Spacers { get { return _spacers; } }
        public RectTransform LiftOverlay { get { return _liftOverlay; } }
        public virtual bool CanPlay { get; set; }

        /// <summary>
        /// Kept sorted and in step with the active slots, so after a reposition or drop card i
        /// belongs in _slots[i].
        /// </summary>
        private readonly List<ActionCardView> _cards = new List<ActionCardView>();

        private ActionCardView _hoveredCard;
        private Transform _hoveredCardSlot;
        private ActionCardView _selectedCard;

        public List<ActionCardView> Cards { get { return _cards; } }
        public ActionCardView SelectedCard { get { return _selectedCard; } }

        private void Awake() {
        }

        /// <summary>
        /// Uses the card count before the new card is added as the index of the next slot: with 2
        /// cards it shows slot 2 and spacer 1, with none only slot 0. Call it before adding to
        /// _cards.
        /// </summary>
        private void AddCardSlot() {
            _slots[_cards.Count].gameObject.SetActive(true);
            if (_cards.Count > 0) {
                _spacers[_cards.Count-1].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Must run while _cards still holds the leaving card: with 3 cards it hides slot 2 and
        /// spacer 1, with 1 card only slot 0. The last slot is hidden whichever card leaves,
        /// because the rest are flown back into slots from 0 upward.
        /// </summary>
        private void RemoveCardSlot() {
            _slots[_cards.Count-1].gameObject.SetActive(false);
            if (_cards.Count != 1) {
                _spacers[_cards.Count-2].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reparents every card to the overlay so that showing or hiding slots, which reflows the
        /// row, does not drag the cards while they animate.
        /// </summary>
        private void LiftCards() {
            for (int i = 0; i < _cards.Count; i++) {
                _cards[i].transform.SetParent(_liftOverlay);
            }
        }

        private void RepositionCards(float time) {
            for (int i = 0; i < _cards.Count; i++) {
                _cards[i].Slot = _slots[i];
                _cards[i].FlyTo(_slots[i],true,time,LeanTweenType.easeInOutCirc);
            }
        }

        /// <summary>
        /// Parents each card into its slot once the flights are done, so later layout changes carry
        /// the cards along.
        /// </summary>
        private void DropCards() {
            for (int i = 0; i < _cards.Count; i++) {
                _cards[i].transform.SetParent(_slots[i]);
                _cards[i].Slot = _slots[i];
            }
        }

        /// <summary>
        /// Returns -1 when no card matches both the card id and the deck id.
        /// </summary>
        public int IndexOfCard(CharacterId deckId, int cardId) {
            for (int i = 0; i < _cards.Count; i++) {
                ActionCardView card = _cards[i];
                if (card.Id == cardId && card.Deck.Id == deckId) {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator RemoveCard(CharacterId deckId, int cardId, System.Action callback) {
            Table table = Table.Instance;
            RectTransform drawStart = table.DrawCardStart;

            int cardIndex = IndexOfCard(deckId, cardId);
            if (cardIndex < 0 || cardIndex >= _cards.Count) {
                Debug.LogErrorFormat("Failed to find card {0} [{1}] to remove from hand.", deckId, cardId);
            }
            ActionCardView cardView = _cards[cardIndex];
            // Table card options and focus are released before the card starts to leave.
            table.ReleaseCardOptions();
            table.FocusLayer.UnfocusElement(cardView);
            LiftCards();
            // The slot must be hidden before RemoveAt, because RemoveCardSlot indexes by the
            // current count.
            RemoveCardSlot();
            _cards.RemoveAt(cardIndex);
            // When the flight ends, the card is unregistered from the tutorial and handed back to
            // CardViewFactory.
            cardView.FlyTo(drawStart, false, DrawTime, LeanTweenType.linear, true, (view, target) => {
                if (TutorialManager.Exists) {
                    TutorialManager.Instance.UnregisterTutorialElement(cardView.Deck.StringKey + "-Card-" + cardView.Id, (RectTransform)view.transform);
                }
                CardViewFactory.FreeTableActionCard(cardView);
            });

            // Waits a frame so the hidden slot is laid out before the remaining cards are aimed at
            // their slots.
            yield return null;

            RepositionCards(DrawTime);

            // The callback runs only after the reposition has had time to finish, and it is called
            // without a null check, so one must be passed.
            yield return new WaitForSeconds(DrawTime*AppManager.Instance.AnimationScale);

            callback();
        }

        public IEnumerator DealCards(PlayerCardId[] cards, System.Action callback) {
            Table table = Table.Instance;
            RectTransform drawStart = table.DrawCardStart;
            FocusLayer focusLayer = table.FocusLayer;

            // All current cards stay lifted for the whole deal and are dropped into their slots at
            // the end.
            LiftCards();
            for (int i = 0; i < cards.Length; i++) {
                // Entries with an undefined deck are skipped and get no slot.
                if (cards[i].DeckId == CharacterId.Undefined) continue;

                // The slot is shown before the card joins _cards, and the frame wait that follows
                // lets the row reflow so slot positions are final when the cards fly.
                AddCardSlot();

                // Generate cards one at a time and animate.
                yield return null;

                ActionCardView card = CardViewFactory.AllocateTableActionCard(cards[i].DeckId, cards[i].CardId);
                card.transform.SetParent(drawStart);
                card.FitToParent();
                card.ShadowEnabled = true;
                card.HighlightOnHover = true;
                card.HighlightLayer = _liftOverlay;
                card.FocusLayer = focusLayer;
                _cards.Add(card);
                // Sorting after each add can place the new card between others, so every card is
                // flown again, not only the new one.
                _cards.Sort();

                RepositionCards(DrawTime);
                SoundLibrary.Instance.PlayFxSound(FxSound.DrawCard);
                yield return new WaitForSeconds(DrawTime*AppManager.Instance.AnimationScale);
                // Interaction events are hooked only after the flight wait, so a card cannot be
                // picked while it is still flying in.
                RegisterOneCardEvents(card.GetComponent<CardInteractions>());
                if (TutorialManager.Exists) {
                    TutorialManager.Instance.RegisterTutorialElement(card.Deck.StringKey + "-Card-" + card.Id, (RectTransform)card.transform);
                }
            }
            DropCards();
            // Unlike in RemoveCard, the callback may be null here.
            callback?.Invoke();
        }

        /// <summary>
        /// Empties the hand without animation: it unhooks events, unregisters tutorial elements,
        /// frees every card to the factory and hides all slots and spacers.
        /// </summary>
        private void StashCards() {
            UnregisterAllCardEvents();
            for (int i = 0; i < _cards.Count; i++) {
                if (TutorialManager.Exists) {
                    TutorialManager.Instance.UnregisterTutorialElement(_cards[i].Deck.StringKey + "-Card-" + _cards[i].Id, (RectTransform)_cards[i].transform);
                }
                CardViewFactory.FreeTableActionCard(_cards[i]);
            }
            _cards.Clear();            
            for (int i = 0; i < _slots.Length; i++) {
                _slots[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < _spacers.Length; i++) {
                _spacers[i].SetActive(false);
            }
        }


        /// <summary>
        /// Replaces the hand with the given character's hand from the session's game state and
        /// places the cards straight into their slots without animation. Slots are shown per card,
        /// then the cards are sorted and matched to slots, and events are hooked last.
        /// </summary>
        public void SwitchCharacter(int playerIdx, int characterIdx) {
            Session session = Session.Instance;
            GameState gameState = session.GameState;

            StashCards();

            List<PlayerCardId> heroHand = gameState.Players[playerIdx].Characters[characterIdx].Hand;
            for (int i = 0; i < heroHand.Count; i++) {
                AddCardSlot();

                ActionCardView card = CardViewFactory.AllocateTableActionCard(heroHand[i].DeckId, heroHand[i].CardId);
                card.ShadowEnabled = true;
                card.HighlightOnHover = true;
                card.HighlightLayer = _liftOverlay;
                card.FocusLayer = Table.Instance.FocusLayer;
                _cards.Add(card);
                if (TutorialManager.Exists) {
                    TutorialManager.Instance.RegisterTutorialElement(card.Deck.StringKey + "-Card-" + card.Id, (RectTransform)card.transform);
                }
            }
            _cards.Sort();

            for (int i = 0; i < heroHand.Count; i++) {
                _cards[i].Slot = _slots[i];
                _cards[i].transform.SetParent(_slots[i]);
                _cards[i].FitToParent();
            }

            RegisterAllCardEvents();
        }

        /// <summary>
        /// Mirrors UnregisterOneCardEvents, so unhooking a card removes exactly the four listeners
        /// added here.
        /// </summary>
        protected override void RegisterOneCardEvents(CardInteractions cardInteractions) {
            cardInteractions.OnPick.AddListener(OnCardPick);
            cardInteractions.OnZoom.AddListener(OnCardZoom);
            cardInteractions.OnEnter.AddListener(OnCardEnter);
            cardInteractions.OnExit.AddListener(OnCardExit);
        }

        protected override void UnregisterOneCardEvents(CardInteractions cardInteractions) {
            cardInteractions.OnPick.RemoveListener(OnCardPick);
            cardInteractions.OnZoom.RemoveListener(OnCardZoom);
            cardInteractions.OnEnter.RemoveListener(OnCardEnter);
            cardInteractions.OnExit.RemoveListener(OnCardExit);
        }


        // Event callbacks

        public void OnCardPick(CardView card) {
            // Picks are ignored while the card is zooming.
            if (card.Zooming) return;
            Table table = Table.Instance;
            // Picking the selected card again deselects it, unless the game state has the action
            // card locked, in which case only the invalid sound plays.
            if (card == _selectedCard) {
                if (Session.Instance.GameState.ActionCardLocked) {
                    SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
                    return;
                }
                table.OnDeselectHandCard(card as ActionCardView);
                SoundLibrary.Instance.PlayFxSound(FxSound.DeselectCard);
                _selectedCard = null;
                if (TutorialManager.Exists) {
                    TutorialManager.Instance.Trigger(TutorialTrigger.Deselect);
                }
            } else if (CanPick) {
                if (TutorialManager.Exists) {
                    // While the tutorial waits for a zoom, selection is blocked.
                    if (TutorialManager.Instance.WaitingForZoom) return;
                    TutorialManager.Instance.Trigger(TutorialTrigger.Select);
                }
                table.OnSelectHandCard(card as ActionCardView, CanPlay);
                SoundLibrary.Instance.PlayFxSound(FxSound.SelectCard);
                _selectedCard = card as ActionCardView;
            }
        }

        private void OnCardEnter(CardView card) {
            if (!CanHover) return;
            // Only one card is hovered at a time, so a previous hover is exited first.
            if (_hoveredCard != null) {
                OnCardExit(_hoveredCard);
            }
            card.Hover();
            Table.Instance.FocusLayer.gameObject.SetActive(true);
            _hoveredCard = card as ActionCardView;
        }

        private void OnCardExit(CardView card) {
            card.UnHover();
            // UnHover always runs, but the tracked hover is cleared only for the card it points
            // to, so a late exit from an older card keeps the newer hover.
            if (card != _hoveredCard) return;
            _hoveredCard = null;
        }
    }
}
