/*
 * Same shape as IChildInstanceStatusControl: guid initialization plus a refresh string.
 */
namespace Brareza.TaskManagement.UI
{
    public interface IChildInstanceStatusGridControl
    {
        void Initialize(Common.TaskInstanceGuid taskInstanceGuid);
        string ClientSideRefresh { get; }
    }
}
