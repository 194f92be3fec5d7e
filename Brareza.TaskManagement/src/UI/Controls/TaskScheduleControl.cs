/*
 * Two enums: whether the task can be picked or is fixed, and create versus modify.
 */
namespace Brareza.TaskManagement.UI.Controls
{
    public enum TaskScheduleControlSelectionMode
    {
        UserCanSelectTask,
        StaticTask
    }

    public enum TaskScheduleControlMode
    {
        CreateNew,
        ModifyExisting
    }
}
