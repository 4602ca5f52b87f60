/*
 * Keeps one WebSocket connection to a host, authenticates on it, and hands server messages to the
 * game one frame at a time. ConnectToHost stores the credentials and starts ConnectTo, which opens
 * the socket, sends an authentication packet and then starts the Receive loop. Each received chunk
 * is appended to the connection's collector and parsed according to the connection's status: the
 * first complete reply decides authentication, and after that every complete message is queued.
 * Update drains that queue and raises OnReceiveFromServer, while outgoing packets go through a
 * per-connection queue drained by one send loop at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MIMELIO;
using MIMELIO.Net;
using UnityEngine;

namespace MIMELIO.Net
{
    public class WebSocketClient : MonoBehaviour
    {
        public static WebSocketClient Instance { get; private set; }

        private enum ClientStatus
        {
            Connecting,
            Connected,
            Authenticated,
            Disconnected
        }

        /// <summary>
        /// Per-connection data; each ConnectTo builds a new one, and async callbacks act on the
        /// record they were started with.
        /// </summary>
        private class ClientState
        {
            /// <summary>
            /// Starts as Connected, and ConnectTo leaves it there while the socket opens.
            /// </summary>
            public ClientStatus status = ClientStatus.Connected;
            
            public ClientWebSocket client;
            public Uri uri;

            /// <summary>
            /// Accumulates received bytes across ReceiveAsync calls so NetUtils can parse messages
            /// that span several chunks.
            /// </summary>
            public ReceiveBuffer collector = new ReceiveBuffer(4096);
            /// <summary>
            /// Receive target reused for every ReceiveAsync; OnReceiveData copies from it into the
            /// collector before the next receive overwrites it.
            /// </summary>
            public byte[] buffer;

            public ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();
            /// <summary>
            /// True while one SendMessage_Internal call is draining sendQueue; other calls only
            /// enqueue.
            /// </summary>
            public bool isSending = false;
            /// <summary>
            /// Most handlers check this first, so once it is cleared, received data is ignored and
            /// HandleRemoteDisconnect no longer raises OnDisconnected.
            /// </summary>
            public bool isValid = false;
        }

        /// <summary>
        /// Carries parsed messages from the receive path to Update, which dispatches them in the
        /// Unity frame loop.
        /// </summary>
        private ConcurrentQueue<NetMessage> _incomingQueue = new ConcurrentQueue<NetMessage>();

        private ClientState _state;
        private string _password;
        private string _playerName;

        public delegate void ReceiveMessageFromServer( NetMessage message );
        public ReceiveMessageFromServer OnReceiveFromServer;

        public delegate void ConnectFailed( string reason );
        public ConnectFailed OnConnectFailed;

        public delegate void AuthenticationFailed( string reason );
        public AuthenticationFailed OnAuthenticationFailed;

        public delegate void Authenticated();
        public Authenticated OnAuthenticated;

        public delegate void Disconnected();
        public Disconnected OnDisconnected;

        public delegate void LogDelegate( string message, params object[] args );
        public LogDelegate Log;
       
        void Awake()
        {
            if (Instance != null)
            {
                Log?.Invoke( "ERROR: Found multiple InetHost instances. Only one is permitted." );
            }

            // A second instance still takes over Instance after the error is logged.
            Instance = this;
        }

        void Update()
        {
            // The count is read once, so messages queued while handlers run wait for the next
            // frame.
            int count = _incomingQueue.Count;
            for (int i = 0; i < count; ++i)
            {
                if (_incomingQueue.TryDequeue( out NetMessage message ))
                {
                    OnReceiveFromServer( message );
                }
            }
        }
        
        void OnDestroy()
        {
            Disconnect();
        }

        /// <summary>
        /// Discards all queued outgoing packets; with no argument it acts on the current
        /// connection.
        /// </summary>
        private void FlushSendQueue( ClientState state = null )
        {
            if (state == null)
            {
                state = _state;
            }

            if (state != null)
            {
                while (state.sendQueue.TryDequeue( out byte[] dump ))
                    ;
            }
        }

        public void ConnectToHost( string url, string playerName, string password )
        {
            // Only one live connection is allowed; a request while the current connection is valid
            // and not Disconnected is rejected with BadState.
            if (_state != null && _state.isValid && _state.status != ClientStatus.Disconnected)
            {
                Log?.Invoke("Canceling connect request to {0} : already {1}", url, _state.status);
                OnConnectFailed("BadState");
                return;
            }

            _password = password;
            _playerName = playerName;

            Log?.Invoke( "Connecting to {0}", url );
            // Fire-and-forget: ConnectTo catches its own connect errors and reports them through
            // OnConnectFailed.
            _ = ConnectTo(new Uri(url));
        }

        async Task ConnectTo(Uri uri)
        {
            var state = new ClientState()
            {
                client = new ClientWebSocket(),
                uri = uri,
                buffer = new byte[4096],
                isSending = false,
                isValid = true,
            };

            // Published before connecting so Disconnect and ConnectToHost see the pending
            // connection.
            _state = state;

            try
            {
                await state.client.ConnectAsync( state.uri, CancellationToken.None );
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                HandleConnectFailed( state );
                return;
            }
            // The authentication packet is sent before the receive loop starts, so the reply is
            // handled by the Connected branch of OnReceiveData.
            HandleConnectComplete( state );
            _ = Receive( state );
        }

        async Task Receive( ClientState state )
        {
            try
            {
                // Loops until the socket leaves the Open state; each pass appends one chunk, and
                // message boundaries are left to NetUtils parsing the collector rather than to
                // EndOfMessage.
                while (state.client.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await state.client.ReceiveAsync( new ArraySegment<byte>( state.buffer ), CancellationToken.None );

                    var type = result.MessageType;
                    switch (type)
                    {
                        case WebSocketMessageType.Close:
                            // Marks the connection dead before acknowledging the close, so data
                            // handling stops and OnDisconnected fires once.
                            HandleRemoteDisconnect( state );
                            await state.client.CloseAsync( WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None );
                            break;

                        case WebSocketMessageType.Binary:
                            OnReceiveData( state, result.Count );
                            break;

                        case WebSocketMessageType.Text:
                            OnReceiveData( state, result.Count );
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // log and swallow
                Debug.LogErrorFormat("Exception thrown: {0}\n{1}", e.Message, e.StackTrace);
                // Any receive failure is treated as a remote disconnect; if the state was already
                // invalidated this does nothing.
                HandleRemoteDisconnect( state );
            }
        }

        private void HandleRemoteDisconnect( ClientState state )
        {
            // This guard makes repeat calls harmless, e.g. a Close frame followed by a receive
            // exception raises OnDisconnected only once.
            if (!state.isValid)
            {
                return;
            }

            state.isValid = false;
            state.status = ClientStatus.Disconnected;
            FlushSendQueue( state );
            OnDisconnected?.Invoke();
        }

        public void Disconnect()
        {
            // A local disconnect clears isValid first, so the later close handling in Receive
            // skips OnDisconnected; callers are not notified through that event.
            if (_state != null && _state.isValid && _state.status != ClientStatus.Disconnected)
            {
                _state.isValid = false;
                _state.status = ClientStatus.Disconnected;
                // The close is not awaited; queued packets are dropped right after starting it.
                _ = _state.client.CloseAsync( WebSocketCloseStatus.NormalClosure, "requested close", CancellationToken.None );
                FlushSendQueue();
            }
        }

        async Task SendMessage_Internal( ClientState state, byte[] message, ClientStatus requiredStatus )
        {
            // Messages for a connection that is invalid or in another status are dropped without
            // notice.
            if (state != null && state.isValid && state.status == requiredStatus)
            {
                state.sendQueue.Enqueue(message);

                // Whichever call finds no sender running drains the queue, awaiting each SendAsync
                // so packets go out in enqueue order.
                if (!state.isSending)
                {
                    state.isSending = state.sendQueue.TryDequeue(out var packet);
                    while (state.isSending)
                    {
                        await state.client.SendAsync(new ArraySegment<byte>(packet), WebSocketMessageType.Binary, false, CancellationToken.None);
                        // Stays true while packets remain, so messages enqueued during an await
                        // are sent by this same loop.
                        state.isSending = state.sendQueue.TryDequeue(out packet);
                    } 
                }
            }
        }

        void SendMessage(ClientState state, byte[] message, ClientStatus requiredStatus)
        {
            _ = SendMessage_Internal(state, message, requiredStatus);
        }

        void HandleConnectFailed( ClientState state )
        {
            if (!_state.isValid)
            {
                return;
            }

            // Marks the failed connection dead, drops pending sends and disposes the socket before
            // reporting "Other" to OnConnectFailed.
            state.isValid = false;
            state.status = ClientStatus.Disconnected;
            FlushSendQueue( state );

            try
            {
                state.client.Dispose();
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
            }

            OnConnectFailed("Other");
        }

        void HandleConnectComplete( ClientState state )
        {
            if (!_state.isValid)
            {
                return;
            }

            Log?.Invoke( "Connected to server" );
            state.status = ClientStatus.Connected;
            // Authentication request carrying the credentials stored by ConnectToHost; it is the
            // first packet sent on a new connection.
            var packet = new InetClientMessage.AuthenticateForGame()
            {
                password = _password,
                playerName = _playerName,
                protocol = 1
            };

            byte[] packedMessage = NetUtils.PackMessage(packet, 123);

            state.status = ClientStatus.Connected;
            SendMessage(state, packedMessage, ClientStatus.Connected);
        }

        void HandleIncoming_Unauthenticated()
        {
            InetClientMessage.AuthenticateForGameResponse response = null;
            try
            {
                // authenticated? parse next incoming message.
                response = NetUtils.NextIncomingMessage<InetClientMessage.AuthenticateForGameResponse>(_state.collector);
            }
            catch (Exception e)
            {
                // malformed : close.
                Log?.Invoke("Invalid message received: " + e.Message);
                // A malformed reply ends the connection and reports invalid_host to
                // OnAuthenticationFailed.
                _state.isValid = false;
                _ = _state.client.CloseAsync( WebSocketCloseStatus.NormalClosure, "auth failed", CancellationToken.None );

                _state.status = ClientStatus.Disconnected;
                FlushSendQueue();

                OnAuthenticationFailed("invalid_host");
                return;
            }

            // A null response means the reply is not complete yet; nothing changes until more data
            // arrives.
            if (response != null)
            {
                if (response.ok)
                {
                    // From here on OnReceiveData routes data to HandleIncoming_Authenticated and
                    // the public SendMessage starts sending.
                    _state.status = ClientStatus.Authenticated;

                    OnAuthenticated();
                }
                else
                {
                    Log?.Invoke("Host refused authentication.");
                    // A refusal closes the connection and passes the host's error string to
                    // OnAuthenticationFailed.
                    _state.isValid = false;
                    _state.status = ClientStatus.Disconnected;
                    _ = _state.client.CloseAsync( WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None );
                    FlushSendQueue();

                    OnAuthenticationFailed(response.error);
                }
            }
        }

        void HandleIncoming_Authenticated()
        {
            try
            {
                NetMessage message;

                // Pulls every complete message out of the collector, stopping at the first null,
                // which leaves a partial message for the next chunk.
                do
                {
                    message = NetUtils.NextIncomingMessage<NetMessage>(_state.collector);
                    if (message != null)
                    {
                        _incomingQueue.Enqueue(message);
                    }
                }
                while (message != null);
            }
            catch (Exception e)
            {
                Log?.Invoke("ERROR: Failed reading message: {0}", e.Message);
                // Only an open socket is closed here, with InvalidPayloadData; isValid is cleared
                // first so the Receive loop's own disconnect handling stays silent.
                if (_state.client.State == WebSocketState.Open)
                {
                    _state.isValid = false;
                    try
                    {
                        _ = _state.client.CloseAsync( WebSocketCloseStatus.InvalidPayloadData, string.Empty, CancellationToken.None );
                    }
                    catch (Exception closeException)
                    {
                        Log?.Invoke("EXCEPTION: {0}\n{1}", closeException.Message, closeException.StackTrace);
                    }
                    FlushSendQueue();
                    OnDisconnected();
                }
            }
        }

        void OnReceiveData( ClientState state, int count )
        {
            //Handle the data in 3 stages- unconnected, connected (but unathenticated) and then authenticated. 

            if (!state.isValid)
            {
                return;
            }

            // Bytes are appended before the status check, so data is kept in the collector for
            // whichever stage parses it next.
            state.collector.Write(state.buffer, 0, count);

            if (count > 0)
            {
                switch (state.status)
                {
                    case ClientStatus.Connecting:
                        {
                            Log?.Invoke("ERROR: Received data when still connecting?");
                        }
                        break;

                    case ClientStatus.Connected:
                        {
                            HandleIncoming_Unauthenticated();
                            // Returns right after the authentication reply is handled, so bytes
                            // after it stay in the collector until the next chunk arrives.
                            return;
                        }
                    case ClientStatus.Authenticated:
                        {
                            HandleIncoming_Authenticated();
                        }
                        break;

                    case ClientStatus.Disconnected:
                        {
                            Log?.Invoke("ERROR: Received data when disconnected?");
                        }
                        break;
                }
            }
        }

        public void SendMessage( NetMessage message )
        {
            // Game messages are sent only after authentication; in any other status the message is
            // dropped.
            if (_state.status == ClientStatus.Authenticated)
            {
                byte[] packedMessage = NetUtils.PackMessage( message, 255 );
                SendMessage( _state, packedMessage, ClientStatus.Authenticated );
            }
        }
    }
}
