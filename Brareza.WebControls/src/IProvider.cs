namespace Brareza.WebControls
{
    /// <summary>
    /// Marks a data provider that a control can call back into.
    /// </summary>
    public interface IProvider
    {
    }
}
