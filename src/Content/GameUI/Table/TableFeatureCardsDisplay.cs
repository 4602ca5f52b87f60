/*
 * Shows one character's talent card (slot 0) and stunt card (slot 1) in an OverlayCardSlots
 * holder, and keeps their face-up or face-down state in step with the game state. Setting
 * CharacterId frees the old cards and, while the component is enabled, allocates and sets up new
 * ones; OnEnable and OnDisable do the same through Initialize and Clear. Picking the stunt card
 * requests its use through a ViewSequencer message, possibly after a confirmation dialog. Picking
 * the talent card runs a callback that other code registered per character with EnableFireTalent.
 * The _is...Registered flags record whether the pick handlers are attached, so they are added and
 * removed at most once.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using UnityEngine;
using MIMELIO.Local;
using MIMELIO.Sound;
using MIMELIO.UI;
using UnityEngine.UI;
using MIMELIO.View;
using System;
using System.Collections.Generic;

namespace MIMELIO.UI
{
    // =============================================================================================
    public class TableFeatureCardsDisplay : MonoBehaviour
    {
        [SerializeField]
        OverlayCardSlots _cardSlots;

        /// <summary>
        /// True between OnEnable and OnDisable. It lets the CharacterId setter build cards only
        /// while the object is active.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Set at the end of Initialize and reset by Clear. While it is false, no card views exist
        /// and Clear does nothing.
        /// </summary>
        private bool _initialized;
        CharacterId   _characterId              = CharacterId.Undefined;
        bool          _canActivateStunt         = false;
        bool          _isStuntRegistered        = false;
        bool          _isTalentRegistered       = false;
        /// <summary>
        /// False during the first setup in Initialize, so the cards snap to a face with
        /// ShowBack/ShowFront. Once true, later refreshes (for example from the EnableStunt setter)
        /// use the flip methods instead.
        /// </summary>
        bool          _shouldFlipStunt          = false;
        bool          _shouldFlipTalent         = false;

        TalentCardView _talentCard;
        StuntCardView  _stuntCard;
        bool           _enableStunt              = false;

        public CardView TalentCard { get { return _talentCard; } }

        /// <summary>
        /// Assigning a different id first clears the old cards. Clear resets the id to Undefined,
        /// which is why the new value is stored after it. Assigning the same id does nothing.
        /// </summary>
        public CharacterId CharacterId
        {
            get { return _characterId; }
            set
            {
                if (_characterId != value)
                {
                    Clear();

                    _characterId = value;

                    if (_ready)
                    {
                        Initialize();
                    }
                }
            }
        }

        /// <summary>
        /// Changing this while cards exist re-runs only the stunt setup. That can turn the stunt
        /// card face up and attach or detach its pick handler.
        /// </summary>
        public bool EnableStunt
        {
            get { return _enableStunt; }
            set 
            { 
                if (_enableStunt == value)
                {
                    return;
                }

                _enableStunt = value;

                if (_initialized)
                {
                    InitializeStunt();
                }
            }
        }

        /// <summary>
        /// Talent callbacks keyed by character. They are added by EnableFireTalent, removed by
        /// DisableFireTalent, and kept across character changes and Clear.
        /// </summary>
        Dictionary<CharacterId, Action>
                       _fireTalentActions        = new Dictionary<CharacterId, Action>(2);                              // Gets called when a talent that requires "ready" is used.

        private void OnEnable()
        {
            _ready = true;
            Initialize();
        }

        /// <summary>
        /// Clear also resets the character id, so after a later re-enable Initialize returns early
        /// until CharacterId is assigned again.
        /// </summary>
        private void OnDisable()
        {
            _ready = false;
            Clear();
        }

        /// <summary>
        /// Allocates both cards, attaches the talent pick handler if a talent callback is
        /// registered for this character, sets both card faces, then places the cards in the slots
        /// and registers their slot events. With an Undefined id it does nothing and leaves
        /// _initialized false.
        /// </summary>
        private void Initialize()
        {
            if (_characterId == CharacterId.Undefined)
                return;

            GameState gameState = Session.Instance.GameState;

            _cardSlots.CanZoom = true;

            _shouldFlipStunt = false;
            _shouldFlipTalent = false;

            _talentCard = CardViewFactory.AllocateTableTalentCard(_characterId);
            _stuntCard  = CardViewFactory.AllocateTableStuntCard(_characterId);

            if (_fireTalentActions.ContainsKey(_characterId) && !_isTalentRegistered)
            {
                _isTalentRegistered = true;
                _talentCard.GetComponent<CardInteractions>().OnPick.AddListener(OnUseTalent);
            }

            InitializeTalent();
            _shouldFlipTalent = true;

            InitializeStunt();
            _shouldFlipStunt = true;

            _cardSlots.AssignCard(_talentCard, 0);
            _cardSlots.AssignCard(_stuntCard,  1);

            _cardSlots.RegisterAllCardEvents();
            _initialized = true;
        }

        /// <summary>
        /// Works out whether the local player may use this character's stunt, turns the card face
        /// to match (front means still available), and attaches or detaches the pick handler to
        /// match.
        /// </summary>
        private void InitializeStunt()
        {
            if (_characterId == CharacterId.Undefined)
                return;

            GameState gameState = Session.Instance.GameState;
            Character character = gameState.GetCharacterForId(_characterId);
            Player    owner     = gameState.GetPlayerForCharacterId(_characterId);
            int       localPlayerIdx = Session.Instance.CurrentLocalPlayerIdx;
            int       localCharacterIdx = Session.Instance.CurrentLocalCharacterIdx;
            Player    currentPlayer     = gameState.Players[localPlayerIdx];

            // Figure out if the stunt can be used.

            _canActivateStunt = false;

            // The character must be in progress, with its stunt unused. In a game with more than
            // two players, it must also sit at the owner's index that matches the local character
            // index. Only then is the stunt usable, and only if the owner is the local player and
            // the character is active.
            for (int charIdx = 0; charIdx < owner.Characters.Length; charIdx++)
            {
                Character charInPlayer = owner.Characters[charIdx];

                if (charInPlayer.Id == _characterId && gameState.InProgress && !character.StuntUsed)
                {
                    if (gameState.NumberOfPlayers == 2 || localCharacterIdx == charIdx)
                    {
                        _canActivateStunt = (owner == currentPlayer) && gameState.IsCharacterActive(_characterId);
                    }
                }
            }

            // Check for stunt status change ( used previously )

            if (character.StuntUsed)
            {
                // A used stunt is shown face down.
                if (_stuntCard.IsFrontShowing)
                {
                    if (_shouldFlipStunt)
                    {
                        _stuntCard.FlipToBackImmediate(() => { }, false);
                    }
                    else
                    {
                        _stuntCard.ShowBack();
                    }
                }
            }
            else
            {
                // An unused stunt turns face up only while stunts are enabled; otherwise it stays
                // face down.
                if (!_stuntCard.IsFrontShowing)
                {
                    if (_shouldFlipStunt)
                    {
                        if ( _enableStunt )
                        {
                            _stuntCard.FlipToFrontImmediate(() => { }, false);
                        }
                    }
                    else if ( _enableStunt )
                    {
                        _stuntCard.ShowFront();
                    }
                }
            }

            // The flag guards against adding the same listener twice. The else branch detaches the
            // handler as soon as stunts are disabled or the stunt can no longer be used.
            if (EnableStunt && _canActivateStunt && !_isStuntRegistered)
            {
                _isStuntRegistered = true;
                _stuntCard.GetComponent<CardInteractions>().OnPick.AddListener(OnUseStunt);
            }
            else if (!EnableStunt || !_canActivateStunt)
            {
                if (_isStuntRegistered)
                {
                    _stuntCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseStunt);
                    _isStuntRegistered = false;
                }
            }
        }

        private void InitializeTalent()
        {
            if (_characterId == CharacterId.Undefined)
                return;

            CharacterDeck deck        = StaticData.CharacterDecks[(int)_characterId];
            GameState     gameState   = Session.Instance.GameState;
            Character     character   = gameState.GetCharacterForId(_characterId);

            // Only talents that require "ready" change face. When the talent is ready, the card
            // shows its back, and OnUseTalent accepts picks only in that state; when it is not
            // ready, the card shows its front.
            if (deck.Talent.RequiresReady)
            {
                if (character.TalentReady)
                {
                    if (_talentCard.IsFrontShowing)
                    {
                        if (_shouldFlipTalent)
                        {
                            _talentCard.FlipToBackImmediate(() => { }, false);
                        }
                        else
                        {
                            _talentCard.ShowBack();
                        }
                    }
                }
                else
                {
                    if (!_talentCard.IsFrontShowing)
                    {
                        if (_shouldFlipTalent)
                        {
                            _talentCard.FlipToFrontImmediate(() => { }, false);
                        }
                        else
                        {
                            _talentCard.ShowFront();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both pick handlers and returns the card views to CardViewFactory. It also
        /// resets the character id, so a caller that wants to keep a character must assign it
        /// again.
        /// </summary>
        private void Clear()
        {
            if (!_initialized)
                return;

            _cardSlots.CanZoom = false;

            _stuntCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseStunt);
            _isStuntRegistered = false;

            if (_isTalentRegistered)
            {
                _talentCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseTalent);
                _isTalentRegistered = false;
            }

            CardViewFactory.FreeDetailTalentCard(_talentCard);
            CardViewFactory.FreeDetailStuntCard(_stuntCard);

            _characterId  = CharacterId.Undefined;
            _initialized = false;
        }

        /// <summary>
        /// Switches the display to the other character of the same player. The loop takes the first
        /// of the player's two characters whose id differs: for characters [A, B] showing A,
        /// charIdx ends at 1 and B is shown. Assigning CharacterId rebuilds the cards; the block
        /// after it then makes the talent handler match whether the new character has a talent
        /// callback.
        /// </summary>
        public void OnSwapCharacter()
        {
            if (_characterId == CharacterId.Undefined)
                return;

            GameState gameState = Session.Instance.GameState;

            int playerIdx, charIdx;
        
            gameState.FindOwnerOfDeck(_characterId, out playerIdx, out charIdx);

            Player player = gameState.Players[playerIdx];

            for (charIdx = 0; charIdx < 2; charIdx++)
            {
                if (player.Characters[charIdx].Id != _characterId)
                {
                    break;
                }
            }

            CharacterId newCharacterId = gameState.GetCharacterId(playerIdx, charIdx);

            // This runs through the setter, so Clear and Initialize run here whenever the id
            // actually changes.
            CharacterId = newCharacterId;

            if (_fireTalentActions.ContainsKey(newCharacterId))
            {
                // Then the previous character had a talent, so we should now register for the current character.
                if (!_isTalentRegistered)
                {
                    _isTalentRegistered = true;
                    _talentCard.GetComponent<CardInteractions>().OnPick.AddListener(OnUseTalent);
                }
            }
            else
            {
                if (_isTalentRegistered)    // And if the last one did ..
                {
                    _isTalentRegistered = false;
                    _talentCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseTalent);
                }
            }
        }

        /// <summary>
        /// Stores or replaces the talent callback for a character. If that character is on display
        /// now, the pick handler is attached straight away.
        /// </summary>
        public void EnableFireTalent(CharacterId characterId, Action callback)
        {
            _fireTalentActions[characterId] = callback;

            if (_characterId == characterId)                                                    // If the table powers use the talent, this gets confusing.
            {
                _isTalentRegistered = true;
                _talentCard.GetComponent<CardInteractions>().OnPick.AddListener(OnUseTalent);
            }
        }

        /// <summary>
        /// Removing an id that was never added is harmless. The handler is detached only when the
        /// displayed character is the one disabled.
        /// </summary>
        public void DisableFireTalent(CharacterId characterId)
        {
            if (_fireTalentActions.ContainsKey(characterId))
            {
                _fireTalentActions.Remove(characterId);
            }

            if (_characterId == characterId)                                                // The table powers.
            {
                if (_isTalentRegistered)                                                    // For 2 players samara or furia might have had theirs disabled already.
                {
                    _isTalentRegistered = false;
                    _talentCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseTalent);
                }
            }
        }

        /// <summary>
        /// Ignores picks while the card is zooming or showing its front (talent not ready). The
        /// callback is looked up on every pick, so a newer EnableFireTalent call takes effect at
        /// once.
        /// </summary>
        public void OnUseTalent(CardView cardView)
        {
            if (cardView.Zooming)
            {
                return;
            }

            if (_talentCard.IsFrontShowing)
            {
                return;
            }

            if (_characterId == CharacterId.Undefined)
                return;

            Action callback;

            if (_fireTalentActions.TryGetValue(_characterId, out callback))
            {
                callback();
            }
        }

        /// <summary>
        /// Ignores picks while the card is zooming or face down (stunt used or disabled). A
        /// confirmation dialog appears only when the ConfirmStunt option is on and the stunt is
        /// automatic; otherwise the use request goes out immediately.
        /// </summary>
        public void OnUseStunt(CardView cardView)
        {
            if (cardView.Zooming)
            {
                return;
            }

            if (!_stuntCard.IsFrontShowing)
            {
                return;
            }
            bool stuntIsAutomatic = StaticData.CharacterDecks[(int)_characterId].Stunt.IsAutomatic;

            if (AppManager.Instance.Options.ConfirmStunt && stuntIsAutomatic)
            {
                OverlayManager.Instance.ShowConfirmStuntDialog(_characterId, _characterId, () => DoStuntUse());
            }
            else
            {
                DoStuntUse();
            }
        }

        /// <summary>
        /// The handler is detached before the request is sent, so further picks cannot send a
        /// second request. InitializeStunt can attach it again later if the stunt is still usable.
        /// </summary>
        private void DoStuntUse()
        {
            _stuntCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnUseStunt);
            _isStuntRegistered = false;

            ViewSequencer.Instance.DispatchMessage(new RequestUseStunt(_characterId));
        }

        /// <summary>
        /// Flips the card with an empty completion callback, without touching listeners or stored
        /// state; the next InitializeStunt or InitializeTalent may flip it back.
        /// </summary>
        public void FlipStuntCard(bool toBack)
        {
            if (toBack) _stuntCard.FlipToBackImmediate(() => { }, false);
            else _stuntCard.FlipToFrontImmediate(() => { }, false);
        }

        public void FlipTalentCard(bool showBack)
        {
            if (showBack) _talentCard.FlipToBackImmediate(() => { }, false);
            else _talentCard.FlipToFrontImmediate(() => { }, false);
        }
    }

} // MIMELIO
