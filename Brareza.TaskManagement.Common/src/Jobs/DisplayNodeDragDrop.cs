namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// Whether a job tree node can be dragged, dropped on, or both.
	/// </summary>
	public enum DisplayNodeDragDrop
	{
		None = 0,
		Source = 1,
		Destination = 2,
		SourceAndDestination = Source | Destination
	}
}
