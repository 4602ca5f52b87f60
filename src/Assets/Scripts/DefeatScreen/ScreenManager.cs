using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using UnityEngine;
using UnityEngine.UI;


namespace MIMELIO.DefeatScreen {

    /// <summary>
    /// A screen that handles a display for losing a case.
    /// </summary>
  public class ScreenManager : MonoBehaviour
  {
    /// <summary>
    /// The rect transform where the target card will be placed.
    /// </summary>
    [SerializeField]
    private RectTransform _cardSlot;

    /// <summary>
    /// The list of portraits of the detectives.
    /// </summary>
    [SerializeField]
    private Image[] _portraits;

    /// <summary>
    /// A display that shows the amount of DefeatedFoes in the Session.GameState.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProUGUI DefeatedFoesCounter;

    /// <summary>
    /// A display that shows the amount of SolvedCasesCounter in the Session.GameState.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProUGUI SolvedCasesCounter;
    
    /// <summary>
    /// The target card being wrangled.
    /// </summary>
    private CardBackView _cardBack;

    
    /// <summary>
    /// Finds the detectives at the time of defeat and stores their portraits for the screen.
    /// </summary>
    private void Start()
    {
      // Ready runs only once the book backs have loaded, so the card back and both counters are
      // filled in then, not in Start.
      AssetBundleWrangler.Instance.LoadBookBacks(Ready);

      GameState gameState = Session.Instance.GameState;
      AppManager app = AppManager.Instance;

      // Hide all visible portraits.
      for (int i = 0; i < _portraits.Length; i++)
      {
        _portraits[i].gameObject.SetActive(false);
      }

      // Slots fill in player order, then character order, skipping empty characters. _portraits
      // needs at least one entry per named character across all players.
      int portrait = 0;
      for (int i = 0; i < gameState.Players.Length; i++)
      {
        Player player = gameState.Players[i];
        for (int j = 0; j < player.Characters.Length; j++)
        {
          Character character = player.Characters[j];
          if (character.Id != CharacterId.None)
          {
            _portraits[portrait].sprite = app.GetSquarePortrait(character.Id, character.SelectedVariants);
            _portraits[portrait].gameObject.SetActive(true);
            portrait++;
          }
        }
      }
                
      // Delete the current game.
      AppManager.Instance.DeleteGame();

        SoundLibrary.Instance.PlayFanfare(Fanfare.Defeat);
    }

    /// <summary>
    /// Ready the book back
    /// </summary>
    /// <param name="notUsed"></param>
    private void Ready(BookBackAssets notUsed)
    {
      _cardBack = CardViewFactory.AllocateBookBackFromBacks();
      _cardBack.transform.SetParent(_cardSlot);
      _cardBack.Slot = _cardSlot;
      _cardBack.ShadowEnabled = true;
      _cardBack.FitToParent();
      
      // Both counters read the session's game state when the book backs finish loading, which is
      // after DeleteGame in Start.
      DefeatedFoesCounter.text = Session.Instance.GameState.FoesRemaining.ToString();
      SolvedCasesCounter.text = Session.Instance.GameState.CasesSolved.Count.ToString();

      // Tutorial defeats don't count towards achievements.
      if (!Session.Instance.GameState.IsTutorial)
      {
        Achievements.Instance.OnDefeat();
      }
    }

    /// <summary>
    /// Reset our card on the way out.
    /// </summary>
    private void OnDestroy()
    {
      // Returns the card back to the factory and unloads the book backs that Start loaded.
      CardViewFactory.FreeCardBack(_cardBack);
      AssetBundleWrangler.Instance.UnloadBookBacks();
    }

    /// <summary>
    /// Handler for the menu button.
    /// Destroys the current game session.
    /// Ends the loop by trasitioning to the intro screen.
    /// </summary>
    public void OnMenu()
    {
      AppManager.Instance.DestroySession();
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
    }
    
    /// <summary>
    /// Opens the shared options overlay straight at the game log section.
    /// </summary>
    public void OnGameLogButton()
    {
      OptionsOverlay overlay = AppManager.Instance.OptionsOverlay;
      overlay.gameObject.SetActive(true);
      overlay.InitForSection(OptionsOverlay.OptionsSection.GameLog, false);
    }

    /// <summary>
    /// Handler for the solved cases counter.
    /// Currently does nothing.
    /// </summary>
    public void OnShowCasesSolved()
    {

    }

    /// <summary>
    /// Handler for the remaining foes counter.
    /// Currently does nothing.
    /// </summary>
    public void OnShowFoesRemaining()
    {

    }
  }
}
