using System.Data.SqlClient;

namespace Brareza.LogViewer.Utility
{
    ///<summary>Database context factory</summary>
    internal static class AdminDatabaseContext
    {
        ///<summary>Attempts to get a database context</summary>
        public static IDatabaseContext GetContext()
        {
            // A direct remote connection wins. The server libraries are tried only when it gives
            // null.
            IDatabaseContext ctx = RemoteDatabaseContext.GetContext();
            return ctx ?? SmpDatabaseContext.GetContext();
        }
    }
}
