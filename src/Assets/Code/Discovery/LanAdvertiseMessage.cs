/*
 * Serializable record of strings and a port number, with no behavior of its own.
 */
namespace MIMELIO.Net.Discovery
{
	[System.Serializable]
	public class LanAdvertiseMessage
	{
		public string ApplicationId;
		public string ClientVersion;
		public string GameId;
		public string GameName;
		public int Port;
		public string Payload;
	}
}
