namespace MIMELIO.Net
{
    /// <summary>
    /// A LAN-enabled game server i.e. a game that players can connect to with clients. This allows for networked
    /// multi-player games and so forth.
    /// </summary>
    public class LanServer : NetBridge
    {
        /// <summary>
        /// null cannot convert to int, so this binds to the server-mode NetBridge constructor.
        /// InetDirectServer.Instance must exist when it runs.
        /// </summary>
        public LanServer() : base(null, null)
        {
        }

        void Start(string name)
        {
        }

        void Advertise()
        {
        }

        private void StopAdvertising()
        {
        }

        void Stop()
        {
        }
    }
}
