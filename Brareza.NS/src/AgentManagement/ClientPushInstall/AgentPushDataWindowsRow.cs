using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
	// One row of the AgentPushData table: a computer entered or discovered for agent push.
	[Serializable]
	public class AgentPushDataWindowsRow
	{
		// ColumnNumber gives each field's position in the AgentPushData row, so the numbers must
		// stay in column order.
		[ColumnNumber(0)]
		public Guid MachineGuid;

		[ColumnNumber(1)]
		public string EnteredName;

		[ColumnNumber(2)]
		public string MachineName;

		[ColumnNumber(3)]
		public string DomainName;

		[ColumnNumber(4)]
		public string IPAddress;

		[ColumnNumber(5)]
		public string EnteredDomainName;

		[ColumnNumber(6)]
		public string DiscoveryError;

		[ColumnNumber(7)]
		public bool ShowInPushGrid;

		[ColumnNumber(8)]
		public DateTime CreatedDate;

		[ColumnNumber(9)]
		public DateTime ModifiedDate;

		[ColumnNumber(10), StringIntern]
		public string SystemType;

		[ColumnNumber(11)]
		public byte State;

		[ColumnNumber(12)]
		public Guid Key;

		public override string ToString()
		{
			return "[" + MachineGuid + "] '" + EnteredName + "' name='" + MachineName + "' domain='" + DomainName + "' ip='" + IPAddress + "' type='" + SystemType + "'";
		}
	}
}
