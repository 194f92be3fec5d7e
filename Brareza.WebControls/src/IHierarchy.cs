/*
 * Contract exposing a single settable ReadOnly flag.
 */
namespace Brareza.WebControls
{
    public interface IHierarchy
    {
        bool ReadOnly { get; set; }
    }
}
