using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS
{
	// Identifiers and lookups about resources shared by the consoles.
	public static class ResourceInfo
	{
		// The console that manages a single resource; menus built for it leave out entries that open other pages.
		public static readonly Guid ResourceManagerConsoleGuid = new Guid("6F0E3A52-9C1B-4D7E-8A25-3B64C1D9E870");

		// An address recorded for a resource.
		public class IPAddressRecord
		{
			public IPAddressRecord(string address)
			{
				IPAddress = address;
				IPAddress parsed;
				IsIPv6 = System.Net.IPAddress.TryParse(address, out parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6;
			}

			public string IPAddress { get; private set; }
			public bool IsIPv6 { get; private set; }
		}

		// The computer's name, or null when it is not a known computer.
		public static string GetWrkstaName(Guid resourceGuid)
		{
			return DatabaseAbilities.ExecuteScalarString("select [Name] from vComputer where [Guid]=@guid", "@guid", resourceGuid);
		}

		// The addresses recorded for the resource.
		public static List<IPAddressRecord> GetResourceIPAddressList(Guid resourceGuid)
		{
			return DatabaseAbilities.ExecuteContainer("exec spGetResourceIPAddresses @ResourceGuid", new List<IPAddressRecord>(),
				(reader, list) => { if (!reader.IsDBNull(0)) list.Add(new IPAddressRecord(reader.GetString(0))); }, "@ResourceGuid", resourceGuid);
		}
	}
}
