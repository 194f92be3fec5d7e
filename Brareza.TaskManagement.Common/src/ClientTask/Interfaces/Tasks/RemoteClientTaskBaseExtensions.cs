/*
 * Classifies a remote client task by the TaskCompatibility of its advanced properties. A null task
 * or null properties count as background and not exclusive.
 */
namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks
{
    internal static class RemoteClientTaskBaseExtensions
    {
        public static bool IsBackground(this IRemoteClientTaskBase task)
        {
            // A null task is handled the same way as a task with no advanced properties.
            var remoteAdvancedProperties = task == null ? null : task.RemoteAdvancedProperties;
            return remoteAdvancedProperties == null
                    ? true
                    : remoteAdvancedProperties.TaskCompatibility == ClientTaskCompatibility.Background;
        }

        public static bool IsExclusive(this IRemoteClientTaskBase task)
        {
            // Same null handling as IsBackground, but the default is false, so a task with no
            // properties never counts as exclusive.
            var remoteAdvancedProperties = task == null ? null : task.RemoteAdvancedProperties;
            return remoteAdvancedProperties == null
                    ? false
                    : remoteAdvancedProperties.TaskCompatibility == ClientTaskCompatibility.Exclusive;
        }
    }
}
