namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	public enum NotificationType
	{
	}
}
