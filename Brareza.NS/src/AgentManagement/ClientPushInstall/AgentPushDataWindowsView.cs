using System;
using System.Security.Cryptography;
using System.Text;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
	// Computes the [Key] of AgentPushData rows: the machine Guid when there is one, otherwise a
	// Guid hashed from the system type and upper-cased entered name, so an entry keeps its key
	// between saves.
	public static class AgentPushDataWindowsView
	{
		public static Guid GetKey(AgentPushDataWindowsRow row)
		{
			if (row.MachineGuid != Guid.Empty)
				return row.MachineGuid;
			return row.Key != Guid.Empty ? row.Key : NameKey(row.SystemType, row.EnteredName);
		}

		public static Guid GetKey(AgentPushDataStatusRow row)
		{
			if (row.Guid != Guid.Empty)
				return row.Guid;
			return row.Key != Guid.Empty ? row.Key : NameKey(string.Empty, row.Name);
		}

		static Guid NameKey(string systemType, string name)
		{
			using (var md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes((systemType ?? string.Empty) + "|" + (name ?? string.Empty).ToUpperInvariant()));
				return new Guid(hash);
			}
		}
	}
}
