using System;
using System.Net;
using Brareza.DotNetLib.Logging;
using System.Xml;
using Brareza.DotNetLib.Sockets;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Data
{
	/// <summary>
	/// Class to store a line from client IP configuration file.
	/// </summary>
	public class ClientNetworkEntry
	{
		/// <summary>
		/// Storage for MacAddress property.
		/// </summary>
		private MACAddress _macAddress;

		/// <summary>
		/// Storage for IpAddress property.
		/// </summary>
		private IPAddress _ipAddress;

		/// <summary>
		/// Storage for SubnetMask property.
		/// </summary>
		private IPAddress _subnetMask;

		/// <summary>
		/// Storage for Subnet property.
		/// </summary>
		private IPAddress _subnet;
		/// <summary>
		/// Returns the MAC address for this entry.
		/// </summary>
		public MACAddress MACAddress
		{
			get { return _macAddress; }
		}

		/// <summary>
		/// Returns the IP address for this entry.
		/// </summary>
		public IPAddress IPAddress
		{
			get { return _ipAddress; }
		}

		/// <summary>
		/// Returns the mask for this entry.
		/// </summary>
		public IPAddress SubnetMask
		{
			get { return _subnetMask; }
		}

		/// <summary>
		/// Returns the subnet for this entry.
		/// </summary>
		public IPAddress Subnet
		{
			get { return _subnet; }
		}

		/// <summary>
		/// Initializes a new instance of this class. Needed for serialization.
		/// </summary>
		public ClientNetworkEntry()
		{
		}

		/// <summary>
		/// Initializes a new instance of ClientNetworkEntry class using string values.
		/// </summary>
		/// <param name="macAddress">
		/// Randomly formatted MAC address (like 12 a9 C0-00*647074 E27EF6 )
		/// Can't be null or empty
		/// </param>
		/// <param name="ipAddress">
		/// Randomly formatted IP address.
		/// Can't be null or empty
		/// </param>
		/// <param name="subnetMask">
		/// Randomly formatted subnet mask for the above IP address.
		/// Can't be null or empty
		/// </param>
		/// <param name="subnet">
		/// Randomly formatted subnet for this execution manager.
		/// Can be null or empty if this EM is not a selfmanaged subnetwork manager
		/// </param>
		public ClientNetworkEntry(string macAddress, string ipAddress, string subnetMask, string subnet)
		{
			ConvertStringsToObjects(macAddress, ipAddress, subnetMask, subnet);
		}

		/// <summary>
		/// Uses string values to initialize all the values for this object.
		/// </summary>
		/// <param name="macAddress">
		/// Randomly formatted MAC address (like 12 a9 C0-00*647074 E27EF6 )
		/// Can't be null or empty
		/// </param>
		/// <param name="ipAddress">
		/// Randomly formatted IP address.
		/// Can't be null or empty
		/// </param>
		/// <param name="subnetMask">
		/// Randomly formatted subnet mask for the above IP address.
		/// Can't be null or empty
		/// </param>
		/// <param name="subnet">
		/// Randomly formatted subnet for this execution manager.
		/// Can be null or empty if this EM is not a selfmanaged subnetwork manager
		/// </param>
		private void ConvertStringsToObjects(string macAddress, string ipAddress, string subnetMask, string subnet)
		{
			// Any failure here is logged as a warning and swallowed, so the constructor never
			// throws on bad input. Fields parsed before the bad value keep their values, and the
			// later fields stay null.
			try
			{
				//MAC address:
				if (!string.IsNullOrEmpty(macAddress))
				{
					try
					{
						_macAddress = new MACAddress(macAddress);
					}
					catch (Exception e)
					{
						// This is wrapped so the warning names the offending parameter and value.
						// It is caught again by the outer handler below.
						throw new ArgumentException("Failed to covert parameter value '" + macAddress + "' to MAC address", "macAddress", e);
					}
				}

				//IP address:
				if (!string.IsNullOrEmpty(ipAddress))
				{
					try
					{
						_ipAddress = IPAddress.Parse(ipAddress);
					}
					catch (Exception e)
					{
						throw new ArgumentException("Failed to covert parameter value '" + ipAddress + "' to IP address", "ipAddress", e);
					}
				}

				//Network mask:
				if (!string.IsNullOrEmpty(subnetMask))
				{
					try
					{
						_subnetMask = IPAddress.Parse(subnetMask);
					}
					catch (Exception e)
					{
						throw new ArgumentException("Failed to covert parameter value '" + subnetMask + "' to IP address", "subnetMask", e);
					}
				}

				//Subnet:
				if (!string.IsNullOrEmpty(subnet))
				{
					try
					{
						_subnet = IPAddress.Parse(subnet);
					}
					catch (Exception e)
					{
						throw new ArgumentException("Failed to covert parameter value '" + subnet + "' to IP address", "subnet", e);
					}
				}
			}
			catch (Exception e)
			{
				// Swallowing here means a bad row from the configuration file leaves a partly
				// filled entry rather than aborting the whole load.
				SellarixLog.ReportWarning(SellarixLog.ExceptionMessage(e));
			}
		}

		/// <summary>
		/// Calculates and returns the broadcast address for this client.
		/// </summary>
		/// <returns>
		/// The broadcast address for this client if could.
		/// Otherwise null.
		/// </returns>
		public IPAddress GetBroadcastAddress()
		{
			IPAddress ipAddress = null;
			try
			{
				// The broadcast address is derived from the subnet and mask, not from the IP
				// address. Without both of them there is no result, so the method returns null.
				if (_subnet != null && _subnetMask != null)
				{
					//Convert the network values to byte arrays:
					byte[] subnet = _subnet.GetAddressBytes();
					byte[] subnetMask = _subnetMask.GetAddressBytes();

					//Prepare a byte array for the result of the operation:
					byte[] result = new byte[subnetMask.Length];
					// The loop runs over the mask's length, so a subnet shorter than the mask
					// throws IndexOutOfRange. That exception is caught and logged, and null is
					// returned.
					for (int i = 0; i < subnetMask.Length; i++)
					{
						result[i] = (byte)(subnet[i] | (~subnetMask[i]));
					}

					//Build the IP address:
					long address = BitConverter.ToUInt32(result, 0);
					ipAddress = new IPAddress(address);
				}
			}
			catch (Exception e)
			{
				SellarixLog.ReportError(SellarixLog.ExceptionMessage("Failed to get address", e));
			}
			return ipAddress;
		}

		/// <summary>
		/// Stores data from this object to XML stream
		/// </summary>
		/// <param name="wr">Xml stream</param>
		/// <param name="nodeName">Name of the node in xml file to use</param>
		public void ToXml(XmlWriter wr, string nodeName)
		{
			using (new ElementWriter(wr, nodeName))
			{
				// A missing value is written as an empty attribute, not omitted. On reading back,
				// an empty string is skipped, so the field stays null.
				wr.WriteAttributeString("mac", _macAddress != null ? _macAddress.ToString() : string.Empty);
				wr.WriteAttributeString("ip", _ipAddress != null ? _ipAddress.ToString() : string.Empty);
				wr.WriteAttributeString("subnet", _subnet != null ? _subnet.ToString() : string.Empty);
				wr.WriteAttributeString("mask", _subnetMask != null ? _subnetMask.ToString() : string.Empty);
			}
		}

		/// <summary>
		/// Retrieves data to this object from XML stream
		/// </summary>
		/// <param name="r">Xml stream</param>
		public void FromXml(XmlReader r)
		{
			// The argument order is mac, ip, mask, subnet, which differs from the attribute order
			// in ToXml. GetAttribute returns null for an absent attribute, and a null value is
			// skipped like an empty one.
			ConvertStringsToObjects(
				r.GetAttribute("mac"),
				r.GetAttribute("ip"),
				r.GetAttribute("mask"),
				r.GetAttribute("subnet"));
		}

		/// <summary>
		/// Returns a human-readable representation of this object
		/// </summary>
		/// <returns>string representation of this instance</returns>
		public override string ToString()
		{
			return
				"mac=" + (_macAddress != null ? _macAddress.ToString() : string.Empty) + ", " +
				"ip=" + (_ipAddress != null ? _ipAddress.ToString() : string.Empty) + ", " +
				"subnet=" + (_subnet != null ? _subnet.ToString() : string.Empty) + ", " +
				"mask=" + (_subnetMask != null ? _subnetMask.ToString() : string.Empty);
		}
	}

	static class ClientNetworkEntryExtensions
	{
		/// <summary>
		/// This is like ToString, but the "subnet=" label holds the computed broadcast address. The
		/// label is empty when no broadcast address can be computed.
		/// </summary>
		internal static string NameBroadcast(this ClientNetworkEntry me)
		{
			if (me == null)
				throw new ArgumentNullException("me");

			var broadcast = me.GetBroadcastAddress();

			return
				"mac=" + (me.MACAddress != null ? me.MACAddress.ToString() : string.Empty) + ", " +
				"ip=" + (me.IPAddress != null ? me.IPAddress.ToString() : string.Empty) + ", " +
				"subnet=" + (broadcast != null ? broadcast.ToString() : string.Empty);
		}
	}
}
