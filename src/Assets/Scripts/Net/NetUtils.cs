/*
 * Frames and unframes JSON messages for the network link and answers questions about this
 * machine's own network addresses. PackMessage serializes a payload with JsonUtility and, for
 * protocol 1, puts a four-byte header in front of it: a version byte, then a 20-bit length.
 * NextIncomingMessage peeks that header in a ReceiveBuffer and waits until the whole payload has
 * arrived. Only then does it consume and parse the payload; bare legacy JSON that starts with '{'
 * goes to NextIncomingMessageV123 instead. IsLanIP, CheckMask and
 * EnumerateActiveInterfaceAddresses query local interfaces through NetworkInterface, and IsLanIP
 * relies on CheckMask for the subnet comparison.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Net
{
    public static class NetUtils
    {
        /// <summary>
        /// Equals the version byte that PackMessage writes into version-1 frames.
        /// </summary>
        public const int CURRENT_PROTOCOL_VERSION = 1;

        public enum FlagsV1 : int
        {
            Compressed = 0x01
        }

        /// <summary>
        /// Largest payload length the reader accepts. PackMessage also uses it as the 0xFFFF mask
        /// that keeps the low 16 bits of the length.
        /// </summary>
        public const int MAX_PACKET_SIZE = 65535;
        
        /// <summary>
        /// Returns the next complete message from the buffer as T, or null when no full message is
        /// there yet. A null from the framed path consumes nothing, so the caller can call again
        /// once more bytes arrive. Throws FormatException for an unknown version byte or an
        /// oversize length.
        /// </summary>
        public static T NextIncomingMessage<T>(ReceiveBuffer buffer) where T : class
        {
            if (buffer == null)
            {
                // A null buffer is logged and reported as "no message" instead of throwing.
                Debug.LogErrorFormat("No buffer");
                return null;
            }
            if (buffer.Length == 0) return null;
            // This check also runs before the legacy branch, so bare JSON is only examined once at
            // least four bytes are buffered.
            if (buffer.Length < 4) return null; // Need at least v1 header length

            var peek = buffer.Peek(4);
            // The first byte selects the framing: 1 means a length-prefixed frame, and 123 (the
            // '{' byte, 0x7b) means bare JSON.
            var protoVersion = peek[0];
            switch (protoVersion)
            {
                case 123:
                    // Old protocol V0 just json without framing
                    return NextIncomingMessageV123<T>(buffer);
                case 1:
                    // header is
                    // PV Flags PL_High PL_Low
                    // Zero the version so we only get the flags and length together
                    peek[0] = 0;
                    // Byte 1 holds flags in its high nibble and bits 16 to 19 of the length in its
                    // low nibble. The mask keeps only the length bits.
                    peek[1] &= 0x0f; // blanks out 0xp0 version/flags
                    // BitConverter uses the machine's byte order, the same order PackMessage
                    // writes with BitConverter.GetBytes. Example on a little-endian machine:
                    // header 01 00 2A 00 gives 0x002A = 42, plus (0 << 16), so 42 payload bytes.
                    uint payloadLength = BitConverter.ToUInt16(peek, 2);
                    payloadLength += ((uint)peek[1]) << 16;
                    // 20 bit payload length field
                    if (payloadLength > MAX_PACKET_SIZE)
                    {
                        // Any nonzero low nibble in byte 1 makes the length at least 65536, so
                        // such a frame always ends here.
                        throw new FormatException("Invalid packet size " + payloadLength);
                    }

                    // For a 42-byte payload at least 46 bytes must be buffered. Otherwise nothing
                    // is consumed and null tells the caller to wait.
                    if (buffer.Length - 4 < payloadLength)
                    {
                        // Not enough buffer
                        return null;
                    }
                    // We have enough
                    buffer.Skip(4);
                    byte[] foundBytes = buffer.Read((int)payloadLength);
                    T result = null;
                    // parse message
                    var message = Encoding.UTF8.GetString(foundBytes, 0, (int)payloadLength);
                    // Header and payload are already consumed at this point, so an exception from
                    // parsing leaves those bytes removed.
                    result = JsonUtility.FromJson<T>(message);
                    return result;
                default:
                    throw new FormatException("Invalid protocol version " + protoVersion);
            }
        }
        
        /// <summary>
        /// Serializes message with JsonUtility and returns the bytes to send. The default 0xff and
        /// the value 0x01 both produce a version-1 frame, and 0x7b produces bare UTF-8 JSON for the
        /// legacy reader. Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] PackMessage<T>(T message, byte protoVersion = 0xff) where T : class
        {
            if (protoVersion == 0xff || protoVersion == 0x01)
            {
                var messageSerialized = UnityEngine.JsonUtility.ToJson(message);
                
                // The header holds the UTF-8 byte count, not the character count; multi-byte
                // characters make the two differ.
                var messageLen = Encoding.UTF8.GetByteCount(messageSerialized);

                Byte ver = 0x01;
                Byte flags = 0;
                // Four header bytes, then the payload, which is encoded directly starting at
                // offset 4.
                byte[] buffer = new byte[messageLen + 4];
                // write message into position 4 in buffer
                Encoding.UTF8.GetBytes(messageSerialized, 0, messageSerialized.Length, buffer, 4);

                // write header
                buffer[0] = ver;
                // Length bits 16 and up go in the low nibble, OR-ed with the flags (always 0
                // here). A payload over 65535 bytes gives a nonzero nibble, which
                // NextIncomingMessage rejects as oversize.
                buffer[1] = (byte)((messageLen >> 16) | flags);
                // Masking with 0xFFFF keeps the low 16 bits. For a 42-byte payload, bytes 2 and 3
                // become 2A 00 on a little-endian machine.
                var lenBytes = BitConverter.GetBytes((UInt16)(messageLen & MAX_PACKET_SIZE)); 
                buffer[2] = lenBytes[0];
                buffer[3] = lenBytes[1];

                return buffer;
            }

            if (protoVersion == 0x7b)
            {
                var messageSerialized = UnityEngine.JsonUtility.ToJson(message);
                return Encoding.UTF8.GetBytes(messageSerialized);
            }

            throw new ArgumentOutOfRangeException(nameof(protoVersion), "Invalid protocol");
        }

        /// <summary>
        /// Pulls one bare JSON object off the front of the buffer. Each '}' is tried in turn as the
        /// end of the object by parsing the prefix up to it, and bytes are consumed only when a
        /// parse gives a non-null result. Example: in {"a":{"b":1}} the first '}' closes the inner
        /// object, that prefix fails or yields null, and the second '}' succeeds, consuming all 13
        /// bytes.
        /// </summary>
        private static T NextIncomingMessageV123<T>(ReceiveBuffer buffer) where T : class
        {
            const byte F = 0x7b; // '{'
            const byte B = 0x7d; // '}'
            var fullPeek = buffer.Peek(buffer.Length);
            // Input not starting with '{' returns null without consuming anything.
            if (fullPeek[0] != F) return null; // message does not start with a F
            
            T result = null;
            var lastStart = 0;
            do
            {
                var start = lastStart;
                lastStart = -1;
                // Each pass scans from just after the previous candidate brace, so each '}' is
                // tried once, in order.
                for (var i = start + 1; i < fullPeek.Length; i++)
                {
                    if (fullPeek[i] == B)
                    {
                        // success
                        lastStart = i;
                        break;
                    }
                }

                // No further '}' means the object is incomplete; the loop ends and null is
                // returned with the buffer unchanged.
                if (lastStart != -1)
                {
                    try
                    {
                        // Decoding always starts at offset 0, so each attempt covers the whole
                        // prefix up to and including the candidate brace.
                        var text = Encoding.UTF8.GetString(fullPeek, 0, lastStart + 1);
                        result = JsonUtility.FromJson<T>(text);
                    }
                    catch (Exception)
                    {
                        // A parse exception only means this brace was not the real end, so the
                        // scan moves on to the next one.
                        result = null;
                    }

                    if (result != null)
                    {
                        // Consumes exactly the parsed object; any bytes after it stay for the next
                        // call.
                        buffer.Skip(lastStart + 1);
                        break;
                    }
                }
            } while (lastStart != -1);
            return result;
        }
        
        /// <summary>
        /// Checks whether the address is on a local network of this machine.
        /// </summary>
        public static bool IsLanIP(IPAddress address)
        {
            // An IPv4-mapped IPv6 address is converted and checked as IPv4. Any other IPv6 address
            // counts as local only when it is link-local, with no interface lookup.
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                if (address.IsIPv4MappedToIPv6)
                {
                    address = address.MapToIPv4();
                }
                else
                {
                    // Not a fully valid check but for our purposes who cares
                    return address.IsIPv6LinkLocal;
                }
            }

            // Loopback counts as local without looking at any interface.
            if (IPAddress.IsLoopback(address)) return true;
            
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // If no interfaces are reported, the result starts true and the address is treated as
            // local. Otherwise it starts false and any subnet match sets it.
            bool result = interfaces.Length == 0;
            foreach (var networkInterface in interfaces)
            {
                var props = networkInterface.GetIPProperties();
                foreach (var information in props.UnicastAddresses)
                {
                    var ipAddress = information.Address;
                    // Only IPv4 or IPv4-mapped interface addresses take part in the comparison.
                    if (information.Address.AddressFamily != AddressFamily.InterNetwork
                        && !information.Address.IsIPv4MappedToIPv6)
                    {
                        continue;
                    }

                    if (ipAddress.IsIPv4MappedToIPv6)
                    {
                        result |= ipAddress.IsIPv6LinkLocal;
                        ipAddress = ipAddress.MapToIPv4();
                    }
                    
                    if (IPAddress.IsLoopback(information.Address)) continue; // already a cheap exit
                    if (information.IPv4Mask != null)
                    {
                        result |= CheckMask(information.Address, information.IPv4Mask, address);
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Check match of address subnet with mask (typically LAN IP range)
        /// </summary>
        public static bool CheckMask(IPAddress address, IPAddress mask, IPAddress target)
        {
            if (mask == null)
            {
                return false;
            }
            var maskBytes = mask.GetAddressBytes();
            var ipBytes = address.GetAddressBytes();
            var targBytes = target.GetAddressBytes();

            // Mixed families, such as a 4-byte IPv4 against a 16-byte IPv6 address, never match.
            if (ipBytes.Length != maskBytes.Length || maskBytes.Length != targBytes.Length)
            {
                return false;
            }

            for (var i = 0; i < ipBytes.Length; i++)
            {
                var fullMask = maskBytes[i];
                var ipMask = ipBytes[i] & fullMask;
                var targMask = targBytes[i] & fullMask;
                if (ipMask != targMask)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refills the caller's list with the unicast IPv4 and IPv6 addresses of each interface
        /// that is Up, turning IPv4-mapped IPv6 addresses into IPv4. The list is cleared first, so
        /// earlier contents are lost, and a null list throws at Clear.
        /// </summary>
        public static void EnumerateActiveInterfaceAddresses(ref List<IPAddress> addresses)
        {
            addresses.Clear();
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in interfaces)
            {
                // Any interface whose status is not Up contributes nothing.
                if (networkInterface.OperationalStatus != OperationalStatus.Up) continue;
                var props = networkInterface.GetIPProperties();

                foreach (var info in props.UnicastAddresses)
                {
                    if (info.Address.AddressFamily != AddressFamily.InterNetwork
                        && info.Address.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        continue;
                    }

                    if (info.Address.IsIPv4MappedToIPv6)
                    {
                        addresses.Add(info.Address.MapToIPv4());
                    }
                    else
                    {
                        addresses.Add(info.Address);
                    }
                }
            }
        }
    }
}
