using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Brareza.NS.AgentManagement;
using Brareza.NS.AgentManagement.ClientPushInstall;

namespace Brareza.NS.Discovery
{
	// A computer entered for agent push, as the push item keeps it in its machine list.
	[Serializable]
	public class EnteredMachineData : AgentPushDataWindowsRow
	{
		public EnteredMachineData()
		{
		}

		public EnteredMachineData(Guid machineGuid, string enteredName, string machineName, string enteredDomainName, string domainName,
			string ipAddress, string discoveryError, bool showInPushGrid, DateTime createdDate, DateTime modifiedDate)
		{
			MachineGuid = machineGuid;
			EnteredName = enteredName;
			MachineName = machineName;
			EnteredDomainName = enteredDomainName;
			DomainName = domainName;
			IPAddress = ipAddress;
			DiscoveryError = discoveryError;
			ShowInPushGrid = showInPushGrid;
			CreatedDate = createdDate;
			ModifiedDate = modifiedDate;
		}

		// The push data the database holds for the listed computers that have a Guid, with
		// their name and OS columns.
		public static DataTable GetMachineData(IDictionary machineList)
		{
			var guids = new List<Guid>();
			foreach (object value in machineList.Values)
			{
				var data = value as AgentPushDataWindowsRow;
				if (data != null && data.MachineGuid != Guid.Empty)
					guids.Add(data.MachineGuid);
			}
			if (guids.Count == 0)
				return new DataTable();

			return AgentPushDataWindowsDal.Instance.spAgentPushDataGetForComputersAsTable(guids, null);
		}

		// The push status of the listed computers (matched by Guid, or by name for entries
		// without one) from the Windows push data.
		public static List<AgentEntity> GetMachineAgentPushDataByDal(IDictionary machineList)
		{
			var guids = new HashSet<Guid>();
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (object value in machineList.Values)
			{
				var data = value as AgentPushDataWindowsRow;
				if (data == null)
					continue;
				if (data.MachineGuid != Guid.Empty)
					guids.Add(data.MachineGuid);
				else if (!string.IsNullOrEmpty(data.EnteredName))
					names.Add(data.EnteredName);
			}

			var entities = new List<AgentEntity>();
			if (guids.Count == 0 && names.Count == 0)
				return entities;
			foreach (AgentPushDataStatusRow row in AgentPushDataWindowsDal.Instance.spAgentPushDataStatusLoad(-1, "Win32", null))
			{
				if (guids.Contains(row.Guid) || (row.Name != null && names.Contains(row.Name)))
					entities.Add(new AgentEntity(row.Guid, row.Name, row.OSVersion));
			}
			return entities;
		}
	}
}
