using MIMELIO.Core;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.UI;


namespace MIMELIO.CreditsScreen
{
  /// <summary>
  /// Handles section swapping for the credits screen.
  /// </summary>
  public class ScreenManager : MonoBehaviour
  {    
    /// <summary>
    /// An array of sections for transitioning.
    /// </summary>
    [SerializeField]
    private GameObject[] _sections;

    /// <summary>
    /// The button for going to the previous section.
    /// </summary>
    [SerializeField]
    private Button _prevButton;

    /// <summary>
    /// The button for going to the next section.
    /// </summary>
    [SerializeField]
    private Button _nextButton;

    /// <summary>
    /// The current section being shown.
    /// </summary>
    private int _currentSection;

    /// <summary>
    /// Whether or not a transition is currently in progress.
    /// </summary>
    private bool _inTransition;

    /// <summary>
    /// Initializes the current section to zero.
    /// </summary>
    private void Start()
    {
      _inTransition = false;
      // _currentSection starts at 0, so this takes the immediate branch: section 0 is shown, every
      // other section is hidden, and nothing animates.
      ShowSection(0);
    }

    /// <summary>
    /// Add our handlers
    /// </summary>
    private void OnEnable()
    {
      // Paired with OnDisable so the handler is registered once per enable and not left behind
      // when the screen is hidden.
      AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
    }

    /// <summary>
    /// Remove our handlers
    /// </summary>
    private void OnDisable()
    {
      AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
    }

    /// <summary>
    /// Show the section given and hide all others.
    /// A validity check is performed for this parameter.
    /// It exits early if in a transition.
    /// </summary>
    /// <param name="section">The index of the section to show.</param>
    private void ShowSection(int section)
    {
      // Calls made while a tween runs are dropped, so fast button presses cannot start overlapping
      // animations.
      if (_inTransition)
      {
        return;
      }

      // Out-of-range indices, such as next from the last section, are ignored and leave the
      // buttons as they are.
      if (section >= 0 && section < _sections.Length)
      {
        int previousSection = _currentSection;
        _currentSection = section;

        if (previousSection != _currentSection)
        {

          _inTransition = true;
          _sections[_currentSection].SetActive(true);
          RectTransform newSectionTransform = _sections[_currentSection].transform as RectTransform;
          RectTransform oldSectionTransform = _sections[previousSection].transform as RectTransform;

          // Animation
          newSectionTransform.localScale = Vector2.zero;
          // The old section shrinks over 0.25 s, then the new one grows from zero for another 0.25
          // s; only then can the next transition start.
          LeanTween.scale(oldSectionTransform, Vector2.zero, 0.25f).setOnComplete(() =>
            {
              LeanTween.scale(newSectionTransform, Vector2.one, 0.25f).setOnComplete(() => { _inTransition = false; });
            }
          );
        }
        else
        {
          // Just do it immediately
          for (int i = 0; i < _sections.Length; i++)
          {
            _sections[i].SetActive(_currentSection == i);
          }
        }

        // The buttons are updated at once, before the animation ends.
        _prevButton.interactable = _currentSection > 0;
        _nextButton.interactable = _currentSection < _sections.Length - 1;
      }
    }

    /// <summary>
    /// Handles the next button being pressed. Shows the next section.
    /// </summary>
    public void OnNextSection()
    {
      ShowSection(_currentSection + 1);
    }

    /// <summary>
    /// Handles the back button being pressed. Shows the previous section.
    /// </summary>
    public void OnPreviousSection()
    {
      ShowSection(_currentSection - 1);
    }

    /// <summary>
    /// Handle the back button
    /// </summary>
    private void BackButtonHandler()
    {
      BackButton();
    }

    /// <summary>
    /// Handle the back button a little more directly.
    /// </summary>
    public void BackButton()
    {
      ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
    }
    
    /// <summary>
    /// Handle the user tapping on a link
    /// </summary>
    public void OnClickLink(string link)
    {
      Application.OpenURL(link);
    }

  }
}
