namespace Brareza.Database
{
    /// <summary>
    /// How the transaction of a database context ended.
    /// </summary>
    public enum TransactionState
    {
        None,
        Committed,
        Rolledback,
        InRollback
    }
}
