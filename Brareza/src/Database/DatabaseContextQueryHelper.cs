/*
 * Turns an ADO.NET IsolationLevel into the T-SQL SET TRANSACTION ISOLATION LEVEL statement that is
 * sent before a select. It looks the level up in a fixed static table and falls back to READ
 * COMMITTED.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Logging;
using Brareza.Diagnostics.Utility;

namespace Brareza.Database
{
    /// <summary>
    /// Provides query text helpers for database operations.
    /// </summary>
    internal static class DatabaseContextQueryHelper
    {
        /// <summary>
        /// Gets the transaction isolation level query to execute before an actual select statement
        /// </summary>
        public static string GetIsolationLevelString(IsolationLevel isolationLevel)
        {
            // A null lookup result falls back to READ COMMITTED, the same text that ReadCommitted
            // and Unspecified map to.
            return MapIsolationLevel[isolationLevel] ?? "SET TRANSACTION ISOLATION LEVEL READ COMMITTED";
        }


        /// <summary>
        /// Chaos is sent as READ UNCOMMITTED and Unspecified as READ COMMITTED. Snapshot has no
        /// entry here.
        /// </summary>
        private static readonly NullableDictionary<IsolationLevel, string> MapIsolationLevel = new NullableDictionary<IsolationLevel, string>(16)
        {
            {IsolationLevel.Chaos, "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED"},
            {IsolationLevel.ReadUncommitted, "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED"},
            {IsolationLevel.ReadCommitted, "SET TRANSACTION ISOLATION LEVEL READ COMMITTED"},
            {IsolationLevel.Unspecified, "SET TRANSACTION ISOLATION LEVEL READ COMMITTED"},
            {IsolationLevel.RepeatableRead, "SET TRANSACTION ISOLATION LEVEL REPEATABLE READ"},
            {IsolationLevel.Serializable, "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE"}
        };
    }
}
