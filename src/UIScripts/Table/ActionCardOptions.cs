/*
 * Overlay of roll and discard buttons, plus dice readouts, placed over an action card in hand.
 * AttachToCard records the card's data, deck id and card id, and decides what to show; the message
 * methods use those values, so it must run first. Each roll button only locks the card by
 * broadcasting LockHandCard through the session bridge. Discard broadcasts DiscardHandCard,
 * possibly after a confirmation dialog. Later, ShowDiceRolls fills one readout from the rolls
 * stored in GameState for the locked card.
 */
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.View;

namespace MIMELIO.UI
{
    public class ActionCardOptions : MonoBehaviour
    {
        [SerializeField] private Button _rollFateButton;
        [SerializeField] private Button _rollHitsButton;
        [SerializeField] private Button _rollCluesButton;
        [SerializeField] private Button _rollRangeButton;
        [SerializeField] private Button _rollTargetsButton;
        [SerializeField] private Button _discardForFateButton;

        [SerializeField] private TextMeshProUGUI _fateRollReadout;
        [SerializeField] private TextMeshProUGUI _valueRollReadout;
        [SerializeField] private TextMeshProUGUI _rangeRollReadout;
        [SerializeField] private TextMeshProUGUI _targetRollReadout;

        private ActionCard _card;
        private CharacterId _deckId;
        private int _cardId;

        public void AttachToCard(ActionCardView cardView, bool cardIsPlayable, bool asIfLocked)
        {
            Reset();

            // Treated as locked when the game has a locked card or the caller asks for the locked
            // look.
            var isLocked = Session.Instance.GameState.ActionCardLocked || asIfLocked;
            _card = cardView.Data;
            _cardId = cardView.Id;
            _deckId = cardView.Deck.Id;

            // Each button appears only when its dice count is nonzero. DamageDice feeds Hits for
            // Attack cards, Clues for Investigate cards, and neither for other types. For example,
            // an Investigate card with DamageDice 2 and FPDice 0 shows Clues but not Fate.
            if (cardIsPlayable && !isLocked)
            {
                _rollFateButton.gameObject.SetActive(_card.FPDice != 0);
                _rollRangeButton.gameObject.SetActive(_card.RangeDice != 0);
                _rollTargetsButton.gameObject.SetActive(_card.Special is DamageMultipleTargets);

                if (_card.Type == ActionType.Attack)
                {
                    _rollHitsButton.gameObject.SetActive(_card.DamageDice != 0);
                    _rollCluesButton.gameObject.SetActive(false);
                }
                else if (_card.Type == ActionType.Investigate)
                {
                    _rollCluesButton.gameObject.SetActive(_card.DamageDice != 0);
                    _rollHitsButton.gameObject.SetActive(false);
                }
                else
                {
                    _rollCluesButton.gameObject.SetActive(false);
                    _rollHitsButton.gameObject.SetActive(false);
                }
            }
            else
            {
                _rollFateButton.gameObject.SetActive(false);
                _rollHitsButton.gameObject.SetActive(false);
                _rollCluesButton.gameObject.SetActive(false);
                _rollRangeButton.gameObject.SetActive(false);
                _rollTargetsButton.gameObject.SetActive(false);
            }

            // With asIfLocked, the readouts are left as they were; otherwise they show exactly
            // when the card is locked.
            if (!asIfLocked)
            {
                _fateRollReadout.gameObject.SetActive(isLocked);
                _valueRollReadout.gameObject.SetActive(isLocked);
                _rangeRollReadout.gameObject.SetActive(isLocked);
                _targetRollReadout.gameObject.SetActive(isLocked);
            }

            // A NoDiscard obstacle hides discard when its CardType matches this card or is Any.
            // For example, a NoDiscard on Attack hides it for attack cards but not for investigate
            // cards.
            var showDiscardButton = !isLocked;
            if (!isLocked &&
                Session.Instance.GameState.FindObstacle(out NoDiscard noDiscard))
            {
                showDiscardButton = noDiscard.CardType != _card.Type && noDiscard.CardType != ActionType.Any;
            }

            _discardForFateButton.gameObject.SetActive(showDiscardButton);

            // Moves onto the card and then activates.
            transform.position = cardView.transform.position;
            gameObject.SetActive(true);
        }

        private void HideAllButtons()
        {
            _rollFateButton.gameObject.SetActive(false);
            _rollHitsButton.gameObject.SetActive(false);
            _rollCluesButton.gameObject.SetActive(false);
            _rollRangeButton.gameObject.SetActive(false);
            _rollTargetsButton.gameObject.SetActive(false);
            _discardForFateButton.gameObject.SetActive(false);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Every roll button sends the same lock message; which button was pressed is not passed
        /// on.
        /// </summary>
        public void RollFate()
        {
            LockCard();
        }

        public void RollHits()
        {
            LockCard();
        }

        public void RollClues()
        {
            LockCard();
        }

        public void RollRange()
        {
            LockCard();
        }

        public void RollTargets()
        {
            LockCard();
        }

        /// <summary>
        /// Asks for confirmation only when the option is on and no tutorial is running. DoDiscard
        /// is handed over as a callback rather than run here.
        /// </summary>
        public void Discard()
        {
            if (Core.AppManager.Instance.Options.ConfirmDiscard && !Session.Instance.GameState.IsTutorial)
            {
                OverlayManager.Instance.ShowConfirmDiscardDialog(Session.Instance.GameState.ActiveCharacterId, _deckId, _cardId, DoDiscard);
            }
            else
            {
                DoDiscard();
            }
        }

        private void DoDiscard()
        {
            Session.Instance.Bridge.BroadcastMessage(new DiscardHandCard(_deckId, _cardId));
        }

        /// <summary>
        /// The buttons are hidden before the broadcast, so the card cannot be locked twice from
        /// this overlay.
        /// </summary>
        private void LockCard()
        {
            _rollFateButton.gameObject.SetActive(false);
            _rollHitsButton.gameObject.SetActive(false);
            _rollCluesButton.gameObject.SetActive(false);
            _rollRangeButton.gameObject.SetActive(false);
            _rollTargetsButton.gameObject.SetActive(false);
            _discardForFateButton.gameObject.SetActive(false);
            Session.Instance.Bridge.BroadcastMessage(new LockHandCard(_deckId, _cardId));
        }

        private void Reset()
        {
        }

        /// <summary>
        /// Hides every readout, then shows at most one, chosen by the card's DiceRollType.
        /// ignoreFate suppresses the fate readout, and other roll types show none. This uses the
        /// card from the last AttachToCard.
        /// </summary>
        public void ShowDiceRolls(bool ignoreFate)
        {
            var gameState = Session.Instance.GameState;
            _fateRollReadout.gameObject.SetActive(false);
            _valueRollReadout.gameObject.SetActive(false);
            _rangeRollReadout.gameObject.SetActive(false);
            _targetRollReadout.gameObject.SetActive(false);

            switch (_card.DiceRollType)
            {
                case DiceRollType.Fate:
                    if (!ignoreFate)
                    {
                        ShowDiceRoll(gameState.LockedActionCardFateRoll, _fateRollReadout);
                    }
                    break;
                case DiceRollType.Damage:
                    ShowDiceRoll(gameState.LockedActionCardDamageRoll, _valueRollReadout);
                    break;
                case DiceRollType.Range:
                    ShowDiceRoll(gameState.LockedActionCardRangeRoll, _rangeRollReadout);
                    break;
                case DiceRollType.Targets:
                    ShowDiceRoll(gameState.LockedActionCardTargetRoll, _targetRollReadout);
                    break;
                default:
                    break;
            }
            
        }

        private void ShowDiceRoll(List<int> roll, TextMeshProUGUI readout)
        {
            readout.gameObject.SetActive(true);
            readout.text = Util.ConvertRollToString(roll);
        }

        /// <summary>
        /// Only buttons that are currently visible bounce.
        /// </summary>
        public void BounceDice()
        {
            if (_rollFateButton.gameObject.activeSelf)
                BounceButton(_rollFateButton);
            if (_rollCluesButton.gameObject.activeSelf)
                BounceButton(_rollCluesButton);
            if (_rollHitsButton.gameObject.activeSelf)
                BounceButton(_rollHitsButton);
            if (_rollRangeButton.gameObject.activeSelf)
                BounceButton(_rollRangeButton);
            if (_rollTargetsButton.gameObject.activeSelf)
                BounceButton(_rollTargetsButton);
        }

        public void BounceButton(Button button)
        {
            // Grows to 1.5 times its size over 0.12 s, then one ping-pong loop brings it back.
            LeanTween.scale((RectTransform)button.transform, new Vector3(1.5f, 1.5f, 1f), 0.12f).setLoopPingPong(1);
        }
    }
}
