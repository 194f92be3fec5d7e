/*
 * Exposes only a read-only message string for UI validation failures.
 */
namespace Brareza.TaskManagement.UI.Exceptions
{
    public interface IUIValidationException
    {
        string Message { get; }
    }
}
