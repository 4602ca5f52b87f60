/*
 * Lets the player use the MollyCarpenter talent to change a die in a roll through the modify-roll
 * overlay, then broadcasts the result as a MollyTalentFired message. The constructor chosen sets
 * up one of three cases: an action card (given directly or by deck and card id), a target card
 * with its roll, or a bare roll. Start checks these cases in that order, takes or reads the roll,
 * and opens the overlay with one of three callbacks, each of which broadcasts and ends the state.
 * A SkipOptional message broadcasts an empty MollyTalentFired instead.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.ViewState {

    public class PromptTalentApprenticeWizard : ViewStateNode {

        /// <summary>
        /// Set only by the action-card constructors. When it is non-null, Start reads the roll from
        /// the game state's locked rolls instead of using _originalRoll.
        /// </summary>
        private      ActionCard _actionCard;
        private      TargetCard _targetCard;
        /// <summary>
        /// Chooses which locked roll Start reads for an action card, and is sent with the modified
        /// roll in MollyTalentFired.
        /// </summary>
        private      DiceRollType _rollType;
        /// <summary>
        /// Dice values shown in the overlay. The roll-taking constructors store a copy of the
        /// caller's list.
        /// </summary>
        private List<int> _originalRoll;

        public PromptTalentApprenticeWizard(ActionCard actionCard) {
            _actionCard = actionCard;
            _rollType   = _actionCard.DiceRollType;
        }

        public PromptTalentApprenticeWizard(CharacterId deckId, int cardId) {
            _actionCard = StaticData.CharacterDecks[(int)deckId].Cards[cardId];
            _rollType   = _actionCard.DiceRollType;
        }

        public PromptTalentApprenticeWizard(TargetCard targetCard, List<int> originalRoll, DiceRollType rollType) {
            _targetCard   = targetCard;
            _originalRoll = new List<int>(originalRoll);
            _rollType     = rollType;
        }

        public PromptTalentApprenticeWizard(List<int> diceRoll, DiceRollType rollType) {
            _originalRoll = new List<int>(diceRoll);
            _rollType     = rollType;
        }

        public override void Start() {
            RegisterHandlers(this);
            var table = Table.Instance;

            // Action card and talent requested
            if (_actionCard != null) {
                Debug.LogFormat("Using Apprentice Wizard on action card {0}", _actionCard.Id);
                table.TargetBoard.CanZoom = true;
                table.HandView.CanZoom    = true;
                table.HandView.CanHover   = true;

                var gameState = Session.Instance.GameState;

                // The most fate the change may cost, passed to the overlay as its limit. It is
                // lowered below for fate rolls, and the other two branches pass a literal 2.
                int maxFateCost = 2;

                switch (_rollType) {
                    case DiceRollType.Fate: {
                        _originalRoll = gameState.LockedActionCardFateRoll;

                        // Fate already committed is the card's own FPs plus the locked fate dice.
                        // Example: FPs 2 and dice summing 1 give 3; with 3 available fate the cap
                        // is 0, with 4 it is 1, and with 5 or more it stays 2.
                        var total = _actionCard.FPs + gameState.LockedActionCardFateRollSum;
                        if (total >= gameState.AvailableFate) {
                            Debug.LogFormat("Locked roll {0} available fate {1} limiting change to 0",
                                            total, gameState.AvailableFate);
                            maxFateCost = 0;
                        }
                        else if (total + 1 == gameState.AvailableFate) {
                            Debug.LogFormat("Locked roll {0} available fate {1} limiting change to 1",
                                            total, gameState.AvailableFate);
                            maxFateCost = 1;
                        }

                        break;
                    }

                    // For the other roll types the cap stays 2. A type not listed here leaves
                    // _originalRoll null, so the overlay below is skipped.
                    case DiceRollType.Damage:
                        _originalRoll = gameState.LockedActionCardDamageRoll;
                        break;
                    case DiceRollType.Range:
                        _originalRoll = gameState.LockedActionCardRangeRoll;
                        break;
                    case DiceRollType.Targets:
                        _originalRoll = gameState.LockedActionCardTargetRoll;
                        break;
                }

                // A null roll indicates no modifying dice are present, so skip the overlay
                if (_originalRoll != null) {
                    // An empty roll only logs; no overlay is shown and no message is sent.
                    if (_originalRoll.Count > 0) {
                        // Looks up the talent owner's display name for the overlay from the deck's
                        // string key plus "-Name".
                        var charName = LocalizationManager.GetString(StringDomain.CharDeck,
                                                                     StaticData.CharacterDecks[(int)CharacterId.MollyCarpenter].StringKey + "-Name");
                        var prompt = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Die-To-Modify");
                        OverlayManager.Instance.ShowModifyRollOverlay(
                            CharacterId.MollyCarpenter,
                            _originalRoll,
                            maxFateCost,
                            charName,
                            prompt,
                            OnModifyActionCardRoll);
                    }
                    else {
                        Debug.LogFormat("Roll count for type {0} is 0", _rollType);
                    }
                }
            }

            // Target card talent requested
            else if (_targetCard != null) {
                // A null roll indicates no modifying dice are present, so skip the overlay
                if (_originalRoll != null) {
                    if (_originalRoll.Count > 0) {
                        var charName = LocalizationManager.GetString(StringDomain.CharDeck,
                                                                     StaticData.CharacterDecks[(int)CharacterId.MollyCarpenter].StringKey + "-Name");
                        var prompt = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Die-To-Modify");
                        OverlayManager.Instance.ShowModifyRollOverlay(
                            CharacterId.MollyCarpenter,
                            _originalRoll,
                            2,
                            charName,
                            prompt,
                            OnModifyTargetCardRoll);
                    }
                    else {
                        Debug.LogFormat("Roll count for target {0} is 0", _targetCard.Special);
                    }
                }
            }

            // Generic roll was passed
            else if (_originalRoll != null) {
                if (_originalRoll.Count > 0) {
                    var charName = LocalizationManager.GetString(StringDomain.CharDeck,
                                                                 StaticData.CharacterDecks[(int)CharacterId.MollyCarpenter].StringKey + "-Name");
                    var prompt = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Die-To-Modify");
                    OverlayManager.Instance.ShowModifyRollOverlay(
                        CharacterId.MollyCarpenter,
                        _originalRoll,
                        2,
                        charName,
                        prompt,
                        OnModifyGenericRoll);
                }
                else {
                    Debug.LogFormat("Roll count is 0");
                }
            }

            // Set on every path, including when no overlay opened. Cleanup turns it back off,
            // along with the hand view flags set in the action-card branch.
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup() {
            var table = Table.Instance;
            table.HandView.CanZoom    = false;
            table.HandView.CanHover   = false;
            table.TargetBoard.CanZoom = false;
        }

        private void OnDieModified(int dieIndex, int newValue) {
        }

        /// <summary>
        /// Overlay callback for the action-card case. A non-empty roll is broadcast with its roll
        /// type, while a null or empty roll broadcasts an empty MollyTalentFired. Unlike the other
        /// two callbacks, it disables the talent button on both paths.
        /// </summary>
        private void OnModifyActionCardRoll(List<int> newRoll) {
            var session = Session.Instance;
            if (newRoll != null && newRoll.Count > 0) {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
                session.Bridge.BroadcastMessage(new MollyTalentFired {
                    Roll     = newRoll,
                    RollType = _rollType
                });
            }
            else {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
                session.Bridge.BroadcastMessage(new MollyTalentFired());
            }

            End();
        }

        /// <summary>
        /// Works like OnModifyActionCardRoll, except the talent button is disabled only when a new
        /// roll is sent.
        /// </summary>
        private void OnModifyTargetCardRoll(List<int> newRoll) {
            var session = Session.Instance;
            if (newRoll != null && newRoll.Count > 0) {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
                session.Bridge.BroadcastMessage(new MollyTalentFired {
                    Roll     = newRoll,
                    RollType = _rollType
                });
            }
            else {
                session.Bridge.BroadcastMessage(new MollyTalentFired());
            }

            End();
        }

        /// <summary>
        /// Callback for the bare-roll case; it behaves exactly like OnModifyTargetCardRoll.
        /// </summary>
        private void OnModifyGenericRoll(List<int> newRoll) {
            var session = Session.Instance;
            if (newRoll != null && newRoll.Count > 0) {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
                session.Bridge.BroadcastMessage(new MollyTalentFired {
                    Roll     = newRoll,
                    RollType = _rollType
                });
            }
            else {
                session.Bridge.BroadcastMessage(new MollyTalentFired());
            }

            End();
        }

        /// <summary>
        /// Sends the same empty MollyTalentFired as an overlay that returns no dice.
        /// </summary>
        public void HandleMessage(SkipOptional message) {
            Session.Instance.Bridge.BroadcastMessage(new MollyTalentFired());
        }

    }

}
