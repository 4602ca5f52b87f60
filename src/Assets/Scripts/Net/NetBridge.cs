/*
 * Moves game payloads between the local game and the network transport. The constructor decides
 * the mode: the server constructor wires the send and broadcast delegates to InetDirectServer, and
 * the client constructor wires them to InetDirectClient. Transport callbacks only push onto
 * concurrent queues, so they can run on any thread. UnpackMessages later drains three queues in
 * order (local outgoing messages, then received messages, then connection events) and turns each
 * into an IPayload on the inherited _incomingPayloads queue. In server mode it also rebroadcasts
 * what it receives. Serial numbers come from one static counter that every NetBridge instance
 * shares.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Net
{
    /// <summary>
    /// Abstract representation of Net messaging, allowing it to be transport independent. Extensions can extend
    /// the transport attributes and methods for LAN, Wifi, Internet etc.
    /// </summary>
    public class NetBridge : Bridge
    {
        public delegate void SendMessageToClient(string clientId, NetMessage message);

        public SendMessageToClient send;

        public delegate void SendMessageToAllClients(NetMessage message);

        public SendMessageToAllClients broadcast;

        public delegate void SendMessageToAllClientsExcept(NetMessage message, string clientId);

        public SendMessageToAllClientsExcept broadcastExcept;

        ConcurrentQueue<NetMessage> _outgoingMessages = new ConcurrentQueue<NetMessage>();
        ConcurrentQueue<ReceivedMessage> _incomingMessages = new ConcurrentQueue<ReceivedMessage>();
        ConcurrentQueue<NetworkEvent> _netEvents = new ConcurrentQueue<NetworkEvent>();
        bool _serverMode = false;
        /// <summary>
        /// Maps a transport client id to a player index. Only the server constructor sets it, and
        /// it is read only in server-mode branches, so it stays null on a client.
        /// </summary>
        Dictionary<string, int> _clientToPlayer;
        int _localPlayerIdx = 0;
        /// <summary>
        /// Both constructors replace this default array with the caller's array, so the names are
        /// indexed by player index as the caller defines it.
        /// </summary>
        public string[] _playerNames = new string[Constants.MaxPlayers];

        /// <summary>
        /// Pairs a received message with the id of the client that sent it; the id is empty for
        /// messages that arrive through the single-argument overload.
        /// </summary>
        private class ReceivedMessage
        {
            public string ClientId;
            public NetMessage Message;
        }

        /// <summary>
        /// A connection change queued for the game thread. UnpackMessages acts only on
        /// Disconnected, and it never reads Data.
        /// </summary>
        private class NetworkEvent
        {
            public MessageType MsgType;
            public string ClientId;
            public object Data;
            public enum MessageType
            {
                Connected,
                Disconnected
            }
        }

        /// <summary>
        /// Server mode, with the local player at index 0. The constructor reads
        /// InetDirectServer.Instance, so that instance has to be available when a NetBridge is
        /// built. The subscriptions use +=, so every NetBridge constructed this way adds its own
        /// handlers to the same singleton.
        /// </summary>
        public NetBridge(Dictionary<string, int> connectedPlayers, string[] playerNames)
        {
            _playerNames = playerNames;
            _serverMode = true;
            _localPlayerIdx = 0;
            _clientToPlayer = connectedPlayers;
            send += InetDirectServer.Instance.SendMessageToClient;
            broadcast += InetDirectServer.Instance.SendMessageToAllClients;
            broadcastExcept += InetDirectServer.Instance.SendMessageToAllClientsExcept;
            InetDirectServer.Instance.OnReceiveFromClient += ReceiveIncomingMessage;
            InetDirectServer.Instance.OnInetPlayerDisconnected += OnInetPlayerDisconnected;
            InetDirectServer.Instance.Log += GameLog.NetworkLog;
        }

        /// <summary>
        /// Client mode: broadcast forwards to the server through InetDirectClient. send and
        /// broadcastExcept are left unassigned, and the code uses them only in server mode.
        /// </summary>
        public NetBridge(int localPlayerIdx, string[] playerNames)
        {
            _playerNames = playerNames;
            _serverMode = false;
            _localPlayerIdx = localPlayerIdx;
            broadcast += InetDirectClient.Instance.SendMessage;
            InetDirectClient.Instance.OnReceiveFromServer += ReceiveIncomingMessage;
            InetDirectClient.Instance.OnDisconnected += OnClientDisconnected;
            InetDirectClient.Instance.Log += GameLog.NetworkLog;
        }

        /// <summary>
        /// Post-incremented from 0, so the first message gets serial 0. The server rebroadcasts
        /// below use pre-increment, which takes the value after the increment.
        /// </summary>
        static uint _serialNumber = 0;

        /// <summary>
        /// Queues a serialised message for the next UnpackMessages call and returns its serial to
        /// the caller.
        /// </summary>
        uint EnqueueOutgoingMessage(MessageId id, int toAddress, string payload)
        {
            uint serial = _serialNumber++;
            NetMessage message = new NetMessage(id, serial, toAddress, payload);
            _outgoingMessages.Enqueue(message);
            return serial;
        }

        /// <summary>
        /// Unpack the given net message.
        /// </summary>
        protected IPayload UnpackMessage(NetMessage message)
        {
            // Selects the concrete payload type for each MessageId and deserialises the JSON into
            // it with JsonUtility. Input that is not valid JSON makes FromJson throw
            // ArgumentException, which the receive loop catches.
            switch(message.Id) {
            case MessageId.Acknowledged:                    return JsonUtility.FromJson<Acknowledged>(message.Payload);
            case MessageId.Error:                           return JsonUtility.FromJson<Error>(message.Payload);

            // Connecting network players:
            case MessageId.PlayerDisconnected:              return JsonUtility.FromJson<PlayerDisconnected>(message.Payload);
            case MessageId.Join:                            return JsonUtility.FromJson<Join>(message.Payload);
            case MessageId.JoinSuccess:                     return JsonUtility.FromJson<JoinSuccess>(message.Payload);
            case MessageId.PlayerJoinedGame:                return JsonUtility.FromJson<PlayerJoinedGame>(message.Payload);
            case MessageId.CancelJoin:                      return JsonUtility.FromJson<CancelJoin>(message.Payload);
            case MessageId.PlayerCanceledJoin:              return JsonUtility.FromJson<PlayerCanceledJoin>(message.Payload);
            case MessageId.SelectCharacter:                 return JsonUtility.FromJson<SelectCharacter>(message.Payload);
            case MessageId.PlayerSelectedCharacter:         return JsonUtility.FromJson<PlayerSelectedCharacter>(message.Payload);
            case MessageId.ReadyToStart:                    return JsonUtility.FromJson<ReadyToStart>(message.Payload);
            case MessageId.CancelReadyToStart:              return JsonUtility.FromJson<CancelReadyToStart>(message.Payload);
            case MessageId.GameCanceled:                    return JsonUtility.FromJson<GameCanceled>(message.Payload);
            case MessageId.StartGame:                       return JsonUtility.FromJson<StartGame>(message.Payload);
            case MessageId.FirstTurn:                       return JsonUtility.FromJson<FirstTurn>(message.Payload);
            case MessageId.DiscardHandCard:                 return JsonUtility.FromJson<DiscardHandCard>(message.Payload);
            case MessageId.LockHandCard:                    return JsonUtility.FromJson<LockHandCard>(message.Payload);
            case MessageId.PlayHandCard:                    return JsonUtility.FromJson<PlayHandCard>(message.Payload);
            case MessageId.PlayHandCardOnTargetAndAdjacent: return JsonUtility.FromJson<PlayHandCardOnTargetAndAdjacent>(message.Payload);
            case MessageId.TargetSelected:                  return JsonUtility.FromJson<TargetSelected>(message.Payload);
            case MessageId.PlayHandCardOnTargetsWithDamage: return JsonUtility.FromJson<PlayHandCardOnTargetsWithDamage>(message.Payload);
            case MessageId.HandCardSelected:                return JsonUtility.FromJson<HandCardSelected>(message.Payload);
            case MessageId.BooleanResultSelected:           return JsonUtility.FromJson<BooleanResultSelected>(message.Payload);
            case MessageId.OptionSelected:                  return JsonUtility.FromJson<OptionSelected>(message.Payload);
            case MessageId.CharactersSelected:              return JsonUtility.FromJson<CharactersSelected>(message.Payload);
            case MessageId.UseStunt:                        return JsonUtility.FromJson<UseStunt>(message.Payload);
            case MessageId.StuntUsed:                       return JsonUtility.FromJson<StuntUsed>(message.Payload);
            case MessageId.StuntCanceled:                   return JsonUtility.FromJson<StuntCanceled>(message.Payload);
            case MessageId.SelectTalent:                    return JsonUtility.FromJson<SelectTalent>(message.Payload);
            case MessageId.Passed:                          return JsonUtility.FromJson<Passed>(message.Payload);
            case MessageId.WizardPiPlayed:                  return JsonUtility.FromJson<WizardPiPlayed>(message.Payload);
            case MessageId.OneDamageTalentPlayed:           return JsonUtility.FromJson<OneDamageTalentPlayed>(message.Payload);
            case MessageId.MoveDamagePlayed:                return JsonUtility.FromJson<MoveDamagePlayed>(message.Payload);
            case MessageId.MichaelTalentFired:              return JsonUtility.FromJson<MichaelTalentFired>(message.Payload);
            case MessageId.MollyTalentRequested:            return JsonUtility.FromJson<MollyTalentRequested>(message.Payload);
            case MessageId.MollyTalentFired:                return JsonUtility.FromJson<MollyTalentFired>(message.Payload);
            case MessageId.PollEnterShowdown:               return JsonUtility.FromJson<PollEnterShowdown>(message.Payload);
            case MessageId.ShowdownPollResponse:            return JsonUtility.FromJson<ShowdownPollResponse>(message.Payload);
            case MessageId.StartShowdown:                   return JsonUtility.FromJson<StartShowdown>(message.Payload);
            case MessageId.ShowdownRoll:                    return JsonUtility.FromJson<ShowdownRoll>(message.Payload);
            case MessageId.CardsSelected:                   return JsonUtility.FromJson<CardsSelected>(message.Payload);
            case MessageId.CardMoved:                       return JsonUtility.FromJson<CardMoved>(message.Payload);
            case MessageId.PlayerResigned:                  return JsonUtility.FromJson<PlayerResigned>(message.Payload);
            case MessageId.SpectatorLeftGame:               return JsonUtility.FromJson<SpectatorLeftGame>(message.Payload);
            case MessageId.SpectatorJoinedGame:             return JsonUtility.FromJson<SpectatorJoinedGame>(message.Payload);
            case MessageId.SpectatorJoinSuccess:            return JsonUtility.FromJson<SpectatorJoinSuccess>(message.Payload);
            case MessageId.JoinFailed:                      return JsonUtility.FromJson<JoinFailed>(message.Payload);
            case MessageId.SelectCharacterVariants:         return JsonUtility.FromJson<SelectCharacterVariants>(message.Payload);
            }

            // An id with no case here is logged and yields null; the receive loop drops such
            // messages.
            Debug.LogErrorFormat("Unable to unpack message {0}", message.Id);
            return null;
        }


        /// <summary>
        /// Implements a message passing thingy for Net - assumes that clients connect_networked to the player for the purpose
        /// of sending messages.
        /// Now different - this implements broadcast to all clients, then decodes - fine for a non-Internet LAN
        /// setting, needs some more work for a real online back-end.
        /// </summary>
        protected override void UnpackMessages()
        {
            // Snapshots the count so that each call handles only the messages already queued.
            // Anything added during the loop waits for the next call, which keeps the loop bounded
            // even while network threads keep enqueueing.
            int limit = _outgoingMessages.Count;
            while(limit > 0 && _outgoingMessages.TryDequeue(out NetMessage message)) {
                limit--;

                // The local payload is rebuilt from its own JSON, so the local game gets a fresh
                // object shaped the same way a remote peer would receive it.
                IPayload payload = UnpackMessage(message);
                // On a server, BroadcastMessage has already stamped PlayerIdx with the local index
                // (0). On a client the stamp happens here instead, because the client sets it only
                // when it unpacks its own messages.
                if(!_serverMode) {
                    // Insert the player-id of this client (we're a client obvs) into the payload
                    payload.PlayerIdx = _localPlayerIdx;
                }
                // The sender's own action goes onto the same incoming queue as remote actions, so
                // the local game handles it through the same path.
                _incomingPayloads.Enqueue(payload);

                // Send a copy to everyone (except the sender, who doesn't need it or want it, it's already sent).
                broadcast(message);
            }

            // Once we've dealt with those, deal with received messages.
            limit = _incomingMessages.Count;
            // Same snapshot bound as above, applied to messages that arrived from the transport.
            while(limit > 0 && _incomingMessages.TryDequeue(out ReceivedMessage receivedMessage)) {
                limit--;

                IPayload incomingPayload = null;
                try {
                    incomingPayload = UnpackMessage(receivedMessage.Message);
                } catch(System.ArgumentException e) {
                    // Only ArgumentException is caught here, which covers malformed JSON. The
                    // message is then dropped by the null check that follows.
                    Debug.LogErrorFormat("Unable to parse message from {0}: {1}", receivedMessage.ClientId, e.Message);
                    incomingPayload = null;
                }
                if(incomingPayload == null) {
                    // Unknown or malformed message, drop it.
                    continue;
                }

                if(_serverMode) {
                    // Map the sender port to a player idx, update the payload accordingly. If we've not bound a player to
                    // this client address, mark as unbound with the magic <0 id.
                    if(!_clientToPlayer.TryGetValue(receivedMessage.ClientId, out int playerIdx)) {
                        // A client id with no bound player gets -1. For example, a Join from a
                        // connection not yet in _clientToPlayer reaches the game with PlayerIdx
                        // -1.
                        playerIdx = -1;
                    }
                    // This overwrites any PlayerIdx the client put in the payload, so the index
                    // always comes from the connection mapping.
                    incomingPayload.PlayerIdx = playerIdx;
                
                    _incomingPayloads.Enqueue(incomingPayload);

                    // The server also needs to broadcast the received payload to all connected clients, so the clients
                    // get updated with whatever has been happening.
                    NetMessage broadcastMessage = new NetMessage(incomingPayload.MessageId, ++_serialNumber, -1, JsonUtility.ToJson(incomingPayload));
                    // The sender is excluded because it already queued its own copy locally when
                    // it sent the message.
                    broadcastExcept(broadcastMessage, receivedMessage.ClientId);
                } else {
                    // Client side, do nothing with it, just enqueue it.
                    _incomingPayloads.Enqueue(incomingPayload);
                }
            }

            // Once we've dealt with those, deal with received network events
            limit = _netEvents.Count;
            while(limit > 0 && _netEvents.TryDequeue(out NetworkEvent ev)) {
                limit--;
                if(ev.MsgType == NetworkEvent.MessageType.Disconnected) {
                    // We need to make this look like it was a resignation, so just go ahead and call that
                    // logic.
                    if(_serverMode) {
                        // Find the player associated with this network connection
                        string playerName = string.Empty;
                        // If the disconnected client was never bound, the game receives
                        // PlayerDisconnected with index -1 and an empty name. A bound index has to
                        // be within _playerNames.
                        int playerIdx = -1;
                        if(_clientToPlayer.TryGetValue(ev.ClientId, out int boundIdx)) {
                            playerIdx = boundIdx;
                            playerName = _playerNames[playerIdx];
                        }
                        PlayerDisconnected payload = new PlayerDisconnected {
                            PlayerIdx = playerIdx,
                            Name = playerName
                        };
                        // The disconnect is presented to the game as a PlayerDisconnected payload,
                        // then sent to every remaining client through broadcast.
                        _incomingPayloads.Enqueue(payload);

                        // Forward it to all clients.
                        NetMessage broadcastMessage = new NetMessage(payload.MessageId, ++_serialNumber, -1, JsonUtility.ToJson(payload));
                        broadcast(broadcastMessage);
                    } else {
                        // Client side: we've lost the connection to the server
                        PlayerDisconnected payload = new PlayerDisconnected {
                            PlayerIdx = _localPlayerIdx,
                            Name = _playerNames[_localPlayerIdx]
                        };
                        // On a client, losing the server is reported as this player's own
                        // disconnection, using the local index and name.
                        _incomingPayloads.Enqueue(payload);
                    }
                }
            }
        }

        /// <summary>
        /// Every outgoing message gets ToAddress -1, meaning it goes to everyone. The returned
        /// serial is the one assigned in EnqueueOutgoingMessage. Nothing leaves until
        /// UnpackMessages runs.
        /// </summary>
        public override uint BroadcastMessage(IPayload payload)
        {
            // Stuff in the player index of the sender so UnpackMessages can route this correctly
            if(_serverMode) {
                payload.PlayerIdx = _localPlayerIdx;
            }
            return EnqueueOutgoingMessage(payload.MessageId, -1, JsonUtility.ToJson(payload));
        }

        /// <summary>
        /// Forwards network messages to the game thread, which will process them next tick.
        /// The idea is that network messages aren't processed (as game messages), they're just passed in intact.
        /// </summary>
        /// <param name="clientId">The client that sent the message</param>
        /// <param name="message">The received message</param>
        public void ReceiveIncomingMessage(string clientId, NetMessage message)
        {
            // Called from the transport, possibly off the main thread, so it only enqueues.
            // Unpacking and routing wait for UnpackMessages.
            _incomingMessages.Enqueue(new ReceivedMessage {
                Message = message,
                ClientId = clientId
            });
        }

        /// <summary>
        /// Records an empty ClientId; client mode never looks up the client id, so an empty id is
        /// enough there.
        /// </summary>
        public void ReceiveIncomingMessage(NetMessage message)
        {
            _incomingMessages.Enqueue(new ReceivedMessage {
                Message = message,
                ClientId = string.Empty
            });
        }

        /// <summary>
        /// The extra string is stored in Data, but UnpackMessages never reads it; only ClientId
        /// decides which player is reported.
        /// </summary>
        public void OnInetPlayerDisconnected(string clientId, string extra)
        {
            NetworkEvent ev = new NetworkEvent {
                ClientId = clientId,
                Data = extra,
                MsgType = NetworkEvent.MessageType.Disconnected
            };
            _netEvents.Enqueue(ev);
        }

        /// <summary>
        /// Queues a Connected event. The constructors shown do not subscribe this handler to any
        /// transport event.
        /// </summary>
        public void OnInetPlayerConnected(string clientId, string playerName)
        {
            NetworkEvent ev = new NetworkEvent {
                ClientId = clientId,
                Data = playerName,
                MsgType = NetworkEvent.MessageType.Connected
            };
            _netEvents.Enqueue(ev);
        }
        /// <summary>
        /// The client-side disconnect carries no client id, and the client branch of UnpackMessages
        /// does not use one.
        /// </summary>
        public void OnClientDisconnected()
        {
            NetworkEvent ev = new NetworkEvent {
                ClientId = string.Empty,
                Data = string.Empty,
                MsgType = NetworkEvent.MessageType.Disconnected
            };
            _netEvents.Enqueue(ev);
        }
    }
}
