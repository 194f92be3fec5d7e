namespace Brareza.Database
{
    /// <summary>
    /// A database context that is told when a deadlock retry block starts and ends.
    /// </summary>
    public interface IRetriedDatabaseContext
    {
        void BeginRetry(int current, int max);

        void EndRetry(int current, int max);
    }
}
