/*
 * Defines a serializable record pairing an application identifier with a client version string.
 */
using System;

namespace MIMELIO.Net.Discovery
{
	[Serializable]
	public class LanDiscoveryMessage
	{
		public string ApplicationId;
		public string ClientVersion;
	}
}
