/*
 * Shows a character's talent and stunt cards in two overlay slots, each face chosen from that
 * character's game state. Setting CharacterId or enabling the component builds the cards through
 * Initialize, and disabling the component or changing the character releases them through Clear.
 * _ready keeps the setter from building cards while the component is disabled. Each card's pick
 * event is routed to OnFlipCard, which lets the player turn a two-sided card over.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.UI;
using UnityEngine.Events;
using MIMELIO.View;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    /// <summary>
    /// Displays the hand of cards for a character on the CharacterDetail screen.
    /// </summary>
    public class CharacterFeatureCardsDisplay : MonoBehaviour
    {
        [SerializeField] private OverlayCardSlots _cardSlots;

        /// <summary>
        /// True only between OnEnable and OnDisable; the CharacterId setter builds cards only while
        /// this is set.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// The character for which to display the hand of cards.
        /// </summary>
        public CharacterId CharacterId
        {
            get { return _characterId; }
            set
            {
                if (_characterId != value)
                {
                    // Clear runs before the new id is stored because Clear itself resets
                    // _characterId to Undefined.
                    Clear();
                    _characterId = value;
                    if (_ready)
                    {
                        Initialize();
                    }
                }
            }
        }
        private CharacterId _characterId = CharacterId.Undefined;

        // guarantee either we call both (initialize & deinitilize, or neither)
        private bool _initialized;

        private TalentCardView _talentCard;
        private StuntCardView _stuntCard;

        private void OnEnable()
        {
            _ready = true;
            Initialize();
        }

        private void OnDisable()
        {
            _ready = false;
            // Clear also resets the character, so after re-enabling the display stays empty until
            // CharacterId is set again.
            Clear();
        }

        /// <summary>
        /// Initialize cards for character.
        /// </summary>
        private void Initialize()
        {
            // Nothing is allocated for an undefined character, so _initialized stays false and a
            // later Clear does nothing.
            if (_characterId == CharacterId.Undefined) return;
            GameState gameState = Session.Instance.GameState;
            Character character = gameState.GetCharacterForId(_characterId);
            CharacterDeck deck = StaticData.CharacterDecks[(int)_characterId];

            _cardSlots.CanZoom = true;

            // Top is talent
            _talentCard = CardViewFactory.AllocateDetailTalentCard(_characterId);
            _stuntCard = CardViewFactory.AllocateDetailStuntCard(_characterId);

            // show talent ready or unready
            if (deck.Talent.RequiresReady)
            {
                // A talent that needs readying shows its back while TalentReady is true and its
                // front otherwise; other talents always show their front.
                if (character.TalentReady)
                {
                    _talentCard.ShowBack();
                }
                else
                {
                    _talentCard.ShowFront();
                }
            }
            else
            {
                _talentCard.ShowFront();
            }

            // show stunt once
            if (character.StuntUsed)
            {
                _stuntCard.ShowBack();
            }
            else
            {
                _stuntCard.ShowFront();
            }

            _talentCard.GetComponent<CardInteractions>().OnPick.AddListener(OnFlipCard);
            _stuntCard.GetComponent<CardInteractions>().OnPick.AddListener(OnFlipCard);

            _cardSlots.AssignCard(_talentCard, 0);
            _cardSlots.AssignCard(_stuntCard, 1);
            _cardSlots.RegisterAllCardEvents();

            _initialized = true;
        }

        /// <summary>
        /// Clears cards.
        /// </summary>
        private void Clear()
        {
            if (!_initialized)
                return;

            // Listeners come off before the views go back to the factory, so a reused view does
            // not keep calling this component.
            _cardSlots.CanZoom = false;
            _talentCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnFlipCard);
            _stuntCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnFlipCard);
            CardViewFactory.FreeDetailTalentCard(_talentCard);
            CardViewFactory.FreeDetailStuntCard(_stuntCard);
            _characterId = CharacterId.Undefined;

            _initialized = false;
        }

        /// <summary>
        /// Ignores picks on zoomed cards and on one-sided cards; otherwise turns the card to its
        /// other face at once, with no completion work.
        /// </summary>
        public void OnFlipCard(CardView cardView)
        {
            // We can't flip a card is it is zoomed
            if (cardView.Zooming) return; 

            CharFeatureCardView charCard = (CharFeatureCardView)cardView;
            if (charCard.IsTwoSided)
            {
                if (charCard.IsFrontShowing)
                {
                    charCard.FlipToBackImmediate(() => { });
                }
                else
                {
                    charCard.FlipToFrontImmediate(() => { });
                }
            }
        }
    }
}
