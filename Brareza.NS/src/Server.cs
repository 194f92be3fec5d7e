using System;
using System.Net;
using Brareza.NS.Configuration;

namespace Brareza.NS
{
	/// <summary>
	/// The server this code runs on: its host name and addresses, its web addresses, its owner guid and whether it is paused or stopping.
	/// Values come from the core settings where set there (HostName, HostDomain, BaseBrarezaUrl, HttpsPort, OwnerNSGuid, Paused).
	/// </summary>
	public static class Server
	{
		private static readonly Lazy<Brareza.GroupCommunications.Channel> nsChannel =
			new Lazy<Brareza.GroupCommunications.Channel>(() => new Brareza.GroupCommunications.Channel(new Brareza.GroupCommunications.Address(HostName)));

		// The channel to the group of notification servers, addressed by this server's host name.
		public static Brareza.GroupCommunications.Channel GetNSChannel()
		{
			return nsChannel.Value;
		}

		public static string HostName
		{
			get
			{
				string name = Core.Settings.GetString("HostName", string.Empty);
				return name.Length > 0 ? name : Dns.GetHostName();
			}
		}

		public static string HostDomain
		{
			get { return Core.Settings.GetString("HostDomain", Environment.UserDomainName); }
		}

		public static IPAddress[] HostIPs
		{
			get
			{
				try
				{
					return Dns.GetHostAddresses(Dns.GetHostName());
				}
				catch (System.Net.Sockets.SocketException)
				{
					return new[] { IPAddress.Loopback };
				}
			}
		}

		/// <summary>
		/// The first IPv4 address of the host (the loopback address when it has none).
		/// </summary>
		public static IPAddress HostIP
		{
			get
			{
				foreach (IPAddress address in HostIPs)
					if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						return address;
				return IPAddress.Loopback;
			}
		}

		/// <summary>
		/// The name of the server resource with the guid.
		/// </summary>
		public static string GetNSNameFromGUID(Guid nsGuid)
		{
			return Brareza.NS.ItemManagement.Item.GetName(nsGuid);
		}

		/// <summary>
		/// True when servers of the hierarchy sit below this one.
		/// </summary>
		public static bool IsParentNS()
		{
			return Brareza.NS.Replication.Hierarchy.NodeManager.GetChildren().Count > 0;
		}

		/// <summary>
		/// The web root of the product, ending with '/': by default http://host/Brareza/.
		/// </summary>
		public static string BaseBrarezaUrl
		{
			get
			{
				string url = Core.Settings.GetString("BaseBrarezaUrl", string.Empty);
				if (url.Length == 0)
					url = "http://" + HostName + "/Brareza/";
				return url.EndsWith("/") ? url : url + "/";
			}
		}

		/// <summary>
		/// The server's own web application, ending with '/'.
		/// </summary>
		public static string BaseUrl
		{
			get { return BaseBrarezaUrl + "NS/"; }
		}

		/// <summary>
		/// The web application agents talk to, ending with '/'.
		/// </summary>
		public static string AgentUrl
		{
			get { return BaseUrl + "Agent/"; }
		}

		public static Guid OwnerNSGuid
		{
			get { return Core.Settings.Get("OwnerNSGuid", Guid.Empty); }
		}

		public static bool IsPaused
		{
			get { return Core.Settings.GetBool("Paused", false); }
			set { Core.Settings["Paused"] = value; }
		}

		public static bool IsShuttingDown
		{
			get { return Brareza.Profiling.Threading.ProfilingPerformance.IsShuttingDown; }
		}

		/// <summary>
		/// The https port of the site hosting the server; false when none is configured.
		/// </summary>
		public static bool GetHTTPSPort(out int port)
		{
			port = Core.Settings.GetInt("HttpsPort", 0);
			return port > 0;
		}
	}
}
