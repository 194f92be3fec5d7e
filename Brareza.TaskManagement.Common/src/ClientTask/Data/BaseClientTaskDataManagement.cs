using System;
using System.Data;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Profiling;
using Brareza.TaskManagement.Common.ClientTask.Communication;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Data;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
    /// <summary>
    /// Base implementation of the client task data manager that reads task data through a notification server connection.
    /// </summary>
    public abstract class BaseClientTaskDataManagement : IInternalClientTaskDataManagement
    {
        public virtual IClientTaskSqlConnection Connection => m_connection;

        protected virtual INotificationServerConnection NsConnection
        {
            get => _nsConnection;
            set => _nsConnection = value;
        }

        public abstract string Name { get; }


        /// <summary>
        /// Passes the guid through SafeGuid before the call, so a null instance guid is not
        /// dereferenced here.
        /// </summary>
        protected virtual SerializedParameterCollection GetInstanceInputParameters(TaskInstanceGuid TaskInstanceGuid)
        {
            SerializedParameterCollection inputParams = NsConnection.GetInstanceInputParameters(TaskInstanceGuid.SafeGuid());

            return inputParams;
        }

        public BaseClientTaskDataManagement()
        {
        }

        /// <summary>
        /// Only the connection is kept; configPath and resourceGuid are ignored by this base class.
        /// </summary>
        public virtual void Initialize(string configPath, BrarezaResourceGuid resourceGuid, INotificationServerConnection conn)
        {
            NsConnection = conn;
        }

        public virtual void ShutdownTaskServer(BrarezaResourceGuid clientTaskServerGuid)
        {
            NsConnection.ShutdownTaskServer(clientTaskServerGuid.SafeGuid());
        }

        public abstract ClientTaskData GetTaskItem(TaskVersionGuid itemVersionGuid);

        public virtual ClientTaskData GetTaskItem(TaskVersionGuid itemVersionGuid, bool strict) => GetTaskItem(itemVersionGuid);

        /// <summary>
        /// Never returns null: a null or empty table gives an empty collection.
        /// </summary>
        public virtual LatestItemVersionCollection GetLatestClientTaskVersions()
        {
            var output = new LatestItemVersionCollection();
            // The NS returnes a table derived from CTTVersion and CTTBase 
            // 1st col is the CTTBase guid
            // 2nd col is the CTTVersion guid itself
            DataTable d = NsConnection.GetLatestClientTaskVersions();
            if (d != null && d.Rows.Count > 0)
            {
                foreach (DataRow row in d.Rows)
                {
                    // The connection may give guid columns as strings or as Guid values; only
                    // column 0 is checked and column 1 is assumed to have the same type.
                    if(row[0] is string)
                        output.Add(new NSItemGuid((string) row[0]), new TaskVersionGuid((string) row[1]));
                    else
                        output.Add(new NSItemGuid((Guid)row[0]), new TaskVersionGuid((Guid)row[1]));
                }
            }
            return output;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <remarks>
        /// Base implementation does nothing.
        /// </remarks>
        public virtual void Stop()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Stops this instance and releases the database and notification server connections.
        ///
        /// Sets members to null.
        /// </summary>
        /// <param name="disposing">unused</param>
        protected virtual void Dispose(bool disposing)
        {
            // Stop runs first and the fields are cleared in finally, so references are dropped
            // even when Stop throws.
            using (SellarixCodeProfiler.StartProfiling(GetType().Name,nameof(Dispose)))
            {
                try
                {
                    Stop();
                }
                finally
                {
                    // The connections are only dereferenced, not disposed, here; their owner must
                    // close them.
                    m_connection = null;
                    _nsConnection = null;
                }
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
        protected IClientTaskSqlConnection m_connection;
        private INotificationServerConnection _nsConnection;
    }
}
