/*
 * Initialized with a task instance guid; exposes a client-side refresh string.
 */
namespace Brareza.TaskManagement.UI
{
    public interface IChildInstanceStatusControl
    {
        void Initialize(Common.TaskInstanceGuid taskInstanceGuid);
        string ClientSideRefresh { get; }
    }
}
