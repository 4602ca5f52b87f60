using MIMELIO.Core;
using MIMELIO.TutorialScreen;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.UI;


namespace MIMELIO.StartMenuScreen
{
  /// <summary>
  /// Handles the start menu's buttons: each leads to a screen, the options overlay, the tutorial or the saved game.
  /// </summary>
  public class ScreenManager : MonoBehaviour
  {
    /// <summary>
    /// The button for continuing the saved game, offered only when there is one.
    /// </summary>
    [SerializeField]
    private Button _continueButton;

    /// <summary>
    /// Offers the saved game and starts the menu music.
    /// </summary>
    private void Start()
    {
      // Hidden rather than disabled when no save exists, so the menu offers no resume with nothing
      // to load.
      _continueButton.gameObject.SetActive(AppManager.Instance.SaveExists);
      MusicLibrary.Instance.ShuffleTracks();
    }

    /// <summary>
    /// Handler for the new game button.
    /// </summary>
    public void OnNewGame()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.SetupGame);
    }

    /// <summary>
    /// Handler for the continue button. Resumes the saved game.
    /// </summary>
    public void OnContinue()
    {
      // This button is only shown when SaveExists was true at Start, so resuming here expects a
      // saved game to be present.
      AppManager.Instance.ResumeGame(GameToLoad.Resume);
    }

    /// <summary>
    /// Handler for the tutorial button.
    /// </summary>
    public void OnTutorial()
    {
      TutorialManager.BeginTutorial();
    }

    /// <summary>
    /// Handler for the join a game button.
    /// </summary>
    public void OnJoinGame()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinInternetGame);
    }

    /// <summary>
    /// Handler for the card browser button.
    /// </summary>
    public void OnCardBrowser()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.CardBrowser);
    }

    /// <summary>
    /// Handler for the manual button.
    /// </summary>
    public void OnManual()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Manual);
    }

    /// <summary>
    /// Handler for the credits button.
    /// </summary>
    public void OnCredits()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Credits);
    }

    /// <summary>
    /// Handler for the shop button.
    /// </summary>
    public void OnShop()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Shop);
    }

    /// <summary>
    /// Handler for the options button. Opens the options overlay outside of a game.
    /// </summary>
    public void OnOptions()
    {
      // The overlay object is shared through AppManager. It is activated first and then given
      // Init(false), the outside-a-game case from this method's summary.
      OptionsOverlay overlay = AppManager.Instance.OptionsOverlay;
      overlay.gameObject.SetActive(true);
      overlay.Init(false);
    }

    /// <summary>
    /// Handler for the quit button.
    /// </summary>
    public void OnQuit()
    {
      Application.Quit();
    }
  }
}
