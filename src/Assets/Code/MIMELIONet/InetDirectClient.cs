/*
 * Unity component that holds one TCP connection to a host and drives it through the asynchronous
 * Begin/End socket calls. ConnectToHost creates a ClientState and starts connecting;
 * OnConnectComplete starts reading and sends an AuthenticateForGame request; OnReceiveData appends
 * bytes to a ReceiveBuffer and, by status, parses either the authentication reply or a stream of
 * NetMessages. Parsed messages pass through a ConcurrentQueue so Update can hand them to
 * OnReceiveFromServer on the main thread, and Update also sends keep-alives and drops silent
 * links. Writes run one at a time: isSending and sendQueue, guarded by sendLock, chain the next
 * write from OnSendComplete.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using MIMELIO.Net.InetClientMessage;

namespace MIMELIO.Net
{
    public class InetDirectClient : MonoBehaviour
    {
        /// <summary>
        /// Replaced on each connect. Callbacks carry the state they were started with and return
        /// early once its isValid is false, so callbacks from a discarded connection do nothing.
        /// </summary>
        private ClientState _state;
        private string _playerName;
        private ConcurrentQueue<NetMessage> _incomingQueue = new ConcurrentQueue<NetMessage>();
        /// <summary>
        /// Time.time as of the previous Update; socket callbacks stamp LastSend and LastReceive
        /// with this cached value instead of reading the clock themselves.
        /// </summary>
        private float _lastUpdateTime;

        /// <summary>
        /// Seconds without sending after which Update sends an empty message.
        /// </summary>
        public readonly float KeepAliveTimeout = 5.0f;

        /// <summary>
        /// Seconds without receiving after which Update disconnects. Example: LastReceive 10.0 and
        /// _lastUpdateTime 30.5 differ by 20.5, which is over 20, so the link is dropped.
        /// </summary>
        public readonly float KeepAliveExpire = 20.0f;
        
        public delegate void ReceiveMessageFromServer(NetMessage message);
        public ReceiveMessageFromServer OnReceiveFromServer;

        public delegate void ConnectFailed(string reason);
        /// <summary>
        /// Reasons passed are "BadState", "Other" or a SocketError name. This and the other event
        /// delegates are invoked without null checks, so they must be assigned before connecting;
        /// Log alone is optional.
        /// </summary>
        public ConnectFailed OnConnectFailed;

        public delegate void AuthenticationFailed(string reason);
        /// <summary>
        /// Receives "invalid_host" when the reply cannot be parsed, otherwise the host's error
        /// text.
        /// </summary>
        public AuthenticationFailed OnAuthenticationFailed;

        public delegate void Authenticated();
        public Authenticated OnAuthenticated;

        public delegate void Disconnected();
        public Disconnected OnDisconnected;
        
        public delegate void LogDelegate(string message, params object[] args);
        public LogDelegate Log;

        /// <summary>
        /// Per-connection data shared between the main thread and socket callbacks.
        /// </summary>
        private class ClientState
        {
            public TcpClient client;
            public IPEndPoint endpoint;
            /// <summary>
            /// Scratch buffer for one read; its bytes are copied into collector before the next
            /// read reuses it.
            /// </summary>
            public byte[] buffer;
            public bool isSending;
            public readonly object sendLock = new object();
            public bool isValid;
            public NetworkStream stream;
            public float LastSend;
            public float LastReceive;

            /// <summary>
            /// Gathers bytes across reads until NetUtils can cut complete messages out of them.
            /// </summary>
            public ReceiveBuffer collector = new ReceiveBuffer(4096);
            public ClientStatus status = ClientStatus.Connected;
            public ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();
        }

        /// <summary>
        /// Moves Connecting, then Connected (socket open, authentication pending), then
        /// Authenticated; Disconnected is final for a given ClientState.
        /// </summary>
        private enum ClientStatus
        {
            Connecting,
            Connected,
            Authenticated,
            Disconnected
        }

        public static InetDirectClient Instance
        {
            get;
            private set;
        }

        private void Awake()
        {
            // A second instance only logs, then replaces Instance, so the last one awakened wins.
            if (Instance != null)
            {
                Log?.Invoke("ERROR: Found multiple InetHost instances. Only one is permitted.");
            }

            Instance = this;
            _lastUpdateTime = Time.time;
        }

        private void Update()
        {
            // process incoming messages...
            var messageCount = _incomingQueue.Count;
            // The count is taken once, so messages queued by socket threads during this loop wait
            // for the next frame.
            for (var i = 0; i < messageCount; ++i)
            {
                NetMessage msg;
                if (_incomingQueue.TryDequeue(out msg))
                {
                    OnReceiveFromServer(msg);
                }
            }

            // keep alive...
            if (_state != null && _state.isValid)
            {
                // Runs whenever the state is valid, even before the connect finishes; since
                // ConnectToHost seeds LastReceive, a connect attempt still pending after 20
                // seconds is cut off here. Keep-alives go through SendMessage, which sends nothing
                // until authenticated.
                if (_lastUpdateTime - _state.LastReceive > KeepAliveExpire)
                {
                    Debug.LogFormat("Keep Alive expired - disconnecting");
                    Disconnect();
                }
                else if (_lastUpdateTime - _state.LastSend > KeepAliveTimeout)
                {
                    // empty message keeps the line alive...
                    var msg = new NetMessage(MessageId.Unspecified, 0, 0, string.Empty);
                    SendMessage(msg);
                }
            }

            _lastUpdateTime = Time.time;
        }

        private void OnDestroy()
        {
            Disconnect();
        }

        /// <summary>
        /// Discards queued packets without sending them; when no state is given, the current one is
        /// used.
        /// </summary>
        private void FlushSendQueue(ClientState state = null)
        {
            if (state == null)
            {
                state = _state;
            }
            if (state != null)
            {
                byte[] msg;
                while (state.sendQueue.TryDequeue(out msg))
                {
                }
            }
        }

        public void ConnectToHost(string address, int port, string playerName)
        {
            // Refused with "BadState" while a live connection or attempt exists; a disconnected or
            // invalid state may be replaced.
            if ((_state != null) && _state.isValid && _state.status != ClientStatus.Disconnected)
            {
                Log?.Invoke("Canceling connect request to {0} port {1} : already {2}", address, port, _state.status);
                OnConnectFailed("BadState");
                return;
            }

            _playerName = playerName;

            // The address must be a literal IP; Parse sits outside the try, so a bad string throws
            // to the caller.
            var ipAddress = IPAddress.Parse(address);
            Log?.Invoke("Connecting to {0} {1}", ipAddress, port);

            var endpoint = new IPEndPoint(ipAddress, port);
            // NoDelay turns off Nagle batching so small messages go out at once.
            var client = new TcpClient(ipAddress.AddressFamily){ NoDelay = true };
            // The status starts as Connecting, overriding the field default, and both timestamps
            // are seeded so keep-alive timing counts from now.
            _state = new ClientState
            {
                client = client,
                buffer = new byte[4096],
                endpoint = endpoint,
                status = ClientStatus.Connecting,
                isValid = true,
                LastSend = _lastUpdateTime,
                LastReceive = _lastUpdateTime
            };
			
            try
            {
                client.BeginConnect(ipAddress, port, OnConnectComplete, _state);
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                OnConnectFailed("Other");
            }
        }

        public void Disconnect()
        {
            if ((_state != null) && _state.isValid && _state.status != ClientStatus.Disconnected)
            {
                // Clearing isValid first makes any callback still pending for this state return
                // early. OnDisconnected is not raised on this path.
                _state.isValid = false;
                _state.client.Close();
                _state.status = ClientStatus.Disconnected;
                _state.client = null;

                FlushSendQueue();
            }
        }

        public void SendMessage(byte[] message)
        {
            if ((_state != null) && _state.isValid && _state.status == ClientStatus.Authenticated)
            {
                // The lock makes the check-and-set of isSending atomic with OnSendComplete's
                // dequeue, so only one write is in flight and bytes keep their order.
                lock (_state.sendLock)
                {
                    if (_state.isSending)
                    {
                        _state.sendQueue.Enqueue(message);
                    }
                    else
                    {
                        _state.isSending = true;
                        _state.LastSend = _lastUpdateTime;
					
                        _state.stream.BeginWrite(message, 0, message.Length, OnSendComplete, _state);
                    }
                }
            }
        }

        public void OnConnectComplete(IAsyncResult result)
        {
            var state = (ClientState) result.AsyncState;
            // Ignores a completion from a state that Disconnect or a newer connect has
            // invalidated.
            if (! state.isValid)
            {
                return;
            }

            var errorReason = string.Empty;
            try
            {
                state.client.EndConnect(result);
            }
            catch (SocketException e)
            {
                // These listed errors report their enum name; any other socket error is logged and
                // reported as "Other".
                switch (e.SocketErrorCode)
                {
                    case SocketError.TimedOut:
                    case SocketError.ConnectionRefused:
                    case SocketError.HostUnreachable:
                    case SocketError.NetworkUnreachable:
                    case SocketError.HostNotFound:
                        errorReason = e.SocketErrorCode.ToString();
                        break;
                    default:
                        Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                        errorReason = "Other";
                        break;
                }
            }
            catch (Exception e)
            {
                errorReason = "Other";
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
            }

            // Success is judged by Connected rather than by the absence of an exception.
            if (state.client.Connected)
            {
                Log?.Invoke("Connected to server");

                state.status = ClientStatus.Connected;
                state.stream = state.client.GetStream();
                // The read starts before the request is written, so the host's reply cannot arrive
                // with no read pending.
                state.stream.BeginRead(state.buffer, 0, state.buffer.Length, OnReceiveData, state);

                var authMsg = new AuthenticateForGame()
                {
                    playerName = _playerName,
                    protocol = 1
                };

                var msg = NetUtils.PackMessage(authMsg, 123);
                state.status = ClientStatus.Connected;
                // SendMessage would refuse because it requires Authenticated, so this first write
                // sets isSending and calls BeginWrite directly; queued writes then chain from
                // OnSendComplete.
                state.isSending = true;
                state.LastSend = _lastUpdateTime;
                state.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, state);
            }
            else
            {
                // Failed attempt: marks the state dead, drops queued packets, closes the client
                // and reports the reason gathered above.
                state.isValid = false;
                state.status = ClientStatus.Disconnected;

                FlushSendQueue(state);

                try
                {
                    state.client.Close();
                }
                catch (Exception e)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                }
                OnConnectFailed(errorReason);
            }
        }

        private void HandleIncoming_Unauthenticated()
        {
            InetClientMessage.AuthenticateForGameResponse auth = null;

            try
            {
                // A null result means the reply is not complete yet; a parse exception tears the
                // connection down.
                auth = NetUtils.NextIncomingMessage<AuthenticateForGameResponse>(_state.collector);
            }
            catch (Exception e)
            {
                Log?.Invoke("Invalid message received: " + e.Message);
                _state.isValid = false;
                _state.client.Client.Disconnect(true);
                _state.client.Close();
                _state.status = ClientStatus.Disconnected;
                _state.client = null;
                FlushSendQueue();
                OnAuthenticationFailed("invalid_host");
                return;
            }

            if (auth != null)
            {
                if (auth.ok)
                {
                    // Status changes before the next read starts, so later data is parsed as
                    // NetMessages. OnAuthenticated runs on the read callback's thread, not in
                    // Update.
                    _state.status = ClientStatus.Authenticated;
                    _state.stream.BeginRead(_state.buffer, 0, _state.buffer.Length, OnReceiveData, _state);
					OnAuthenticated();
                }
                else
                {
                    Log?.Invoke("Host refused authentication.");
                    _state.isValid = false;
                    _state.client.Client.Disconnect(true);
                    _state.client.Close();
                    _state.status = ClientStatus.Disconnected;
                    _state.client = null;
                    FlushSendQueue();
                    OnAuthenticationFailed(auth.error);
                }
            }
            else
            {
                // default - message incomplete, wait for more data.
                _state.stream.BeginRead(_state.buffer, 0, _state.buffer.Length, OnReceiveData, _state);
            }
        }

        private void HandleIncoming_Authenticated()
        {
            NetMessage msg = null;

            try
            {
                // One read can hold several messages, so this loops until no complete one is left;
                // messages with a null or empty Payload are dropped and never reach the queue.
                while( (msg = NetUtils.NextIncomingMessage<NetMessage>(_state.collector)) != null)
                {
                    if (!string.IsNullOrEmpty(msg.Payload))
                    {
                        _incomingQueue.Enqueue(msg);
                    }
                }
            }
            catch (Exception e)
            {
                Log?.Invoke("ERROR: Failed reading message: {0}", e.Message);

                if (_state.client.Connected)
                {
                    _state.isValid = false;
                    try
                    {
                        _state.client.Client.Disconnect(true);
                    }
                    catch (Exception e1)
                    {
                        Log?.Invoke("EXCEPTION: {0}\n{1}", e1.Message, e1.StackTrace);
                    }
                    _state.client.Close();

                    FlushSendQueue();
                    OnDisconnected();
                }
            }

            // schedule new read request.
            try
            {
                _state.stream.BeginRead(_state.buffer, 0, _state.buffer.Length, OnReceiveData, _state);
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
            }
        }

        private void OnReceiveData(IAsyncResult result)
        {
            var state = (ClientState) result.AsyncState;
            if (! state.isValid)
            {
                return;
            }

            var errorCode = SocketError.Success;
            int bytesRead;
            try
            {
                // NetworkStream.EndRead returns 0 when the remote side closes the connection, so
                // zero bytes also takes the failure branch below.
                bytesRead = state.stream.EndRead(result);
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode != SocketError.NotConnected)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                }

                // NotConnected is treated as an expected close and is not logged.
                bytesRead = 0;
                errorCode = e.SocketErrorCode;
            }
            catch (ObjectDisposedException)
            {
                bytesRead = 0;
                errorCode = SocketError.NotConnected;
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                bytesRead = 0;
                errorCode = SocketError.Fault;
            }

            if ((errorCode == SocketError.Success) && (bytesRead > 0))
            {
                state.LastReceive = _lastUpdateTime;
                state.collector.Write(state.buffer, 0, bytesRead);
                
                // This method never starts the next read itself. Each handler re-arms reading, so
                // a status with no handler stops further reads on this connection.
                switch (state.status)
                {
                    case ClientStatus.Connecting:
                        Log?.Invoke("ERROR: Received data when still connecting?");
                        break;
                    case ClientStatus.Connected:
                        HandleIncoming_Unauthenticated();
                        break;
                    case ClientStatus.Authenticated:
                        HandleIncoming_Authenticated();
                        break;
                    case ClientStatus.Disconnected:
                        Log?.Invoke("ERROR: Received data when disconnected?");
                        break;
                }
            }
            else
            {
                // Something bad happened...
                if (state.client.Connected)
                {
                    // Teardown happens only while the socket still reports Connected. Listeners
                    // hear a connect failure before authentication and a disconnect after it.
                    state.isValid = false;
                    try
                    {
                        state.client.Client.Disconnect(true);
                    }
                    catch (Exception e)
                    {
                        Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                    }
                    state.client.Close();

                    switch (state.status)
                    {
                        case ClientStatus.Connecting:
                            OnConnectFailed("Other");
                            break;
                        case ClientStatus.Authenticated:
                            OnDisconnected();
                            break;
                        case ClientStatus.Connected:
                            OnConnectFailed("Other");
                            break;
						case ClientStatus.Disconnected:
							// NOP
							break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after each write. On failure it notifies listeners by status and then tears down;
        /// on success it starts the next queued write, if any.
        /// </summary>
        private void OnSendComplete(IAsyncResult result)
        {
            var state = (ClientState) result.AsyncState;
            if (! _state.isValid)
            {
                return;
            }

            var errorCode = SocketError.Success;
            try
            {
                state.stream.EndWrite(result);
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode != SocketError.NotConnected)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                }
                errorCode = e.SocketErrorCode;
            }
            catch (ObjectDisposedException)
            {
                errorCode = SocketError.NotConnected;
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                errorCode = SocketError.Fault;
            }

            if (errorCode != SocketError.Success)
            {
                switch (state.status)
                {
                    case ClientStatus.Connecting:
                        Log?.Invoke("ERROR: Send error when only connecting?");
                        OnConnectFailed("Other");
                        break;
                    case ClientStatus.Connected:
                        OnConnectFailed("Other");
                        break;
                    case ClientStatus.Authenticated:
                        OnDisconnected();
                        break;
					case ClientStatus.Disconnected:
						// NOP
						break;
                }

                state.isValid = false;
                state.status = ClientStatus.Disconnected;

                FlushSendQueue(state);

                if (state.client.Connected)
                {
                    state.client.Client.Disconnect(true);
                    state.client.Close();
                }
                state.client = null;

                return;
            }

            byte[] msg;
            lock (state.sendLock)
            {
                // When the queue is empty, isSending becomes false, so the next SendMessage call
                // writes directly instead of queueing.
                state.isSending = state.sendQueue.TryDequeue(out msg);

                if (state.isSending)
                {
                    state.LastSend = _lastUpdateTime;
                    state.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, state);
                }
            }
        }

        private void OnSendCompleteCloseConnection(IAsyncResult result)
        {
            var state = (ClientState) result.AsyncState;
            if (! state.isValid)
            {
                return;
            }

            var errorCode = SocketError.Success;
            try
            {
                state.stream.EndWrite(result);
            }
            catch (SocketException e)
            {
                errorCode = e.SocketErrorCode;
            }
            catch (ObjectDisposedException)
            {
                errorCode = SocketError.NotConnected;
            }
            catch (Exception e)
            {
                Log?.Invoke("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
                errorCode = SocketError.Fault;
            }
            state.isValid = false;
            state.status = ClientStatus.Disconnected;
            state.client.Client.Disconnect(true);
            state.client.Close();

            FlushSendQueue(state);
            state.client = null;
        }

        /// <summary>
        /// Packs the message and sends or queues it only once authenticated; messages given before
        /// that are dropped, not held.
        /// </summary>
        public void SendMessage(NetMessage message)
        {
            if (_state.status == ClientStatus.Authenticated)
            {
                var bytes = NetUtils.PackMessage(message, 255);
                lock (_state.sendLock)
                {
                    if (_state.isSending)
                    {
                        _state.sendQueue.Enqueue(bytes);
                    }
                    else
                    {
                        _state.isSending = true;
                        _state.LastSend = _lastUpdateTime;

                        _state.stream.BeginWrite(bytes, 0, bytes.Length, OnSendComplete, _state);
                    }
                }
            }
        }
    }
}
