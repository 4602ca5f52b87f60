using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MIMELIO.Net.Payload;
using MIMELIO.Net.ServerComm;
using UnityEngine;
using UnityEngine.Networking;

namespace MIMELIO.Net
{

    /// <summary>
    /// Implements the discovery protocol on the internet - this sends requests to the game server,
    /// to advertise or discover games staged on the internet.
    /// </summary>
    public class InternetDiscovery : MonoBehaviour
    {
        /// <summary>
        /// Receives the games array from one successful find response. It is raised once per
        /// response from Update, not once per game.
        /// </summary>
        public delegate void ServerInformationEvent(InternetAdvertiseMessage[] servers);

        public ServerInformationEvent OnServerInformation;

        /// <summary>
        /// Receives the game ID the server assigned after a successful advertise response.
        /// </summary>
        public delegate void AdvertisementResultEvent(string gameId);

        public AdvertisementResultEvent OnAdvertisementResult;

        public delegate void LogDelegate(string message, params object[] args);

        public LogDelegate Log;

        private AdvertiseRequestInfo _advertiseMessage;
        private string _advertisePayload;
        private string _gameId = null;
        private bool _isClient = false;
        private bool _isServer = false;
        private Coroutine _advertiseTask;
        private Coroutine _discoverTask;
        private DiscoverRequestInfo _discoverRequestInfo;
        private string _discoverPayload;

        /// <summary>
        /// Parsed find responses wait here until Update dispatches them, so OnServerInformation
        /// listeners always run inside Update on the main thread.
        /// </summary>
        private ConcurrentQueue<ReceivedAdvert> _receivedAdvertisements = new ConcurrentQueue<ReceivedAdvert>();

        /// <summary>
        /// Seconds between repeated advertise and find posts. WaitForSeconds uses scaled time, so
        /// this stretches or stops with Time.timeScale.
        /// </summary>
        [SerializeField] public float UpdateInterval = 10.0f;

        // Keep it simple: one instance per scene only
        public static InternetDiscovery Instance { get; private set; }

        /// <summary>
        /// JsonUtility serialises by field name, so these field names are the JSON keys sent to the
        /// server. Renaming one changes the request body.
        /// </summary>
        [Serializable] public class AdvertiseRequestInfo
        {
            public string game_id;
            public bool private_game = true;
            public int book = -1;
            public int num_players = 2;
            public int player_count;
            public int table_talk = 1;
            public int difficulty = 1;
            public int[] characters;
            public int port;
            public bool allowSpectators;
        }

        /// <summary>
        /// Field names must match the keys in the server's advertise reply for JsonUtility to fill
        /// them.
        /// </summary>
        [Serializable] public class AdvertiseResponse
        {
            public bool ok;
            public string game_id;
        }
        
        /// <summary>
        /// The defaults are always overwritten by DiscoverServers, so they only document the usual
        /// range.
        /// </summary>
        [Serializable] private class DiscoverRequestInfo
        {
            public string game_id;
            public int min_players = 2;
            public int max_players = 5;
            public List<int> books;
        }

        /// <summary>
        /// Field names must match the keys in the server's find reply.
        /// </summary>
        [Serializable] public class ReceivedAdvert
        {
            public bool ok;
            public InternetAdvertiseMessage[] games;
        }

        [Serializable] public class DeleteRequestInfo
        {
            public string game_id;
        }
        
        /// <summary>
        /// Set up our singleton instance when awoken.
        /// </summary>
        void Awake()
        {
            // The first instance wins. A later one destroys its own GameObject and returns before
            // it can replace Instance.
            if(Instance != null) {
                Log?.Invoke("ERROR: Multiple instances of LanDiscovery - there should be only one.");
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            // Only the adverts present at entry are drained, so responses queued during dispatch
            // wait for the next frame rather than looping here.
            int count = _receivedAdvertisements.Count;
            while(count > 0 && _receivedAdvertisements.TryDequeue(out ReceivedAdvert result)) {
                --count;

                // Process this response
                OnServerInformation?.Invoke(result.games);
            }
        }

        /// <summary>
        /// Clean up when destroyed.
        /// </summary>
        void OnDestroy()
        {
        }
        
        // Here are the external API calls:
        /// <summary>
        /// Advertise a server.
        /// </summary>
        public bool AdvertiseServer(bool privateGame, int book, int num_players, int player_count, int table_talk, int difficulty, int[] characters, int port, bool allowSpectators)
        {
            // Clearing the ID makes the first post of a new advertisement go out without a
            // game_id, so the server assigns a fresh one.
            _gameId = null;
            _advertiseMessage = new AdvertiseRequestInfo {
                game_id = _gameId,
                private_game = privateGame,
                book = book,
                num_players = num_players,
                player_count = player_count,
                table_talk = table_talk,
                difficulty = difficulty,
                characters = characters,
                port = port,
                allowSpectators = allowSpectators
            };
            _advertisePayload = JsonUtility.ToJson(_advertiseMessage);
            _isServer = true;
            // A repeat call only replaces the payload. The running coroutine reads
            // _advertisePayload on each pass and sends the new one at its next post.
            if(_advertiseTask == null) {
                _advertiseTask = StartCoroutine(AdvertiseServiceCoRoutine());
            }
            return true;
        }

        /// <summary>
        /// Update the advertised message.
        /// </summary>
        public void UpdateAdvertisePayload(int player_count, int[] characters)
        {
            // Precondition: AdvertiseServer must already have run, or _advertiseMessage is null.
            // Editing the existing message keeps any game_id the server has assigned.
            _advertiseMessage.player_count = player_count;
            _advertiseMessage.characters = characters;
            _advertisePayload = JsonUtility.ToJson(_advertiseMessage);
        }

        /// <summary>
        /// Stop advertising 
        /// </summary>
        public void StopAdvertising()
        {
            // If we're not advertising, ignore this call
            if(!_isServer) return;
            // The DELETE is only sent once the server has replied with a game ID. If the coroutine
            // is stopped before any successful reply, nothing is deleted.
            _isServer = false;
            if(_advertiseTask != null) {
                StopCoroutine(_advertiseTask);
                _advertiseTask = null;
                if(!string.IsNullOrEmpty(_gameId)) {
                    DeleteAdvertisement(_gameId);
                }
            }
        }
        
        /// <summary>
        /// Look for servers.
        /// </summary>
        public bool DiscoverServers(string gameId, int[] books, int min_players = 2, int max_players = 5)
        {
            _isClient = true;
            _discoverRequestInfo = new DiscoverRequestInfo {
                game_id = gameId,
                min_players = min_players,
                max_players = max_players
            };
            // A null books array stays null rather than becoming an empty list.
            _discoverRequestInfo.books = books != null ? new List<int>(books) : null;
            _discoverPayload = JsonUtility.ToJson(_discoverRequestInfo);
            // As with advertising, calling again while discovery runs only swaps the payload the
            // coroutine sends next.
            if(_discoverTask == null) {
                _discoverTask = StartCoroutine(DiscoverServiceCoRoutine());
            }
            return true;
        }
        
        /// <summary>
        /// Stop discovering
        /// </summary>
        public void StopDiscovery()
        {
            // If we're not discovering, ignore this call
            if(!_isClient) return;
            _isClient = false;
            if(_discoverTask != null) {
                StopCoroutine(_discoverTask);
                _discoverTask = null;
            }
        }

        /// <summary>
        /// Delete previously advertised game
        /// </summary>
        /// <param name="gameId">ID of the advertised game</param>
        void DeleteAdvertisement(string gameId)
        {
            DeleteRequestInfo deleteInfo = new DeleteRequestInfo {
                game_id = gameId
            };
            string payload = JsonUtility.ToJson(deleteInfo);
            GameServer.Instance.DeleteRequest("/staging/advertise/1", payload, OnDeleteAdvertisementCompleted);
        }

        void OnDeleteAdvertisementCompleted(UnityWebRequest deleteRequest)
        {
            // On success nothing is logged and no event is raised.
            if(deleteRequest.isNetworkError || deleteRequest.isHttpError) {
                if(deleteRequest.isNetworkError) {
                } else if(deleteRequest.isHttpError) {
                    Log?.Invoke("ERROR: HTTP error {0}", deleteRequest.responseCode);
                }
            } else if(deleteRequest.responseCode < 200 || deleteRequest.responseCode > 299) {
                Log?.Invoke("ERROR: HTTP response {0}", deleteRequest.responseCode);
            }
        }

        /// <summary>
        /// Co-routine started during advertising - sends an advertise request to the server every update interval
        /// </summary>
        IEnumerator AdvertiseServiceCoRoutine()
        {
            // The first post goes out at once, then one every UpdateInterval. The flag is only
            // rechecked after a wait, so StopAdvertising also stops the coroutine directly.
            while(_isServer) {
                // Execute advertising request
                GameServer.Instance.PostRequest("/staging/advertise/1", _advertisePayload, OnAdvertiseComplete);

                yield return new WaitForSeconds(UpdateInterval);
            }
        }

        /// <summary>
        /// Handle the response from an advertise request.
        /// </summary>
        /// <param name="advertiseRequest">The completed request</param>
        void OnAdvertiseComplete(UnityWebRequest advertiseRequest)
        {
            // Failures are logged and otherwise ignored. The loop keeps posting, so a failed
            // advertise is retried on the next interval.
            if(advertiseRequest.isNetworkError || advertiseRequest.isHttpError) {
                if(advertiseRequest.isNetworkError) {
                } else if(advertiseRequest.isHttpError) {
                    Log?.Invoke("ERROR: HTTP error {0}", advertiseRequest.responseCode);
                }
            } else if(advertiseRequest.responseCode < 200 || advertiseRequest.responseCode > 299) {
                Log?.Invoke("ERROR: HTTP response {0}", advertiseRequest.responseCode);
            } else {
                // Handle the response to our advertise request. This should be the game ID that was assigned.
                OnAdvertiseResponse(advertiseRequest.downloadHandler.text);
            }
        }
        
        /// <summary>
        /// Co-routine started during discovery - sends a discovery request to the server every update interval
        /// </summary>
        IEnumerator DiscoverServiceCoRoutine()
        {
            // Same timing as advertising: an immediate post, then one per UpdateInterval while
            // _isClient is set.
            while(_isClient) {
                // Execute discovery request
                GameServer.Instance.PostRequest("/staging/find/1", _discoverPayload, OnDiscoverComplete);

                yield return new WaitForSeconds(UpdateInterval);
            }
        }

        /// <summary>
        /// Handle the response from a discovery request.
        /// </summary>
        /// <param name="discoverRequest">The completed request</param>
        void OnDiscoverComplete(UnityWebRequest discoverRequest)
        {
            if(discoverRequest.isNetworkError || discoverRequest.isHttpError) {
                if(discoverRequest.isNetworkError) {
                    Log?.Invoke("ERROR: Network error");
                } else if(discoverRequest.isHttpError) {
                    Log?.Invoke("ERROR: HTTP error");
                }
            } else if(discoverRequest.responseCode < 200 || discoverRequest.responseCode > 299) {
                Log?.Invoke("ERROR: HTTP response {0}", discoverRequest.responseCode);
            } else {
                // Handle the response to our discovery request. This should be the list of matching games.
                OnDiscoverResponse(discoverRequest.downloadHandler.text);
            }
        }

        /// <summary>
        /// Handle a response to our query for matching games
        /// </summary>
        /// <param name="data">The response JSON</param>
        void OnDiscoverResponse(string data)
        {
            // JsonUtility throws on malformed JSON. The exception is logged together with the raw
            // text, and the response is dropped.
            ReceivedAdvert advert = null;
            try {
                // Deserialize the payload and stuff it on a queue that we'll dequeue on Update
                advert = JsonUtility.FromJson<ReceivedAdvert>(data);
            } catch(Exception e) {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                Log?.Invoke("Original: {0}", data);
                advert = null;
            }

            // Replies with ok false are discarded silently, so listeners only ever see successful
            // result sets.
            if(advert != null && advert.ok) {
                _receivedAdvertisements.Enqueue(advert);
            }
        }

        /// <summary>
        /// Handle the response from an advertising request i.e. assigns us a game ID and updates the
        /// advertised payload with it
        /// </summary>
        /// <param name="data">The response JSON</param>
        void OnAdvertiseResponse(string data)
        {
            AdvertiseResponse response = null;
            try {
                response = JsonUtility.FromJson<AdvertiseResponse>(data);
            } catch(Exception e) {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                response = null;
            }

            // Once an ID is stored, every later advertise post carries it in game_id, and
            // StopAdvertising can delete it. The event fires on every successful reply, not just
            // the first.
            if(response != null && response.ok) {
                _gameId = response.game_id;
                _advertiseMessage.game_id = response.game_id;
                _advertisePayload = JsonUtility.ToJson(_advertiseMessage);
                OnAdvertisementResult?.Invoke(response.game_id);
            } else {
                Log?.Invoke("Failed to parse response / response not ok: {0}", JsonUtility.ToJson(response));
            }
        }
    }
}
