/*
 * Shows a character's details in a dialog with three tabs (feature cards, talk or open hand, and
 * discards), plus buttons to use the character's stunt and to switch to the other character.
 * CharacterId drives it. Setting a new id clears the dialog, and once the dialog is enabled,
 * Initialize fills the title, portrait and feature page and calls LookUpRights to decide what the
 * local player may see and do. Disabling clears the id, so it must be set again for the next
 * showing. Tab toggles set from code are muted through _suppressTabChanges, so OnTabChange reacts
 * only to the player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MIMELIO;
using MIMELIO.AssetList;
using MIMELIO.Flow;
using MIMELIO.Local;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
	public class CharacterDetailDialog : Overlay
    {
        [SerializeField]
        private TextMeshProUGUI _titleText;

        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private Image _otherPortrait;

        [SerializeField]
        private Toggle _featureTab;

        [SerializeField]
        private Toggle _talkTab;

        [SerializeField]
        private Toggle _discardsTab;

        [SerializeField]
        private Button _useStuntButton;

        [SerializeField]
        private RectTransform _switchCharactersButtonArea;

        [SerializeField]
        private CharacterFeatureCardsDisplay _featurePage;

        [SerializeField]
        private CharacterTalk _talkPage;

        [SerializeField]
        private CharacterOpenHand _openHandPage;

        /// <summary>
        /// True between OnEnable and OnDisable. Setters touch the UI only while it is set;
        /// otherwise Initialize applies their values on enable.
        /// </summary>
        private bool _ready;
        private bool _canSwitchCharacters;
        private bool _canSeeHand;
        private bool _canActivateStunt;
        private bool _suppressTabChanges;
        private bool _initialized;

        private bool _enableStunt;

        private CharacterId _characterId = CharacterId.Undefined;
        /// <summary>
        /// The owning player's other character. LookUpRights fills it in, and the dialog shows its
        /// portrait as the switch target in two-player games.
        /// </summary>
        private CharacterId _otherCharacter = CharacterId.Undefined;

        public bool EnableStunt
        {
            get { return _enableStunt; }
            set
            {
                _enableStunt = value;
                // The button needs both this flag and the stunt right from LookUpRights.
                if (_ready)
                    _useStuntButton.gameObject.SetActive(_canActivateStunt && value);
            }
        }

        public CharacterId CharacterId
        {
            get { return _characterId; }
            set
            {
                // Setting the same id does nothing. A new id clears the dialog first, so no page
                // keeps showing the old character.
                if(_characterId != value)
                {
                    Clear();
                    _characterId = value;
                    if(_ready) { Initialize(); }
                }
            }
        }

        public void OnSwitchCharacters()
        {
            // Clear resets the id, so _otherCharacter briefly becomes Undefined. The setter then
            // reruns Initialize, whose LookUpRights sets _otherCharacter to the player's other
            // character again.
            Clear();
            CharacterId temp = _otherCharacter;
            _otherCharacter = CharacterId;
            CharacterId = temp;
        }

        public void OnUseStunt()
        {
            // The stunt request goes to the view sequencer, and the dialog is dismissed at once.
            ViewSequencer.Instance.DispatchMessage(new RequestUseStunt(_characterId));
            Cleanup();
        }

        public void OnClose()
        {
            Cleanup();
        }

        public void OnTabChange(bool value)
        {
            // Toggles in a group also fire when turning off; only the toggle that turns on is
            // handled.
            if(_suppressTabChanges || value == false) { return; }

            if(_featureTab.isOn)
            {
                _openHandPage.gameObject.SetActive(false);
                _talkPage.gameObject.SetActive(false);
                _featurePage.CharacterId = _characterId;
                _featurePage.gameObject.SetActive(true);
            }
            else if (_talkTab.isOn)
            {
                _featurePage.gameObject.SetActive(false);
                
                // With hand rights, the talk tab shows the character's hand instead of the talk
                // page, with the Hand source set to null.
                if(_canSeeHand)
                {
                    _openHandPage.CharacterId = _characterId;
                    _openHandPage.Hand = null;
                    _openHandPage.gameObject.SetActive(true);
                }
                else
                {
                    _openHandPage.gameObject.SetActive(false);
                    _talkPage.CharacterId = _characterId;
                    _talkPage.gameObject.SetActive(true);
                }
            }
            else if(_discardsTab.isOn)
            {
                _featurePage.gameObject.SetActive(false);
                _talkPage.gameObject.SetActive(false);
                _openHandPage.Clear();
                // The page gets the game state's discard lookup as its Hand source, rather than
                // the null used on the talk tab.
                _openHandPage.Hand = Session.Instance.GameState.GetDiscardsForCharacterId;
                _openHandPage.CharacterId = _characterId;
                _openHandPage.gameObject.SetActive(true);
            }
        }

        private void OnEnable()
        {
            // Initialize runs before _ready is set, and it does nothing if no character id has
            // been assigned yet.
            Initialize();
            _ready = true;
            AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        private void OnDisable()
        {
            AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
            _ready = false;
            Clear();
        }

        private void Initialize()
        {
            if (_characterId == CharacterId.Undefined)
                return;

            // Tab toggles are set below, so OnTabChange stays muted until the end of this method.
            _suppressTabChanges = true;

            var gameState = Session.Instance.GameState;

            string key = StaticData.CharacterDecks[(int)_characterId].StringKey;

            _titleText.text = LocalizationManager.GetString(StringDomain.CharDeck, key + "-Name");
            // The portrait reflects the character's variants in the current game state.
            _portrait.sprite = AppManager.Instance.GetSquarePortrait(CharacterId, gameState.GetCharacterVariants(CharacterId));

            _featureTab.isOn = true;
            _talkTab.isOn = false;

            _featurePage.CharacterId = _characterId;
            _featurePage.gameObject.SetActive(true);

            // Rights must be computed before the switch area and the stunt button are shown,
            // because both read them.
            LookUpRights();

            _switchCharactersButtonArea.gameObject.SetActive(_canSwitchCharacters);
            _useStuntButton.gameObject.SetActive(EnableStunt && _canActivateStunt);
            
            if(_canSwitchCharacters) {
                _otherPortrait.sprite = AppManager.Instance.GetSquarePortrait(_otherCharacter, gameState.GetCharacterVariants(_otherCharacter)); }

            _suppressTabChanges = false;
        }

        private void Clear()
        {
            _suppressTabChanges = true;

            _talkTab.isOn = false;
            _featureTab.isOn = true;
            _featurePage.gameObject.SetActive(false);
            _talkPage.gameObject.SetActive(false);
            _openHandPage.gameObject.SetActive(false);
            // Pages are hidden and the id is reset, so the next Initialize starts again from the
            // feature tab.
            _characterId = CharacterId.Undefined;

            _suppressTabChanges = false;
        }

        private bool LookUpRights()
        {
            _canSeeHand = false;
            _canActivateStunt = false;
            _canSwitchCharacters = false;

            var session = Session.Instance;
            var gameState = session.GameState;

            // Starting value, used when the loop below finds no matching character: hands are
            // visible with open hands, or in a hotseat game that is not in progress.
            if(gameState.TableTalkMode == TableTalkMode.OpenHands ||
              (gameState.InProgress == false && gameState.GameType == GameType.Hotseat))
            {
                _canSeeHand = true;
            }

            if (gameState.NumberOfPlayers == 2)
                _canSwitchCharacters = true;

            var matchingPlayer = gameState.GetPlayerForCharacterId(_characterId);
            int currentPlayerIdx = session.CurrentLocalPlayerIdx;
            int currentCharIdx = session.CurrentLocalCharacterIdx;
            var currentPlayer = gameState.Players[currentPlayerIdx];

            // Walks the owner's characters. The matching one sets the hand and stunt rights, and
            // any other becomes _otherCharacter (the last one if there are several). For example,
            // in a two-player game where the local player owns A and B, viewing A gives
            // _otherCharacter B and hand rights.
            for (int i = 0; i < matchingPlayer.Characters.Length; i++)
            {
                var character = matchingPlayer.Characters[i];

                if (character.Id == _characterId)
                {
                    _canSeeHand = (matchingPlayer == currentPlayer || gameState.TableTalkMode == TableTalkMode.OpenHands || (gameState.GameType == GameType.Hotseat && gameState.InProgress == false));

                    if (gameState.InProgress)
                    {
                        if (character.StuntUsed == false)
                        {
                            // During a game, an unused stunt counts only in a two-player game or
                            // for the character at the current local character index. Even then it
                            // needs the current local player to own the character and the game
                            // state to mark the character active.
                            if (gameState.NumberOfPlayers == 2 || currentCharIdx == i)
                            {
                                _canActivateStunt = (matchingPlayer == currentPlayer && gameState.IsCharacterActive(_characterId));
                            }
                        }
                    }
                }
                else
                {
                    _otherCharacter = character.Id;
                }
            }

            return false;
        }
        private void BackButtonHandler()
        {
            OnClose();
        }
    }
}
