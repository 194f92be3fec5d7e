/*
 * Search result item exposing display Text and a Value.
 */
namespace Brareza.WebControls
{
    public interface ISearchSelectItem
    {
        string Text { get; }
        string Value { get; }
    }


}
