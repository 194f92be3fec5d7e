namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Registration state reported by the agent; Legacy stands for an agent without the property.
	/// </summary>
	internal enum VeltaVexState
	{
		Legacy = -1
	}
}
