/*
 * Contract exposing a single read-only Script string.
 */
namespace Brareza.WebControls
{
    public interface IScriptProvider
    {
        string Script { get; }
    }


}
