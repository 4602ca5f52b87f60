/*
 * Identifies a network service by address and port. Ordering compares addresses ordinally first
 * and ports only when the addresses match, and logs every pair whose addresses differ. Equality
 * requires both fields to match.
 */
using System;
using UnityEngine;

namespace MIMELIO.Net
{
    [Serializable]
    public class ServiceEndpoint : System.IComparable, System.IEquatable<ServiceEndpoint>
    {
        public string address;
        public int port;

        /// <summary>
        /// A null or non-ServiceEndpoint argument returns 1, so it sorts before this endpoint.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            ServiceEndpoint other = obj as ServiceEndpoint;
            if (other == null)
                return 1;

            int result = string.Compare(address, other.address, StringComparison.Ordinal);
            if(result == 0)
            {
                result = port.CompareTo(other.port);
            }
            else
            {
                Debug.LogFormat(@"Compare {0} to {1} result was {2}", address, other.address, result);
            }

            return result;
        }

        public bool Equals(ServiceEndpoint other)
        {
            if (other == null)
                return false;

            // String == compares values ordinally, which matches the ordering CompareTo uses.
            bool result = (address == other.address);
            result = result && (port == other.port);

            return result;
        }
    }
}
