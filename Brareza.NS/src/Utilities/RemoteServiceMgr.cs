using System;

namespace Brareza.NS.Utilities
{
	// Stand-in for the remote service manager: installing or querying services on other machines is not available here; each call fails with NotSupportedException.
	public class RemoteServiceMgr
	{
		private const string NotAvailable = "Controlling services on other machines is not available on this server.";

		public void PushService(string machineName, string serviceName, string serviceFile, string[] arguments, string user, string password, Guid resourceGuid)
		{
			throw new NotSupportedException(NotAvailable + " (" + serviceName + " on " + machineName + ")");
		}

		public static int QueryServiceStatus(string machineName, string serviceName)
		{
			throw new NotSupportedException(NotAvailable + " (" + serviceName + " on " + machineName + ")");
		}
	}
}
