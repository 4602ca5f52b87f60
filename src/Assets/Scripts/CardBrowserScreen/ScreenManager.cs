using System.Collections.Generic;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


namespace MIMELIO.CardBrowserScreen
{
  /// <summary>
  /// Manages the browsing of cards.
  /// </summary>
  public class ScreenManager : MonoBehaviour
  {
    /// <summary>
    /// The speed of the cards when jumping to the start or the end of a deck.
    /// </summary>
    private const float FlyDuration = 0.5f;

    /// <summary>
    /// The grid layout group containing character deck selections.
    /// </summary>
    [SerializeField]
    private GridLayoutGroup _characterList;

    /// <summary>
    /// The grid layout group containing book deck selections.
    /// </summary>
    [SerializeField]
    private GridLayoutGroup _bookList;
    
    /// <summary>
    /// The Start Deck Button
    /// </summary>
    [SerializeField]
    private Button _startButton;

    /// <summary>
    /// The Back Deck Button
    /// </summary>
    [SerializeField]
    private Button _backButton;

    /// <summary>
    /// The forward deck button
    /// </summary>
    [SerializeField]
    private Button _forwardButton;

    /// <summary>
    /// The end deck button
    /// </summary>
    [SerializeField]
    private Button _endButton;

    /// <summary>
    /// A text object to display a card's place in the deck.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProUGUI _currentCardLabel;

    /// <summary>
    /// A text object to display how many cards are in the deck.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProUGUI _totalCardsLabel;

    /// <summary>
    /// A stack of card backs.
    /// </summary>
    [SerializeField]
    private CardStackView _cardStack;

    /// <summary>
    /// The destination of discarded cards.
    /// </summary>
    [SerializeField]
    private RectTransform _discard;

    /// <summary>
    /// The array of deck buttons corresponding to character decks.
    /// </summary>
    private DeckButton[] _characterButtons;

    /// <summary>
    /// The array of deck buttons corresponding to book decks.
    /// </summary>
    private DeckButton[] _bookButtons;

    /// <summary>
    /// An array containing every character deck.
    /// Indexed by the deck buttons.
    /// </summary>
    private Data.CharacterDeck[] _characterDecks;

    /// <summary>
    /// An array containing every book deck.
    /// Indexed by the deck buttons.
    /// </summary>
    private Data.BookDeck[] _bookDecks;

    /// <summary>
    /// A list of all cards in the current deck.
    /// </summary>
    private List<CardView> _deckCards = new List<CardView>();

    /// <summary>
    /// The height of the deck buttons.
    /// </summary>
    private int buttonHeight;

    /// <summary>
    /// The type of the current deck.
    /// </summary>
    private DeckType _deckType;

    /// <summary>
    /// The index of the current deck.
    /// </summary>
    private int _deckIndex;

    /// <summary>
    /// The index of the card currently visible.
    /// </summary>
    private int _cardIndex;

    /// <summary>
    /// The type of the deck to load.
    /// </summary>
    private DeckType _nextDeckType;

    /// <summary>
    /// The index of the deck to load.
    /// </summary>
    private int _nextDeckIndex;

    /// <summary>
    /// The assets associated with the current character deck.
    /// </summary>
    private CharacterDeckAssets _characterDeckAssets;

    /// <summary>
    /// The assets associated with the current book deck.
    /// </summary>
    private BookDeckAssets _bookDeckAssets;

    /// <summary>
    /// The assets uniquely associated with book card backs.
    /// </summary>
    private BookBackAssets _bookBackAssets;

    /// <summary>
    /// The assets uniquely associated with character card backs.
    /// </summary>
    private CharacterBackAssets _characterBackAssets;

    /// <summary>
    /// The group attached to the card stack's canvas.
    /// </summary>
    private CanvasGroup _cardStackCanvasGroup;

    /// <summary>
    /// The number of cards in the current deck.
    /// </summary>
    private int _cardCount;

    /// <summary>
    /// The number of the most recent deck load request.
    /// </summary>
    private int _deckLoadRequest;

    /// <summary>
    /// Gets the discard pile transform.
    /// </summary>
    public RectTransform Discard
    {
      get { return _discard; }
    }

    /// <summary>
    /// Initializes UI elements and their data.
    /// </summary>
    private void Start()
    {
      AppManager app = AppManager.Instance;
      // The first child of the character list is the template for every deck button, book buttons
      // included, and also serves as the button for character deck 0.
      DeckButton protoType = _characterList.transform.GetChild(0).GetComponent<DeckButton>();
      _characterDecks = StaticData.CharacterDecks;
      _bookDecks = StaticData.BookDecks;
      
      _cardStackCanvasGroup = _cardStack.GetComponent<CanvasGroup>();

      // The button arrays are sized to the deck arrays, so a button's slot is always its deck's
      // index.
      _characterButtons = new DeckButton[_characterDecks.Length];
      _bookButtons = new DeckButton[_bookDecks.Length];

      _characterButtons[0] = protoType;
      InitializeDeckButton(protoType, 0, DeckType.Character, LocalizationManager.GetString(
        StringDomain.CharDeck, _characterDecks[0].StringKey + "-Name"));

      // Starts at 1 because deck 0 already has the prototype button.
      for (int i = 1; i < _characterDecks.Length; i++)
      {
        // Null or disabled decks get no button and leave a null slot, which keeps the remaining
        // slots aligned with deck indices.
        if (_characterDecks[i] == null || !_characterDecks[i].Enabled)
        {
          continue;
        }
        _characterButtons[i] = CreateDeckButton(i, DeckType.Character, LocalizationManager.GetString(
          StringDomain.CharDeck, _characterDecks[i].StringKey + "-Name"), protoType, _characterList.transform);
      }

      for (int i = 0; i < _bookDecks.Length; i++)
      {
        if (_bookDecks[i] == null || !_bookDecks[i].Enabled)
        {
          continue;
        }
        _bookButtons[i] = CreateDeckButton(i, DeckType.Book, LocalizationManager.GetString(StringDomain.BookDeck,
          _bookDecks[i].StringKey + "-Title"), protoType, _bookList.transform);
      }
      
      // Both back sets must be present before the first deck is built, because ConstructDeck reads
      // one of them. The first load uses whatever _nextDeckType and _nextDeckIndex hold by
      // default.
      AssetBundleWrangler.Instance.LoadBookBacks(bookBacks =>
      {
        _bookBackAssets = bookBacks;
        AssetBundleWrangler.Instance.LoadCharacterBacks(characterBacks =>
        {
          _characterBackAssets = characterBacks;
          StartDeckChange();
        });
      });
    }

    /// <summary>
    /// Adds the back button handler.
    /// </summary>
    private void OnEnable()
    {
      AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
    }

    /// <summary>
    /// Removes the back button handler.
    /// </summary>
    private void OnDisable()
    {
      AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
    }

    /// <summary>
    /// Unload our bundle gameassets
    /// </summary>
    private void OnDestroy()
    {
      UnloadOldDeck();
      AssetBundleWrangler.Instance.UnloadBookBacks();
      AssetBundleWrangler.Instance.UnloadCharacterBacks();
    }
    
    /// <summary>
    /// Handle the back button event
    /// </summary>
    private void BackButtonHandler()
    {
      BackButton();
    }

    /// <summary>
    /// Go back to the start menu.
    /// </summary>
    public void BackButton()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
    }

    /// <summary>
    /// The button handler for the character deck toggle.
    /// </summary>
    /// <param name="value">If true the character deck selection is enabled.</param>
    public void CharacterButtonToggled(bool value)
    {
      HeaderButtonToggled(_characterList, value);
    }

    /// <summary>
    /// The button handler for the book deck toggle.
    /// </summary>
    /// <param name="value">If true the book deck selection is enabled.</param>
    public void BookButtonToggled(bool value)
    {
      HeaderButtonToggled(_bookList, value);
    }

    /// <summary>
    /// A button handler for DeckButton selection.
    /// </summary>
    /// <param name="deckType">The deck type of the selected button.</param>
    /// <param name="index">The index of the selected button.</param>
    public void OnButtonSelected(DeckType deckType, int index)
    {
      // Reselecting the deck already shown does not reload it.
      if (deckType != _deckType || index != _deckIndex)
      {
        _nextDeckType = deckType;
        _nextDeckIndex = index;
        StartDeckChange();
      }
    }
    
    public void OnNextCardDown()
    {
      // A zero delay fires one step immediately, then another every FlyDuration while the button
      // is held. The method name string must match OnNextCard exactly.
      InvokeRepeating("OnNextCard", 0, FlyDuration);
    }
    public void OnNextCardUp()
    {
      CancelInvoke("OnNextCard");
    }
    /// <summary>
    /// Moves the current card to the discard pile
    /// </summary>
    public void OnNextCard()
    {
      // _cardCount - 1 is the last position, so nothing moves past the final card.
      if (_cardIndex == _cardCount - 1)
      {
        return;
      }
      RemoveCard()
      .FlyTo(_discard, raycast: true,
          duration: FlyDuration,
          easeType: LeanTweenType.easeInCirc);
    }

    public void OnPrevCardDown()
    {
      InvokeRepeating("OnPrevCard", 0, FlyDuration);
    }

    public void OnPrevCardUp()
    {
      CancelInvoke("OnPrevCard");
    }
    
    /// <summary>
    /// Retrieves the previous card to the one on top of the card stack.
    /// </summary>
    public void OnPrevCard()
    {
      // Position 0 shows the card back, so there is nothing earlier to bring back.
      if (_cardIndex == 0)
      {
        return;
      }

      _endButton.interactable = true;
      _forwardButton.interactable = true;

      _cardIndex--;
      // Cancelling here stops both a held button and a rewind started by OnRewindToStart.
      if (_cardIndex == 0)
      {
        _startButton.interactable = false;
        _backButton.interactable = false;
        CancelInvoke("OnPrevCard");
      }

      // The label is 1-based; index 0 shows "1".
      _currentCardLabel.text = (_cardIndex + 1).ToString();

      // The card is only added back to the stack in OnPrevCardFinish, after it has landed.
      _deckCards[_cardIndex].FlyTo((RectTransform)_cardStack.transform, raycast: false,
          duration: FlyDuration,
          easeType: LeanTweenType.easeOutCirc,
          popToTop: true,
          onFinish: OnPrevCardFinish);
    }

    /// <summary>
    /// Returning a card to the stack once it has arrived.
    /// </summary>
    /// <param name="card">The card that is returning.</param>
    /// <param name="destination">The destination of the returning card.</param>
    public void OnPrevCardFinish(CardView card, RectTransform destination)
    {
      _cardStack.AddCard(card);
    }

    /// <summary>
    /// Advance to the last card in the deck
    /// </summary>
    public void OnAdvanceToEnd()
    {
      if (_cardIndex == _cardCount - 1)
      {
        return;
      }
      
      _startButton.interactable = true;
      _backButton.interactable = true;
      _endButton.interactable = false;
      _forwardButton.interactable = false;

      // Repeats every 0.1 s, faster than FlyDuration, so several cards are in flight at once.
      // RemoveCard cancels this when the last card is reached.
      InvokeRepeating("OnNextCard", 0, 0.1f);
    }

    /// <summary>
    /// Rewind to first card in the deck
    /// </summary>
    public void OnRewindToStart()
    {
      if (_cardIndex == 0)
      {
        return;
      }
      
      _endButton.interactable = true;
      _forwardButton.interactable = true;
      
      _startButton.interactable = false;
      _backButton.interactable = false;

      // OnPrevCard cancels this repeat when it reaches index 0.
      InvokeRepeating("OnPrevCard", 0, 0.1f);
    }

    /// <summary>
    /// Removes the topmost card of the card stack.
    /// </summary>
    /// <returns>The removed card.</returns>
    public CardView RemoveCard()
    {
      _startButton.interactable = true;
      _backButton.interactable = true;

      // The index is advanced before the stack call, so the stack is given the card at the new
      // position.
      _cardIndex++;
      CardView lastCard = _cardStack.RemoveCard(_deckCards[_cardIndex]);
      if (_cardIndex == _cardCount - 1)
      {
        _endButton.interactable = false;
        _forwardButton.interactable = false;
        // This stops both a held forward button and the repeat started by OnAdvanceToEnd.
        CancelInvoke("OnNextCard");
      }

      _currentCardLabel.text = (_cardIndex + 1).ToString();

      return lastCard;
    }

    /// <summary>
    /// Initializes a deck button.
    /// </summary>
    /// <param name="deckButton">The deck button to initialize.</param>
    /// <param name="index">The index of the button (should be the same as its deck's index).</param>
    /// <param name="deckType">The deck type of the button.</param>
    /// <param name="name">The name to display on the button.</param>
    private void InitializeDeckButton(DeckButton deckButton, int index, DeckType deckType, string name)
    {
      deckButton.Text = name;
      deckButton.DeckType = deckType;
      // OnButtonSelected uses Index directly as a deck array index, so it must match the deck's
      // position.
      deckButton.Index = index;

      // This seems weird but the UI Events API is... weird.
      // "deckButton.OnSelected += OnButtonSelected" doesn't work for some reason.
      deckButton.OnSelected.AddListener(OnButtonSelected);
    }
    
    /// <summary>
    /// Creates a new deck button.
    /// </summary>
    /// <param name="index">The index of the corresponding deck to this button.</param>
    /// <param name="deckType">The type of the deck.</param>
    /// <param name="name">The name of the deck to show on the button.</param>
    /// <param name="prototype">The prototypical deck button.</param>
    /// <param name="container">The container to place the new deck button within.</param>
    /// <returns>The newly create deck button.</returns>
    private DeckButton CreateDeckButton(int index, DeckType deckType, string name, DeckButton prototype,
        Transform container)
    {
      DeckButton deckButton = Instantiate(prototype);
      deckButton.transform.SetParent(container, false);

      InitializeDeckButton(deckButton, index, deckType, name);
      // Clones copy the prototype's toggle state, so they are forced off; only the prototype keeps
      // its own.
      deckButton.GetComponent<Toggle>().isOn = false;
      return deckButton;
    }

    /// <summary>
    /// Handles the header button toggling. Causes the selection options to open / close.
    /// </summary>
    /// <param name="group">The grid layout group to expand.</param>
    /// <param name="value">If true the deck selections are opened, else closed.</param>
    private void HeaderButtonToggled(GridLayoutGroup group, bool value)
    {
      // Tweens for both groups are keyed on the character list's object, so this cancels an
      // in-flight tween of either group.
      LeanTween.cancel(_characterList.gameObject);
      // cellSize is a struct copy. Each tween step writes the copy back to the group so the change
      // takes effect. Open height is 80, closed is 0, over 0.25 s.
      Vector2 cellSize = group.cellSize;
      if (value)
      {
        LeanTween.value(_characterList.gameObject, (float n) => { cellSize.y = n; group.cellSize = cellSize; },
            cellSize.y, 80.0f, 0.25f);
      }
      else
      {
        LeanTween.value(_characterList.gameObject, (float n) => { cellSize.y = n; group.cellSize = cellSize; },
            cellSize.y, 0.0f, 0.25f);
      }
    }

    /// <summary>
    /// Starts the process of changing the deck.
    /// </summary>
    private void StartDeckChange()
    {
      _startButton.interactable = false;
      _backButton.interactable = false;
      _forwardButton.interactable = false;
      _endButton.interactable = false;

      LeanTween.cancel(_cardStackCanvasGroup.gameObject);

      LeanTween.alphaCanvas(_cardStackCanvasGroup,0.0f, 0.25f);

      // Every change gets a new request number. A load that finishes after a newer request has
      // started unloads its own bundle and is ignored, so only the latest selection is shown. For
      // example, selecting A and then B before A arrives leaves only B loaded.
      int request = ++_deckLoadRequest;
      // The index is captured so a stale callback unloads the deck it loaded, not the one
      // currently pending.
      int index = _nextDeckIndex;
      if (_nextDeckType == DeckType.Character)
      {
        AssetBundleWrangler.Instance.LoadCharacterDeck(_characterDecks[index].Id, assets =>
        {
          if (request != _deckLoadRequest)
          {
            AssetBundleWrangler.Instance.UnloadCharacterDeck(_characterDecks[index].Id);
            return;
          }
          OnCharacterDeckLoaded(assets);
        });
      }
      else
      {
        AssetBundleWrangler.Instance.LoadBookDeck(_bookDecks[index].Id, assets =>
        {
          if (request != _deckLoadRequest)
          {
            AssetBundleWrangler.Instance.UnloadBookDeck(_bookDecks[index].Id);
            return;
          }
          OnBookDeckLoaded(assets);
        });
      }
      
    }

    /// <summary>
    /// Destroys the current deck's game objects and unloads its assets.
    /// </summary>
    private void UnloadOldDeck()
    {
      for (int i = 0; i < _deckCards.Count; i++)
      {
        // The bundle assets are released for every entry, before the Unity null check.
        _deckCards[i].ReleaseBundleAssets();
        if (_deckCards[i])
        {
          // The object is deactivated first because Destroy only takes effect at the end of the
          // frame.
          _deckCards[i].gameObject.SetActive(false);
          Destroy(_deckCards[i].gameObject);
        }
      }
      _deckCards.Clear();

      // At most one of the two asset sets is non-null. The unload uses _deckIndex, which must
      // still be the old deck's index at this point.
      if (_characterDeckAssets != null)
      {
        _characterDeckAssets = null;
        AssetBundleWrangler.Instance.UnloadCharacterDeck(_characterDecks[_deckIndex].Id);
      }

      if (_bookDeckAssets != null)
      {
        _bookDeckAssets = null;
        AssetBundleWrangler.Instance.UnloadBookDeck(_bookDecks[_deckIndex].Id);
      }
    }

    /// <summary>
    /// Handle the completion of loading the asset bundle of a character deck.
    /// </summary>
    /// <param name="assets">The character deck's assets.</param>
    private void OnCharacterDeckLoaded(CharacterDeckAssets assets)
    {
      // The old deck must be unloaded before SwapDecks overwrites _deckIndex; otherwise the wrong
      // bundle would be unloaded. A current request guarantees _nextDeckIndex still matches this
      // load.
      UnloadOldDeck();

      _characterDeckAssets = assets;
      // Action cards plus card back, talent and stunt; 20 action cards give 23.
      _cardCount = _characterDecks[_nextDeckIndex].Cards.Length + 3;

      SwapDecks();
    }

    /// <summary>
    /// Handle the completion of loading the asset bundle of a book deck.
    /// </summary>
    /// <param name="assets">The books deck's assets.</param>
    private void OnBookDeckLoaded(BookDeckAssets assets)
    {
      UnloadOldDeck();

      _bookDeckAssets = assets;
      // Target cards plus the card back; 30 cards give 31.
      _cardCount = _bookDecks[_nextDeckIndex].Cards.Length + 1;

      SwapDecks();
    }

    /// <summary>
    /// Switches out the current deck, fading in its replacement.
    /// </summary>
    private void SwapDecks()
    {
      _deckType = _nextDeckType;
      _deckIndex = _nextDeckIndex;
      _cardIndex = 0;

      ConstructDeck();
      
      LeanTween.cancel(_cardStackCanvasGroup.gameObject);
      LeanTween.alphaCanvas(_cardStackCanvasGroup, 1.0f, 0.25f).setDelay(0.001f);

      _currentCardLabel.text = "1";
      _totalCardsLabel.text = _cardCount.ToString();

      // Start and back stay disabled from StartDeckChange because the deck opens at index 0.
      _forwardButton.interactable = true;
      _endButton.interactable = true;
    }

    /// <summary>
    /// Sets up a generic card for use.
    /// </summary>
    /// <param name="card">The card.</param>
    private void SetupCard(CardView card)
    {
      _deckCards.Add(card);
    }
    
    /// <summary>
    /// Constructs the current deck using its deck type and deck index.
    /// </summary>
    private void ConstructDeck()
    {
      AppManager app = AppManager.Instance;

      // The prefab is picked by the DeckType's integer value. The order of SetupCard calls fixes
      // positions in _deckCards: the back is 0, and for a character deck the talent is 1, the
      // stunt is 2 and action cards start at 3. This order must match _cardCount.
      CardBackView cardBack = Instantiate(app.CardBackPrefabs[(int)_deckType]);
      SetupCard(cardBack);
      _cardStack.Initialize(cardBack, _cardCount);

      if (_deckType == DeckType.Character)
      {
        Data.CharacterDeck deck = _characterDecks[_deckIndex];

        // Setup card back
        cardBack.Initialize(_characterBackAssets.CardBacks[_deckIndex], 
          LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name-CardBack"));

        // Setup talent card
        TalentCardView talentCard = Instantiate(app.TalentCardPrefab);
        SetupCard(talentCard);
        talentCard.Initialize(deck, _characterDeckAssets);
        talentCard.gameObject.SetActive(false);
        // Only the talent and stunt cards react to a pick, so only CharFeatureCardView ever
        // reaches OnFlipFeatureCard.
        talentCard.GetComponent<CardInteractions>().OnPick.AddListener(OnFlipFeatureCard);

        // Setup stunt card
        StuntCardView stuntCard = Instantiate(app.StuntCardPrefab);
        SetupCard(stuntCard);
        stuntCard.Initialize(deck, _characterDeckAssets);
        stuntCard.gameObject.SetActive(false);
        stuntCard.GetComponent<CardInteractions>().OnPick.AddListener(OnFlipFeatureCard);

        // Setup action cards
        for (int i = 0; i < deck.Cards.Length; i++)
        {
          ActionCard cardRecord = deck.Cards[i];
          // The prefab is chosen by the action card type's integer value.
          ActionCardView actionCard = Instantiate(app.ActionCardPrefabs[(int)cardRecord.Type]);
          SetupCard(actionCard);
          actionCard.Initialize(i, deck, _characterDeckAssets);
          actionCard.gameObject.SetActive(false);
        }
      }
      else
      {
        Data.BookDeck deck = _bookDecks[_deckIndex];

        // Setup card back
        cardBack.Initialize(_bookBackAssets.CardBacks[_deckIndex], 
          LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title"));

        for (int i = 0; i < deck.Cards.Length; i++)
        {
          TargetCard cardRecord = deck.Cards[i];
          TargetCardView targetCard = Instantiate(app.TargetCardPrefabs[(int)cardRecord.Type]);
          SetupCard(targetCard);
          targetCard.Initialize(i, deck, _bookDeckAssets);
          targetCard.gameObject.SetActive(false);
        }
      }
    }

    /// <summary>
    /// Flip the card over that was tapped.
    /// </summary>
    public void OnFlipFeatureCard(CardView cardView)
    {
      // Taps are ignored while the card is zooming.
      if (cardView.Zooming)
      {
        return;
      }
      
      // This cast throws if any other card type is wired to this handler.
      var card = (CharFeatureCardView)cardView;
      if (card.IsTwoSided)
      {
        // The card is taken off the stack, and the flip's callback calls OnPrevCard to bring it
        // back. The position is therefore unchanged after the flip. One-sided cards do nothing.
        RemoveCard();
        if (card.IsFrontShowing)
        {
          card.FlipToBackImmediate(OnPrevCard, playSound: false);
        }
        else
        {
          card.FlipToFrontImmediate(OnPrevCard, playSound: false);
        }
      }
    }
  }
}
