/*
 * Drives the network part of the options screen. It shows one of four panels (sign-in, two-factor
 * code, signed-in, in progress) to match the GameServer login state. It turns button clicks or the
 * Return key into GameServer login, two-factor and logout calls. Show subscribes to GameServer
 * events and Hide removes the same handlers, so the two must be called in pairs. State changes
 * that arrive while the progress panel is visible are delayed by a coroutine, which keeps that
 * panel up for about half a second. Setup reads stored credentials, picks the starting panel and
 * recomputes which buttons are enabled from the current field contents.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using UnityEngine.EventSystems;
    using System.Collections;
    using MIMELIO.Core;
    using MIMELIO.Net.ServerComm;
    using MIMELIO.Net.Authentication;

    public class OptionsSectionNetwork : IOptionsSection
    {
        [Header("Login Area")]
        [SerializeField]
        [Space]
        private GameObject _loginSection;
        [SerializeField]
        private TMP_InputField _usernameInput;
        [SerializeField]
        private TMP_InputField _passwordInput;
        [SerializeField]
        private Button _signInButton;

        [SerializeField]
        private GameObject _twofactorSection;
        [SerializeField]
        private TMP_InputField _twofactorInput;
        [SerializeField]
        private Button _confirm2FAButton;

        [SerializeField]
        private GameObject _loggedInSection;
        [SerializeField]
        private TextMeshProUGUI _usernameDisplay;
        [SerializeField]
        private Button _signOutButton;

        [SerializeField]
        private GameObject _loginInProgressSection;
        [SerializeField]
        private Animator _loginProgressAnimator;

        /// <summary>
        /// Unscaled time at which the in-progress panel was last shown; DelayedLoginStateChange
        /// measures the half-second minimum display from it.
        /// </summary>
        private float _loginProgressStartTime;

        [Space(10.0f)]
        [Header("Login Failure Dialog")]
        [SerializeField]
        private RectTransform _loginFailedDialog;

        private void Update()
        {
            // Return submits only from a visible panel whose button is enabled, so the key obeys
            // the same length rules as clicking; the sign-in panel is checked first.
            bool submitAllowed = ( _loginSection.activeSelf && _signInButton.interactable ) || ( _twofactorSection.activeSelf && _confirm2FAButton.interactable );

            if ( submitAllowed ) {
                if( Input.GetKeyUp( KeyCode.Return ) ) {
                    if( _loginSection.activeSelf ) {
                        OnLoginButton();
                    } else if ( _twofactorSection.activeSelf ) {
                        OnConfirm2FAButton();
                    }
                }
            } else if ( Input.GetKeyUp( KeyCode.Return ) ) {
                // Logs the visibility, focus and enablement flags that caused the key press to be
                // ignored.
                Debug.LogFormat( "Ignoring return key: {0} {1} {2} {3} / {4} {5} {6}.", _loginSection.activeSelf, _passwordInput.isFocused, _usernameInput.isFocused, _signInButton.interactable, _twofactorSection.activeSelf, _twofactorInput.isFocused, _confirm2FAButton.interactable );
            }
        }
    
        public override void Show()
        {
            // Each Show adds one more subscription, so calling it twice without Hide would run
            // every handler twice.
            GameServer.Instance.OnLoggedIn += OnLoggedIn;
            GameServer.Instance.OnLoggedOut += OnLoggedOut;
            GameServer.Instance.On2FARequired += On2FARequired;
            GameServer.Instance.On2FAFailed += On2FAFailed;
            GameServer.Instance.OnLoginFailed += OnLoginFailed;
            GameServer.Instance.OnStateChanged += OnLoginStateChanged;
        }

        public override void Hide()
        {
            GameServer.Instance.OnLoggedIn -= OnLoggedIn;
            GameServer.Instance.OnLoggedOut -= OnLoggedOut;
            GameServer.Instance.On2FARequired -= On2FARequired;
            GameServer.Instance.On2FAFailed -= On2FAFailed;
            GameServer.Instance.OnLoginFailed -= OnLoginFailed;
            GameServer.Instance.OnStateChanged -= OnLoginStateChanged;
        }

        public override void Setup(bool isGameInProgress)
        {
            _signInButton.interactable = false;
            _confirm2FAButton.interactable = false;
            _signOutButton.interactable = false;

            // A stored refresh code together with a username means a session can be restored, so
            // the credential fields are locked; otherwise a remembered username is prefilled.
            string refreshCode = PlayerPrefs.GetString( "refresh" );
            string username = PlayerPrefs.GetString( "username" );

            if( !string.IsNullOrEmpty( refreshCode ) && !string.IsNullOrEmpty( username ) ) {
                _signInButton.interactable = false;
                _usernameInput.interactable = false;
                _passwordInput.interactable = false;
            } else {
                if( !string.IsNullOrEmpty( username ) ) {
                    _usernameInput.text = username;
                }
                // This value is overwritten at the end of Setup by OnUsernameOrPasswordChanged,
                // which looks only at field lengths: a prefilled five-letter username with an
                // empty password ends with the button disabled.
                _signInButton.interactable = true;
                _usernameInput.interactable = true;
                _passwordInput.interactable = true;
            }

            // Picks the visible panel from the server's current state at once, without the
            // progress delay that OnLoginStateChanged applies.
            SetupForLoginState( GameServer.Instance.CurrentState );

            // Update our button state
            OnUsernameOrPasswordChanged();
            On2FACodeChanged();
        }

        public override bool HandleBackButton()
        {
            // Returns true only when the press was used to close the failure dialog; otherwise the
            // caller handles it.
            if( _loginFailedDialog.gameObject.activeSelf ) {
                OnConfirmLoginFailed();
                return true;
            }
            return false;
        }

        public void OnUsernameOrPasswordChanged()
        {
            // Requires at least 4 username and 7 password characters; e.g. a 3-letter username
            // keeps the button disabled whatever the password.
            bool canSubmit = _usernameInput.text.Length > 3 && _passwordInput.text.Length > 6;
            _signInButton.interactable = canSubmit;
        }

        public void On2FACodeChanged()
        {
            // The code must be exactly six characters; no check is made on which characters they
            // are.
            bool canSubmit = _twofactorInput.text.Length == 6;
            _confirm2FAButton.interactable = canSubmit;
        }

        public void OnLoginButton()
        {
            string username = _usernameInput.text;
            string password = _passwordInput.text;

            // Always clear the password as soon as it's used
            _passwordInput.text = string.Empty;
            // The fields stay locked until SetupForLoginState re-enables them on entering
            // LoggedOut or LogoutRequested.
            _signInButton.interactable = false;
            _usernameInput.interactable = false;
            _passwordInput.interactable = false;

            // The local copies are sent, because the password field has already been cleared.
            GameServer.Instance.Login(username, password);
        }

        public void OnConfirm2FAButton()
        {
            string code = _twofactorInput.text;

            // Always clear the code, just like the password.
            _twofactorInput.text = string.Empty;
            // The code field is emptied and re-enabled when the state next becomes NeedTwofactor.
            _confirm2FAButton.interactable = false;
            _twofactorInput.interactable = false;

            GameServer.Instance.Send2FA(code);
        }

        public void OnRequest2FAEmailButton()
        {
            GameServer.Instance.Request2FAEmail();
        }

        public void OnCancel2FAButton()
        {
            GameServer.Instance.Cancel2FA();
        }

        public void OnLogoutButton()
        {
            // The sign-out button is enabled again when SetupForLoginState sees LoggedIn.
            _signOutButton.interactable = false;
            _twofactorInput.interactable = true;
            GameServer.Instance.Logout();
        }

        private void OnLoggedIn(string username, string refreshCode, EntitlementStatus[] entitlements)
        {
            // Keeps the displayed name in step with the account that just signed in.
            _usernameDisplay.text = username;
        }

        private void OnLoggedOut()
        {
            _usernameDisplay.text = string.Empty;
        }

        private void On2FARequired()
        {
        }

        private void On2FAFailed()
        {
        }

        private void OnLoginFailed( string error_code )
        {
            // The dialog stays open until OnConfirmLoginFailed runs, either from its button or
            // from the back button via HandleBackButton.
            _loginFailedDialog.gameObject.SetActive( true );
        }

        /// <summary>
        /// Each listed state leaves exactly one of the four panels active; the switch reads
        /// GameServer.Instance.CurrentState at the moment this runs.
        /// </summary>
        private void SetupForLoginState( GameServer.LoginState newState )
        {
            switch( GameServer.Instance.CurrentState ) {
                case GameServer.LoginState.LoggedIn:
                    _loginSection.SetActive( false );
                    _twofactorSection.SetActive( false );
                    _loggedInSection.SetActive( true );
                    _loginInProgressSection.SetActive( false );
                    _signOutButton.interactable = true;
                    _usernameDisplay.text = GameServer.Instance.Username;
                    break;

                case GameServer.LoginState.RestoringSession:
                case GameServer.LoginState.CodeRequested:
                case GameServer.LoginState.AuthRequested:
                case GameServer.LoginState.SentTwofactor:
                case GameServer.LoginState.LoginRequested:
                    _loginSection.SetActive( false );
                    _twofactorSection.SetActive( false );
                    _loggedInSection.SetActive( false );
                    _loginInProgressSection.SetActive( true );

                    // Marks the start of the minimum display window for the progress panel, which
                    // DelayedLoginStateChange uses.
                    _loginProgressStartTime = Time.unscaledTime;
                    break;

                case GameServer.LoginState.NeedTwofactor:
                    _loginSection.SetActive( false );
                    _twofactorSection.SetActive( true );
                    _loggedInSection.SetActive( false );
                    _loginInProgressSection.SetActive( false );
                    _twofactorInput.text = string.Empty;
                    _twofactorInput.interactable = true;

                    // Focus is moved only when the field is active in the hierarchy, since the
                    // whole options section may be hidden.
                    if( _twofactorInput.isActiveAndEnabled ) {
                        EventSystem.current.SetSelectedGameObject( _twofactorInput.gameObject );
                    }
                    break;

                case GameServer.LoginState.LoggedOut:
                case GameServer.LoginState.LogoutRequested:
                    _loginSection.SetActive( true );
                    _twofactorSection.SetActive( false );
                    _loggedInSection.SetActive( false );
                    _loginInProgressSection.SetActive( false );
                    _usernameInput.interactable = true;
                    _passwordInput.interactable = true;

                    // A name the user has typed is kept; the server's username fills the field
                    // only when it is empty.
                    if( string.IsNullOrEmpty( _usernameInput.text ) ) {
                        _usernameInput.text = GameServer.Instance.Username;
                    }
                    break;
            }
        }

        private void OnLoginStateChanged( GameServer.LoginState newState )
        {
            // While the progress panel is on screen the switch is deferred so the panel does not
            // flash away; otherwise the switch applies at once.
            if ( _loginInProgressSection.activeInHierarchy ) {
                StartCoroutine( DelayedLoginStateChange( newState ) );
            } else {
                SetupForLoginState( newState );
            }
        }

        private IEnumerator DelayedLoginStateChange( GameServer.LoginState newState )
        {
            // Waits out whatever remains of 0.5 s since the panel appeared, clamped to 0.01–0.5 s:
            // shown at 10.0 s and changed at 10.2 s gives 0.3 s; changed at 11.0 s gives -0.5,
            // which is clamped to 0.01 s.
            float timeRemaining = ( _loginProgressStartTime + 0.5f ) - Time.unscaledTime;
            yield return new WaitForSeconds( Mathf.Clamp( timeRemaining, 0.01f, 0.5f ) );
            SetupForLoginState( newState );
        }

        public void OnAccountButton()
        {
            // Opens the account server address from AuthenticationManager through
            // Application.OpenURL.
            Application.OpenURL( AuthenticationManager.Instance.AccountServerUrl );
        }

        public void OnConfirmLoginFailed()
        {
            _loginFailedDialog.gameObject.SetActive( false );
        }
    }
}
