using Brareza.TaskManagement.Common.ClientTask.Events;

namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Data
{
	public interface IClientTaskStatusReporting
	{
		void Start(string configPath);
		void ProcessTaskStatus(BrarezaServerStatusEventCollection eventList);
		void ProcessTaskStatus(string eventList);
	}
}
