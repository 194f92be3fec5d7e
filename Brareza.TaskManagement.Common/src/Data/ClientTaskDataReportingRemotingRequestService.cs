using System.ServiceModel;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common.Data
{
	/// <summary>
	/// The remoting request service through which task status reports reach BaseClientTaskReporting.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
#pragma warning disable 618
	public class ClientTaskDataReportingRemotingRequestService : RemotingRequestService
#pragma warning restore 618
	{
		public ClientTaskDataReportingRemotingRequestService(string name, IRemotingRequestServiceLogic container)
			: base(name, container)
		{
		}
	}
}
