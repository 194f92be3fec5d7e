using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Messaging;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Data;
using System.Data.SqlClient;

namespace Brareza.TaskManagement.ClientTask.Data
{
    /// <summary>
    /// Base class for local brareza sql connection object.
    /// </summary>
    internal class LocalBrarezaSqlConnection : IClientTaskSqlConnection
    {
        /// <summary>
        /// Returns the pause-activity flag now.
        /// </summary>
        public bool PauseActivities
        {
            get
            {
                // Activity counts as paused when any one of the three pause sources is set; the
                // value is read again on every call and never stored.
                return (Server.IsPaused || NSMessageQueue.IsNSMessagingPaused || Core.PauseNSTaskManagers);
            }

        }

    }

}
