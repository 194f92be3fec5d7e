/*
 * Edit control that also holds a settable client-side name-change string.
 */
namespace Brareza.TaskManagement.UI
{
    public interface ITaskEditControlNameChange : ITaskEditControl
    {
        string ClientSideNameChange { get; set; }
    }
}
