namespace Brareza.Database
{
    /// <summary>
    /// Whether a new database context starts its own transaction.
    /// </summary>
    public enum ContextTransactionMode
    {
        None,
        New
    }
}
