/*
 * Runs a TCP game host as a Unity component: it opens IPv6 and IPv4 listeners, accepts sockets
 * asynchronously, and requires each new connection to send an authentication message before
 * admitting it. Accepted sockets wait in an unauthenticated list until authentication succeeds,
 * then move to a dictionary keyed by a generated GUID string; both collections are guarded by one
 * lock. Accepts, reads and writes finish on callback threads, and parsed client messages pass
 * through a concurrent queue that Update drains on the main thread, where keep-alive sends and
 * timeouts are also checked. Each client's outgoing writes are issued one at a time through a
 * per-client queue and busy flag.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using System.IO;
using System.Security;

namespace MIMELIO.Net {
	public class InetDirectServer : MonoBehaviour {

		public delegate void PlayerConnectedEvent(string clientId, string name);
		public delegate void PlayerDisconnectedEvent(string clientId, string extras);
		public delegate void ReceiveMessageFromClient(string clientId, NetMessage message);
		public delegate void LogDelegate(string message, params object[] args);

		/// <summary>
		/// Passed as the state of every accept callback; clearing isActive makes a pending
		/// OnAcceptConnection return without touching the listener or posting another accept.
		/// </summary>
		private class AcceptState {
			public TcpListener listener;
			public bool isActive;
		}

		private enum ClientStatus {
			Connected,
			Authenticated,
			Disconnected
		}

		/// <summary>
		/// Per-connection state shared by the read, write and send callbacks. buffer receives one
		/// raw read of up to 4096 bytes, which is then appended to collector, from which NetUtils
		/// extracts whole messages; bytes of a partial message stay there until more arrive.
		/// </summary>
		private class ClientState {
			public TcpClient client;
			public byte[] buffer;
			public string clientId = string.Empty;
			public string playerName = string.Empty;
			public ReceiveBuffer collector = new ReceiveBuffer( 65536 );
			public ClientStatus status = ClientStatus.Connected;

			/// <summary>
			/// Packed messages wait here while a write is outstanding. isSending, read and set
			/// under sendLock by the send paths, marks that one BeginWrite is in flight, so a new
			/// message is either queued or written directly.
			/// </summary>
			public ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();
			public bool isSending = false;
			public readonly object sendLock = new object();
			/// <summary>
			/// Set by CloseClientSession so that OnSendComplete closes the socket once the queue
			/// has drained, instead of cutting off data still waiting to go out.
			/// </summary>
			public bool closeWhenDone = false;

			public NetworkStream stream;
			/// <summary>
			/// Stamped with _lastUpdateTime when a write is issued or data is read; Update compares
			/// them against KeepAliveTimeout and KeepAliveExpire.
			/// </summary>
			public float LastSend = 0;
			public float LastReceive = 0;
		}


		#region Inspector Params
		[SerializeField]
		public int Port = 0;
		#endregion

		/// <summary>
		/// Zero or below means no cap on the number of authenticated clients.
		/// </summary>
		private int _maxPlayers = 0;

		private AcceptState _v6ListenerState = null;
		private AcceptState _v4ListenerState = null;

		public InetDirectServer.PlayerConnectedEvent OnInetPlayerConnected;
		public InetDirectServer.PlayerDisconnectedEvent OnInetPlayerDisconnected;
		public InetDirectServer.ReceiveMessageFromClient OnReceiveFromClient;

		public InetDirectServer.LogDelegate Log;

		/// <summary>
		/// Frame time captured by Update; the socket callbacks stamp LastSend and LastReceive with
		/// this value rather than calling Time.time themselves.
		/// </summary>
		private float _lastUpdateTime = 0;
		/// <summary>
		/// Seconds. A client with no send for more than KeepAliveTimeout gets an empty message; one
		/// with no receive for more than KeepAliveExpire is closed. Example: LastReceive 10 and
		/// frame time 31 gives 21 &gt; 20, so the session is closed.
		/// </summary>
		public readonly float KeepAliveTimeout = 5f;
		public readonly float KeepAliveExpire = 20f;

		public static InetDirectServer Instance {
			get; private set;
		}

		/// <summary>
		/// Registers this component as the static Instance; a second instance only logs (when Log
		/// is already set) and then replaces the first.
		/// </summary>
		private void Awake() {
			if(Instance != null) {
				if(this.Log != null) {
					this.Log("ERROR: Found multiple InetHost instances. Only one is permitted.");
				}
			}

			Instance = this;
			_lastUpdateTime = Time.time;
		}

		private void Update() {

			// dequeue incoming messages, wait until next frame to activate them
			int inQueue = _incomingQueue.Count;
			for(int i = 0; i < inQueue; ++i) {
				IncomingMessage msg;
				if(_incomingQueue.TryDequeue(out msg)) {
					OnReceiveFromClient(msg.clientId, msg.message);
				}
			}

			// go through connections, and if those in the authenticated list are blocked or
			// timed out, we reject them.
			List<ClientState> clients;
			lock(_clientsLock) {
				// The values are copied under the lock so that closing or sending below neither
				// holds _clientsLock nor iterates a dictionary the callbacks may change.
				clients = new List<ClientState>(authenticatedClients.Values);
			}
			foreach(var client in clients) {
				// The expiry test comes first, so a silent client is closed rather than pinged.
				if((_lastUpdateTime - client.LastReceive) > KeepAliveExpire) {
					UnityEngine.Debug.LogFormat("Client {0} timed out - disconnecting", client.clientId);
					CloseClientSession(client.clientId);
				} else if((_lastUpdateTime - client.LastSend) > KeepAliveTimeout) {
					// A MessageId.Unspecified message with an empty payload resets LastSend; the
					// same kind of message arriving from a client is dropped in
					// OnServerReceiveData because its payload is empty.
					NetMessage noop = new NetMessage(MessageId.Unspecified, 0, 0, string.Empty);
					SendMessageToClient(client.clientId, noop);
				}
			}

			_lastUpdateTime = Time.time;
		}

		private void OnDestroy() {
			// boot all players - game is over
			StopHost(bootPlayers: true); 
		}

		/// <summary>
		/// Stores the player cap and port, opens listeners according to reported OS support, and
		/// returns true if at least one listener start reports success.
		/// </summary>
		public bool StartHost( int port, int numPlayers ) {

			this._maxPlayers = numPlayers;
			this.Port = port;

			bool has4 = false;
			bool has6 = false;

			try {
				has4 = Socket.OSSupportsIPv4; 
			} catch (Exception) {				
				has4 = false;
				// shouldn't get here but I'm just being cautious
			}

			try {
				has6 = Socket.OSSupportsIPv6;
			} catch (Exception) {				
				has6 = false;
				// shouldn't get here but I'm just being cautious
			}

			bool ok = false;

			// IPv6 is tried when supported or when IPv4 is not reported, so when neither family is
			// reported both are still attempted.
			if(has6 || !has4) {
				 // The call sits left of || so it runs even when ok is already true.
				 ok = StartIPv6Receiver() || ok;
			}

			if(has4 || !has6) {
				ok = StartIPv4Receiver() || ok;
			}

			return ok;
		}

		/// <summary>
		/// Each listener is marked inactive before Stop, so the accept callback that Stop completes
		/// returns early; bootPlayers additionally closes every client without raising disconnect
		/// events.
		/// </summary>
		public void StopHost(bool bootPlayers) {
			// if no listener, this is a no-op
			if(_v6ListenerState != null && _v6ListenerState.listener != null) {
				_v6ListenerState.isActive = false;
				_v6ListenerState.listener.Stop();
				_v6ListenerState.listener = null;
			}

			if(_v4ListenerState != null && _v4ListenerState.listener != null) {
				_v4ListenerState.isActive = false;
				_v4ListenerState.listener.Stop();
				_v4ListenerState.listener = null;
			}

			if(bootPlayers) {	// shut down all connections
				BootAllConnections();
			}
		}

		/// <summary>
		/// Stops accepting new connections while leaving every connected client untouched; the same
		/// listener steps as StopHost without booting anyone.
		/// </summary>
		public void GameStarting() {
			// if no listener, this is a no-op
			if(_v6ListenerState != null && _v6ListenerState.listener != null) {
				_v6ListenerState.isActive = false;
				_v6ListenerState.listener.Stop();
				_v6ListenerState.listener = null;
			}

			if(_v4ListenerState != null && _v4ListenerState.listener != null) {
				_v4ListenerState.isActive = false;
				_v4ListenerState.listener.Stop();
				_v4ListenerState.listener = null;
			}
		}

		// collect an endpoint for each active interface address on our port
		public void GetReceiverEndpoints(ref List<IPEndPoint> endpoints) {
			// The caller's list is cleared first, then filled with one endpoint per active
			// interface address, all on Port.
			endpoints.Clear();
			List<IPAddress> addresses = new List<IPAddress>();
			NetUtils.EnumerateActiveInterfaceAddresses(ref addresses);
			for(int i = 0; i < addresses.Count; ++i) {
				IPEndPoint endpoint = new IPEndPoint(addresses[i], this.Port);
				endpoints.Add(endpoint);
			}
		}

		// accept loop
		#region Accept Loop
		// we're doing an asynchronous loop here, just like stack overflow dictates.

		// IPv6
		private bool StartIPv6Receiver() {
			bool rc = true;
			// Returns true without doing anything when an IPv6 listener already exists.
			if(_v6ListenerState == null || _v6ListenerState.listener == null) {

				if(Log != null)
					this.Log("Opening IPv6 listener on port {0}", this.Port);

				var ip = new IPEndPoint(IPAddress.IPv6Any, this.Port);
				var listener = new TcpListener(ip);
				try {
					listener.Start();
				} catch(SocketException err) {
					if(Log != null)
						this.Log("Error opening IPv6 Listener on {0}: {1}\n{2}\n", ip.ToString(), err.Message, err.StackTrace);
					listener = null;
					return false;
				}

				// hang on the connection
				_v6ListenerState = new AcceptState { listener = listener, isActive = true };
				// isActive is set before the first accept is posted, so the callback sees the
				// listener as active.
				_v6ListenerState.listener.BeginAcceptTcpClient(OnAcceptConnection, _v6ListenerState);
			}
			return rc;
		}

		// IPv4
		private bool StartIPv4Receiver() {
			bool rc = true;
			if(_v4ListenerState == null || !_v4ListenerState.isActive) {
				if(Log != null)
					this.Log("Opening IPv4 TCP listener on port {0}", this.Port);

				var ip = new IPEndPoint(IPAddress.Any, this.Port);
				var listener = new TcpListener(ip);
				try {
					listener.Start();
				} catch(SocketException err) {
					// address in use is OK, work-around for issue in mono where
					// an ipv6 listener also covers the ipv4 port
					if(err.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse) {
						listener = null;
						if(Log != null)
							this.Log("Can't open IPv4 TCP listener: already listening (probably shares IPv6)");
						return true;
					}

					if(Log != null)
						this.Log("Error opening IPv4 Listener: {0}\n{1}\n", err.Message, err.StackTrace);
					listener = null;
					return false;
				}

				// hang on the connection
				_v4ListenerState = new AcceptState { listener = listener, isActive = true };
				_v4ListenerState.listener.BeginAcceptTcpClient(OnAcceptConnection, _v4ListenerState);
			}
			return rc;
		}
		// we're doing an asynchronous loop here, just like stack overflow dictates.
		// we'll see if there's an ugly underlying issue with this.
		private void OnAcceptConnection(IAsyncResult result) {
			// Stopping a listener completes its pending accept; isActive being false marks that
			// shutdown, so no further accept is posted.
			AcceptState acceptState = (AcceptState)result.AsyncState;
			if(!acceptState.isActive) {
				return;
			}

			TcpClient client;
			try {
				// ObjectDisposedException comes from a stopped listener. Any failure returns
				// before the next accept is posted, which ends the accept loop for this listener.
				client = acceptState.listener.EndAcceptTcpClient(result);
			} catch(ObjectDisposedException) {
				return;
			} catch(SocketException e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				client = null;
				return;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				client = null;
				return;
			}

			// hang the next accept
			acceptState.listener.BeginAcceptTcpClient(OnAcceptConnection, acceptState);

			if(Log != null)
				this.Log("Accepted new client from {0}", client.Client.RemoteEndPoint.ToString());

			// allow fast send
			client.NoDelay = true;

			// set up the client state
			ClientState clientState = new ClientState {
				client = client,
				buffer = new byte[4096],
				isSending = false,
				stream = client.GetStream(),
				LastReceive = _lastUpdateTime,
				LastSend = _lastUpdateTime
			};

			// The new client starts in the unauthenticated list with both timestamps at the
			// current frame time. Update checks only authenticated clients, so a connection that
			// never authenticates is not timed out there.
			lock(_clientsLock) unauthenticatedClients.Add(clientState);

			// hang for data here
			clientState.stream.BeginRead(clientState.buffer, 0, clientState.buffer.Length, OnUnauthenticatedReceiveData, clientState);


		}

		/// <summary>
		/// Read callback for authenticated clients: appends the bytes, posts the next read, then
		/// extracts every complete message now in the collector.
		/// </summary>
		private void OnServerReceiveData(IAsyncResult result) {
			var client = (ClientState)result.AsyncState;

			SocketError err = SocketError.Success;
			int read;
			try {
				// Each failure kind is mapped to a SocketError; NotConnected from a closed socket
				// is not logged.
				read = client.stream.EndRead(result);
			} catch(ObjectDisposedException) {
				read = 0;
				err = SocketError.NotConnected;
			} catch(SocketException e) {
				if(e.SocketErrorCode != SocketError.NotConnected)
					if(Log != null)
						this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				read = 0;
				err = e.SocketErrorCode;
			} catch(System.IO.IOException) {
				read = 0;
				err = SocketError.Fault;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				read = 0;
				err = SocketError.Fault;
			}

			// A zero-byte read means the peer closed the connection and is handled like an error.
			if(err == SocketError.Success && read > 0) {
				// socket read success
				client.LastReceive = _lastUpdateTime;
				// The bytes are appended to the collector before the next read is posted into the
				// same buffer.
				client.collector.Write(client.buffer, 0, read);

				// hang the next read
				client.stream.BeginRead(client.buffer, 0, client.buffer.Length, OnServerReceiveData, client);
			} else {
				// close and handle disconnection
				var priorStatus = client.status;
				// Status becomes Disconnected before the event fires; only a client that was
				// Authenticated raises OnInetPlayerDisconnected and is removed from the
				// dictionary.
				client.status = ClientStatus.Disconnected;

				if(priorStatus == ClientStatus.Authenticated) {
					// notify others of disconnection
					OnInetPlayerDisconnected(client.clientId, string.Empty);
					lock(_clientsLock) authenticatedClients.Remove(client.clientId);
				}

				// Close is skipped when the socket already reports it is not connected.
				if(client.client.Connected)
					client.client.Close();
				return;
			}

			// ok, we are connected, parse them.
			switch(client.status) {
				case ClientStatus.Authenticated:
					NetMessage msg = null;
					try {
						// Loops until NextIncomingMessage returns null, that is until no complete
						// message remains; a partial message stays in the collector for the next
						// read.
						while((msg = NetUtils.NextIncomingMessage<NetMessage>(client.collector)) != null) {
							// Messages with an empty payload are consumed here and never queued.
							if(!String.IsNullOrEmpty(msg.Payload)) {
								_incomingQueue.Enqueue(new IncomingMessage { clientId = client.clientId, message = msg });
							}
						}
					} catch(Exception e) {
						// teh suck communicator
						if(Log != null)
							this.Log("Invalid message from client: {0}", e.Message);

						// A parse exception gets the same teardown as a failed read: Disconnected
						// status, disconnect event, removal and close.
						var priorStatus = client.status;
						client.status = ClientStatus.Disconnected;

						if(priorStatus == ClientStatus.Authenticated) {
							// notify others of disconnection
							OnInetPlayerDisconnected(client.clientId, string.Empty);
							lock(_clientsLock) authenticatedClients.Remove(client.clientId);
						}

						if(client.client.Connected)
							client.client.Close();
						break;
					}
					break;

				// Data for a client in the Connected or Disconnected state on this path is only
				// logged, not parsed.
				case ClientStatus.Disconnected:
				case ClientStatus.Connected:
				default:
					if(Log != null)
						this.Log("Received message from client in {0} state?", client.status);
					break;
			}
			return;
		}

		// receive loop
		private void OnUnauthenticatedReceiveData(IAsyncResult result) {
			// Read loop for a connection that has not yet authenticated: it accumulates bytes
			// until an AuthenticateForGame message parses, then either rejects the client or
			// promotes it and switches its reads to OnServerReceiveData.
			var client = (ClientState)result.AsyncState;

			SocketError err = SocketError.Success;
			int read = 0;
			try {
				read = client.stream.EndRead(result);
			} catch(ObjectDisposedException) {
				read = 0;
				err = SocketError.NotConnected;
			} catch(SocketException e) {
				if(e.SocketErrorCode != SocketError.NotConnected)
					if(Log != null)
						this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				read = 0;
				err = e.SocketErrorCode;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				read = 0;
				err = SocketError.Fault;
			}

			// On failure the client is closed and dropped from the unauthenticated list; no event
			// fires because it was never announced.
			if(err != SocketError.Success || read <= 0) {
				if(Log != null && client.status != ClientStatus.Disconnected)
					this.Log("Socket or read error from client at {0}", client.client.Client.RemoteEndPoint.ToString());
				if(client.client.Connected)
					client.client.Close();
				lock(_clientsLock) unauthenticatedClients.Remove(client);
				return;
			}

			client.LastReceive = _lastUpdateTime;
			client.collector.Write(client.buffer, 0, read);

			// check if there's an authentication message in here
			InetClientMessage.AuthenticateForGame auth = null;
			try {
				// Returns null while the collector holds only part of a message; an exception
				// means the data could not be parsed and the connection is closed.
				auth = NetUtils.NextIncomingMessage<InetClientMessage.AuthenticateForGame>(client.collector);
			} catch(Exception e) {
				if(Log != null)
					this.Log("Invalid message from client: {0}", e.Message);
				client.status = ClientStatus.Disconnected;
				if(client.client.Connected)
					client.client.Close();
				lock(_clientsLock) unauthenticatedClients.Remove(client);
				return;
			}

			if(auth != null) {
				// got the authentication - now, should we accept this player?
				var rMessage = new InetClientMessage.AuthenticateForGameResponse();

				// A client sending protocol 123 is rejected: the error reply is written and
				// OnSendCompleteCloseConnection closes the socket once the write completes.
				if(auth.protocol == 123) {
					if(Log != null)
						this.Log("Rejecting authentication from {0}: invalid protocol", client.client.Client.RemoteEndPoint);
					rMessage = new InetClientMessage.AuthenticateForGameResponse { ok = false, error = "invalid_protocol" };
					byte[] errmsg = NetUtils.PackMessage(rMessage, 123);
					client.LastSend = _lastUpdateTime;
					client.stream.BeginWrite(errmsg, 0, errmsg.Length, OnSendCompleteCloseConnection, client);
					return;
				}

				// With _maxPlayers 3 and three authenticated clients, 3 >= 3, so the fourth gets
				// server_full; a cap of 0 skips the check.
				if(_maxPlayers > 0 && authenticatedClients.Count >= _maxPlayers) {
					if(Log != null)
						this.Log("Rejecting authentication from {0}: server is full", client.client.Client.RemoteEndPoint);
					rMessage = new InetClientMessage.AuthenticateForGameResponse { ok = false, error = "server_full" };
					byte[] errmsg = NetUtils.PackMessage(rMessage, 123);
					client.LastSend = _lastUpdateTime;
					client.stream.BeginWrite(errmsg, 0, errmsg.Length, OnSendCompleteCloseConnection, client);
					return;
				}

				// A fresh GUID string becomes the dictionary key, so two players with the same
				// name still get distinct ids.
				client.status = ClientStatus.Authenticated;
				client.playerName = auth.playerName;
				client.clientId = System.Guid.NewGuid().ToString();

				if(Log != null)
					this.Log("New client '{0}' connected from {1}", auth.playerName, client.client.Client.RemoteEndPoint);
				// Adding and removing inside one locked block means other lock holders never see
				// the client in both collections or in neither.
				lock(_clientsLock) {
					authenticatedClients.Add(client.clientId, client);
					unauthenticatedClients.Remove(client);
				}

				// Reads switch to OnServerReceiveData before the reply is sent. Bytes that
				// followed the auth message and are already in the collector are parsed only after
				// the next read completes.
				client.stream.BeginRead(client.buffer, 0, client.buffer.Length, OnServerReceiveData, client);

				// authenticated, send an OK response
				rMessage.ok = true;
				rMessage.error = string.Empty;
				byte[] message = NetUtils.PackMessage(rMessage, 123);
				// isSending is set before the write so that any send made meanwhile is queued
				// behind this OK reply.
				client.isSending = true;
				client.LastSend = _lastUpdateTime;
				client.stream.BeginWrite(message, 0, message.Length, OnSendAuthConfirmComplete, client);
			} else {
				// hang the next receive loop
				if(Log != null)
					this.Log("Failed to parse message from {0}", client.client.Client.RemoteEndPoint.ToString());
				// No complete message yet: keep reading on this path.
				client.stream.BeginRead(client.buffer, 0, client.buffer.Length, OnUnauthenticatedReceiveData, client);
			}
			return;
		}

		/// <summary>
		/// After the OK reply is written, starts writing any messages queued meanwhile and only
		/// then raises OnInetPlayerConnected, so the player is announced after it has been told it
		/// is accepted.
		/// </summary>
		private void OnSendAuthConfirmComplete(IAsyncResult result) {

			var client = (ClientState)result.AsyncState;
			SocketError err = SocketError.Success;
			try {
				client.stream.EndWrite(result);
			} catch(ObjectDisposedException) {
				err = SocketError.NotConnected;
			} catch(SocketException e) {
				if(e.SocketErrorCode != SocketError.NotConnected)
					if(Log != null)
						this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = e.SocketErrorCode;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = SocketError.Fault;
			}

			if(err == SocketError.Success) {
				// send any queued messages
				byte[] message;
				lock(client.sendLock) {
					client.isSending = client.sendQueue.TryDequeue(out message);
					if(client.isSending) {
						client.LastSend = _lastUpdateTime;
						client.stream.BeginWrite(message, 0, message.Length, OnSendComplete, client);
					}
				}

				OnInetPlayerConnected(client.clientId, client.playerName);
			} else {
				// A failed write marks the client Disconnected, so the NetMessage send methods
				// skip it from then on.
				if(client.status == ClientStatus.Authenticated) {
					OnInetPlayerDisconnected(client.clientId, string.Empty);
				}
				client.status = ClientStatus.Disconnected;
				if(client.client.Connected) {
					client.client.Close();
					client.status = ClientStatus.Disconnected;
				}
				return;
			}
		}

		/// <summary>
		/// Write callback for normal sends. On success it either closes the socket when a deferred
		/// close is pending and the queue is empty, or dequeues and writes the next message; an
		/// empty queue clears isSending so the next send writes directly.
		/// </summary>
		private void OnSendComplete(IAsyncResult result) {
			var client = (ClientState)result.AsyncState;

			SocketError err = SocketError.Success;
			try {
				client.stream.EndWrite(result);
			} catch(ObjectDisposedException) {
				err = SocketError.NotConnected;
			} catch(SocketException e) {
				if(e.SocketErrorCode != SocketError.NotConnected)
					if(Log != null)
						this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = e.SocketErrorCode;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = SocketError.Fault;
			}

			if(err != SocketError.Success) {
				if(client.status == ClientStatus.Authenticated) {
					OnInetPlayerDisconnected(client.clientId, string.Empty);
				}
				client.status = ClientStatus.Disconnected;
				if(client.client.Connected) {
					client.client.Close();
					client.status = ClientStatus.Disconnected;
				}
				return;
			}

			// if we're chopping them off, then let the client disconnect
			if(client.closeWhenDone && client.sendQueue.IsEmpty) {
				if(client.client.Connected) {
					client.client.Close();
					client.status = ClientStatus.Disconnected;
				}
				return;
			}

			// no problems: send the next message
			byte[] msg;
			lock(client.sendLock) {
				// Setting isSending from TryDequeue under the lock means a concurrent sender
				// either sees true and enqueues, to be picked up by the next completion, or sees
				// false and starts the write itself.
				client.isSending = client.sendQueue.TryDequeue(out msg);
				if(client.isSending) {
					client.LastSend = _lastUpdateTime;
					client.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, client);
				}
			}
		}

		/// <summary>
		/// Finishes a rejection reply: the socket is closed and the client removed from the
		/// unauthenticated list whether or not the write succeeded.
		/// </summary>
		private void OnSendCompleteCloseConnection(IAsyncResult result) {
			var client = (ClientState)result.AsyncState;

			SocketError err = SocketError.Success;
			try {
				client.stream.EndWrite(result);
			} catch(ObjectDisposedException) {
				err = SocketError.NotConnected;
			} catch(SocketException e) {
				if(e.SocketErrorCode != SocketError.NotConnected)
					if(Log != null)
						this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = e.SocketErrorCode;
			} catch(Exception e) {
				if(Log != null)
					this.Log("EXCEPTION: {0}\n{1}", e.Message, e.StackTrace);
				err = SocketError.Fault;
			}
			client.client.Close();
			lock(_clientsLock) unauthenticatedClients.Remove(client);
		}

		// shut down all client connections without warning
		private void BootAllConnections() {

			// Under one lock, disconnects and closes every pending and authenticated socket, then
			// empties both collections; no disconnect events are raised.
			lock(_clientsLock) {
				// remove all unauthenticated clients
				for(int i = 0; i < unauthenticatedClients.Count; ++i) {
					var client = unauthenticatedClients[i];
					client.status = ClientStatus.Disconnected;
					client.client.Client.Disconnect(true);
					client.client.Close();
				}
				unauthenticatedClients.Clear();

				// remove all authenticated clients
				foreach(var client in authenticatedClients.Values) {
					// Clients already marked Disconnected are skipped.
					if(client.status == ClientStatus.Authenticated || client.status == ClientStatus.Connected) {
						client.client.Client.Disconnect(true);
						client.client.Close();
						client.status = ClientStatus.Disconnected;
					}
				}
				authenticatedClients.Clear();
			}
		}

		#endregion

		/// <summary>
		/// Sends already packed bytes; unlike the NetMessage overload it checks only that the id is
		/// in the dictionary, not the client's status.
		/// </summary>
		public void SendMessageToClient(string client, byte[] message) {
			// send an already encoded message
			ClientState state;
			if(authenticatedClients.TryGetValue(client, out state)) {
				lock(state.sendLock) {
					// While a write is outstanding the bytes join the queue that OnSendComplete
					// drains; otherwise this call claims isSending and starts the write.
					if(state.isSending) {
						state.sendQueue.Enqueue(message);
					} else {
						state.isSending = true;
						state.LastSend = _lastUpdateTime;
						state.stream.BeginWrite(message, 0, message.Length, OnSendComplete, state);
					}
				}
			} else {
				if(this.Log != null)
					this.Log("Can't send message to client {0}: not authenticated yet.", client);
			}
		}

		public void SendMessageToClient(string clientId, NetMessage message) {
			// find this client
			ClientState client;
			if(authenticatedClients.TryGetValue(clientId, out client)) {
				if(client.status == ClientStatus.Authenticated) {
					// NetMessage payloads are packed with 255, while the authentication replies
					// above use 123.
					byte[] msg = NetUtils.PackMessage<NetMessage>(message, 255);

					lock(client.sendLock) {
						if(client.isSending) {
							client.sendQueue.Enqueue(msg);
						} else {
							client.isSending = true;
							client.LastSend = _lastUpdateTime;
							client.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, client);
						}
					}

				} else {
					if(this.Log != null)
						this.Log("Client {0} is in invalid state {1}", clientId, client.status);
				}
			} else {
				if(this.Log != null)
					this.Log("Client {0} is not authenticated.", clientId);
			}
		}

		/// <summary>
		/// Packs the message once; the same array is written to, or queued for, each authenticated
		/// client in the copied list.
		/// </summary>
		public void SendMessageToAllClients(NetMessage message) {
			// encode message once
			byte[] msg = NetUtils.PackMessage<NetMessage>(message, 255);
			List<ClientState> clients;
			lock(_clientsLock) {
				clients = new List<ClientState>(authenticatedClients.Values);
			}

			foreach(var client in clients) {
				if(client.status == ClientStatus.Authenticated) {

					lock(client.sendLock) {
						if(client.isSending) {
							client.sendQueue.Enqueue(msg);
						} else {
							client.isSending = true;
							client.LastSend = _lastUpdateTime;
							client.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, client);
						}
					}

				} else {
				}
			}
		}

		/// <summary>
		/// Same as SendMessageToAllClients but skips the client whose id equals exceptClientId; ids
		/// are GUID strings, so a null or unknown id skips nobody.
		/// </summary>
		public void SendMessageToAllClientsExcept(NetMessage message, string exceptClientId) {
			// encode message once
			byte[] msg = NetUtils.PackMessage<NetMessage>(message, 255);
			List<ClientState> clients;
			lock(_clientsLock) {
				clients = new List<ClientState>(authenticatedClients.Values);
			}

			foreach(var client in clients) {
				if(client.status == ClientStatus.Authenticated && client.clientId != exceptClientId) {

					lock(client.sendLock) {
						if(client.isSending) {
							client.sendQueue.Enqueue(msg);
						} else {
							client.isSending = true;
							client.LastSend = _lastUpdateTime;
							client.stream.BeginWrite(msg, 0, msg.Length, OnSendComplete, client);
						}
					}
				} else {
				}
			}
		}

		private class IncomingMessage {
			public string clientId;
			public NetMessage message;
		}
		/// <summary>
		/// Authenticated clients are keyed by their GUID id; unauthenticated ones are held by
		/// reference in a list. Both are guarded by _clientsLock.
		/// </summary>
		private Dictionary<string, ClientState> authenticatedClients = new Dictionary<string, ClientState>( 8 );
		private List<ClientState> unauthenticatedClients = new List<ClientState>( 8 );
		/// <summary>
		/// Filled by the read callbacks on socket threads and drained by Update on the main thread.
		/// </summary>
		private ConcurrentQueue<IncomingMessage> _incomingQueue = new ConcurrentQueue<IncomingMessage> ();
		private readonly object _clientsLock = new object();

		/// <summary>
		/// Closes an authenticated client's socket now when immediate is set or nothing is being
		/// sent; otherwise sets closeWhenDone so OnSendComplete closes it after the queue empties.
		/// Unknown ids and sockets already closed are ignored. The client is not removed here: its
		/// pending read then fails, and OnServerReceiveData removes it and raises the disconnect
		/// event.
		/// </summary>
		public void CloseClientSession(string client, bool immediate = false) {
			ClientState state;
			if(authenticatedClients.TryGetValue(client, out state) && state.client.Connected) {
				if(immediate || (!state.isSending && state.sendQueue.IsEmpty)) {
					Debug.LogFormat("Not sending or is immediate request - close immediately.");
					state.client.Close();
				} else {
					state.closeWhenDone = true;
				}
			}
		}
	}
}
