using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Forms;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Utility
{
    /// <summary>Provides SQL command creation and error handling for a database connection</summary>
    internal interface IDatabaseContext : IDisposable
    {
        /// <summary>Creates a SqlCommand object.</summary>
        /// <param name="sql">The sql.</param>
        /// <param name="type">The type of a command.</param>
        /// <returns>SqlCommand object with a specified SQL statement and type.</returns>
        SqlCommand CreateCommand(string sql, CommandType type);

        /// <summary>Processes the exception.</summary>
        /// <param name="ex">The exception.</param>
        void ProcessException(Exception ex);
    }

    /// <summary>Remote database context</summary>
    internal class RemoteDatabaseContext : IDatabaseContext
    {
        /// <summary>The database connection context</summary>
        private SqlConnection _ctx;

        /// <summary>Hides default constructor at the class</summary>
        /// <param name="ctx">The database connection context</param>
        private RemoteDatabaseContext(SqlConnection ctx)
        {
            _ctx = ctx;
        }

        /// <summary>Gets a context if supported</summary>
        /// <returns>The appropriate context for the SQL tasks</returns>
        public static RemoteDatabaseContext GetContext()
        {
            // Without a remote connection string this yields null, and the factory falls back to
            // the server libraries.
            if(String.IsNullOrEmpty(DBSupport.RemoteDB))
                return null;

            // Opening inside the impersonation scope means an integrated-security login uses the
            // configured credentials.
            using(DBSupport.Credentials.Impersonate())
            {
                try
                {
                    SqlConnection ctx = new SqlConnection(DBSupport.RemoteDB);
                    ctx.Open();
                    return new RemoteDatabaseContext(ctx);
                }
                catch {;}
            }
            return null;
        }

        void IDisposable.Dispose()
        {
            SafeOps.SafeDispose(ref _ctx);
        }


        /// <summary>
        /// Commands are bound to this open connection and are usable only until this context is
        /// disposed.
        /// </summary>
        SqlCommand IDatabaseContext.CreateCommand(string sql, CommandType type)
        {
            return new SqlCommand(sql, _ctx) { CommandType = type };
        }

        public void ProcessException(Exception ex)
        {
            DialogBase.ShowExternal(ex);
        }
    }
}
