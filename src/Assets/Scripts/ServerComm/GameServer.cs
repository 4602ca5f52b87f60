/*
 * Drives a Unity client's sign-in to a game server as a state machine. Login first fetches a login
 * code with GET /code and hands it to AuthenticationManager for the auth step, which may add a
 * two-factor round; the resulting code and state are then posted to /login. A successful login
 * saves the user id and refresh token in PlayerPrefs. A coroutine re-posts them to /refresh,
 * either at once on Start when both are saved or two days after a login, and then once a day. Each
 * request coroutine sets CurrentState before sending and routes the response through
 * HandleRequestResult into a success or error handler, which raises the public callbacks. Public
 * entry points act only in the states they check and silently ignore calls made in other states,
 * while PostRequest, GetRequest and DeleteRequest send JSON to other paths and capture Set-Cookie
 * headers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace MIMELIO.Net.ServerComm
{
    public class GameServer : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this component, so
        /// destroying an older instance never unsets a newer one.
        /// </summary>
        private static GameServer _instance = null;
        public static GameServer Instance { get { return _instance; } }

        /// <summary>
        /// Receives the display name, refresh token and entitlements; raised by CompleteLogin, and
        /// again when Login is called while already logged in.
        /// </summary>
        public System.Action<string, string, Authentication.EntitlementStatus[]> OnLoggedIn;
        /// <summary>
        /// Raised instead of OnLoggedIn when a refresh succeeds for a session that is already
        /// logged in, carrying the new token.
        /// </summary>
        public System.Action<string, string, Authentication.EntitlementStatus[]> OnLoginRefresh;
        /// <summary>
        /// Receives the server's error string, or "generic_error" when the code or login request
        /// fails or a two-factor code is rejected.
        /// </summary>
        public System.Action<string> OnLoginFailed;
        /// <summary>
        /// After this fires, the caller is expected to answer with Send2FA, Request2FAEmail or
        /// Cancel2FA, which act only in NeedTwofactor.
        /// </summary>
        public System.Action On2FARequired;
        public System.Action On2FAFailed;
        /// <summary>
        /// Raised after the logout request whether it succeeded or failed, and when a refresh
        /// request fails for a session that was logged in.
        /// </summary>
        public System.Action OnLoggedOut;

        /// <summary>
        /// The explicit numbers keep a serialized _currentState meaning the same state if members
        /// are reordered. A normal login moves LoggedOut, CodeRequested, AuthRequested, optionally
        /// NeedTwofactor, LoginRequested, LoggedIn; a refresh passes through RestoringSession.
        /// </summary>
        [System.Serializable]
        public enum LoginState
        {
            LoggedOut = 0,
            RestoringSession = 1,
            CodeRequested = 2,
            AuthRequested = 3,
            NeedTwofactor = 4,
            SentTwofactor = 5,
            LoginRequested = 6,
            LogoutRequested = 7,
            LoggedIn = 8,
        }

        /// <summary>
        /// Change it only through UpdateState, so that OnStateChanged fires once for each real
        /// transition.
        /// </summary>
        [SerializeField]
        private LoginState _currentState = LoginState.LoggedOut;
        /// <summary>
        /// UpdateState raises this only when the state actually changes, so a move to the current
        /// state is silent.
        /// </summary>
        public System.Action<LoginState> OnStateChanged;
        public LoginState CurrentState { get { return _currentState; } }

        /// <summary>
        /// Every request URL is this root followed by a path starting with "/", so a trailing slash
        /// here would produce a double slash.
        /// </summary>
        [SerializeField] private string gameServerURLRoot = "https://game-server.example";
        public string GameServerURL { get { return gameServerURLRoot; } }
        /// <summary>
        /// Sent as the user field of refresh requests. After Login it holds the typed name, but on
        /// Start it is loaded from PlayerPrefs, where CompleteLogin stores the server's user id
        /// instead.
        /// </summary>
        private string _username = string.Empty;
        /// <summary>
        /// Held only from Login until HandleCodeResult, which passes it to AuthenticationManager
        /// and then clears it.
        /// </summary>
        private string _password = string.Empty;
        public string Username { get { return _username; } }

        private string _name = string.Empty;
        private Authentication.EntitlementStatus[] _entitlements = System.Array.Empty<Authentication.EntitlementStatus>();
        /// <summary>
        /// Separate from CurrentState. It decides whether a successful refresh is a first login
        /// through CompleteLogin or only a token renewal, and whether a failed one must end the
        /// session and raise callbacks.
        /// </summary>
        private bool _isLoggedIn = false;

        private string server_client_id;
        private string server_code_expires;
        private string scope;
        private string request_state;
        private string login_code;
        private string login_code_signature;
        /// <summary>
        /// Mirrored in PlayerPrefs under "refresh". An empty value ends the periodic refresh loop
        /// at its next check.
        /// </summary>
        private string _gameRefreshToken = string.Empty;

        /// <summary>
        /// One parsed cookie: its name and value, plus each attribute mapped to its value, or to an
        /// empty string for a flag with no "=".
        /// </summary>
        [System.Serializable]
        public class CookieData
        {
            public string name;
            public string value;
            public Dictionary<string, string> data = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keyed by cookie name. A later header with the same name overwrites the value and merges
        /// its attributes into the existing entry without clearing the old ones.
        /// </summary>
        private Dictionary<string, CookieData> _cookies = new Dictionary<string, CookieData>();

        /// <summary>
        /// The running PeriodicRefreshCheck, kept so DoLogout can stop it and CompleteLogin won't
        /// start a second loop.
        /// </summary>
        private IEnumerator _refreshRoutine;

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            if(_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Resumes a saved session only when both a username and a refresh token are stored. The
        /// loop then refreshes with no delay, and because _isLoggedIn is still false, a success
        /// goes through CompleteLogin.
        /// </summary>
        private void Start()
        {
            _username = PlayerPrefs.GetString(@"username", string.Empty);
            _gameRefreshToken = PlayerPrefs.GetString(@"refresh", string.Empty);
            if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_gameRefreshToken))
            {
                _refreshRoutine = PeriodicRefreshCheck(0f);
                StartCoroutine(_refreshRoutine);
            }
        }

        private void SetRequestCookies(UnityWebRequest request)
        {
        }

        /// <summary>
        /// Parses one Set-Cookie value. Text before the first ';' is name=value, and each later
        /// part is an attribute. For "sid=abc; Path=/; HttpOnly" it stores name sid, value abc,
        /// Path="/" and HttpOnly="". Null or empty input is ignored.
        /// </summary>
        private void SetCookie(string cookie)
        {
            if (!string.IsNullOrEmpty(cookie))
            {
                var components = cookie.Split(';');
                var nameToken = components[0].Split('=');
                var name = nameToken[0].Trim();
                var value = nameToken[1].Trim();

                if (!_cookies.TryGetValue(name, out CookieData cookieData))
                {
                    cookieData = new CookieData();
                    _cookies[name] = cookieData;
                }

                cookieData.name = name;
                cookieData.value = value;
                for (int i = 1; i < components.Length; ++i)
                {
                    var attr = components[i].Split('=');
                    cookieData.data[attr[0].Trim()] = attr.Length > 1 ? attr[1].Trim() : string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs while both username and token are non-empty, so clearing either one (logout, a 401
        /// on refresh, Cancel2FA) ends the loop after its current wait. The wait is 24*60*60 =
        /// 86400 real-time seconds, so Time.timeScale does not stretch or pause it.
        /// </summary>
        private IEnumerator PeriodicRefreshCheck(float initialDelaySeconds)
        {
            if(initialDelaySeconds > 0f)
            {
                yield return new WaitForSeconds(initialDelaySeconds);
            }

            while (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_gameRefreshToken))
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    // RefreshLogin ignores the call unless the state is LoggedOut or LoggedIn, so
                    // a pass that falls during a login in progress is skipped until the next day.
                    RefreshLogin(_username, _gameRefreshToken);
                }
                else
                {
                    Debug.Log("Network isn't currently reachable.");
                }
                yield return new WaitForSecondsRealtime(24 * 60 * 60);
            }
        }

        /// <summary>
        /// A network error or any status other than 200 goes to errorHandler with both values, and
        /// a 401 is passed on without being logged. On 200 the Set-Cookie header is recorded before
        /// the body text goes to successHandler. The request must carry a DownloadHandlerBuffer, as
        /// every request built in this class does.
        /// </summary>
        private void HandleRequestResult(UnityWebRequest request, System.Action<bool, long> errorHandler, System.Action<string> successHandler)
        {
            if (request.isNetworkError || request.responseCode != 200)
            {
                if(request.responseCode != 401)
                {
                    Debug.LogFormat(@"Web request error {0}, status {1}", request.isNetworkError, request.responseCode);
                }
                errorHandler(request.isNetworkError, request.responseCode);
            }
            else
            {
                var cookies = request.GetResponseHeader(@"Set-Cookie");
                string resultString = (request.downloadHandler as DownloadHandlerBuffer).text;
                SetCookie(cookies);
                successHandler(resultString);
            }
        }

        public class LoginFailedEvent : UnityEvent<string> { }
        public class Require2FAEvent : UnityEvent { }
        public class Failed2FAEvent : UnityEvent { }
        public class LoggedOutEvent : UnityEvent { }

        /// <summary>
        /// Listeners run synchronously inside this call, after _currentState is assigned, so they
        /// already read the new CurrentState.
        /// </summary>
        private void UpdateState(LoginState newState)
        {
            if(_currentState == newState)
            {
                return;
            }

            _currentState = newState;
            OnStateChanged?.Invoke(newState);
        }

        /// <summary>
        /// Starts only from LoggedOut or LoggedIn, so it never overlaps a login, a logout or
        /// another refresh that is still in flight.
        /// </summary>
        public void RefreshLogin(string username, string token)
        {
            if (_currentState == LoginState.LoggedOut
               || _currentState == LoginState.LoggedIn)
            {
                StartCoroutine(DoRefreshLoginRequest(username, token));
            }
        }

        /// <summary>
        /// From LoggedOut it stores the credentials and requests a login code. From LoggedIn it
        /// re-raises OnLoggedIn with the cached name, token and entitlements without contacting the
        /// server. Any other state drops the call.
        /// </summary>
        public void Login(string username, string password)
        {
            if (_currentState == LoginState.LoggedOut)
            {
                _username = username;
                _password = password;
                StartCoroutine(DoLoginRequest(username));
            }
            else if(_currentState == LoginState.LoggedIn)
            {
                OnLoggedIn?.Invoke(_name, _gameRefreshToken, _entitlements);
            }
        }

        public void Logout()
        {
            if (_currentState == LoginState.LoggedIn)
            {
                StartCoroutine(DoLogout());
            }
        }

        /// <summary>
        /// The outcome comes back through the AuthenticationManager handlers that HandleCodeResult
        /// subscribed.
        /// </summary>
        public void Send2FA(string code)
        {
            if (_currentState == LoginState.NeedTwofactor)
            {
                AuthenticationManager.Instance.Send2FA(code);
            }
        }

        public void Request2FAEmail()
        {
            if (_currentState == LoginState.NeedTwofactor)
            {
                AuthenticationManager.Instance.Request2FAEmail();
            }
        }

        /// <summary>
        /// Clears the saved refresh token and unsubscribes all four handlers, so a later auth
        /// result can no longer continue the abandoned login.
        /// </summary>
        public void Cancel2FA()
        {
            if (_currentState == LoginState.NeedTwofactor)
            {
                _gameRefreshToken = string.Empty;
                PlayerPrefs.SetString(@"refresh", string.Empty);
                UpdateState(LoginState.LoggedOut);
                AuthenticationManager.Instance.OnAuthSuccess -= HandleAuthSuccess;
                AuthenticationManager.Instance.OnAuthFailed -= HandleAuthFailed;
                AuthenticationManager.Instance.On2FARequired -= Handle2FARequired;
                AuthenticationManager.Instance.On2FAFailed -= Handle2FAFailed;
            }
        }

        /// <summary>
        /// Unlike HandleRequestResult, this passes the request to onComplete for every outcome and
        /// leaves status checks to the caller. Cookies are captured only on a 200.
        /// </summary>
        IEnumerator RunRequest(UnityWebRequest req, System.Action<UnityWebRequest> onComplete)
        {
            yield return req.SendWebRequest();
            if (!req.isNetworkError && req.responseCode == 200)
            {
                var cookies = req.GetResponseHeader(@"Set-Cookie");
                SetCookie(cookies);
            }
            onComplete(req);
        }

        /// <summary>
        /// loc is appended to the server root and payload is sent as a UTF-8 JSON body. onComplete
        /// runs from the coroutine once the response arrives.
        /// </summary>
        public void PostRequest(string loc, string payload, System.Action<UnityWebRequest> onComplete)
        {
            var request = new UnityWebRequest()
            {
                url = gameServerURLRoot + loc,
                method = UnityWebRequest.kHttpVerbPOST,
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload)) { contentType = "application/json" }
            };
            SetRequestCookies(request);

            StartCoroutine(RunRequest(request, onComplete));
        }

        /// <summary>
        /// Same as PostRequest but uses GET; the JSON payload is still attached as the request
        /// body.
        /// </summary>
        public void GetRequest(string loc, string payload, System.Action<UnityWebRequest> onComplete)
        {
            var request = new UnityWebRequest()
            {
                url = gameServerURLRoot + loc,
                method = UnityWebRequest.kHttpVerbGET,
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload)) { contentType = "application/json" }
            };
            SetRequestCookies(request);

            StartCoroutine(RunRequest(request, onComplete));
        }

        /// <summary>
        /// Same as PostRequest but uses the DELETE verb.
        /// </summary>
        public void DeleteRequest(string loc, string payload, System.Action<UnityWebRequest> onComplete)
        {
            var request = new UnityWebRequest()
            {
                url = gameServerURLRoot + loc,
                method = UnityWebRequest.kHttpVerbDELETE,
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload)) { contentType = "application/json" }
            };
            SetRequestCookies(request);

            StartCoroutine(RunRequest(request, onComplete));
        }

        /// <summary>
        /// Posts a form body such as
        /// "user=u1&amp;token=t1&amp;platform=googleplay&amp;platform_auth=" to /refresh, with
        /// platform_auth always empty. RestoringSession is set just before sending, which blocks
        /// RefreshLogin and Login until a result handler sets the state back.
        /// </summary>
        private IEnumerator DoRefreshLoginRequest(string username, string token)
        {
            yield return null;

            var postData = @"user=" + WWW.EscapeURL(username)
                + @"&token=" + WWW.EscapeURL(token);
            var platformData = string.Empty;
            platformData = @"platform=googleplay&platform_auth=" + WWW.EscapeURL(string.Empty);
            postData += @"&" + platformData;
            var request = new UnityWebRequest()
            {
                method = UnityWebRequest.kHttpVerbPOST,
                url = gameServerURLRoot + @"/refresh",
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)) { contentType = @"application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer()
            };
            SetRequestCookies(request);

            UpdateState(LoginState.RestoringSession);
            yield return request.SendWebRequest();

            HandleRequestResult(request, new System.Action<bool, long>(HandleRefreshError), new System.Action<string>(HandleRefreshResult));
        }

        /// <summary>
        /// First login step: GET /code?user=&lt;escaped name&gt; in state CodeRequested. A 200
        /// continues in HandleCodeResult, and any other outcome reports generic_error through
        /// HandleCodeError.
        /// </summary>
        private IEnumerator DoLoginRequest(string username)
        {
            yield return null;

            var request = new UnityWebRequest()
            {
                method = UnityWebRequest.kHttpVerbGET,
                url = gameServerURLRoot + @"/code?user=" + WWW.EscapeURL(username),
                downloadHandler = new DownloadHandlerBuffer()
            };
            SetRequestCookies(request);

            UpdateState(LoginState.CodeRequested);
            yield return request.SendWebRequest();

            HandleRequestResult(request, new System.Action<bool, long>(HandleCodeError), new System.Action<string>(HandleCodeResult));
        }

        /// <summary>
        /// Once the response arrives, whatever its status, it clears the saved username and stops
        /// the refresh loop. Either handler then reports the user as logged out.
        /// </summary>
        private IEnumerator DoLogout()
        {
            yield return null;

            var request = new UnityWebRequest()
            {
                method = UnityWebRequest.kHttpVerbGET,
                url = gameServerURLRoot + @"/logout",
                downloadHandler = new DownloadHandlerBuffer()
            };
            SetRequestCookies(request);

            UpdateState(LoginState.LogoutRequested);
            yield return request.SendWebRequest();

            _username = string.Empty;
            PlayerPrefs.SetString(@"username", string.Empty);
            if (_refreshRoutine != null)
            {
                StopCoroutine(_refreshRoutine);
                _refreshRoutine = null;
            }

            HandleRequestResult(request, new System.Action<bool, long>(HandleLogoutError), new System.Action<string>(HandleLogoutResult));
        }

        /// <summary>
        /// A 200 response can still carry ok=false. On ok, the first success after a restart goes
        /// through CompleteLogin, and later successes only store the new token and raise
        /// OnLoginRefresh. On failure, a logged-in session loses its username and raises
        /// OnLoginFailed, and the saved token is kept.
        /// </summary>
        private void HandleRefreshResult(string resultString)
        {
            var results = JsonUtility.FromJson<Authentication.GameLoginResponse>(resultString);

            if (results.ok)
            {
                if (!_isLoggedIn)
                {
                    CompleteLogin(results);
                }
                else
                {
                    _gameRefreshToken = results.token;
                    PlayerPrefs.SetString(@"refresh", results.token);
                    UpdateState(LoginState.LoggedIn);
                    OnLoginRefresh?.Invoke(results.user.name, results.token, results.entitlements);
                }
            }
            else
            {
                Debug.LogFormat(@"Refresh error: " + results.error);
                if (_isLoggedIn)
                {
                    _isLoggedIn = false;
                    _username = string.Empty;
                    PlayerPrefs.SetString(@"username", string.Empty);
                    OnLoginFailed?.Invoke(results.error);
                }
                UpdateState(LoginState.LoggedOut);
            }
        }

        /// <summary>
        /// All four AuthenticationManager events are subscribed before AuthenticateUser is called,
        /// so a result raised during that call is still received. Every outcome except 2FA-required
        /// unsubscribes them again, and the password is cleared as soon as it has been handed over.
        /// </summary>
        private void HandleCodeResult(string resultString)
        {
            var results = JsonUtility.FromJson<Authentication.GameCodeResponse>(resultString);

            UpdateState(LoginState.AuthRequested);
            AuthenticationManager.Instance.OnAuthSuccess += HandleAuthSuccess;
            AuthenticationManager.Instance.OnAuthFailed += HandleAuthFailed;
            AuthenticationManager.Instance.On2FARequired += Handle2FARequired;
            AuthenticationManager.Instance.On2FAFailed += Handle2FAFailed;
            AuthenticationManager.Instance.AuthenticateUser(results.authServerURI,
                results.client_id, results.expires, results.login_code, results.response_type,
                results.scope, results.signature, results.state, results.redirectURI,
                _username, _password);

            _password = string.Empty;
        }

        /// <summary>
        /// Final login step: posts the code and state from the auth service to /login, with the
        /// same platform fields as a refresh, in state LoginRequested.
        /// </summary>
        private IEnumerator DoLogInToGameServer(string code, string state)
        {
            yield return null;

            var postData = @"code=" + WWW.EscapeURL(code)
                + @"&state=" + WWW.EscapeURL(state);
            var platformData = string.Empty;
            platformData = @"platform=googleplay&platform_auth=" + WWW.EscapeURL(string.Empty);
            postData += @"&" + platformData;

            var request = new UnityWebRequest()
            {
                method = UnityWebRequest.kHttpVerbPOST,
                url = gameServerURLRoot + @"/login",
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)) { contentType = @"application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer()
            };
            SetRequestCookies(request);

            UpdateState(LoginState.LoginRequested);
            yield return request.SendWebRequest();

            HandleRequestResult(request, new System.Action<bool, long>(HandleLoginError), new System.Action<string>(HandleLoginResult));
        }

        /// <summary>
        /// Unsubscribes right after starting the game-server login, so each Login call acts on one
        /// auth result at most.
        /// </summary>
        private void HandleAuthSuccess(string code, string state)
        {
            StartCoroutine(DoLogInToGameServer(code, state));
            AuthenticationManager.Instance.OnAuthSuccess -= HandleAuthSuccess;
            AuthenticationManager.Instance.OnAuthFailed -= HandleAuthFailed;
            AuthenticationManager.Instance.On2FARequired -= Handle2FARequired;
            AuthenticationManager.Instance.On2FAFailed -= Handle2FAFailed;
        }

        private void HandleAuthFailed(string error)
        {
            UpdateState(LoginState.LoggedOut);
            OnLoginFailed?.Invoke(error);
            AuthenticationManager.Instance.OnAuthSuccess -= HandleAuthSuccess;
            AuthenticationManager.Instance.OnAuthFailed -= HandleAuthFailed;
            AuthenticationManager.Instance.On2FARequired -= Handle2FARequired;
            AuthenticationManager.Instance.On2FAFailed -= Handle2FAFailed;
        }

        /// <summary>
        /// Keeps the subscriptions in place so the outcome of Send2FA reaches HandleAuthSuccess or
        /// Handle2FAFailed.
        /// </summary>
        private void Handle2FARequired()
        {
            UpdateState(LoginState.NeedTwofactor);
            On2FARequired?.Invoke();
        }

        /// <summary>
        /// A rejected code ends the whole attempt: the state returns to LoggedOut and Login has to
        /// be called again.
        /// </summary>
        private void Handle2FAFailed()
        {
            UpdateState(LoginState.LoggedOut);
            OnLoginFailed?.Invoke("generic_error");
            AuthenticationManager.Instance.OnAuthSuccess -= HandleAuthSuccess;
            AuthenticationManager.Instance.OnAuthFailed -= HandleAuthFailed;
            AuthenticationManager.Instance.On2FARequired -= Handle2FARequired;
            AuthenticationManager.Instance.On2FAFailed -= Handle2FAFailed;
        }

        /// <summary>
        /// The server's user id, not the display name, is saved as the username for future
        /// refreshes. A new refresh loop is started with a 2*86400 = 172800 second delay only when
        /// none is running, so after a restart the loop started in Start keeps running.
        /// </summary>
        private void CompleteLogin(Authentication.GameLoginResponse response)
        {
            if (response.ok)
            {
                UpdateState(LoginState.LoggedIn);
                _isLoggedIn = true;
                _gameRefreshToken = response.token;
                _entitlements = response.entitlements;
                _name = response.user.name;

                PlayerPrefs.SetString(@"username", response.user.id);
                PlayerPrefs.SetString(@"refresh", response.token);
                OnLoggedIn?.Invoke(response.user.name, response.token, response.entitlements);

                if (_refreshRoutine == null)
                {
                    _refreshRoutine = PeriodicRefreshCheck(2 * (24 * 60 * 60));
                    StartCoroutine(_refreshRoutine);
                }
            }
            else
            {
                Debug.LogFormat(@"Login failed: {0}", response.error);
                UpdateState(LoginState.LoggedOut);
                OnLoginFailed?.Invoke(response.error);
            }
        }
        private void HandleLoginResult(string resultString)
        {
            var results = JsonUtility.FromJson<Authentication.GameLoginResponse>(resultString);
            CompleteLogin(results);
        }

        private void HandleLogoutResult(string resultString)
        {
            OnLoggedOut?.Invoke();

            UpdateState(LoginState.LoggedOut);
        }

        /// <summary>
        /// A network or HTTP failure ends a logged-in session with OnLoggedOut and clears its
        /// username, which stops the loop. Only a 401 also erases the saved token. Other failures
        /// on a session that is not yet logged in keep both values, so the next daily pass tries
        /// again.
        /// </summary>
        private void HandleRefreshError(bool isError, long responseCode)
        {
            Debug.LogFormat("Refresh failed: error {0} code {1}", isError, responseCode);
            if (_isLoggedIn)
            {
                _isLoggedIn = false;
                _username = string.Empty;
                PlayerPrefs.SetString(@"username", string.Empty);
                OnLoggedOut?.Invoke();
            }
            if(responseCode == 401)
            {
                _gameRefreshToken = string.Empty;
                PlayerPrefs.SetString(@"refresh", string.Empty);
            }
            UpdateState(LoginState.LoggedOut);
        }

        /// <summary>
        /// The status details are dropped, and listeners only see generic_error.
        /// </summary>
        private void HandleCodeError(bool isError, long responseCode)
        {
            OnLoginFailed?.Invoke("generic_error");
            UpdateState(LoginState.LoggedOut);
        }

        private void HandleLoginError(bool isError, long responseCode)
        {
            OnLoginFailed?.Invoke("generic_error");
            UpdateState(LoginState.LoggedOut);
        }

        /// <summary>
        /// A failed logout request still counts as logged out on the client.
        /// </summary>
        private void HandleLogoutError(bool isError, long responseCode)
        {
            OnLoggedOut?.Invoke();
            UpdateState(LoginState.LoggedOut);
        }
    }
}
