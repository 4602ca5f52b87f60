/*
 * Drives the game table's UI as a scene-wide singleton: it exposes inspector-assigned widgets to
 * other view code, and it runs paired show/end prompts that highlight target or hand cards, put
 * them on the focus layer, show instruction splashes and show an optional prompt button. Picking a
 * hand card does not select it directly. OnSelectHandCard dispatches a SelectHandCard message
 * through ViewSequencer, and the card is only focused later, when FocusHandCard is called with the
 * same deck and card ids. FocusHandCard fills the shared state (_selectedCard, _selectedCardData,
 * _baseCardCost, _fateIsSufficient), which the highlight, fate-warning and card-option steps then
 * read. RuleCalculator must already hold the target validity for the focused card. Hero buttons,
 * prompt buttons and the fire-talent buttons each keep small state here, and that state is read
 * back by the click handlers.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Sound;
using MIMELIO.View;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI
{
    public class Table : MonoBehaviour
    {
        /// <summary>
        /// Consumed by ShowPromptButton(CloseButtonType): Cancel sends CancelBack, SkipOptional and
        /// OptionalTarget both send SkipOptional, Done sends Done, and None and MandatoryTarget
        /// show no button at all.
        /// </summary>
        public enum CloseButtonType { Cancel, SkipOptional, Done, None, MandatoryTarget, OptionalTarget };

        /// <summary>
        /// ShowRawDetermination multiplies this by AppManager.Instance.AnimationScale and uses the
        /// product both as each marker's flight time and as the delay before its callback.
        /// </summary>
        private const float RawDeterminationTime = 0.5f;   // delay of how long the raw determination sequence is in seconds

        [SerializeField] private FateDisplay _fateDisplay;

        [SerializeField] private AllyBar _allyBar;
        [SerializeField] private TextMeshProUGUI _defeatedFoeCounter;
        [SerializeField] private TextMeshProUGUI _solvedCaseCounter;
        [SerializeField] private TargetBoard _targetBoard;
        [SerializeField] private HeroButton _localHeroButton;
        [SerializeField] private DoubleHeroButton _doubleLocalHeroButton;
        [SerializeField] private TableFeatureCardsDisplay _localHeroFeatureCards;
        [SerializeField] private Button _localHeroSwapFeatureCardsButton;
        [SerializeField] private RectTransform _upperTargetStart;
        [SerializeField] private RectTransform _lowerTargetStart;
        [SerializeField] private RectTransform _drawCardStart;
        [SerializeField] private RectTransform _miscDiscardSlot;
        [SerializeField] private FocusLayer _focusLayer;
        [SerializeField] private SplashMessage _bottomSplashText;
        [SerializeField] private SplashMessage _middleSplashText;
        [SerializeField] private SplashMessage _topInstructionSplash;
        [SerializeField] private FateWarning _fateWarning;
        [SerializeField] private HandView _handView;
        [SerializeField] private Button _startPlayButton;
        [SerializeField] private Button _passButton;
        [SerializeField] private Button _middleButton;
        [SerializeField] private GameObject _showdownButton;
        [SerializeField] private TMP_Text _middleButtonText;
        [SerializeField] private Button _middleBottomButton;
        [SerializeField] private TMP_Text _middleBottomButtonText;
        [SerializeField] private Button _topButton;
        [SerializeField] private TextMeshProUGUI _topButtonText;
        [SerializeField] private GameObject _lowerPlacementBar;
        [SerializeField] private TMP_Text _showdownTitle;
        [SerializeField] private ActionCardOptions _actionCardOptions;
        [SerializeField] private RectTransform _michaelTalentHolder;
        [SerializeField] private FireTalentButton _michaelTalentButton;
        [SerializeField] private RectTransform _mollyTalentHolder;
        [SerializeField] private FireTalentButton _mollyTalentButton;
        [SerializeField] private UnityEngine.UI.Image _fateMarkerPrefab;
        /// <summary>
        /// The four range colours are chosen by HighlightValidTargets: guaranteed versus
        /// roll-dependent targets, each with a variant used when available fate cannot cover the
        /// card's cost even with the best dice.
        /// </summary>
        [SerializeField] private Color _inRangeColor;
        [SerializeField] private Color _rollDependentRangeColor;
        [SerializeField] private Color _noFateInRangeColor;
        [SerializeField] private Color _noFateRollDependentRangeColor;
        /// <summary>
        /// Used by talent, move-card and swap prompts for selectable target cards.
        /// </summary>
        [SerializeField] private Color _genericValidTargetColor;
        /// <summary>
        /// Used for hand cards offered for discard, action-modifier targets and the card picked to
        /// be moved.
        /// </summary>
        [SerializeField] private Color _genericRelevantCardColor;
        [SerializeField] private LuccioDistributor _luccioDistributor;

        // Singleton instance
        public static Table Instance { get; private set; }

        /// <summary>
        /// Like the accessors that follow, returns the serialized reference as assigned in the
        /// inspector, with no null check.
        /// </summary>
        public FateDisplay FateDisplay
        {
            get { return _fateDisplay; }
        }

        public AllyBar AllyBar
        {
            get { return _allyBar; }
        }

        public TextMeshProUGUI DefeatedFoeCounter
        {
            get { return _defeatedFoeCounter; }
        }

        public TextMeshProUGUI SolvedCaseCounter
        {
            get { return _solvedCaseCounter; }
        }

        public TargetBoard TargetBoard
        {
            get { return _targetBoard; }
        }

        public HeroButton LocalHeroButton
        {
            get { return _localHeroButton; }
        }

        public DoubleHeroButton DoubleLocalHeroButton
        {
            get { return _doubleLocalHeroButton; }
        }

        public TableFeatureCardsDisplay LocalHeroFeatureCards
        {
            get { return _localHeroFeatureCards; }
        }

        public RectTransform UpperTargetStart
        {
            get { return _upperTargetStart; }
        }

        public RectTransform LowerTargetStart
        {
            get { return _lowerTargetStart; }
        }

        public RectTransform DrawCardStart
        {
            get { return _drawCardStart; }
        }

        public RectTransform MiscDiscardSlot
        {
            get { return _miscDiscardSlot; }
        }

        public FocusLayer FocusLayer
        {
            get { return _focusLayer; }
        }

        public SplashMessage BottomSplashText
        {
            get { return _bottomSplashText; }
        }

        public SplashMessage MiddleSplashText
        {
            get { return _middleSplashText; }
        }

        public SplashMessage TopInstructionSplash
        {
            get { return _topInstructionSplash; }
        }

        public FateWarning FateWarning
        {
            get { return _fateWarning; }
        }

        public HandView HandView
        {
            get { return _handView; }
        }

        public Button StartPlayButton
        {
            get { return _startPlayButton; }
        }

        public Button PassButton
        {
            get { return _passButton; }
        }

        public Button MiddleButton
        {
            get { return _middleButton; }
        }

        public TMP_Text MiddleButtonText
        {
            get { return _middleButtonText; }
        }

        public Button MiddleBottomButton
        {
            get { return _middleBottomButton; }
        }

        public TMP_Text MiddleBottomButtonText
        {
            get { return _middleBottomButtonText; }
        }

        public Button TopButton
        {
            get { return _topButton; }
        }

        public TextMeshProUGUI TopButtonText
        {
            get { return _topButtonText; }
        }

        public LuccioDistributor LuccioDistributor
        {
            get { return _luccioDistributor; }
        }

        /// <summary>
        /// The hand card currently focused. It is set only in FocusHandCard and cleared in
        /// UnfocusHandCard, and the select/deselect handlers compare against it to decide whether
        /// to dispatch.
        /// </summary>
        private ActionCardView _selectedCard = null;
        /// <summary>
        /// Cached Data of _selectedCard, read by CalculateBaseCardCost, ShowFateWarning and
        /// HighlightValidTargets. UnfocusHandCard does not clear it.
        /// </summary>
        private ActionCard _selectedCardData = null;
        /// <summary>
        /// Target card chosen to be moved in SelectTargetMoveDestinationInRow. EndMoveCardPrompt
        /// unselects it but leaves the reference in place.
        /// </summary>
        private TargetCardView _selectedTargetCard = null;
        /// <summary>
        /// Fate cost of the focused card after GameState.ModifyActionCost, before any dice are
        /// applied.
        /// </summary>
        private int _baseCardCost;
        /// <summary>
        /// Written by ShowFateWarning. It is false only when fate is below cost minus dice, and it
        /// gates the play option passed by AttachCardOptions.
        /// </summary>
        private bool _fateIsSufficient = false;
        /// <summary>
        /// Indexed by (int)TargetValidity. HighlightValidTargets(bool) rewrites the Guaranteed and
        /// Provisional entries on every call, depending on whether fate is sufficient.
        /// </summary>
        private Color[] _targetHighlightColors = new Color[3];
        /// <summary>
        /// Also indexed by (int)TargetValidity. Validity value 0 is never highlighted or focused,
        /// and the other two values are.
        /// </summary>
        private bool[] _targetEnabled = { false, true, true };
        /// <summary>
        /// Ready flags are set by EnableFireTalent and cleared by DisableFireTalent through
        /// SetTalentReady.
        /// </summary>
        private bool _michaelTalentReady = false;
        private bool _mollyTalentReady = false;
        /// <summary>
        /// Armed flags flip on each click of the matching talent button.
        /// </summary>
        private bool _michaelTalentArmed = false;
        private bool _mollyTalentArmed = false;
        /// <summary>
        /// Set by EnableFireTalent for MollyCarpenter and cleared by DisableFireTalent. While it is
        /// non-null and the talent is ready, clicking the button runs it instead of opening the
        /// overlay, and card focusing keeps that button focused.
        /// </summary>
        private Action _mollyTalentFiredCallback;
        /// <summary>
        /// Message that OnDeclineButton dispatches. ShowPromptButton(string, ...) sets it and
        /// HidePromptButton clears it, so the button does nothing once hidden.
        /// </summary>
        private IMessage _promptButtonMessage = null;
        /// <summary>
        /// Remembered so DeselectMoveTargetSwapCard can rebuild the same move prompt.
        /// </summary>
        private TargetType _currentMoveCardTargetType;

        /// <summary>
        /// Assigns unconditionally, so if two tables exist the last one to awake becomes Instance.
        /// </summary>
        public void Awake()
        {
            // Setup singleton
            Instance = this;
        }

        /// <summary>
        /// Clears Instance unconditionally, even if another table had replaced it.
        /// </summary>
        public void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Re-selecting the same card is ignored. Otherwise any previous card is cancelled first,
        /// so the sequencer receives CancelHandCard before SelectHandCard; _selectedCard itself
        /// changes only when FocusHandCard runs.
        /// </summary>
        public void OnSelectHandCard(ActionCardView card, bool playTime)
        {
            if (_selectedCard == card)
                return;

            if (_selectedCard != null)
                OnDeselectHandCard(_selectedCard);

            ViewSequencer.Instance.DispatchMessage(new SelectHandCard(card.Deck.Id, card.Id));
        }

        /// <summary>
        /// Dispatches only for the card that is currently focused; a deselect of any other card is
        /// dropped.
        /// </summary>
        public void OnDeselectHandCard(ActionCardView card)
        {
            if (_selectedCard != card)
                return;

            ViewSequencer.Instance.DispatchMessage(new CancelHandCard());
        }

        /// <summary>
        /// The order of steps matters. The cost is computed before the highlight and fate-warning
        /// steps, which both read _baseCardCost. RuleCalculator is filled before
        /// HighlightValidTargets reads it. ShowFateWarning runs before AttachCardOptions, which
        /// reads _fateIsSufficient. With skipFateRolls, the fate warning and fate display are
        /// skipped and the locked options are attached instead.
        /// </summary>
        public void FocusHandCard(CharacterId deckId, int cardId, bool skipFateRolls = false)
        {
            // Ignore if there's already a selected card
            if (_selectedCard != null)
                return;

            // Find card by ID
            _selectedCard = GetHandCardFromId(deckId, cardId);

            // The lookup searches only cards currently in _handView.
            if (_selectedCard == null)
                Debug.LogErrorFormat("Could not find hand card {0} in deck {1}", cardId, deckId);

            _selectedCardData = _selectedCard.Data;

            // Emphasize card
            _selectedCard.Select();

            CalculateBaseCardCost();
            
            RuleCalculator.CalculateValidTargets(deckId, cardId);

            HighlightValidTargets(skipFateRolls);

            // The normal path warns about fate and offers options that respect fate. The locked
            // path offers options that depend only on whether targets exist.
            if (!skipFateRolls)
            {
                ShowFateWarning();
                AttachCardOptions();
            }
            else
            {
                AttachLockedCardOptions();
            }


            _focusLayer.FocusElement(_selectedCard);
            
            if (!skipFateRolls)
                _focusLayer.FocusElement((RectTransform)_fateDisplay.transform);

            // Keeps the fire-talent button reachable on the focus layer while a card is focused,
            // but only when a fire callback is waiting.
            if (_mollyTalentReady && _mollyTalentFiredCallback != null)
            {
                _focusLayer.FocusElement((RectTransform)_mollyTalentButton.transform);
            }
        }

        /// <summary>
        /// Re-applies highlights and focus for the card that is already selected, without
        /// recomputing cost, targets or options. A call for any other card is ignored. Unlike
        /// UpdateValidTargetsAfterRolls, it does not clear existing highlights first.
        /// </summary>
        public void ReFocusHandCard(CharacterId deckId, int cardId, bool skipFateRolls)
        {
            ActionCardView actionCardView = GetHandCardFromId(deckId, cardId);

            if (actionCardView == null)
            {
                Debug.LogErrorFormat("Could not find hand card {0} in deck {1}", cardId, deckId);
            }

            if (_selectedCard != actionCardView)
            {
                return;
            }
            
            HighlightValidTargets(skipFateRolls);
            
            _selectedCard.Focused = true;
            _focusLayer.FocusElement(_selectedCard);
            if (!skipFateRolls)
            {
                _focusLayer.FocusElement((RectTransform)_fateDisplay.transform);
            }

            if (_mollyTalentReady && _mollyTalentFiredCallback != null)
            {
                _focusLayer.FocusElement((RectTransform)_mollyTalentButton.transform);
            }
        }

        /// <summary>
        /// Highlights and focuses each hand card of the given type, or every card when type is
        /// ActionType.Any. The default splash key is built from the type: ActionType.Any gives
        /// "Play-Discard-Any-Card". When canCancel is true, a middle "No thanks" button sends
        /// SkipOptional.
        /// </summary>
        public void PromptDiscardOneCard(ActionType type, bool canCancel, string splashText = null)
        {
            List<ActionCardView> handCards = _handView.Cards;

            for (int i = 0; i < handCards.Count; i++)
            {
                ActionCardView card = handCards[i];

                if ((type == ActionType.Any) || (card.Data.Type == type))
                {
                    handCards[i].HighlightColor = _genericRelevantCardColor;
                    handCards[i].HighlightEnabled = true;
                    handCards[i].Focused = true;
                    _focusLayer.FocusElement(handCards[i]);
                }
            }

            if (splashText == null)
            {
                _middleSplashText.ShowByKey("Play-Discard-" + type + "-Card");
            }
            else
            {
                _middleSplashText.ShowMessage(splashText);
            }
            
            if (canCancel)
                ShowPromptButton("Button-No-Thanks", new SkipOptional(), PromptButtonPosition.Middle);
        }

        /// <summary>
        /// Closes PromptDiscardOneCard by hiding the splash, dropping all focus and hiding every
        /// prompt button.
        /// </summary>
        public void EndPromptDiscardOneCard()
        {
            _middleSplashText.Hide();
            _focusLayer.UnfocusElements();
            HidePromptButton();
        }

        /// <summary>
        /// Highlights the hand cards for which validCheck accepts the card's deck id and card data
        /// id. Unlike PromptDiscardOneCard, it offers no cancel button.
        /// </summary>
        public void PromptDiscardHandCard(Func<PlayerCardId, bool> validCheck)
        {
            List<ActionCardView> handCards = _handView.Cards;

            for (int i = 0; i < handCards.Count; i++)
            {
                ActionCardView card = handCards[i];
                PlayerCardId pc = new PlayerCardId(card.Deck.Id, card.Data.Id);

                if (validCheck(pc))
                {
                    handCards[i].HighlightColor = _genericRelevantCardColor;
                    handCards[i].HighlightEnabled = true;
                    handCards[i].Focused = true;
                    _focusLayer.FocusElement(handCards[i]);
                }
            }

            _middleSplashText.ShowByKey("Play-Discard-Any-Card");
        }

        /// <summary>
        /// Closes PromptDiscardHandCard. No prompt button was shown, so none is hidden here.
        /// </summary>
        public void EndPromptDiscardHandCard()
        {
            _middleSplashText.Hide();
            _focusLayer.UnfocusElements();
        }

        /// <summary>
        /// Recolours targets from RuleCalculator's current results and does not recompute them.
        /// Clearing first also hides the middle splash, so the "no valid targets" splash reappears
        /// only if it still applies.
        /// </summary>
        public void UpdateValidTargetsAfterRolls(CharacterId deckId, int cardId, bool skipFateRolls)
        {
            ClearHighlightedTargets();
            HighlightValidTargets(skipFateRolls);
        }


        /// <summary>
        /// Undoes FocusHandCard: options, target highlights, focus and fate warning go first, then
        /// the card is unselected and _selectedCard is cleared. The 0.3-second fade matches the one
        /// used to show the warning.
        /// </summary>
        public void UnfocusHandCard()
        {
            // Stop showing options
            ReleaseCardOptions();

            // Stop showing targets
            ClearHighlightedTargets();

            _focusLayer.UnfocusElements();

            _fateWarning.Hide(0.3f);

            if (_selectedCard != null)
            {
                _selectedCard.UnSelect();
                _selectedCard = null;
            }
        }

        /// <summary>
        /// Allows this when the hand may play, or when the selected card is the one the game state
        /// has locked. The card can be played only if fate is sufficient and RuleCalculator reports
        /// at least one valid target.
        /// </summary>
        public void AttachCardOptions()
        {
            GameState gameState = Session.Instance.GameState;

            // Only show options if we're allowed to play a card or this card is the locked one
            if (_handView.CanPlay || (gameState.LockedActionCardId == _selectedCard.Id && gameState.LockedActionCardDeckId == _selectedCard.Deck.Id))
            {
                _actionCardOptions.AttachToCard(_selectedCard, _fateIsSufficient && RuleCalculator.HasValidTargets, false);
            }
        }

        /// <summary>
        /// Unlike AttachCardOptions, fate is ignored and only _handView.CanPlay is checked, with no
        /// exception for a locked card.
        /// </summary>
        public void AttachLockedCardOptions()
        {
            if (_handView.CanPlay)
            {
                _actionCardOptions.AttachToCard(_selectedCard, RuleCalculator.HasValidTargets, true);
            }
        }

        public void ReleaseCardOptions()
        {
            _actionCardOptions.Hide();
        }

        /// <summary>
        /// Opens the character-select dialog. Its result goes to FirstTurnSelected.
        /// </summary>
        public void OnStartPlay()
        {
            OverlayManager.Instance.ShowCharacterSelectDialog(
                LocalizationManager.GetString(StringDomain.UI, "Play-Select-Character-Title"),
                LocalizationManager.GetString(StringDomain.UI, "Play-Who-Goes-First"),
                true,
                true,
                1,
                1,
                FirstTurnSelected,
                true,
                null);
        }

        /// <summary>
        /// Only turns[0] is used, so the dialog must return at least one turn. The start button is
        /// hidden before FirstTurn is broadcast to every peer through the session Bridge.
        /// </summary>
        public void FirstTurnSelected(List<Turn> turns)
        {
            Bridge Bridge = Session.Instance.Bridge;

            _startPlayButton.gameObject.SetActive(false);
            Bridge.BroadcastMessage(new FirstTurn(turns[0]));
        }

        /// <summary>
        /// There is no separate flag: passing is allowed exactly while the pass button's GameObject
        /// is active.
        /// </summary>
        public bool CanPass
        {
            get { return _passButton.gameObject.activeSelf; }
            set { _passButton.gameObject.SetActive(value); }
        }

        /// <summary>
        /// A negative currentLocalPlayerIdx means there is no local player, and then every seat is
        /// shown as an ally. Two-player games use DoubleHeroButtons, one per player, showing both
        /// characters. Other counts use one HeroButton per turn. All single ally buttons are hidden
        /// first, so only the buttons assigned below stay visible.
        /// </summary>
        public void AssignHeroButtons(int currentLocalPlayerIdx, int currentLocalCharacterIdx)
        {
            Session session = Session.Instance;
            GameState gameState = session.GameState;

            HeroButton[] allyButtons = _allyBar.HeroButtons;
            var doubleLocalButton = _doubleLocalHeroButton;

            for (int i = 0; i < allyButtons.Length; i++)
                allyButtons[i].gameObject.SetActive(false);

            // The counter shown is always the hand size of the player's first character.
            if (gameState.NumberOfPlayers == 2)   // For two players, use the left table pod for the remote player and the right table pod for the local player
            {
                DoubleHeroButton remoteButton = _allyBar.DoubleHeroButtons[0];
                remoteButton.gameObject.SetActive(true);

                if (currentLocalPlayerIdx >= 0)
                {
                    doubleLocalButton.gameObject.SetActive(true);
                    _allyBar.DoubleHeroButtons[1].gameObject.SetActive(false);

                    // Set the double hero buttons to show the local player in one and the remote player in the other
                    Player localPlayer = gameState.Players[currentLocalPlayerIdx];
                    // With two players, the remote player is simply the other index.
                    Player remotePlayer = gameState.Players[currentLocalPlayerIdx == 0 ? 1 : 0];

                    doubleLocalButton.SetCharacterIds(localPlayer.Characters[0].Id, localPlayer.Characters[1].Id);
                    remoteButton.SetCharacterIds(remotePlayer.Characters[0].Id, remotePlayer.Characters[1].Id);
                    remoteButton.CounterValue = remotePlayer.Characters[0].Hand.Count;

                    // The swap button is shown only here, since in two-player games the local
                    // player has two characters whose feature cards can be swapped.
                    _localHeroFeatureCards.gameObject.SetActive(AppManager.Instance.Options.ShowFeatureCardsOnTable);
                    _localHeroSwapFeatureCardsButton.gameObject.SetActive(AppManager.Instance.Options.ShowFeatureCardsOnTable);

                    if (AppManager.Instance.Options.ShowFeatureCardsOnTable)
                    {
                        // Set the character for the local feature cards display
                        _localHeroFeatureCards.CharacterId = localPlayer.Characters[0].Id;
                        // The table display starts on the first character, with stunts disabled.
                        _localHeroFeatureCards.EnableStunt = false;
                    }
                }
                else
                {
                    doubleLocalButton.gameObject.SetActive(false);
                    _allyBar.DoubleHeroButtons[1].gameObject.SetActive(true);

                    // Set the double hero buttons to show the both players
                    for (int i = 0; i < 2; i++)
                    {
                        Player player = gameState.Players[i];
                        _allyBar.DoubleHeroButtons[i].SetCharacterIds(player.Characters[0].Id, player.Characters[1].Id);
                        _allyBar.DoubleHeroButtons[i].CounterValue = player.Characters[0].Hand.Count;
                    }
                }
            }
            else
            {
                doubleLocalButton.gameObject.SetActive(false);

                for (int i = 0; i < 2; i++)
                {
                    _allyBar.DoubleHeroButtons[i].gameObject.SetActive(false);
                }

                HeroButton localButton = _localHeroButton;
                List<Turn> turns = gameState.TurnOrder;
                int localTurnIdx = -1;

                if (currentLocalPlayerIdx >= 0)
                {
                    localButton.gameObject.SetActive(true);
                    localButton.AssignCharacter(currentLocalPlayerIdx, currentLocalCharacterIdx);

                    _localHeroFeatureCards.gameObject.SetActive(AppManager.Instance.Options.ShowFeatureCardsOnTable);
                    // The swap button stays hidden because the local player has a single
                    // character.
                    _localHeroSwapFeatureCardsButton.gameObject.SetActive(false);

                    if (AppManager.Instance.Options.ShowFeatureCardsOnTable)
                    {
                        // Set the character for the local feature cards display
                        CharacterId localCharacterId = gameState.GetCharacterId(currentLocalPlayerIdx, currentLocalCharacterIdx);

                        _localHeroFeatureCards.CharacterId = localCharacterId;
                        _localHeroFeatureCards.EnableStunt = false;
                    }

                    // Find the local player's turn index
                    for (int i = 0; i < turns.Count; i++)
                    {
                        Turn turn = turns[i];

                        // If no turn matches, localTurnIdx stays -1 and the increment below makes
                        // it 0, so the ally buttons start at turn 0.
                        if (turn.PlayerIdx == currentLocalPlayerIdx && turn.CharacterIdx == currentLocalCharacterIdx)
                        {
                            localTurnIdx = i;
                            break;
                        }
                    }

                    // Start the assignment after the local player, since only ally turns go on the table
                    localTurnIdx++;

                    // Iterate over *ally* turns and assign each one to a button
                    for (int i = 0; i < turns.Count - 1; i++)
                    {
                        // Turn order is circular, so we start after the local player and wrap around
                        Turn turn = turns[(localTurnIdx + i) % turns.Count];

                        allyButtons[i].gameObject.SetActive(true);
                        allyButtons[i].AssignCharacter(turn.PlayerIdx, turn.CharacterIdx);

                        Character character = gameState.Players[turn.PlayerIdx].Characters[turn.CharacterIdx];

                        allyButtons[i].CounterValue = character.Hand.Count;
                    }
                }
                else
                {
                    localButton.gameObject.SetActive(false);

                    // Without a local player every turn gets a button, so the ally bar needs at
                    // least turns.Count buttons.
                    for (int i = 0; i < turns.Count; i++)
                    {
                        Turn turn = turns[i];

                        allyButtons[i].gameObject.SetActive(true);
                        allyButtons[i].AssignCharacter(turn.PlayerIdx, turn.CharacterIdx);
                        allyButtons[i].CounterValue = gameState.Players[turn.PlayerIdx].Characters[turn.CharacterIdx].Hand.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the local highlight, then marks only the requested player's ally button active.
        /// Players with no ally button are skipped.
        /// </summary>
        public void HighlightRemotePlayer(int playerIdx)
        {
            UnhighlightLocalPlayer();

            for (int i = 0; i < Session.Instance.GameState.NumberOfPlayers; i++)
            {
                HeroButton button = _allyBar.GetButtonForPlayer(i);

                if (button == null)
                    continue;

                button.IsActive = (i == playerIdx);
            }
        }

        /// <summary>
        /// Marks the local button for the current layout active (the double button with two
        /// players) and clears every ally button.
        /// </summary>
        public void HighlightLocalPlayer()
        {
            if (Session.Instance.GameState.NumberOfPlayers == 2)
                _doubleLocalHeroButton.IsActive = true;
            else
                _localHeroButton.IsActive = true;

            for (int i = 0; i < Session.Instance.GameState.NumberOfPlayers; i++)
            {
                HeroButton button = _allyBar.GetButtonForPlayer(i);

                if (button == null)
                    continue;

                button.IsActive = false;
            }
        }

        public void UnhighlightLocalPlayer()
        {
            if (Session.Instance.GameState.NumberOfPlayers == 2)
                _doubleLocalHeroButton.IsActive = false;
            else
                _localHeroButton.IsActive = false;
        }

        /// <summary>
        /// Passes the damage straight to the view at that row and slot. It does not check whether
        /// the slot is valid.
        /// </summary>
        public void SetAssignedTargetDamage(TargetRow row, int slot, int damage)
        {
            TargetCardView card = _targetBoard.GetCardView(row, slot);

            card.SetAssignedDamage(damage);
        }

        /// <summary>
        /// Colours every target by RuleCalculator's per-slot validity. It adds highlights but never
        /// removes them, so callers clear old highlights first. When there are no valid targets at
        /// all, it only shows the splash and plays the invalid sound.
        /// </summary>
        public void HighlightValidTargets(bool ignoreFate)
        {
            // Checking to see if there are ANY valid targets
            if (!RuleCalculator.HasValidTargets)
            {
                _middleSplashText.ShowByKey("Play-No-Valid-Targets");
                SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
                return;
            }

            // Uses the no-fate colours when fate cannot cover the cost even with every die in the
            // player's favour. Example: cost 5 with 2 dice needs at least 3 fate, so 2 fate gives
            // the no-fate colours. ignoreFate always uses the normal colours.
            if (!ignoreFate && Session.Instance.GameState.AvailableFate < _baseCardCost - _selectedCardData.FPDice)
            {
                _targetHighlightColors[(int)TargetValidity.Guaranteed] = _noFateInRangeColor;
                _targetHighlightColors[(int)TargetValidity.Provisional] = _noFateRollDependentRangeColor;
            }
            else
            {
                _targetHighlightColors[(int)TargetValidity.Guaranteed] = _inRangeColor;
                _targetHighlightColors[(int)TargetValidity.Provisional] = _rollDependentRangeColor;
            }

            // Setting the target slots to their appropriate colors based off validity.
            for (int i = 0; i < Constants.TargetRows; i++)
            {
                List<TargetCardView> targetCardViews = _targetBoard.GetCardsForRow(i);
                // The validity array is indexed by slot in the same order as the row's card views.
                TargetValidity[] validity = RuleCalculator.TargetValidityForRow(i);

                for (int j = 0; j < targetCardViews.Count; j++)
                {
                    int valIdx = (int)validity[j];
                    targetCardViews[j].HighlightColor = _targetHighlightColors[valIdx];
                    targetCardViews[j].HighlightEnabled = _targetEnabled[valIdx];

                    if (_targetEnabled[valIdx])
                        _focusLayer.FocusElement(targetCardViews[j]);
                }
            }
        }

        /// <summary>
        /// Asks validTargetCheck about each slot's TargetState and returns how many targets were
        /// highlighted. Invalid targets are actively unhighlighted and unfocused, and any other
        /// validity value leaves the card as it was. insufficientFate switches to the no-fate
        /// colours.
        /// </summary>
        public int HighlightValidTargets(Func<TargetState, TargetValidity> validTargetCheck, bool insufficientFate = false)
        {
            GameState gameState = Session.Instance.GameState;
            int totalTargetCount = 0;

            for (int i = 0; i < Constants.TargetRows; i++)
            {
                List<TargetCardView> targetCardViews = _targetBoard.GetCardsForRow(i);

                for (int j = 0; j < targetCardViews.Count; j++)
                {
                    TargetState targetState = gameState.GetTargetState(i, j);
                    TargetValidity validity = validTargetCheck(targetState);

                    switch (validity)
                    {
                        case TargetValidity.Guaranteed:
                            targetCardViews[j].HighlightColor = insufficientFate ? _noFateInRangeColor : _inRangeColor;
                            targetCardViews[j].HighlightEnabled = true;
                            _focusLayer.FocusElement(targetCardViews[j]);
                            ++totalTargetCount;
                            break;

                        case TargetValidity.Provisional:
                            targetCardViews[j].HighlightColor = insufficientFate ? _noFateRollDependentRangeColor : _rollDependentRangeColor;
                            targetCardViews[j].HighlightEnabled = true;
                            _focusLayer.FocusElement(targetCardViews[j]);
                            ++totalTargetCount;
                            break;

                        case TargetValidity.Invalid:
                            targetCardViews[j].HighlightEnabled = false;
                            _focusLayer.UnfocusElement(targetCardViews[j]);
                            break;
                    }
                }
            }

            return totalTargetCount;
        }

        /// <summary>
        /// Unlike the range highlights, this also sets the card's Focused flag.
        /// </summary>
        public void HighlightSpecificRelevantTarget(TargetRow row, int slot)
        {
            TargetCardView targetCardView = _targetBoard.GetCardView(row, slot);

            targetCardView.HighlightColor = _genericRelevantCardColor;
            targetCardView.HighlightEnabled = true;
            _focusLayer.FocusElement(targetCardView);
            targetCardView.Focused = true;
        }

        /// <summary>
        /// Reverses the highlight and focus of HighlightSpecificRelevantTarget but leaves the
        /// card's Focused flag as it is.
        /// </summary>
        public void ClearRelevantCardHighlight(TargetRow row, int slot)
        {
            TargetCardView targetCardView = _targetBoard.GetCardView(row, slot);
            targetCardView.HighlightEnabled = false;
            _focusLayer.UnfocusElement(targetCardView);
        }

        /// <summary>
        /// Clears the highlight and focus of every upper and lower target, and hides the middle
        /// splash, which always belongs to the target highlight. Selection and Focused flags are
        /// left untouched.
        /// </summary>
        void ClearHighlightedTargets()
        {
            List<TargetCardView> upperTargetCardViews = _targetBoard.UpperCards;
            List<TargetCardView> lowerTargetCardViews = _targetBoard.LowerCards;

            _middleSplashText.Hide();

            // Unhighlighting all targets
            for (int i = 0; i < upperTargetCardViews.Count; i++)
            {
                upperTargetCardViews[i].HighlightEnabled = false;
                _focusLayer.UnfocusElement(upperTargetCardViews[i]);
            }

            for (int i = 0; i < lowerTargetCardViews.Count; i++)
            {
                lowerTargetCardViews[i].HighlightEnabled = false;
                _focusLayer.UnfocusElement(lowerTargetCardViews[i]);
            }
        }

        /// <summary>
        /// GameState fills the list with every target state that modifies this card. Each one is
        /// then located by card id to get its row and slot, and highlighted as relevant.
        /// </summary>
        public void HighlightActionModifiers(ActionCard card)
        {
            List<TargetState> actionModifierCards = new List<TargetState>();
            Session.Instance.GameState.FindAllActionModifiers(card, ref actionModifierCards);

            for (int i = 0; i < actionModifierCards.Count; i++)
            {
                TargetState targetState = actionModifierCards[i];
                TargetRow row;
                int slot;
                Session.Instance.GameState.FindTargetCard(targetState.CardId, out row, out slot);
                HighlightSpecificRelevantTarget(row, slot);
            }
        }

        /// <summary>
        /// Gets the cost for the card's type and base FPs with any game-state modifiers applied.
        /// The second out value is discarded.
        /// </summary>
        void CalculateBaseCardCost()
        {
            Session.Instance.GameState.ModifyActionCost(_selectedCardData.Type, _selectedCardData.FPs,
                out _baseCardCost, out var _targetState);
        }

        /// <summary>
        /// Treats the dice as able to move the cost by up to diceCount either way. Example: cost 5
        /// with 2 dice warns "insufficient" below 3 fate, warns "possibly insufficient" from 3 to
        /// 6, and stays silent at 7 or more. Only the first case marks fate insufficient.
        /// </summary>
        void ShowFateWarning()
        {
            int fateAmount = Session.Instance.GameState.AvailableFate;
            int diceCount = _selectedCardData.FPDice;

            _fateIsSufficient = true;

            // See if we definitely do not have enough fate
            if (fateAmount < _baseCardCost - diceCount)
            {
                _fateIsSufficient = false;
                _fateWarning.Show("Play-Insufficient-Fate", 0.3f);
                SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
            }

            // See if we could possibly end up with insufficient fate after casting
            else if (fateAmount < _baseCardCost + diceCount)
            {
                _fateWarning.Show("Play-Possibly-Insufficient-Fate", 0.3f);
                SoundLibrary.Instance.PlayFxSound(FxSound.WarnShowdown);
            }
        }

        /// <summary>
        /// Linear search over the visible hand matching both deck id and card id. Returns null when
        /// the card is not in the hand.
        /// </summary>
        ActionCardView GetHandCardFromId(CharacterId deckId, int cardId)
        {
            List<ActionCardView> handCards = _handView.Cards;

            for (int i = 0; i < handCards.Count; i++)
            {
                if (deckId == handCards[i].Deck.Id && cardId == handCards[i].Id)
                    return handCards[i];
            }

            return null;
        }

        public void ShowActionCardDiceRolls(bool ignoreFate)
        {
            _actionCardOptions.ShowDiceRolls(ignoreFate);
        }

        /// <summary>
        /// Highlights each active Enemy or Obstacle card in both rows. Cards with no target state
        /// or marked Inactive are skipped. It also adds a "No thanks" button that sends
        /// SkipOptional.
        /// </summary>
        public void ShowHarryTalentTargets()
        {
            GameState gameState = Session.Instance.GameState;
            _topInstructionSplash.ShowByKey("Special-WizardPI-Prompt-0");

            // Highlighting both enemy cards and obstacle cards.
            List<TargetCardView> upperTargetCardViews = _targetBoard.UpperCards;

            for (int i = 0; i < upperTargetCardViews.Count; i++)
            {
                TargetType type = upperTargetCardViews[i].Data.Type;
                TargetState targetState = gameState.FindTargetState(upperTargetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (type == TargetType.Enemy || type == TargetType.Obstacle)
                {
                    upperTargetCardViews[i].HighlightColor = _genericValidTargetColor;
                    upperTargetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(upperTargetCardViews[i]);
                }
            }

            // The same list variable is reused for the lower row.
            upperTargetCardViews = _targetBoard.LowerCards;

            for (int i = 0; i < upperTargetCardViews.Count; i++)
            {
                TargetType type = upperTargetCardViews[i].Data.Type;
                TargetState targetState = gameState.FindTargetState(upperTargetCardViews[i].Data.Id);
                
                if (targetState == null || targetState.Inactive)
                    continue;

                if (type == TargetType.Enemy || type == TargetType.Obstacle)
                {
                    upperTargetCardViews[i].HighlightColor = _genericValidTargetColor;
                    upperTargetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(upperTargetCardViews[i]);
                }
            }

            ShowPromptButton("Button-No-Thanks", new SkipOptional());
        }

        /// <summary>
        /// Selects the chosen card and offers only its direct neighbours in the same row. Example:
        /// slot 0 in a row of four offers only slot 1, and slot 3 offers only slot 2. The
        /// neighbours are offered whatever their active state.
        /// </summary>
        public void SelectHarryTalentSwapCard(TargetRow row, int slot)
        {
            _topInstructionSplash.ShowByKey("Special-WizardPI-Prompt-1");
            List<TargetCardView> targetCardViews = _targetBoard.GetCardsForRow(row);

            ClearHighlightedTargets();

            targetCardViews[slot].Select();
            CardView mainOptionCardView = targetCardViews[slot];
            _focusLayer.FocusElement(mainOptionCardView);

            if (slot > 0)
            {
                CardView leftOptionCardView = targetCardViews[slot - 1];
                leftOptionCardView.HighlightColor = _genericValidTargetColor;
                leftOptionCardView.HighlightEnabled = true;
                _focusLayer.FocusElement(leftOptionCardView);
            }

            if (slot < targetCardViews.Count - 1)
            {
                CardView rightOptionCardView = targetCardViews[slot + 1];
                rightOptionCardView.HighlightColor = _genericValidTargetColor;
                rightOptionCardView.HighlightEnabled = true;
                _focusLayer.FocusElement(rightOptionCardView);
            }
        }

        /// <summary>
        /// Returns to the first step of the prompt by rebuilding the full highlight set from
        /// scratch.
        /// </summary>
        public void DeselectHarryTalentSwapCard()
        {
            ClearHighlightedTargets();
            ShowHarryTalentTargets();
        }

        public void EndHarryTalentPrompt()
        {
            _topInstructionSplash.Hide();
            ClearHighlightedTargets();
            _focusLayer.UnfocusElements();
            HidePromptButton();
        }

        /// <summary>
        /// The splash key is built from the type: TargetType.Enemy gives "Play-Prompt-Move-Enemy".
        /// Active cards in either row that match the type are offered. The "No thanks" button sits
        /// at the top during a showdown and at the bottom otherwise.
        /// </summary>
        public void ShowMoveCardTargets(TargetType moveCardType)
        {
            _currentMoveCardTargetType = moveCardType;
            _topInstructionSplash.ShowByKey("Play-Prompt-Move-" + moveCardType.ToString());

            GameState gameState = Session.Instance.GameState;

            List<TargetCardView> targetCardViews = _targetBoard.UpperCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;
                if(targetCardViews[i].Data.MatchesTargetType(moveCardType))
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }
            }

            targetCardViews = _targetBoard.LowerCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (targetCardViews[i].Data.MatchesTargetType(moveCardType))
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }
            }

            ShowPromptButton("Button-No-Thanks", new SkipOptional(), gameState.InShowdown ? PromptButtonPosition.Top : PromptButtonPosition.Bottom);
        }

        /// <summary>
        /// Offers every slot within range of the chosen card in the same row, clamped to the row's
        /// bounds. Example: slot 2, range 1 in a row of five offers slots 1 and 3. Slot 0, range 2
        /// in a row of three offers slots 1 and 2.
        /// </summary>
        public void SelectTargetMoveDestinationInRow(TargetRow row, int slot, int range)
        {
            _topInstructionSplash.ShowByKey("Play-Prompt-Move-Card-Destination");
            List<TargetCardView> targetCardViews = _targetBoard.GetCardsForRow(row);

            ClearHighlightedTargets();

            targetCardViews[slot].Select();
            _selectedTargetCard = targetCardViews[slot];
            _selectedTargetCard.HighlightColor = _genericRelevantCardColor;
            _selectedTargetCard.HighlightEnabled = true;
            _focusLayer.FocusElement(_selectedTargetCard);

            for (int i = Math.Max(slot - range, 0); i < Math.Min(targetCardViews.Count, slot + range + 1); i++)
            {
                if (slot == i)
                {
                    // skip the slot the card is currently in
                }
                else
                {
                    CardView leftOptionCardView = targetCardViews[i];
                    leftOptionCardView.HighlightColor = _genericValidTargetColor;
                    leftOptionCardView.HighlightEnabled = true;
                    _focusLayer.FocusElement(leftOptionCardView);
                }          
            }
        }

        /// <summary>
        /// Rebuilds the move prompt for the type remembered by ShowMoveCardTargets. The previously
        /// chosen card is not unselected here.
        /// </summary>
        public void DeselectMoveTargetSwapCard()
        {
            ClearHighlightedTargets();
            ShowMoveCardTargets(_currentMoveCardTargetType);
        }

        /// <summary>
        /// Closes either move prompt and unselects the chosen card if one was picked.
        /// </summary>
        public void EndMoveCardPrompt()
        {
            if (_selectedTargetCard != null)
            {
                _selectedTargetCard.UnSelect();
            }
            _topInstructionSplash.Hide();
            ClearHighlightedTargets();
            _focusLayer.UnfocusElements();
            HidePromptButton();
        }

        /// <summary>
        /// The instruction is shown before targets are highlighted. The closing button follows
        /// closeStyle, and None or MandatoryTarget leave the player no way out but a target.
        /// </summary>
        public void PromptForATargetWithString(string instructions, Func<TargetState, TargetValidity> validTargetCheck, CloseButtonType closeStyle = CloseButtonType.None)
        {
            _topInstructionSplash.ShowMessage(instructions);
            PromptForATarget(validTargetCheck);
            ShowPromptButton(closeStyle, PromptButtonPosition.Bottom);
        }

        /// <summary>
        /// Same as PromptForATargetWithString, with the instruction looked up by localization key.
        /// </summary>
        public void PromptForATargetWithKey(string instructionsKey, Func<TargetState, TargetValidity> validTargetCheck, CloseButtonType closeStyle = CloseButtonType.None)
        {
            _topInstructionSplash.ShowByKey(instructionsKey);
            PromptForATarget(validTargetCheck);
            ShowPromptButton(closeStyle, PromptButtonPosition.Bottom);
        }

        /// <summary>
        /// Always uses the normal colours. When nothing is valid, the player hears the invalid
        /// sound and sees the splash.
        /// </summary>
        public void PromptForATarget(Func<TargetState, TargetValidity> validTargetCheck)
        {
            int validTargetCount = HighlightValidTargets(validTargetCheck);

            if (validTargetCount == 0)
            {
                _middleSplashText.ShowByKey("Play-No-Valid-Targets");
                SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
            }
            else
            {
                _middleSplashText.Hide();
            }
        }

        /// <summary>
        /// Any closeStyle not listed shows no button and leaves _promptButtonMessage unchanged.
        /// </summary>
        public void ShowPromptButton(CloseButtonType closeStyle, PromptButtonPosition position = PromptButtonPosition.Bottom)
        {
            switch (closeStyle)
            {
            case CloseButtonType.Cancel:
                ShowPromptButton("Dialog-Cancel", new CancelBack(), position);
                break;

            case CloseButtonType.SkipOptional:
            case CloseButtonType.OptionalTarget:
                ShowPromptButton("Button-No-Thanks", new SkipOptional(), position);
                break;

            case CloseButtonType.Done:
                ShowPromptButton("Dialog-Done", new Done(), position);
                break;
            }
        }

        /// <summary>
        /// Shows one button at the chosen position; buttons already shown elsewhere stay visible.
        /// The message is stored whatever the position, and OnDeclineButton later sends it
        /// whichever button was pressed.
        /// </summary>
        public void ShowPromptButton(string stringKey, IMessage message, PromptButtonPosition position = PromptButtonPosition.Bottom)
        {
            if (position == PromptButtonPosition.Top)
            {
                _topButtonText.text = LocalizationManager.GetString(StringDomain.UI, stringKey);
                _topButton.gameObject.SetActive(true);
            }
            else if (position == PromptButtonPosition.Middle)
            {
                _middleButtonText.text = LocalizationManager.GetString(StringDomain.UI, stringKey);
                _middleButton.gameObject.SetActive(true);
            }
            else if (position == PromptButtonPosition.Bottom)
            {
                _middleBottomButtonText.text = LocalizationManager.GetString(StringDomain.UI, stringKey);
                _middleBottomButton.gameObject.SetActive(true);
            }

            _promptButtonMessage = message;
        }

        public void ShowInstructionsWithString(string instructions)
        {
            _topInstructionSplash.ShowMessage(instructions);
        }

        public void ShowInstructionsWithKey(string instructionsKey)
        {
            _topInstructionSplash.ShowByKey(instructionsKey);
        }

        public void HideInstructions()
        {
            _topInstructionSplash.Hide();
        }

        /// <summary>
        /// Scales up to 1.5 and back once, 0.15 seconds each way.
        /// </summary>
        public void BounceInstructions()
        {
            LeanTween.scale(_topInstructionSplash.transform as RectTransform, new Vector3(1.5f, 1.5f, 1.0f), 0.15f).setLoopPingPong(1);
        }

        /// <summary>
        /// Hides all three positions together. Clearing the message makes a late decline click do
        /// nothing.
        /// </summary>
        public void HidePromptButton()
        {
            _topButton.gameObject.SetActive(false);
            _middleButton.gameObject.SetActive(false);
            _middleBottomButton.gameObject.SetActive(false);
            _promptButtonMessage = null;
        }

        public void EndPromptForATarget()
        {
            _topInstructionSplash.Hide();
            ClearHighlightedTargets();
            _focusLayer.UnfocusElements();
            HidePromptButton();
        }

        /// <summary>
        /// Example: AnimationScale 2 gives 1.0-second flights. The callback fires after that same
        /// delay, on its own timer, not when the last marker finishes.
        /// </summary>
        public void ShowRawDetermination(List<int> upperSlots, List<int> lowerSlots, Action callback)
        {
            float rawScaledTime = RawDeterminationTime * AppManager.Instance.AnimationScale;
            Vector3 position = FateDisplay.transform.position;

            for (int i = 0; i < upperSlots.Count; i++)
                FlyFateMarkerTo(TargetRow.Upper, upperSlots[i], position, rawScaledTime);

            for (int i = 0; i < lowerSlots.Count; i++)
                FlyFateMarkerTo(TargetRow.Lower, lowerSlots[i], position, rawScaledTime);

            LeanTween.delayedCall(rawScaledTime, callback);
        }

        /// <summary>
        /// The marker starts at the slot's world position, and the target is converted into the
        /// flying layer's frame by subtracting the layer's position and dividing by its lossy
        /// scale. Example: target x 500, layer x 400, scale 2 gives 50, plus the fixed 35-unit
        /// offset, so 85. The marker shrinks to 0.7 while moving and is destroyed when the move
        /// completes.
        /// </summary>
        public void FlyFateMarkerTo(TargetRow row, int slot, Vector3 position, float time)
        {
            var flySpace = FlyingCardSpace.Instance.FlyingCardLayer;
            var marker = Instantiate(_fateMarkerPrefab);
            var rectTransform = marker.transform as RectTransform;
            var targetSlot = _targetBoard.GetCardSlot(row, slot);

            marker.transform.SetParent(FlyingCardSpace.Instance.transform, false);
            marker.transform.position = targetSlot.position;

            var localPosition = (Vector2)flySpace.transform.position;
            var localScale = (Vector2) flySpace.transform.lossyScale;

            Vector2 finalPosition = new Vector2((position.x - localPosition.x) / localScale.x + 35f,
                                                (position.y - localPosition.y) / localScale.y);

            LeanTween.scale(rectTransform, new Vector3(0.7f, 0.7f, 1.0f), time);

            LeanTween.move(rectTransform, finalPosition, time).setOnComplete(()=> { Destroy(marker.gameObject); });
        }

        /// <summary>
        /// Offers at most one card per row, matched by card id, and only if that card is active. No
        /// prompt button is added.
        /// </summary>
        public void SelectTalentTarget(string message, int upperCardId, int lowerCardId)
        {
            _topInstructionSplash.ShowMessage(message);
            GameState gameState = Session.Instance.GameState;

            List<TargetCardView> targetCardViews = _targetBoard.UpperCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (targetCardViews[i].Data.Id == upperCardId)
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }
            }

            targetCardViews = _targetBoard.LowerCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (targetCardViews[i].Data.Id == lowerCardId)
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }
            }
        }

        /// <summary>
        /// Like SelectTalentTarget, but any active card whose id is in the list is offered, in
        /// either row.
        /// </summary>
        public void SelectTalentTargetFromList(string message, List<int> talentTargetIds)
        {
            _topInstructionSplash.ShowMessage(message);
            GameState gameState = Session.Instance.GameState;

            List<TargetCardView> targetCardViews = _targetBoard.UpperCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (talentTargetIds.Contains(targetCardViews[i].Data.Id))
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }
            }

            targetCardViews = _targetBoard.LowerCards;

            for (int i = 0; i < targetCardViews.Count; i++)
            {
                TargetState targetState = gameState.FindTargetState(targetCardViews[i].Data.Id);

                if (targetState == null || targetState.Inactive)
                    continue;

                if (talentTargetIds.Contains(targetCardViews[i].Data.Id))
                {
                    targetCardViews[i].HighlightColor = _genericValidTargetColor;
                    targetCardViews[i].HighlightEnabled = true;
                    _focusLayer.FocusElement(targetCardViews[i]);
                }  
            }
        }

        /// <summary>
        /// Closes the talent-target prompts. Prompt buttons are left as they are.
        /// </summary>
        public void EndSelectTalentTargetPrompt()
        {
            _topInstructionSplash.Hide();
            ClearHighlightedTargets();
            _focusLayer.UnfocusElements();
        }

        /// <summary>
        /// The button lookup only leads to a log message when nothing is found; the overlay splash
        /// is shown either way.
        /// </summary>
        public void WaitForTalent(CharacterId characterId, string message)
        {
            var btn = FindPlayerButton(characterId, false);

            if (btn == null)
            {
                Debug.LogFormat("Failed to find current player button for {0}!", Session.Instance.GameState.ActiveCharacterId);
            }

            OverlayManager.Instance.SplashStringMessage(message);
        }

        public void EndWaitForTalent()
        {
            OverlayManager.Instance.UnsplashMessage(null);
        }

        /// <summary>
        /// When checkLocal is true, the local button (double or single, depending on player count)
        /// is checked first, then the ally buttons. Returns null when nothing matches.
        /// </summary>
        public HeroButton FindPlayerButton(CharacterId charId, bool checkLocal)
        {
            GameState gameState = Session.Instance.GameState;

            if (gameState.NumberOfPlayers == 2)
            {
                if (checkLocal && _doubleLocalHeroButton.CharacterId == charId)
                    return _doubleLocalHeroButton;

                for (int i = 0; i < 2; i++)
                {
                    // Hopefully this button was initialized correctly upon assigning hero buttons
                    if (_allyBar.DoubleHeroButtons[i].CharacterId == charId)
                        return _allyBar.DoubleHeroButtons[i];
                }
            }
            else
            {
                if (checkLocal && _localHeroButton.CharacterId == charId)
                    return _localHeroButton;

                var buttons = _allyBar.HeroButtons;
                for (int charIdx = 0; charIdx < buttons.Length; charIdx++)
                {
                    if (buttons[charIdx].CharacterId == gameState.ActiveCharacterId)
                        return buttons[charIdx];
                }
            }

            return null;
        }

        /// <summary>
        /// Wired to the prompt buttons. It sends whatever message the last ShowPromptButton stored,
        /// through ViewSequencer.
        /// </summary>
        public void OnDeclineButton()
        {
            if (_promptButtonMessage != null)
                ViewSequencer.Instance.DispatchMessage(_promptButtonMessage);
        }

        /// <summary>
        /// Shows or hides the talent holder for characters that have a fire-talent button. In every
        /// branch finish runs exactly once, through BurstFireTalentButton on the first time and
        /// directly otherwise.
        /// </summary>
        public void EnableTalentArmedIcon(CharacterId characterId, bool enable, bool firstTime, Action finish = null)
        {
            FireTalentButton ftb;

            if (GetFireTalentButton(characterId, out ftb))
            {
                RectTransform ftbHolder;

                if (GetFireTalentHolder(characterId, out ftbHolder))
                {
                    ftbHolder.gameObject.SetActive(enable);
                }

                if (firstTime)
                    BurstFireTalentButton(ftb, finish);
                else
                {
                    if (finish != null)
                        finish();
                }
            }
            else
            {
                if (finish != null)
                    finish();
            }
        }

        /// <summary>
        /// No animation runs here: the action is invoked immediately if given.
        /// </summary>
        void BurstFireTalentButton(FireTalentButton button, Action action)
        {
            if (action != null)
                action();
        }

        /// <summary>
        /// Hides both talent holders, whoever's turn it is.
        /// </summary>
        public void DisableAnyFireTalentButton()
        {
            _michaelTalentHolder.gameObject.SetActive(false);
            _mollyTalentHolder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only MichaelCarpenter and MollyCarpenter have a fire-talent button; every other
        /// character gets null.
        /// </summary>
        FireTalentButton GetFireTalentButton(CharacterId characterId)
        {
            if (characterId == CharacterId.MichaelCarpenter)
                return _michaelTalentButton;
            else if (characterId == CharacterId.MollyCarpenter)
                return _mollyTalentButton;

            return null;
        }

        /// <summary>
        /// Try-style wrapper: returns whether a button exists and outputs it.
        /// </summary>
        bool GetFireTalentButton(CharacterId characterId, out FireTalentButton fireTalentButton)
        {
            fireTalentButton = GetFireTalentButton(characterId);
            return fireTalentButton != null;
        }

        RectTransform GetFireTalentHolder(CharacterId characterId)
        {
            if (characterId == CharacterId.MichaelCarpenter)
                return _michaelTalentHolder;
            else if (characterId == CharacterId.MollyCarpenter)
                return _mollyTalentHolder;

            return null;
        }

        bool GetFireTalentHolder(CharacterId characterId, out RectTransform fireTalentHolder)
        {
            fireTalentHolder = GetFireTalentHolder(characterId);
            return fireTalentHolder != null;
        }

        /// <summary>
        /// Characters other than these two are silently ignored.
        /// </summary>
        void SetTalentReady(CharacterId characterId, bool value)
        {
            if (characterId == CharacterId.MichaelCarpenter)
            {
                _michaelTalentReady = value;
            }

            if (characterId == CharacterId.MollyCarpenter)
            {
                _mollyTalentReady = value;
            }
        }

        bool GetTalentReady(CharacterId characterId)
        {
            if (characterId == CharacterId.MichaelCarpenter)
                return _michaelTalentReady;
            else if (characterId == CharacterId.MollyCarpenter)
                return _mollyTalentReady;
            return false;
        }

        /// <summary>
        /// Marks the talent ready and highlights its button. Only MollyCarpenter stores a callback.
        /// Its button joins the focus layer only if the layer is already active, and the table
        /// feature cards get the same callback when they are shown.
        /// </summary>
        public void EnableFireTalent(CharacterId characterId, Action fireCallback = null)
        {
            // Highlight the fate talent button.
            SetTalentReady(characterId, true);

            FireTalentButton ftb = GetFireTalentButton(characterId);
            if (ftb != null)
            {
                ftb.Highlight = true;
            }

            if (characterId == CharacterId.MollyCarpenter)
            {
                _mollyTalentFiredCallback = fireCallback;

                if (_focusLayer.FocusActive)
                    _focusLayer.FocusElement((RectTransform)_mollyTalentButton.transform);

                if (AppManager.Instance.Options.ShowFeatureCardsOnTable)
                {
                    _localHeroFeatureCards.EnableFireTalent(characterId, fireCallback);
                    _focusLayer.FocusElement((RectTransform)_localHeroFeatureCards.TalentCard.transform);
                }
            }
        }

        /// <summary>
        /// Mirrors EnableFireTalent. Dropping the callback makes the next click open the overlay
        /// again.
        /// </summary>
        public void DisableFireTalent(CharacterId characterId)
        {
            // Unhighlight fate talent button.
            SetTalentReady(characterId, false);

            FireTalentButton ftb = GetFireTalentButton(characterId);
            if (ftb != null)
            {
                ftb.Highlight = false;
            }

            if (characterId == CharacterId.MollyCarpenter)
            {
                _mollyTalentFiredCallback = null;

                if (AppManager.Instance.Options.ShowFeatureCardsOnTable)
                    _localHeroFeatureCards.DisableFireTalent(characterId);
            }
        }

        /// <summary>
        /// The overlay receives whether the talent is currently ready.
        /// </summary>
        void OnFireTalentButtonClick(CharacterId characterId)
        {
            // Show the talent prompt.
            OverlayManager.Instance.ShowFireTalentOverlay(characterId, GetTalentReady(characterId));
        }

        /// <summary>
        /// The armed flag toggles on every click, and the overlay always opens.
        /// </summary>
        public void OnMichaelTalentButtonClick()
        {
            // Show the talent prompt.
            if (_michaelTalentArmed)
                _michaelTalentArmed = false;
            else
                _michaelTalentArmed = true;

            OnFireTalentButtonClick(CharacterId.MichaelCarpenter);
        }

        /// <summary>
        /// While a callback is waiting, a click fires it and removes the button from focus, without
        /// toggling the armed flag or opening the overlay. The callback stays stored until
        /// DisableFireTalent.
        /// </summary>
        public void OnMollyTalentButtonClick()
        {
            // Fire the player's talent, if ready.
            if (_mollyTalentReady && _mollyTalentFiredCallback != null)
            {
                _focusLayer.UnfocusElement((RectTransform)_mollyTalentButton.transform);
                _mollyTalentFiredCallback();
                return;
            }

            // Show the talent prompt.
            if (_mollyTalentArmed)
                _mollyTalentArmed = false;
            else
                _mollyTalentArmed = true;

            OnFireTalentButtonClick(CharacterId.MollyCarpenter);
        }

        /// <summary>
        /// Destroys the ally bar, lower placement bar and showdown button; Unity removes them at
        /// the end of the frame. The title key joins the book deck key, the showdown index and a
        /// suffix: key "BookA" with index 2 gives "BookA-Showdown-2-Title".
        /// </summary>
        public void SetupShowdown()
        {
            GameState gameState = Session.Instance.GameState;

            // Destroy the table elements that the showdown doesn't use.
            Destroy(_allyBar.gameObject);
            Destroy(_lowerPlacementBar);
            Destroy(_showdownButton);
            string keyString = gameState.BookDeck.StringKey;
            _showdownTitle.gameObject.SetActive(true);
            _showdownTitle.text = LocalizationManager.GetString(StringDomain.BookDeck, keyString + "-Showdown-" + gameState.ShowdownIdx + "-Title");
            _targetBoard.SetupShowdown();
        }

        /// <summary>
        /// A click on the focus layer passes the selected card to _handView.OnCardPick. Nothing
        /// happens when no card is focused.
        /// </summary>
        public void OnFocusLayerClick()
        {
            // Unselect the card, if we have one
            if (_selectedCard != null)
                _handView.OnCardPick(_selectedCard);
        }

        /// <summary>
        /// Plays the invalid sound only; no visual cue is shown.
        /// </summary>
        public void WarnInsufficientFate()
        {
            SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
        }

        /// <summary>
        /// Does nothing unless the action-card options are visible, since the dice to bounce live
        /// there.
        /// </summary>
        public void WarnMustRoll()
        {
            if (!_actionCardOptions.gameObject.activeSelf)
                return;

            _actionCardOptions.BounceDice();
            SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
        }

        /// <summary>
        /// Pulses the active player's ally button to 1.2 and back, 0.1 seconds each way, then plays
        /// the invalid sound. Nothing happens when that player has no ally button.
        /// </summary>
        public void WarnOtherPlayerTurn()
        {
            HeroButton heroButton = _allyBar.GetButtonForPlayer(Session.Instance.GameState.ActivePlayerIdx);
            if (heroButton == null)
            {
                return;
            }

            LeanTween.scale(heroButton.transform as RectTransform, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setLoopPingPong(1);
            SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
        }
    }
}
