using System;
using System.Data.SqlClient;
using Brareza.Diagnostics.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.Diagnostics.Utility;

namespace Brareza.Database
{
    /// <summary>
    /// Contains utility methods for examining SqlException objects.
    /// </summary>
    public static class DatabaseContextHelper
    {
        #region Exception analysing

        /// <summary>
        /// Identifies a database exception from the specified exception object.
        /// </summary>
        /// <param name="ex">Exception object to analyze.</param>
        /// <returns>Identified exception type.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static DatabaseExceptionType IdentifyException(Exception ex)
        {
            // The error code is discarded; use the overload with an out parameter to get it.
            int errorCode;
            return IdentifyException(ex, out errorCode);
        }

        /// <summary>
        /// Identifies a database exception from the specified exception object.
        /// </summary>
        /// <param name="ex">Exception object to analyze.</param>
        /// <param name="errorCode">Error code, if identified. For SqlException derived exceptions</param>
        /// <returns>Identified exception type.</returns>
        internal static DatabaseExceptionType IdentifyException(Exception ex, out int errorCode)
        {
            errorCode = 0;
            // Walks the InnerException chain and stops at the first SqlException or
            // DatabaseContextTypedException, so a wrapped database error is still classified.
            // errorCode stays 0 when neither is found.
            for (var x = ex; x != null; x = x.InnerException)
            {
                var sqlEx = x as SqlException;
                if (sqlEx != null)
                {
                    return IdentifySqlException(sqlEx, out errorCode);
                }

                var dbcEx = x as DatabaseContextTypedException;
                if (dbcEx != null)
                {
                    return dbcEx.Type;
                }
            }

            return DatabaseExceptionType.None;
        }

        /// <summary>
        /// Identifies a database exception from the specified error code.
        /// </summary>
        /// <param name="err">Error code.</param>
        /// <returns>Identified exception type.</returns>
        private static DatabaseExceptionType IdentifySqlException(int err)
        {
            // Number-to-type table. 1205 is Deadlock, 2627 and 2601 are UniquenessViolation, -2 is
            // Timeout, 50000 is Custom, 8114 is TypeConversion. Any other number is Other.
            switch (err)
            {
                case 1205:
                    return DatabaseExceptionType.Deadlock;

                case 2627:
                case 2601:
                    return DatabaseExceptionType.UniquenessViolation;

                case -2:
                    return DatabaseExceptionType.Timeout;

                case 50000:
                    return DatabaseExceptionType.Custom;

                case 8114:
                    return DatabaseExceptionType.TypeConversion;

                default:
                    return DatabaseExceptionType.Other;
            }
        }

        /// <summary>
        /// Identifies a database exception from the specified SqlException object.
        /// Doesn't include the DatabaseContextTypedException check.
        /// </summary>
        /// <param name="se">Exception object to analyze.</param>
        /// <returns>Identified exception type.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static DatabaseExceptionType IdentifySqlException(SqlException se)
        {
            int errorCode;
            return IdentifySqlException(se, out errorCode);
        }
        #endregion

        /// <summary>
        /// Identifies a database exception from the specified SqlException object.
        /// Doesn't include the DatabaseContextTypedException check.
        /// </summary>
        /// <param name="se">Exception object to analyze.</param>
        /// <param name="errorCode">Returns the error code.</param>
        /// <returns>Identified exception type.</returns>
        internal static DatabaseExceptionType IdentifySqlException(SqlException se, out int errorCode)
        {
            // The code is set from se.Number first, so it is reported even when no encoded code is
            // found in the message.
            errorCode = se.Number;
            var retVal = IdentifySqlException(se.Number);
            // Only user-raised errors (50000) are searched for an encoded code. All other numbers
            // are returned as classified.
            if (retVal != DatabaseExceptionType.Custom)
            {
                return retVal;
            }

            // find the encoded error code in the exception message (if exists)
            string seMessage = se.Message;
            // The marker search uses the current culture.
            int withinStart = seMessage.IndexOf("SMPERROR(", StringComparison.CurrentCulture);
            if (withinStart < 0)
            {
                return retVal;     // no encoding was detected
            }

            withinStart += "SMPERROR(".Length;
            // The code lies between the marker and the next ')'. Without a ')', the rest of the
            // message is used. For example, "SMPERROR(1205)" gives "1205", which maps to Deadlock.
            int darStart = seMessage.IndexOf(')', withinStart);
            string sdarCode = darStart > 0 ? seMessage.Substring(withinStart, darStart - withinStart) : seMessage.Substring(withinStart);

            // Non-numeric text gives 0, which leaves the result as Custom.
            errorCode = IntOps.Str2Int(sdarCode, 0);

            // determine the effective reason of the exception
            if (errorCode != 0)
            {
                retVal = IdentifySqlException(errorCode);
                // An encoded code that maps to Other is not used. The result stays Custom, but
                // errorCode keeps the encoded value.
                if (retVal != DatabaseExceptionType.Other)
                {
                    return retVal;
                }
            }

            return DatabaseExceptionType.Custom;     // this is an untyped custom exception - it might be an application error
        }

        #region Specific shortcut methods

        /// <summary>
        /// Returns whether the specified exception indicates a deadlock.
        /// </summary>
        /// <param name="ex">Exception object to examine.</param>
        /// <returns>True if caused by deadlock exception.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool IsDeadlockException(Exception ex)
        {
            return IdentifyException(ex) == DatabaseExceptionType.Deadlock;
        }

        #endregion

        #region Deadlock reporting

        /// <summary>
        /// Reports the specified deadlock details to the system.
        /// </summary>
        internal static void ReportDeadlock(DeadlockRetryArgs re, string message, string category)
        {
            // The low byte of DBDeadlockReporting holds the severity, and the second byte holds
            // the report mode.
            Int32 severityLevel = EventLog.DBDeadlockReporting & 0xFF;
            if (!EventLog.IsLoggableSeverity(severityLevel))
            {
                return;
            }

            // Mode 0x200 logs the exception with the retry details. Any other mode logs only a
            // text event.
            if ((EventLog.DBDeadlockReporting & 0xFF00) == 0x200)
            {
                EventLog.ReportException(severityLevel, "[" + re.Name + " #" + re.RetryCount + "]: " + message + "\n retry details: " + re, category, re.Exception);
            }
            else
            {
                EventLog.BrireRenReportEvent(severityLevel, category, "[" + re.Name + " #" + re.RetryCount + "]: " + message + "\n retry details: " + re);
            }
        }

        #endregion
    }
}
