using System;
using System.Collections;
using System.IO;
using Brareza.NS.AgentManagement.ClientPushInstall;
using Brareza.NS.Logging;

namespace Brareza.NS.Utilities
{
	// Stand-in for the agent push engine: installing the agent on other machines is not available here, so each push is reported failed on its push status.
	public class ClientPushMgr
	{
		// Lowest OS major version the agent installs on (Windows 2000).
		public const int MinimumOS = 5;

		private const int E_NOTIMPL = unchecked((int)0x80004001);

		// The agent installation service that a push copies to a machine.
		public static string GetClientServicePath()
		{
			return Path.Combine(Configuration.Core.InstallPath, @"Agent\AgentInstallService.exe");
		}

		// Targets map a computer guid (or, for undiscovered machines, a name) to the machine name.
		public void AsyncPushAgent(Hashtable targets, ArrayList installParameters, bool useAdminAccount, string adminUser, string adminPassword)
		{
			string message = "Installing the agent on other machines is not available on this server.";
			foreach (DictionaryEntry target in targets)
			{
				EventLog.ReportError(message + " Machine: " + target.Value, "ClientPushMgr");
				Guid computerGuid;
				if (Guid.TryParse(target.Key.ToString(), out computerGuid))
				{
					try
					{
						ClientPushUtils.UpdatePushStatus(computerGuid, E_NOTIMPL, message);
					}
					catch (Exception)
					{
						// UpdatePushStatus has logged it; a push never raises to its caller.
					}
				}
			}
		}
	}
}
