using MIMELIO.Core;
using UnityEngine;


namespace MIMELIO.VictoryScreen {

    /// <summary>
    /// A screen that handles a display for winning a case.
    /// </summary>
  public class ScreenManager : MonoBehaviour
  {
    /// <summary>
    /// Counts the victory, unless the game was the tutorial, and deletes the won game.
    /// </summary>
    private void Start()
    {
      // Tutorial wins never reach Achievements.OnVictory; the current game is deleted in both
      // cases.
      if (!Session.Instance.GameState.IsTutorial)
      {
        Achievements.Instance.OnVictory();
      }

      // Delete the current game.
      AppManager.Instance.DeleteGame();
    }

    /// <summary>
    /// Handler for the menu button.
    /// Destroys the current game session.
    /// Ends the loop by transitioning to the intro screen.
    /// </summary>
    public void OnMenu()
    {
      // The session is destroyed before the fade to the start menu begins.
      AppManager.Instance.DestroySession();
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
    }
  }
}
