namespace Brareza.Database
{
    /// <summary>
    /// Marks an exception raised because the context has no open connection.
    /// </summary>
    public interface IDeadDatabaseContextException
    {
    }
}
