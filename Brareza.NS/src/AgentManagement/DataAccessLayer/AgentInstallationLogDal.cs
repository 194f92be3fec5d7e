using System;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// The agent installation logs read from pushed computers, and their display references.
	public abstract class AgentInstallationLogDal : DataAccessLayer<AgentInstallationLogDal>
	{
		public abstract void AddInstallationLog(Guid ResourceGuid, string InstallLog);

		// Returns the id of the new reference, 0 when it could not be saved.
		[ReturnValue(ReturnValueType.Scalar)]
		public abstract int AddInstallationLogReference(Guid BaseGuid, string StringRef, string Key, string Text, string LinkText);
	}
}
