namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Platform a client task handler runs on; stored by name.
	/// </summary>
	public enum PlatformType
	{
		Unknown,
		Any,
		Automation,
		Windows,
		Win32,
		LocalWindows,
		WindowsCE,
		MacOsX,
		PolicyExecutionAgent,
		AgentPlatform
	}
}
