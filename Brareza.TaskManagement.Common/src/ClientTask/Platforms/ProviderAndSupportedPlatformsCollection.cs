namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
}
