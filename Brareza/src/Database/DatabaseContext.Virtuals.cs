using System;
using System.Data;
using System.Runtime.CompilerServices;
using Brareza.Diagnostics.Logging;

namespace Brareza.Database
{
    /// <summary>
    /// Brareza Database Context 1.6
    /// </summary>
    public partial class DatabaseContext<T> where T : DatabaseContext<T>, new ()
    {
        #region virtuals

        #region initialization

        /// <summary>
        /// When overridden times database command executions in seconds.
        /// </summary>
        /// <value>The db connection timeout.</value>
        protected virtual int DbCommandTimeout => throw new NotImplementedException("You must implement DbConnectionTimeout in your DbContext object!");

        /// <summary>
        /// Logs error.
        /// </summary>
        /// <param name="message">Message.</param>
        protected virtual void LogError(string message) => EventLog.ReportError(message);

        /// <summary>
        /// Logs error.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception</param>
        protected virtual void LogError(string message, Exception ex) => EventLog.ReportException(EventLog.SEVERITY_ERROR, message, GetType().Name, ex);

        /// <summary>
        /// Logs error.
        /// <para><seealso cref="EventLog.SEVERITY_INFORMATION"/>, <seealso cref="EventLog.SEVERITY_WARNING"/>, <seealso cref="EventLog.SEVERITY_ERROR"/>, <seealso cref="EventLog.SEVERITY_PROFILE"/>.</para>
        /// </summary>
        /// <param name="severity">Severity</param>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception</param>
        protected virtual void LogError(int severity, string message, Exception ex) => EventLog.ReportException(severity, message, GetType().Name, ex);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">Message.</param>
        protected virtual void LogWarning(string message) => EventLog.ReportWarning(message, GetType().Name);

        /// <summary>
        /// When overridden allows fully customized general exception generation.
        /// </summary>
        /// <param name="exceptionDetails">Exception Details.</param>
        protected virtual void ThrowGeneralException(string exceptionDetails) => throw new InvalidOperationException(exceptionDetails);

        /// <summary>
        /// When overridden allows fully customized general exception generation.
        /// </summary>
        /// <param name="exceptionDetails">Exception Details.</param>
        /// <param name="innerException">Inner exception.</param>
        protected virtual void ThrowGeneralException(string exceptionDetails, Exception innerException) => throw new InvalidOperationException(exceptionDetails, innerException);

        /// <summary>
        /// When overridden allows customized exception generation when the database is not ready.
        /// </summary>
        /// <param name="exceptionDetails">Exception Details.</param>
        protected virtual void ThrowDatabaseNotReadyException(string exceptionDetails) => throw new InvalidOperationException(exceptionDetails);

        /// <summary>
        /// When overridden allows customized exception generation when the database is not ready.
        /// </summary>
        /// <param name="exceptionDetails">Exception Details.</param>
        /// <param name="innerException">Inner exception.</param>
        protected virtual void ThrowDatabaseNotReadyException(string exceptionDetails, Exception innerException) => throw new InvalidOperationException(exceptionDetails, innerException);

        /// <summary>
        /// Must open a database conneciton. This is only called if database context creates a new one.
        /// </summary>
        /// <returns>Database connection.</returns>
        protected virtual IDbConnection OpenDbConnection()
        {
            // Subclasses must override this. The base class offers no default connection.
            throw new NotImplementedException("You must implement OpenDbConnection in your DbContext object!");
        }

        /// <summary>
        /// Called for release database connection.
        /// </summary>
        /// <param name="connection">The connection which you should close.</param>
        protected virtual void CloseDbConnection(IDbConnection connection)
        {
            // Subclasses must override this, since only connection owners call it when they are
            // disposed.
            throw new NotImplementedException("You must implement CloseDbConnection in your DbContext object!");
        }
        #endregion
        #endregion
    }
}
