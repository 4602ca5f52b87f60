/*
 * Finds and announces game servers on the local network over UDP, using IPv4 broadcast and IPv6
 * link-local multicast to ff02::1, with every message carried as UTF-8 JSON. AdvertiseServer opens
 * the receiver sockets on ServerPort and DiscoverServers opens them on ClientPort, and each starts
 * a coroutine that resends its datagram every BroadcastInterval seconds. Incoming datagrams arrive
 * on thread-pool callbacks and pass through ProcessReceivedData. In the server role a matching
 * discovery request gets a short burst of adverts sent straight back to the sender, and in the
 * client role an advert is queued for Update, which raises OnServerInformation on the main thread.
 * Both roles share at most one receiver per address family, which is closed only when both roles
 * have stopped or the component is destroyed, after in-flight receives and sends are accounted
 * for.
 */
using System.Collections;
using Concurrent = System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

namespace MIMELIO.Net.Discovery
{
    /// <summary>
    /// Scene singleton: Awake stores the first instance in Instance and destroys the GameObject of
    /// any later copy.
    /// </summary>
    public class LanDiscovery : MonoBehaviour
    {
        /// <summary>
        /// Logging hook that takes a composite format string and its arguments, in the style of
        /// string.Format.
        /// </summary>
        public delegate void LogDelegate(string message, params object[] args);

        /// <summary>
        /// Handler signature for a received advert; the first five values come from the advert's
        /// JSON and remoteAddress is the sender's IP address as text.
        /// </summary>
        public delegate void ServerInformationEvent(string gameId, string gameName, string version, int port,
            string payload, string remoteAddress);

        /// <summary>
        /// Kept after AdvertiseServer so SetAdvertisePayload can change only the payload and
        /// re-serialise the message.
        /// </summary>
        private LanAdvertiseMessage _advertiseMessage;

        /// <summary>
        /// UTF-8 JSON bytes of _advertiseMessage; every broadcast, multicast and directed advert
        /// sends whatever array is here at send time.
        /// </summary>
        private byte[] _advertiseDatagram;

        /// <summary>
        /// JSON text of the discovery request; _discoverDatagram holds the same text as UTF-8 bytes
        /// for sending.
        /// </summary>
        private string _discoverMsg;

        private byte[] _discoverDatagram;

        /// <summary>
        /// Shared IPv6 socket: it receives for both roles and also sends the multicast adverts and
        /// discovery requests.
        /// </summary>
        private UdpReceiverState _v6Receiver;

        /// <summary>
        /// One entry per successful multicast join, holding the group and interface index;
        /// multicast sends loop over these to reach each interface.
        /// </summary>
        private readonly List<IPv6MulticastOption> _v6Senders = new List<IPv6MulticastOption>();

        /// <summary>
        /// Shared IPv4 socket for receiving and for the broadcasts; stays null when its port could
        /// not be bound because the address was in use.
        /// </summary>
        private UdpReceiverState _v4Receiver;

        /// <summary>
        /// Group joined on each interface and used as the multicast target.
        /// </summary>
        private IPAddress _ipv6MulticastGroupAddress;

        /// <summary>
        /// Role flags: the send coroutines loop while their flag is set, and ProcessReceivedData
        /// uses them to decide how to read a datagram.
        /// </summary>
        private bool _isClient;

        private bool _isServer;

        /// <summary>
        /// Coroutine handles, kept so the Stop methods can stop them and the Start methods avoid
        /// running a second copy.
        /// </summary>
        private Coroutine _advertiseTask;

        private Coroutine _discoverTask;

        /// <summary>
        /// Port that server receivers bind to and that discovery requests are sent to.
        /// </summary>
        [SerializeField]
        public int ServerPort;

        /// <summary>
        /// Port that client receivers bind to and that adverts are broadcast to.
        /// </summary>
        [SerializeField]
        public int ClientPort;

        /// <summary>
        /// Seconds between rounds of the advertise and discover loops.
        /// </summary>
        [SerializeField]
        public float BroadcastInterval;

        // Where the broadcast and multicast sends go, for IPv4 and IPv6 alike; empty: 255.255.255.255 and ff02::1.
        [SerializeField]
        public string BroadcastAddress;

        /// <summary>
        /// Evaluated on every send; when set, BroadcastAddress must be an IP literal, and its
        /// address family decides whether BroadcastAdvertisement uses the IPv4 or the IPv6 path.
        /// </summary>
        private IPAddress SendAddress => string.IsNullOrEmpty(BroadcastAddress) ? IPAddress.Broadcast : IPAddress.Parse(BroadcastAddress);

        /// <summary>
        /// Version and application id from the most recent AdvertiseServer or DiscoverServers call;
        /// the server role compares incoming discovery requests against them.
        /// </summary>
        private string _version;

        private string _applicationId;

        /// <summary>
        /// Per-socket state shared between the main thread and the async callbacks; shutdown uses
        /// isStopped, isReceiving and numSends to coordinate with them.
        /// </summary>
        private class UdpReceiverState
        {
            public UdpClient client;
            public IPEndPoint endpoint;
            public bool isStopped;
            /// <summary>
            /// Count of BeginSend calls whose completion has not yet run; each send increments it
            /// before starting and OnSendComplete, or the send's catch block, decrements it.
            /// </summary>
            public int numSends;
            /// <summary>
            /// True while a BeginReceive is outstanding; the receive callbacks clear it when the
            /// receive loop ends.
            /// </summary>
            public bool isReceiving;
        }

        /// <summary>
        /// Async state for one broadcast or multicast send; parentState lets the completion
        /// callback find the socket and the send counter.
        /// </summary>
        private class UdpSendState
        {
            public UdpReceiverState parentState;
            public UdpClient client;
            public IPEndPoint endpoint;
        }

        /// <summary>
        /// Hand-off from the receive callbacks, which run on other threads, to Update on the main
        /// thread.
        /// </summary>
        private readonly Concurrent.ConcurrentQueue<ReceivedAdvert> _receivedAdvertisements =
            new Concurrent.ConcurrentQueue<ReceivedAdvert>();

        private class ReceivedAdvert
        {
            public LanAdvertiseMessage advert;
            public IPEndPoint remoteEndpoint;
        }

        /// <summary>
        /// Async state for a chain of directed adverts to one endpoint; count is how many more
        /// sends follow the current one.
        /// </summary>
        private class DirectedAdvertisementState
        {
            public UdpClient client;
            public IPEndPoint endpoint;
            public int count;
        }

        public static LanDiscovery Instance { get; private set; }

        /// <summary>
        /// Invoked only from Update, so handlers run on the main thread.
        /// </summary>
        public ServerInformationEvent OnServerInformation;

        public LogDelegate Log;

        private void Awake()
        {
            if (Instance != null)
            {
                // Log is invoked only if a handler is already assigned.
                Log?.Invoke("ERROR: Multiple instances of LanDiscovery - there should be only one.");
                Destroy(gameObject);

                return;
            }

            Instance = this;

            // Set here because StartIPv6Receiver reads it through BindIPv6Endpoint when it joins
            // the group.
            _ipv6MulticastGroupAddress = IPAddress.Parse("FF02::1");
        }

        // Update is called once per frame
        private void Update()
        {
            // Draining only the count seen on entry stops adverts that arrive while handlers run
            // from keeping Update in the loop; they wait for the next frame.
            var numDequeuesRemaining = _receivedAdvertisements.Count;
            while (numDequeuesRemaining > 0 && _receivedAdvertisements.TryDequeue(out ReceivedAdvert item))
            {
                numDequeuesRemaining--;
                // The address comes from the datagram's sender, so a listener pairs it with
                // advert.Port to reach the server.
                OnServerInformation?.Invoke(item.advert.GameId, item.advert.GameName, item.advert.ClientVersion, item.advert.Port, item.advert.Payload, item.remoteEndpoint.Address.ToString());
            }
        }

        private void ShutdownAllSendersAndReceivers()
        {
            if (_v6Receiver != null)
            {
                // The flag is set before Close so that the callbacks Close triggers return early
                // rather than calling EndReceive or EndSend on a closed socket.
                _v6Receiver.isStopped = true;
                _v6Receiver.client.Close();
                // Blocks the calling thread until the receive callback has cleared isReceiving and
                // every in-flight send has decremented numSends.
                while (_v6Receiver.isReceiving || _v6Receiver.numSends > 0)

                {
                }
            }
            
            _v6Receiver = null;
            // The joins belong to the closed IPv6 socket, and BroadcastAdvertisement dereferences
            // _v6Receiver for every entry, so the list is cleared together with the receiver.
            _v6Senders.Clear();

            if (_v4Receiver != null)
            {
                _v4Receiver.isStopped = true;
                _v4Receiver.client.Close();
                while (_v4Receiver.isReceiving || _v4Receiver.numSends > 0)

                {
                }
            }

            _v4Receiver = null;
        }

        private void OnDestroy()
        {
            ShutdownAllSendersAndReceivers();
        }

        /// <summary>
        /// Starts or continues the server role. It returns true when at least one receiver is open,
        /// and rebuilds the advert datagram even when advertising is already running, so the next
        /// round sends the new message.
        /// </summary>
        public bool AdvertiseServer(string version, string applicationId, string gameId, string gameName, int port, string payload)
        {
            _version = version;
            _applicationId = applicationId;

            // Construct the message to send
            _advertiseMessage = new LanAdvertiseMessage()
            {
                ClientVersion = version,
                ApplicationId = applicationId,
                GameId = gameId,
                GameName = gameName,
                Port = port,
                Payload = payload
            };
            var jsonPayload = JsonUtility.ToJson(_advertiseMessage);
            _advertiseDatagram = Encoding.UTF8.GetBytes(jsonPayload);

            // Prepare the port and address to listen on for incoming 'advertiseable games' discovery messages
            bool isIpv4 = false;
            try
            {
                // Either check can fail; a failed check leaves its flag false.
                isIpv4 = Socket.OSSupportsIPv4;
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Failed checking for IPv4 Support: {0}", ex.Message);
            }
            bool isIpv6 = false;
            try
            {
                isIpv6 = Socket.OSSupportsIPv6;
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Failed checking for IPv6 Support: {0}", ex.Message);
            }
            bool startedSuccessfully = false;
            // Both families are attempted if both are supported or if neither check succeeded; for
            // example, IPv4 true and IPv6 false opens only the IPv4 receiver.
            if (isIpv6 || !isIpv4)
            {
                // The Start call is on the left of the || so it runs even when an earlier receiver
                // already succeeded.
                startedSuccessfully = StartIPv6Receiver(ServerPort) || startedSuccessfully;
            }

            if (isIpv4 || !isIpv6)
            {
                startedSuccessfully = StartIPv4Receiver(ServerPort) || startedSuccessfully;
            }
            
            if (startedSuccessfully)
            {
                _isServer = true;
                // A second AdvertiseServer call reuses the running coroutine, which picks up the
                // new datagram on its next round.
                if (_advertiseTask == null)
                {
                    _advertiseTask = StartCoroutine(AdvertiseServiceCoRoutine());
                }
            }

            return startedSuccessfully;
        }

        /// <summary>
        /// Needs an earlier AdvertiseServer call, because _advertiseMessage is null until then.
        /// </summary>
        public void SetAdvertisePayload(string payload)
        {
            _advertiseMessage.Payload = payload;
            var jsonPayload = JsonUtility.ToJson(_advertiseMessage);
            _advertiseDatagram = Encoding.UTF8.GetBytes(jsonPayload);
        }

        /// <summary>
        /// Ends only the server role; the shared sockets are closed only if the client role is also
        /// inactive.
        /// </summary>
        public void StopAdvertising()
        {
            if (_isServer)
            {
                _isServer = false;

                if (_advertiseTask != null)
                {
                    StopCoroutine(_advertiseTask);
                    _advertiseTask = null;
                }

                if (!_isServer && !_isClient)
                {
                    ShutdownAllSendersAndReceivers();
                }
            }
        }

        /// <summary>
        /// Client counterpart of AdvertiseServer: it builds the discovery request and opens
        /// receivers on ClientPort.
        /// </summary>
        public bool DiscoverServers(string applicationId, string version)
        {
            LanDiscoveryMessage discoveryMessage = new LanDiscoveryMessage()
            {
                ApplicationId = applicationId,
                ClientVersion = version
            };

            // These overwrite the values that AdvertiseServer set, so when both roles run in one
            // instance the last call decides what discovery requests must match.
            _version = version;
            _applicationId = applicationId;
            _discoverMsg = JsonUtility.ToJson(discoveryMessage);
            _discoverDatagram = Encoding.UTF8.GetBytes(_discoverMsg);

            // Prepare the port and address to listen on for 'advertiseable games' broadcasts
            bool isIpv4 = false;
            try
            {
                isIpv4 = Socket.OSSupportsIPv4;
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Failed checking for IPv4 Support: {0}", ex.Message);
            }
            bool isIpv6 = false;
            try
            {
                isIpv6 = Socket.OSSupportsIPv6;
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Failed checking for IPv6 Support: {0}", ex.Message);
            }
            bool startedSuccessfully = false;
            if (isIpv6 || !isIpv4)
            {
                // A receiver that is already open keeps the port it was first bound to; only a
                // missing receiver is opened here on ClientPort.
                startedSuccessfully = StartIPv6Receiver(ClientPort) || startedSuccessfully;
            }

            if (isIpv4 || !isIpv6)
            {
                startedSuccessfully = StartIPv4Receiver(ClientPort) || startedSuccessfully;
            }
            
            if (startedSuccessfully)
            {
                _isClient = true;
                if (_discoverTask == null)
                {
                    _discoverTask = StartCoroutine(DiscoverServiceCoRoutine());
                }
            }

            return startedSuccessfully;
        }

        /// <summary>
        /// Ends only the client role, mirroring StopAdvertising.
        /// </summary>
        public void StopDiscovery()
        {
            if (_isClient)
            {
                _isClient = false;

                if (_discoverTask != null)
                {
                    StopCoroutine(_discoverTask);
                    _discoverTask = null;
                }

                if (!_isServer && !_isClient)
                {
                    ShutdownAllSendersAndReceivers();
                }
            }
        }

        /// <summary>
        /// Sends the advert to one endpoint and, through OnSendDirectedAdvertisementComplete,
        /// repeats it count more times over the same socket; a count of 3 gives 4 datagrams.
        /// </summary>
        private void SendDirectedAdvertisement(IPEndPoint target, int count, UdpClient sendClient = null)
        {
            if (target.Address.IsIPv4MappedToIPv6)
            {
                // Unmapping lets the new socket below be created in the IPv4 family to match the
                // target.
                target = new IPEndPoint(target.Address.MapToIPv4(), target.Port);
            }
            
            if (sendClient == null)
            {
                // A dedicated socket, separate from the receivers and not counted in any numSends;
                // the completion chain closes it.
                sendClient = new UdpClient(target.AddressFamily);

                try
                {
                    // Connecting fixes the destination so BeginSend needs no endpoint; a failure
                    // is logged and the send below is still tried.
                    sendClient.Connect(target);
                }
                catch (SocketException ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }
                catch (Exception ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }

            var state = new DirectedAdvertisementState() {
                client = sendClient, endpoint = target, count = count
            };
            try
            {
                sendClient.BeginSend(_advertiseDatagram, _advertiseDatagram.Length, OnSendDirectedAdvertisementComplete, state);
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Failed to send directed advertisement to {0} over {1}", target, sendClient.Client.LocalEndPoint);
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// The target's address family picks the socket: an IPv6 target fans out to every joined
        /// interface through the IPv6 receiver, and an IPv4 target goes out once through the IPv4
        /// receiver.
        /// </summary>
        private void BroadcastAdvertisement(IPEndPoint target)
        {
            if (target.AddressFamily == AddressFamily.InterNetworkV6)
            {
                foreach (var v6Send in _v6Senders)
                {
                    // A link-local multicast address needs a scope, so the interface index is
                    // appended, for example ff02::1%4, to send on that interface.
                    string newTargetString = target.Address + "%" + v6Send.InterfaceIndex;

                    IPAddress newTargetAddress = IPAddress.Parse(newTargetString);
                    IPEndPoint newTargetEndpoint = new IPEndPoint(newTargetAddress, target.Port);

                    // The check confirms that the parsed address kept the scope suffix.
                    if (!newTargetAddress.ToString().Contains("%"))
                    {
                        Log?.Invoke("WARNING: Failed to add interface index {0} to target address (group {1}). New target = '{2}'", v6Send.InterfaceIndex, v6Send.Group, newTargetString);
                    }

                    UdpSendState state = new UdpSendState() { parentState = _v6Receiver, client = null, endpoint = newTargetEndpoint };
                    try
                    {
                        // The counter rises before BeginSend so that a shutdown starting now waits
                        // for this send's callback; the catch undoes it if BeginSend throws.
                        Interlocked.Increment(ref _v6Receiver.numSends);
                        _v6Receiver.client.BeginSend(_advertiseDatagram, _advertiseDatagram.Length, newTargetEndpoint, OnSendComplete, state);
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Decrement(ref _v6Receiver.numSends);
                        Log?.Invoke("ERROR: Failed to send advertisement to {0} over {1}", target, _v6Receiver.client.Client.LocalEndPoint);
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            else if (target.AddressFamily == AddressFamily.InterNetwork)
            {
                if (_v4Receiver != null)
                {
                    UdpSendState state = new UdpSendState() { parentState = _v4Receiver, client = null, endpoint = target };
                    try
                    {
                        Interlocked.Increment(ref _v4Receiver.numSends);
                        _v4Receiver.client.BeginSend(_advertiseDatagram, _advertiseDatagram.Length, target, OnSendComplete, state);
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Decrement(ref _v4Receiver.numSends);
                        Log?.Invoke("ERROR: Failed to send advertisement to {0} over {1}", target, _v4Receiver.client.Client.LocalEndPoint);
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
                else
                {
                    Log?.Invoke("Can't send advertise over v4: no receiver.");
                }
            }
        }

        /// <summary>
        /// Server send loop: an optional multicast round plus one broadcast per interval, both
        /// aimed at ClientPort where discovering clients listen.
        /// </summary>
        IEnumerator AdvertiseServiceCoRoutine()
        {
            while (_isServer)
            {
                // Multicast happens only when no BroadcastAddress is set and at least one
                // interface joined the group.
                if (_v6Senders.Count > 0 && string.IsNullOrEmpty(BroadcastAddress))
                {
                    _ipv6MulticastGroupAddress = IPAddress.Parse("ff02::1");
                    IPEndPoint multicastEndpoint = new IPEndPoint(_ipv6MulticastGroupAddress, ClientPort);
                    BroadcastAdvertisement(multicastEndpoint);
                }

                // With no BroadcastAddress this is the IPv4 limited broadcast; a configured IPv6
                // address instead takes the per-interface path in BroadcastAdvertisement.
                IPEndPoint broadcastEndpoint = new IPEndPoint(SendAddress, ClientPort);
                BroadcastAdvertisement(broadcastEndpoint);

                // WaitForSeconds uses scaled game time; an interval of zero still yields once per
                // round.
                yield return new WaitForSeconds(BroadcastInterval);
            }
        }
        
        /// <summary>
        /// Sends the discovery request to the multicast group on each joined interface at
        /// ServerPort; it does nothing when no interface joined.
        /// </summary>
        void MulticastIPv6Discover()
        {
            foreach (var v6Send in _v6Senders)
            {
                string newTargetString = _ipv6MulticastGroupAddress.ToString() + "%" + v6Send.InterfaceIndex;

                IPAddress newTargetAddress = IPAddress.Parse(newTargetString);
                IPEndPoint newTargetEndpoint = new IPEndPoint(newTargetAddress, ServerPort);

                if (!newTargetAddress.ToString().Contains("%"))
                {
                    Log?.Invoke("Failed to add interface index {0} to target address (group {1}). New target = '{2}'", v6Send.InterfaceIndex, v6Send.Group, newTargetString);
                }
                UdpSendState state = new UdpSendState() { parentState = _v6Receiver, client = null, endpoint = newTargetEndpoint };
                try
                {
                    Interlocked.Increment(ref _v6Receiver.numSends);
                    _v6Receiver.client.BeginSend(_discoverDatagram, _discoverDatagram.Length, newTargetEndpoint, OnSendComplete, state);
                }
                catch (Exception ex)
                {
                    Interlocked.Decrement(ref _v6Receiver.numSends);
                    Log?.Invoke("ERROR: Failed to send discover to {0} over {1}", newTargetEndpoint, _v6Receiver.client.Client.LocalEndPoint);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sends one discovery broadcast to SendAddress at ServerPort through the given receiver's
        /// socket, counted in its numSends.
        /// </summary>
        void SendDiscoveryTo(UdpReceiverState v4Receiver)
        {
            IPEndPoint broadcastEndpoint = new IPEndPoint(SendAddress, ServerPort);
            UdpSendState state = new UdpSendState() { parentState = v4Receiver, client = null, endpoint = broadcastEndpoint };
            try
            {
                Interlocked.Increment(ref v4Receiver.numSends);
                v4Receiver.client.BeginSend(_discoverDatagram, _discoverDatagram.Length, broadcastEndpoint, OnSendComplete, state);
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref v4Receiver.numSends);
                Log?.Invoke("ERROR: Failed to send advertisement to {0} over {1}", broadcastEndpoint, v4Receiver.client.Client.LocalEndPoint);
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Client send loop: the same structure as the advertise loop, but the discovery datagram
        /// goes to ServerPort.
        /// </summary>
        IEnumerator DiscoverServiceCoRoutine()
        {
            while (_isClient)
            {
                // A configured BroadcastAddress turns off IPv6 multicast discovery.
                if (string.IsNullOrEmpty(BroadcastAddress))
                    MulticastIPv6Discover();

                IPEndPoint broadcastEndpoint = new IPEndPoint(SendAddress, ServerPort);

                // The IPv4 receiver can be null after an address-in-use bind, so the IPv4
                // broadcast is skipped then.
                if (_v4Receiver != null)
                {
                    UdpSendState state = new UdpSendState() { parentState = _v4Receiver, client = null, endpoint = broadcastEndpoint };
                    try
                    {
                        Interlocked.Increment(ref _v4Receiver.numSends);
                        _v4Receiver.client.BeginSend(_discoverDatagram, _discoverDatagram.Length, broadcastEndpoint, OnSendComplete, state);
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Decrement(ref _v4Receiver.numSends);
                        Log?.Invoke("ERROR: Failed to send advertisement to {0} over {1}", broadcastEndpoint, _v4Receiver.client.Client.LocalEndPoint);
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }

                yield return new WaitForSeconds(BroadcastInterval);
            }
        }


        /// <summary>
        /// Joins the group on interface ifIndex and records the join for later sends; the endpoint
        /// parameter is not read.
        /// </summary>
        void BindIPv6Endpoint(IPEndPoint endpoint, long ifIndex)
        {
            IPv6MulticastOption mcastOp = new IPv6MulticastOption(_ipv6MulticastGroupAddress, ifIndex);
            IPAddress group = mcastOp.Group;
            long idx = mcastOp.InterfaceIndex;

            try
            {
                // The caller passes one call per multicast and unicast address of an interface, so
                // the same ifIndex can come several times; only joins that succeed add an entry.
                _v6Receiver.client.JoinMulticastGroup((int) ifIndex, group);
                _v6Senders.Add(mcastOp);
            }
            catch (ArgumentException ex)
            {
                Log?.Invoke("Failed to join multicast group when setting up UDP multicast receiver: <color=\"yellow\">{0}</color>\nMessage: <color=\"yellow\">{1}</color>\n{2}", ex.Source, ex.Message, ex.StackTrace);
            }
            catch (SocketException ex)
            {
                Log?.Invoke("Failed to join multicast group {0} {1} when setting up UDP multicast receiver: <color=\"yellow\">{2}</color>\nMessage: <color=\"yellow\">{3}</color>\n{4}", 
                    group, ifIndex, ex.Source, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared IPv6 socket if none exists. It returns false only when binding fails;
        /// if the socket is already open it returns true without rebinding.
        /// </summary>
        bool StartIPv6Receiver(int port)
        {
            bool success = true;
            if (_v6Receiver == null)
            {
                Log?.Invoke("Opening UDP receiver on port {0}", port);
                
                IPEndPoint endPoint = new IPEndPoint(IPAddress.IPv6Any, port);
                UdpClient client = new UdpClient(AddressFamily.InterNetworkV6) 
                { 
                    ExclusiveAddressUse = false,
                    EnableBroadcast = true,
                };
                try
                {
                    // ReuseAddress is set before Bind so that other sockets can bind the same
                    // port.
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                }
                catch (Exception ex)
                {
                    Log?.Invoke("ERROR: Failed to set reuse address socket option: {0}", ex.Message);
                }

                try
                {
                    // Binding to IPv6Any on the port receives datagrams addressed to any local
                    // IPv6 address, including joined groups.
                    client.Client.Bind(endPoint);
                }
                catch (SocketException ex)
                {
                    Log?.Invoke("ERROR: Failed binding IPv6 endpoint at {0}:{1} : {2}", endPoint.Address, endPoint.Port, ex.Message);
                    return false;
                }
                _v6Receiver = new UdpReceiverState() {
                    client = client, endpoint = endPoint, isStopped = false, numSends = 0, isReceiving = false
                };

                // Only interfaces that are up, support IPv6 and support multicast get the group
                // joined.
                NetworkInterface[] cards = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < cards.Length; ++i)
                {
                    NetworkInterface card = cards[i];
                    if (!card.Supports(NetworkInterfaceComponent.IPv6))
                        continue;
                    if (!card.SupportsMulticast)
                        continue;
                    if (card.OperationalStatus != OperationalStatus.Up)
                        continue;

                    IPInterfaceProperties ipProperties = card.GetIPProperties();

                    // The OS interface index from the IPv6 properties is preferred; every fallback
                    // uses the one-based array position, so the third card (i = 2) becomes index
                    // 3.
                    long ifIndex = i;
                    try
                    {
                        IPv6InterfaceProperties v6Properties = ipProperties.GetIPv6Properties();
                        if (v6Properties != null)
                        {
                            ifIndex = v6Properties.Index;
                        }
                        else
                        {
                            Log?.Invoke("WARNING: GetIPv6Properties returned null");
                            ifIndex = i + 1;
                        }
                    }
                    catch (System.NotImplementedException)
                    {
                        Log?.Invoke("WARNING: GetIPv6Properties is not implemented on this platform. Attempting to use index into GetAllNetworkInterfaces array instead.");
                        ifIndex = i + 1;
                    }
                    catch (NetworkInformationException ex)
                    {
                        Log?.Invoke("WARNING: Failed to get NIC IPv6 properties for {0}: {1}", card.Name, ex.Message);
                        ifIndex = i + 1;
                    }
                    catch (Exception ex)
                    {
                        Log?.Invoke("WARNING: Failed to get IPv6 properties for {0}: {1}", card.Name, ex.Message);
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                        ifIndex = i + 1;
                    }

                    // Non-loopback IPv6 addresses, multicast or unicast, each trigger a join
                    // attempt on this interface.
                    foreach (MulticastIPAddressInformation mcastInfo in ipProperties.MulticastAddresses)
                    {
                        if (mcastInfo.Address.AddressFamily != AddressFamily.InterNetworkV6)
                            continue;
                        if (IPAddress.IsLoopback(mcastInfo.Address))
                            continue;

                        Log?.Invoke("Binding multicast address {0} port {1} on interface {2}", mcastInfo.Address, port, ifIndex);
                        IPEndPoint addrEndpoint = new IPEndPoint(mcastInfo.Address, port);
                        BindIPv6Endpoint(addrEndpoint, ifIndex);
                    }

                    foreach (UnicastIPAddressInformation ucastInfo in ipProperties.UnicastAddresses)
                    {
                        if (ucastInfo.Address.AddressFamily != AddressFamily.InterNetworkV6)
                            continue;
                        if (IPAddress.IsLoopback(ucastInfo.Address))
                            continue;

                        Log?.Invoke("Binding unicast address {0} port {1} on interface {2}", ucastInfo.Address, port, ifIndex);
                        IPEndPoint addrEndpoint = new IPEndPoint(ucastInfo.Address, port);
                        BindIPv6Endpoint(addrEndpoint, ifIndex);
                    }
                }

                // Set before BeginReceive so that a shutdown starting now waits for the callback;
                // reset if BeginReceive throws.
                _v6Receiver.isReceiving = true;

                Debug.Log("Starting async v6 receive");

                try
                {
                    _v6Receiver.client.BeginReceive(OnReceiveIPv6Data, _v6Receiver);
                }
                catch (Exception ex)
                {
                    Log?.Invoke("ERROR: Failed to start IPv6 receive: {0}", ex.Message);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    _v6Receiver.isReceiving = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Opens the shared IPv4 socket if none exists. An address-in-use failure still counts as
        /// success and leaves _v4Receiver null, while any other construction error returns false.
        /// </summary>
        bool StartIPv4Receiver(int port)
        {
            bool success = true;
            if (_v4Receiver == null)
            {
                Log?.Invoke("Opening IPv4 UDP receiver on port {0}", port);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, port);
                UdpClient client = null;

                try
                {
                    // This UdpClient constructor binds immediately, so the options that follow are
                    // set on an already-bound socket.
                    client = new UdpClient(endPoint);
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.EnableBroadcast = true;
                }
                catch(SocketException ex)
                {
                    // Treated as non-fatal because the IPv6 socket may already hold the port;
                    // without an IPv4 receiver, IPv4 sends are skipped.
                    if (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        Log?.Invoke("Failed to open v4 receiver: address already in use (possibly by IPv6).");
                        client = null;
                    }
                    else
                    {
                        success = false;
                        Log?.Invoke("ERROR: Failed to construct IPv4 UdpClient ({0}): {1}", ex.SocketErrorCode, ex.Message);
                    }
                }
                catch(Exception ex)
                {
                    success = false;
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }

                if (client != null)
                {
                    _v4Receiver = new UdpReceiverState()
                    {
                        client = client,
                        endpoint = endPoint,
                        isStopped = false
                    };
                    try
                    {
                        // If BeginReceive throws, the receiver stays set and the method still
                        // returns true.
                        _v4Receiver.client.BeginReceive(OnReceiveData, _v4Receiver);
                    }
                    catch (SocketException ex)
                    {
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                    catch (Exception ex)
                    {
                        Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            
            return success;
        }

        /// <summary>
        /// Runs on a thread-pool thread each time a datagram arrives or the socket closes, and
        /// re-arms itself to keep one receive outstanding.
        /// </summary>
        private void OnReceiveIPv6Data(IAsyncResult result)
        {
            UdpReceiverState state = (UdpReceiverState)result.AsyncState;
            // Closing the socket completes the pending receive; clearing isReceiving here lets the
            // shutdown wait end.
            if (state.isStopped)
            {
                Debug.Log("Received v6 data, but stopped");
                state.isReceiving = false;
                return;
            }

            byte[] datagram = null;

            // Setup an endpoint with the input address and port.
            IPEndPoint remoteEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);
            if (result.IsCompleted)
            {
                if (state.isStopped)
                {
                    datagram = null;
                    return;
                }

                // Obtain reference to the socket that spawned this callback via AsyncState property
                UdpClient client = state.client;

                // Initialize a new endpoint to be updated to the remote endpoint that connects to the server socket. Using 'Any' will work, but not explicitly.
                remoteEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);
                IPEndPoint boundEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);

                // Receive datagram broadcast by the server attempting to connect to this socket.
                try
                {
                    // EndReceive replaces remoteEndpoint with the sender's address and port, which
                    // ProcessReceivedData uses as the reply target.
                    datagram = client.EndReceive(result, ref remoteEndpoint);
                }
                catch (SocketException ex)
                {
                    Log?.Invoke("ERROR: Error receiving data via {0}", boundEndpoint);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    datagram = null;
                }
                catch (Exception ex)
                {
                    Log?.Invoke("ERROR: Error receiving data via {0}", boundEndpoint);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    datagram = null;
                }
            }
            else
            {
                Log?.Invoke("Receive result: not completed.");
            }

            // Any failed receive ends the loop for this socket; no further BeginReceive is issued,
            // so the socket stops listening.
            if (datagram == null)
            {
                state.isReceiving = false;
                return;
            }

            // Reset read state so that the thread can use the socket again, and stop blocking.
            try
            {
                // The next receive is armed before processing so that datagrams arriving meanwhile
                // are read.
                state.client.BeginReceive(OnReceiveIPv6Data, state);
            }
            catch (SocketException ex)
            {
                state.isReceiving = false;
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            catch (Exception ex)
            {
                state.isReceiving = false;
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            ProcessReceivedData(remoteEndpoint, datagram);
        }
        
        /// <summary>
        /// IPv4 counterpart of OnReceiveIPv6Data with the same stop, end and re-arm sequence.
        /// </summary>
        private void OnReceiveData(IAsyncResult result)
        {
            UdpReceiverState state = (UdpReceiverState)result.AsyncState;
            if (state.isStopped)
            {
                state.isReceiving = false;
                return;
            }
            

            byte[] datagram = null;

            // Setup an endpoint with the input address and port.
            IPEndPoint remoteEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);
            if (result.IsCompleted)
            {
                if (state.isStopped)
                {
                    datagram = null;
                    return;
                }

                // Obtain reference to the socket that spawned this callback via AsyncState property
                UdpClient client = state.client;

                // Initialize a new endpoint to be updated to the remote endpoint that connects to the server socket. Using 'Any' will work, but not explicitly.
                remoteEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);
                IPEndPoint boundEndpoint = new IPEndPoint(state.endpoint.Address, state.endpoint.Port);

                // Receive datagram broadcast by the server attempting to connect to this socket.
                try
                {
                    datagram = client.EndReceive(result, ref remoteEndpoint);
                }
                catch (SocketException ex)
                {
                    Log?.Invoke("ERROR: Error receiving data via {0}", boundEndpoint);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    datagram = null;
                }
                catch (Exception ex)
                {
                    Log?.Invoke("ERROR: Error receiving data via {0}", boundEndpoint);
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    datagram = null;
                }
            }
            else
            {
                Log?.Invoke("Receive result: not completed.");
            }

            if (datagram == null)
            {
                state.isReceiving = false;
                return;
            }

            // Reset read state so that the thread can use the socket again, and stop blocking.
            try
            {
                state.client.BeginReceive(OnReceiveData, state);
            }
            catch (SocketException ex)
            {
                state.isReceiving = false;
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            catch (Exception ex)
            {
                state.isReceiving = false;
                Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            ProcessReceivedData(remoteEndpoint, datagram);
        }

        /// <summary>
        /// Runs on the receive callback thread. The server role answers discovery requests, and the
        /// client role queues adverts for the main thread.
        /// </summary>
        private void ProcessReceivedData(IPEndPoint remoteEndpoint, byte[] data)
        {
            // Refuse requests from anything other than LAN local addresses
            if (!NetUtils.IsLanIP(remoteEndpoint.Address))
            {
                Log?.Invoke("Ignoring request from non link-local {0}", remoteEndpoint.Address);
                return;
            }

            if (_isServer)
            {
                LanDiscoveryMessage msg = null;
                try
                {
                    // JsonUtility fills only the fields present in the JSON, so this can yield a
                    // message whose fields are null or empty.
                    msg = JsonUtility.FromJson<LanDiscoveryMessage>(Encoding.UTF8.GetString(data));
                }
                catch (Exception ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    msg = null;
                }

                if (msg != null)
                {
                    // Only requests with exactly the same version and application id get a reply;
                    // any other request is answered with nothing.
                    if (msg.ClientVersion == _version && msg.ApplicationId == _applicationId)
                    {
                        // The reply goes to the request's source endpoint, which is the client's
                        // receiver socket, since discovery is sent from that socket; 3 means four
                        // datagrams in total.
                        SendDirectedAdvertisement(remoteEndpoint, 3);
                    }

                    // While the server role is active, any datagram that parses to a message
                    // returns here, matching or not, so it does not reach the client branch.
                    return;
                }
            }

            if (_isClient)
            {
                LanAdvertiseMessage msg = null;
                try
                {
                    // No version or application check is made on adverts; Update forwards each
                    // queued one to OnServerInformation.
                    msg = JsonUtility.FromJson<LanAdvertiseMessage>(Encoding.UTF8.GetString(data));
                }
                catch (Exception ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                    msg = null;
                }

                if (msg != null)
                {
                    ReceivedAdvert adv = new ReceivedAdvert()
                    {
                        advert = msg,
                        remoteEndpoint = remoteEndpoint
                    };
                    _receivedAdvertisements.Enqueue(adv);
                }
            }
        }

        /// <summary>
        /// Completion for broadcast and multicast sends; every path with a parentState decrements
        /// numSends exactly once, which the shutdown wait relies on.
        /// </summary>
        private void OnSendComplete(IAsyncResult result)
        {
            UdpSendState state = (UdpSendState)result.AsyncState;
            // After shutdown starts, EndSend is skipped and only the counter is released.
            if (state.parentState != null && state.parentState.isStopped)
            {
                Interlocked.Decrement(ref state.parentState.numSends);
                return;
            }

            UdpClient client = state.client;
            // Each shown send sets parentState, so the receiver's socket is the one that started
            // the send.
            if (state.parentState != null)
            {
                client = state.parentState.client;
            }
            try
            {
                client.EndSend(result);
            }
            catch (SocketException ex)
            {
                Log?.Invoke("ERROR: Error multicast sending to {0} via <color=\"yellow\">{1}</color>: {2}\n{3}", state.endpoint, client.Client.LocalEndPoint, ex.Message, ex.StackTrace);
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Error multicast sending to {0}: <color=\"yellow\">{1}</color>\n{2}", state.endpoint, ex.Message, ex.StackTrace);
            }

            if (state.parentState != null)
            {
                Interlocked.Decrement(ref state.parentState.numSends);
            }

        }
        /// <summary>
        /// Drives the directed-advert chain: each completion either starts the next send on the
        /// same connected socket or closes it.
        /// </summary>
        private void OnSendDirectedAdvertisementComplete(IAsyncResult result)
        {
            DirectedAdvertisementState state = (DirectedAdvertisementState)result.AsyncState;
            int numSent;
            try
            {
                numSent = state.client.EndSend(result);
            }
            catch (SocketException ex)
            {
                Log?.Invoke("ERROR: Error sending directed advertisement to {0} via {1}: <color=\"yellow\">{2}</color>\n{3}", state.endpoint, state.client.Client.LocalEndPoint, ex.Message, ex.StackTrace);
                numSent = 0;
            }
            catch (Exception ex)
            {
                Log?.Invoke("ERROR: Error sending directed advertisement to {0}: <color=\"yellow\">{1}</color>\n{2}", state.endpoint, ex.Message, ex.StackTrace);
                numSent = 0;
            }

            // The chain continues only while sends write bytes and count is above zero; from count
            // 3 the sends go 3, 2, 1, 0 and the socket is then closed.
            if ((numSent > 0) && (state.count > 0))
            {
                SendDirectedAdvertisement(state.endpoint, state.count - 1, state.client);
            }
            else
            {
                try
                {
                    // Closing here releases the dedicated socket from SendDirectedAdvertisement.
                    state.client.Close();
                    state.client = null;
                    state.endpoint = null;
                }
                catch (SocketException ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }
                catch (Exception ex)
                {
                    Log?.Invoke("EXCEPTION: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
        }
    }
}
