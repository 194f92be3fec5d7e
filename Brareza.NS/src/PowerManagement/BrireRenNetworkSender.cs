using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Brareza.NS.Configuration;
using Brareza.NS.ServiceSupport;
using Brareza.NS.Exceptions;

namespace Brareza.NS.PowerManagement
{
    /// <summary>
    /// Sends special data packagets BrireRen1 to the PRS Relay, which forwards them to the specified recipients.  
    /// </summary>
    static class BrireRenNetworkSender
    {
        /// <summary>
        /// Ethernet Multicast packet size
        /// </summary>
        const int MulticastPacketSize = 512;

        /// <summary>
        /// An IPv4 Address Size 
        /// </summary>
        const int AddressSize = 4;

        /// <summary>
        /// Size of the buffer receiving the response
        /// </summary>
        const int ResponseBufferSize = 32;

        /// <summary>
        /// Prepares the specified data packet and sends it to the PRS Relay.  PRS Relay
        /// forwards packet content (data) to the machine using the specified GUID.
        /// </summary>
        /// <param name="dest">The IPv4 address of BrireRen Task Server</param>
        /// <param name="port">The port number of PRS Relay component</param>
        /// <param name="guid">GUID of the destination server.  Relay will forward payload to that server</param>
        /// <param name="data">Raw data to be send to the destination server</param>
        /// <returns>Response from the destination server, if any</returns>
        public static byte[] SendDirect(string dest, int port, string guid, byte[] data)
        {
            // PreferredNSHost, when set, replaces the local machine name written into the packet.
            string machineName = Environment.MachineName;
            if (!string.IsNullOrEmpty(Core.PreferredNSHost))
            {
                machineName = Core.PreferredNSHost;
            }
            // A direct send carries no forwarding addresses and uses RelayNone, so the relay
            // delivers the payload to the machine with the given GUID only.
            BrireRen1Data packet = new BrireRen1Data(BrarezaRegistrySettings.GetNextSequenceID(),
                                          RelayType.RelayNone, new IPAddress[0],
                                          machineName, new Guid(guid), data);

            return SendData(IPAddress.Parse(dest), port, packet.ToByteArray());
        }

        /// <summary>
        /// Sends the data to the PRS Relay to forward it to the specified recipients
        /// </summary>
        /// <param name="dest">The IPv4 address of BrireRen Task Server</param>
        /// <param name="port">The port number of PRS Relay component</param>
        /// <param name="guid">GUID of receiving entity.  { 00000000-0000-0000-0000-000000000000 } means target to all clients</param>
        /// <param name="data">Raw data to be send to the destination server</param>
        /// <param name="relayType">Type of relaying</param>
        /// <param name="destList">Recipients list</param>
        /// <returns>Response from forwarded recipients</returns>
        public static byte[] SendRelay(string dest, int port, string guid, byte[] data, RelayType relayType, string[] destList)
        {
            // Every entry must parse as an IP address, and each must be IPv4, or FromIPAddress
            // throws.
            IPAddress[] addresses = new IPAddress[destList.Length];
            int j = 0;
            foreach (string address in destList)
            {
                addresses[j++] = IPAddress.Parse(address);
            }

            string machineName = Environment.MachineName;
            if (!string.IsNullOrEmpty(Core.PreferredNSHost))
            {
                machineName = Core.PreferredNSHost;
            }

            BrireRen1Data packet = new BrireRen1Data(BrarezaRegistrySettings.GetNextSequenceID(), relayType, addresses, machineName, new Guid(guid), data);
            byte[] bytes = packet.ToByteArray();
            // Size check example: a 500-byte packet carrying 2 addresses gives
            // sizeWithoutAddresses = 492 and freeAddressSlots = (512 - 492) / 4 = 5.
            int sizeWithoutAddresses = bytes.Length - (addresses.Length * AddressSize);
            int freeAddressSlots = (MulticastPacketSize - sizeWithoutAddresses) / 4;

            // With recipients, at least one free 4-byte address slot must remain within the
            // 512-byte multicast size. With no recipients, the packet only has to fit.
            if (((destList.Length > 0) && (freeAddressSlots < 1)) || ((destList.Length == 0) && (freeAddressSlots < 0)))
            {
                throw new BrireRenException("Data is too large to be send as Multicast");
            }

            return SendData(IPAddress.Parse(dest), port, bytes);
        }

        private static byte[] SendData(IPAddress address, int port, byte[] data)
        {
            // The reply is read with a single Receive into 32 bytes. Anything longer is cut off,
            // and a peer that closes without sending yields an empty array.
            byte[] buffer = new byte[ResponseBufferSize];
            byte[] response;
            // This is a blocking TCP connection per call. The socket is disposed before the reply
            // is copied out.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
            {
                socket.Blocking = true;
                socket.Connect(address, port);
                socket.Send(data);
                response = new byte[socket.Receive(buffer)];
            }
            Array.Copy(buffer, response, response.Length);
            return response;
        }

        /// <summary>
        /// TLV structure of the data packet to be send to PRS Relay
        /// </summary>
        public struct BrireRen1Data
        {
            /// <summary>
            /// The Magic Number or data packet header
            /// </summary>
            private const string StructId = "BrireRen1";
            /// <summary>
            /// Always set to StructId by the constructor, and written first as the 4-byte header.
            /// </summary>
            private string _id;

            /// <summary>
            /// A sequence number of the data packet, used to prevent Multicast loops 
            /// </summary>
            private int _seqId;

            /// <summary>
            /// Forwarding type of relaying packet
            /// </summary>
            private RelayType _relayType;

            /// <summary>
            /// Number of addresses to be forwarded to
            /// </summary>
            private int _addressesCount;

            /// <summary>
            /// List of addreseses in IPv4 (4bytes) format
            /// </summary>
            private int[] _addresses;

            /// <summary>
            /// Machine name to which this packet will originally arrive 
            /// or who send such a packet initially
            /// </summary>
            private string _computerName;

            /// <summary>
            /// Target destination GUID
            /// </summary>
            private Guid _guid;

            /// <summary>
            /// Raw data contained in the packet
            /// </summary>
            private byte[] _data;

            /// <summary>
            /// Construcptor of the data packet with all required properties set.
            /// </summary>
            /// <param name="seqId">Sequence of this packet, prevents Relay to do multicast loops if a few clients are in the same group</param>
            /// <param name="relayType">Type of relaying.  Used by wakebyrelay jobs</param>
            /// <param name="addresses">IP addresses list of hosts to be forwarded by RelayServer to.</param>
            /// <param name="computerName">Name of machine, originally functioning this packet</param>
            /// <param name="guid">Guid of machine, to which this packet must be forwarded</param>
            /// <param name="data">Raw data to be embedded into the packet</param>
            public BrireRen1Data(int seqId, RelayType relayType, IPAddress[] addresses, string computerName, Guid guid, byte[] data)
            {
                _id = StructId;
                _seqId = seqId;
                _relayType = relayType;
                _addressesCount = addresses.Length;
                _addresses = new int[_addressesCount];

                for (int i = 0; i < addresses.Length; i++)
                {
                    // Each address is packed into one int; FromIPAddress gives the byte order.
                    _addresses[i] = FromIPAddress(addresses[i]);
                }

                _computerName = computerName;
                _guid = guid;
                _data = data;
            }

            /// <summary>
            /// Converts an IP address into 4byte DWORD
            /// </summary>
            /// <param name="address">IP address to be converted</param>
            /// <returns>IPv4 address as integer</returns>
            private static int FromIPAddress(IPAddress address)
            {
                int result = 0;
                byte[] addressBytes = address.GetAddressBytes();

                // IPv6 addresses, which have 16 bytes, are rejected. Only 4-byte IPv4 addresses
                // fit the DWORD field.
                if (addressBytes.Length > 4)
                {
                    throw new BrireRenException(string.Format("Cannot convert address {0} to unmnaged DWORD structure", address));
                }

                for (int i = 0; i < addressBytes.Length; i++)
                {
                    result += (Convert.ToInt32(addressBytes[i]) << (i * 8));
                }

                return result;
            }

            /// <summary>
            /// Converts properties of this structure into one contiguous array of bytes
            /// </summary>
            /// <returns>Converts properties of this structure into one contiguous array of bytes</returns>
            public byte[] ToByteArray()
            {
                // Layout: 4-byte header, 4-byte seqId, 1-byte relay type, 4-byte address count, 4
                // bytes per address, computer name plus a 0 terminator, 16-byte GUID, then data.
                // With an empty name and no data or addresses this totals 30 bytes.
                var list = new List<byte>();

                foreach (char ch in _id)
                {
                    // Each char is written as one byte. Convert.ToByte throws OverflowException
                    // for any char above 255.
                    list.Add(Convert.ToByte(ch));
                }

                list.AddRange(BitConverter.GetBytes(_seqId));
                list.Add(Convert.ToByte(_relayType));
                list.AddRange(BitConverter.GetBytes(_addressesCount));

                foreach (int num in _addresses)
                {
                    list.AddRange(BitConverter.GetBytes(num));
                }

                foreach(char ch in _computerName)
                {
                    list.Add(Convert.ToByte(ch));
                }
                // The zero byte ends the variable-length computer name so the GUID that follows
                // can be located.
                list.Add(0);
                list.AddRange(_guid.ToByteArray());
                list.AddRange(_data);
                return list.ToArray();
            }

            /// <summary>
            /// Converts a string into an array of bytes
            /// </summary>
            /// <param name="inp">Input string</param>
            /// <returns>Resulting array of bytes</returns>
            public static byte[] GetBytes(string inp)
            {
                var list = new List<byte>();
                foreach (char ch in inp)
                {
                    // Unlike ToByteArray, this writes two bytes per char.
                    list.AddRange(BitConverter.GetBytes(ch));
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Relay forwarding type
        /// </summary>
        public enum RelayType : byte
        {
            /// <summary>
            /// No relaying, used to wake the machine or relay content to the destination machine
            /// </summary>
            RelayNone = 0,

            /// <summary>
            /// Relay packet to other Relay servers and them forward it to remote machines using Multicast packets.  Used by WakebyRelay
            /// </summary>
            RelayMulticast = 1,

            /// <summary>
            /// Relay packet to other Relay servers, which will send a Wake-On-LAN packet for each destination machine.  Used by RelayWake
            /// </summary>
            RelayWol = 2,
        }

    }
}
