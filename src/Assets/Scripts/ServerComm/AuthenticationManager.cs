/*
 * Runs a web login from Unity coroutines and reports the result through Action callbacks.
 * AuthenticateUser posts the credentials as a form. Its reply either finishes the login, reports
 * an error, or moves CurrentState to NeedTwofactor. In that state, Send2FA and Request2FAEmail
 * post to the server address that AuthenticateUser saved. Every reply passes through
 * HandleRequestResult, and every state change goes through UpdateState.
 */
using AOT;
using MIMELIO.Data;
using MIMELIO.Net.Authentication;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace MIMELIO.Net.ServerComm
{
    public class AuthenticationManager : MonoBehaviour
    {
        #region Singleton

        /// <summary>
        /// Awake sets this to the instance that woke most recently. Instance returns null before
        /// any Awake and after that instance is destroyed.
        /// </summary>
        private static AuthenticationManager _instance = null;

        public static AuthenticationManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Getters

        public string AccountServerUrl
        {
            get { return _accountsServerUrl; }
        }

        public LoginState CurrentState
        {
            get { return _currentState; }
        }

        #endregion

        #region Auth events

        /// <summary>
        /// OnAuthSuccess receives the response's code and then its state. OnAuthFailed receives
        /// either the server's error string or "generic_error". Each one is checked for null before
        /// it is called.
        /// </summary>
        public Action<string, string> OnAuthSuccess;
        public Action<string> OnAuthFailed;
        public Action On2FAFailed;
        public Action On2FARequired;

        #endregion

        #region Fields

        /// <summary>
        /// Serialized, so it shows in the Unity inspector. It starts at LoggedOut, the enum's zero
        /// value, and only UpdateState changes it.
        /// </summary>
        [SerializeField] private LoginState _currentState;
        public Action<LoginState> OnStateChanged;

        /// <summary>
        /// AuthenticateUser saves this, and both 2FA URLs are built from it, so those requests need
        /// an AuthenticateUser call first.
        /// </summary>
        private string _authServerURI;
        private string _accountsServerUrl = "https://accounts.game-studio.example/";

        #endregion

        #region Cookies
        
        [Serializable]
        public class CookieData
        {
            public string name;
            public string value;
            public Dictionary<string, string> data = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keyed by cookie name. A later Set-Cookie with the same name reuses the entry: its value
        /// is replaced and its attributes are added to or overwritten in data.
        /// </summary>
        private Dictionary<string, CookieData> _cookies = new Dictionary<string, CookieData>();

        #endregion
        
        #region MonoBehaviour

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            // Clears the singleton only while it still points to this object, so destroying an
            // older instance doesn't clear a newer one that has since run Awake.
            if(ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }

        #endregion

        #region Cookie handling

        private void SetRequestCookies(UnityWebRequest request)
        {
        }

        private void SetCookie(string cookie)
        {
            if (!string.IsNullOrEmpty(cookie))
            {
                // Example: "sid=abc; Path=/; HttpOnly" gives name "sid" and value "abc". Its data
                // gets Path → "/" and HttpOnly → string.Empty, because a flag with no '=' stores
                // an empty string.
                string[] data = cookie.Split(';');
                string[] parts = data[0].Split('=');
                string name = parts[0].Trim();
                string value = parts[1].Trim();

                CookieData cd;
                if (!_cookies.TryGetValue(name, out cd))
                {
                    cd = new CookieData();
                    _cookies[name] = cd;
                }

                cd.name = name;
                cd.value = value;

                for (int i = 1; i < data.Length; ++i)
                {
                    parts = data[i].Split('=');
                    cd.data[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                }
            }
        }

        #endregion

        #region Request callback help

        private void HandleRequestResult(UnityWebRequest request, Action<bool, long> errorHandler,
            Action<string> successHandler)
        {
            // A reply counts as success only if there was no network error and the status is 200.
            // Every other outcome goes to errorHandler, and a 401 is passed on without being
            // logged.
            if (request.isNetworkError || request.responseCode != 200)
            {
                if(request.responseCode != 401)
                {
                    Debug.LogFormat("Web request error {0}, status {1}", request.isNetworkError, request.responseCode);
                }
                errorHandler(request.isNetworkError, request.responseCode);
            }
            else
            {
                // The cookie is stored before successHandler runs, so it is kept even when the
                // body reports an error.
                string cookie = request.GetResponseHeader("Set-Cookie");
                DownloadHandlerBuffer textResponse = request.downloadHandler as DownloadHandlerBuffer;                
                string contents = textResponse.text;
                SetCookie(cookie);

                successHandler(contents);
            }
        }
        #endregion

        #region User login handling

        public void AuthenticateUser(
            string authServerURI,
            string client_id, 
            string expires, 
            string login_code, 
            string response_type, 
            string scope, 
            string signature, 
            string state, 
            string redirect_uri, 
            string username, 
            string password)
        { 
            _authServerURI = authServerURI;
            StartCoroutine(DoAuthenticateUser(client_id, expires, login_code, response_type, scope, signature, state, redirect_uri, username, password));
        }

        private IEnumerator DoAuthenticateUser(
            string client_id, 
            string expires, 
            string login_code, 
            string response_type, 
            string scope, 
            string signature, 
            string state,
            string redirect_uri,
            string username,
            string password)
        {
            // Waits one frame, so the request is built in a later frame and not inside the
            // caller's call.
            yield return null;

            WWWForm form = new WWWForm();
            form.AddField("client_id", client_id);
            form.AddField("expires", expires);
            form.AddField("login_code", login_code);
            form.AddField("response_type", response_type);
            form.AddField("scope", scope);
            form.AddField("signature", signature);
            form.AddField("state", state);
            // The username and password are sent as account and pass. redirect_uri isn't a form
            // field; it is the address the form is posted to.
            form.AddField("account", username);
            form.AddField("pass", password);

            
                        
            UnityWebRequest request = UnityWebRequest.Post(redirect_uri, form);
            SetRequestCookies(request);

            UpdateState(LoginState.AuthRequested);
            yield return request.SendWebRequest();

            HandleRequestResult(request, HandleAuthError, HandleAuthResult);
        }
        #endregion

        #region 2FA login

        public void Send2FA(string code)
        {
            // Accepted only after a login reply asks for a second factor, or after an
            // invalid_request 2FA reply sets the state back to NeedTwofactor. In any other state,
            // the call does nothing.
            if (_currentState == LoginState.NeedTwofactor)
            {
                StartCoroutine(DoSend2FA(code));
            }
            else
            {
                
            }
        }

        private IEnumerator DoSend2FA(string code)
        {
            yield return null;

            // The code goes URL-escaped in the query string, and the POST has no body. The
            // DownloadHandlerBuffer is set here so that HandleRequestResult can read the reply
            // text.
            UnityWebRequest request = new UnityWebRequest
            {
                method = UnityWebRequest.kHttpVerbPOST,
                url = _authServerURI + "/v1/2fa?token=" + WWW.EscapeURL(code),
                downloadHandler = new DownloadHandlerBuffer()
            };

            SetRequestCookies(request);

            UpdateState(LoginState.SentTwofactor);
            yield return request.SendWebRequest();
            
            HandleRequestResult(request, Handle2FAError, Handle2FAResult);
        }

        #endregion

        #region 2FA Email

        public void Request2FAEmail()
        {
            // Uses the same NeedTwofactor check as Send2FA. This request never changes
            // CurrentState, so Send2FA still works afterwards.
            if (_currentState == LoginState.NeedTwofactor)
            {
                StartCoroutine(DoRequest2FAEmail());
            }
            else
            {

            }
        }

        private IEnumerator DoRequest2FAEmail()
        {
            yield return null;

            UnityWebRequest request = new UnityWebRequest()
            {
                method = UnityWebRequest.kHttpVerbPOST,
                url = _authServerURI + "/v1/2fa_email",
                downloadHandler = new DownloadHandlerBuffer()
            };

            SetRequestCookies(request);
            yield return request.SendWebRequest();

            HandleRequestResult(request, HandleRequest2FAEmailError, HandleRequest2FAEmailResult);
        }
        #endregion

        #region Result handling

        private void HandleRequest2FAEmailResult(string resultString)
        {
            // the server result carries nothing we act on,
            // so we don't need to handle the string result
        }

        /// <summary>
        /// Only logs. The state and the callbacks are left alone, so a code can still be entered.
        /// </summary>
        private void HandleRequest2FAEmailError(bool isError, long responseCode)
        {
            Debug.LogFormat("2FA email request error: {0}", responseCode);
        }

        private void HandleAuthResult(string resultString)
        {
            // An empty or missing error is treated as success. JsonUtility fills only the fields
            // that AuthLoginResponse declares.
            AuthLoginResponse authResult = JsonUtility.FromJson<AuthLoginResponse>(resultString);
            
            if (string.IsNullOrEmpty(authResult.error))
            {
                // If twofactor is set, the login waits in NeedTwofactor and On2FARequired asks for
                // a code. Otherwise code and state go straight to OnAuthSuccess, and the state
                // doesn't change.
                if(authResult.twofactor)
                {
                    UpdateState(LoginState.NeedTwofactor);
                    if (On2FARequired != null)
                    {
                        On2FARequired();
                    }
                }
                else
                {
                    if (OnAuthSuccess != null)
                    {
                        OnAuthSuccess(authResult.code, authResult.state);
                    }
                }
            }
            else
            {
                UpdateState(LoginState.LoggedOut);
                if (OnAuthFailed != null)
                {
                    OnAuthFailed(authResult.error);
                }
            }                
        }

        private void Handle2FAResult(string resultString)
        {
            AuthTwofactorResponse authResult = JsonUtility.FromJson<AuthTwofactorResponse>(resultString);

            if (string.IsNullOrEmpty(authResult.error))
            {
                if (OnAuthSuccess != null)
                {
                    OnAuthSuccess(authResult.code, authResult.state);
                }
            }
            else
            {
                Debug.LogErrorFormat("2FA error: " + authResult.error);

                // invalid_request sets the state back to NeedTwofactor so that Send2FA accepts
                // another try. Any other error ends the login in LoggedOut.
                if(authResult.error == "invalid_request")
                {
                    UpdateState(LoginState.NeedTwofactor);
                    if(On2FAFailed != null)
                    {
                        On2FAFailed();
                    }
                }
                else
                {
                    UpdateState(LoginState.LoggedOut);
                    if (OnAuthFailed != null)
                    {
                        OnAuthFailed(authResult.error);
                    }
                }
            }
        }

        #endregion

        #region Error handling

        private void HandleAuthError(bool isError, long responseCode)
        {
            // Every transport or non-200 failure is reported as "generic_error". OnAuthFailed runs
            // before the state update, so its handlers still see the previous CurrentState.
            if (OnAuthFailed != null)
            {
                OnAuthFailed("generic_error");
            }
            UpdateState(LoginState.LoggedOut);
        }

        private void Handle2FAError(bool isError, long responseCode)
        {
            Debug.LogFormat("2FA error: {0}", responseCode);

            if (OnAuthFailed != null)
            {
                OnAuthFailed("generic_error");
            }
            UpdateState(LoginState.LoggedOut);
        }

        #endregion

        #region Login state

        private void UpdateState(LoginState newState)
        {
            // Skips repeats, so OnStateChanged fires only on a real transition. For example,
            // SentTwofactor → NeedTwofactor fires, but a second NeedTwofactor does not.
            if (_currentState == newState) return;
            _currentState = newState;

            if (OnStateChanged != null)
            {
                OnStateChanged(newState);
            }
        }

        #endregion

        #region LoginState enum
        [Serializable]
        public enum LoginState
        {
            LoggedOut,
            AuthRequested,
            NeedTwofactor,
            SentTwofactor,
            LoggedIn
        }
        #endregion

    }
}
