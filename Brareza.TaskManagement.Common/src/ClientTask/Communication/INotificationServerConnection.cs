using System;
using System.Data;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
	/// <summary>
	/// The task server's calls into the Notification Server.
	/// </summary>
	public interface INotificationServerConnection
	{
		SerializedParameterCollection GetInstanceInputParameters(Guid taskInstanceGuid);
		void ShutdownTaskServer(Guid clientTaskServerGuid);
		DataTable GetLatestClientTaskVersions();
	}
}
