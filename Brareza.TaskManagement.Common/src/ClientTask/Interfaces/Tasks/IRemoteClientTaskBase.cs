using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks
{
	public interface IRemoteClientTaskBase : IClientTaskBase
	{
		RemoteExecClientTaskAdvancedProperties RemoteAdvancedProperties { get; }
		PlatformInformationCollection SupportedAgentPlatforms { get; }
	}
}
