using System.Net;
using System.Net.Sockets;

namespace Brareza.NS.Utilities
{
	public static class RemoteConnection
	{
		// An IPv6 address as the literal host name UNC paths accept ("fe80--1s4.ipv6-literal.net"); other names unchanged.
		public static string ConvertIpv6AddressToLiteralFormat(string machineName)
		{
			IPAddress address;
			if (!IPAddress.TryParse(machineName, out address) || address.AddressFamily != AddressFamily.InterNetworkV6)
				return machineName;
			return address.ToString().Replace(':', '-').Replace('%', 's') + ".ipv6-literal.net";
		}
	}
}
