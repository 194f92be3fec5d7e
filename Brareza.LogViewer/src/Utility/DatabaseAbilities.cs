/*
 * Runs SQL through whichever IDatabaseContext AdminDatabaseContext supplies, returning a
 * DataTable, a single loaded object or a caller-filled container. Each call opens its own context
 * and disposes it when done, and binds arguments given as alternating name/value pairs. On failure
 * it hands the exception to the context's ProcessException before rethrowing it. When no context
 * is available each method returns null or default without touching the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Brareza.LogViewer.Utility
{
    ///<summary>Provides abstract database access capabilities to the components that cannot otherwise depend on specific implementation</summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Friend")]
    ///<remarks>DatabaseAbilities class provides the IDatabaseContext interface with required functionality. This is the "internal" portion of the functionality and the methods in this 
    ///class should always be accessed via "public" methods supplied in DBSupport.</remarks>
    internal static class DatabaseAbilities
    {
        private static void AddParametersWithValues(SqlCommand cmd, params object [] parampairs)
        {
            if(parampairs.Length == 0)
                return;
            if(parampairs.Length % 2 != 0)
                throw new ArgumentException("Invalid parameter count: " + parampairs.Length.ToString());
            for(int i = 0; i < parampairs.Length; i += 2)
            {
                string p = parampairs[i] as string;
                if(!String.IsNullOrEmpty(p))
                    cmd.Parameters.AddWithValue(p, parampairs[i+1]);
            }
        }


        public static DataTable ExecuteDataTable(CommandType type, string sql, params object [] parampairs)
        {
            using(IDatabaseContext ctx = AdminDatabaseContext.GetContext())
            {
                // No context means no database is reachable, and callers get null rather than an
                // empty table.
                if(ctx == null)
                    return null;

                DataTable dt = new DataTable() { Locale = System.Globalization.CultureInfo.CurrentCulture };
                try
                {
                    using(SqlCommand cmd = ctx.CreateCommand(sql, type))
                    {
                        AddParametersWithValues(cmd, parampairs);
                        using(SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                            adapter.Fill(dt);
                    }
                }
                catch(Exception x)
                {
                    // ProcessException runs while the context is still open, and the bare throw
                    // keeps the original stack trace.
                    ctx.ProcessException(x);
                    throw;
                }

                return dt;
            }
        }


        /// <summary>
        /// Only the first row is read and handed to loader; no row, or no context, gives null,
        /// which the class constraint on T allows.
        /// </summary>
        internal static T ExecuteScalar<T>(string sql, Func<SqlDataReader, T> loader, params object [] parampairs)
            where T : class
        {
            using(IDatabaseContext ctx = AdminDatabaseContext.GetContext())
            {
                if(ctx == null)
                    return null;

                try
                {
                    using(SqlCommand cmd = ctx.CreateCommand(sql, System.Data.CommandType.Text))
                    {
                        AddParametersWithValues(cmd, parampairs);
                        using(SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if(reader.Read())
                                return loader(reader);
                        }
                    }
                }
                catch(Exception x)
                {
                    ctx.ProcessException(x);
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// loader is called once per row to add to container. With no context the result is
        /// default(T) rather than the container passed in, while a query with no rows returns the
        /// container unchanged.
        /// </summary>
        internal static T ExecuteContainer<T>(string sql, T container, Action<SqlDataReader, T> loader, params object [] parampairs)
        {
            using(IDatabaseContext ctx = AdminDatabaseContext.GetContext())
            {
                if(ctx == null)
                    return default(T);

                try
                {
                    using(SqlCommand cmd = ctx.CreateCommand(sql, System.Data.CommandType.Text))
                    {
                        AddParametersWithValues(cmd, parampairs);
                        using(SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while(reader.Read())
                                loader(reader, container);
                        }
                    }
                }
                catch(Exception x)
                {
                    ctx.ProcessException(x);
                    throw;
                }
            }
            return container;
        }
    }
}
