using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// The push status of computers the agent was pushed to.
	public abstract class AgentPushDal : DataAccessLayer<AgentPushDal>
	{
		public abstract void spUpdateClientPushStatus(Guid ComputerGuid, int HResult, string PushError);
	}
}
