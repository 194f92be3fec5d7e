namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// Stored as int with each request; a request row without one reads as 2, Wakeup.
	/// </summary>
	public enum TaskInstanceOperation
	{
		DoNothing = 0,
		Start = 1,
		Wakeup = 2,
		Stop = 3,
		Kill = 4,
		Delete = 5,
		Update = 6,
		StopRequest = 7,
		Initiate = 8,
		DoTask = 9
	}
}
