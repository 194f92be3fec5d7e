using System;
using System.Diagnostics;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
    [Serializable]
    [Guid("4E9A3801-5EBA-4d07-B194-DD7A987D1852")]
    public class SWDPurgeSummaryTablesSchedule : Item, IItemScheduling
    {
        /// <summary>
        /// Called by the schedule manager when this item should be run.  May be used for
        /// per policy maintenance tasks.
        /// </summary>
        /// <param name="identifier">This parameter is passed through from the schedule provider.  parameter.</param>
        public override void OnSchedule(string identifier)
        {
            // The identifier is logged only; it does not change what gets purged.
            EventLog.ReportInfo(String.Format("OnSchedule called. Identifier={0}"
                , identifier), "SWDPurgeSummaryTablesSchedule");

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                // Perform deletion of the summary table entires for the deleted jobs
                using (IDbCommand command = dbContext.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.[spSWDPurgeInventorySummaryTables]";
                    // Only the first row is read, and its first column must be an int, the deleted
                    // row count. If the procedure returns no rows, nothing is logged.
                    using (IDataReader reader = command.ExecuteReader())
                      {
                          if ( reader.Read() )
                          {
                              int rowsdel = reader.GetInt32( 0 );
                              EventLog.ReportInfo( String.Format( "SWDPurgeSummaryTablesSchedule::OnSchedule. The number of deleted rows = {0}", rowsdel ), "SWDPurgeSummaryTablesSchedule" );
                          }
                      }

                    // Perform clean up of the summary tables.
                    command.CommandText = "spSWDTableCleanUp";
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Default c'tor.
        /// </summary>
        /// 
        public SWDPurgeSummaryTablesSchedule()
        { }
    }
}
