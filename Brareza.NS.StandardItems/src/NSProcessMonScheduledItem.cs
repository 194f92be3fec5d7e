/*
 * On each scheduled run, samples handle count, private memory and total CPU seconds of a fixed
 * list of named processes and reports them together as one event row. LogNow builds the row with a
 * timestamp, then calls LogProcessStatistics once per process name, which appends three columns
 * prefixed with that name. A process that is not running, or a worker process without
 * Brareza.Web.NS.dll loaded, gets -1 in all three columns, so every report carries the same
 * eighteen statistic columns.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Configuration;


namespace Brareza.NS.StandardItems
{
    /// <summary>
    /// A policy service that logs Brareza service process memory, handle and CPU statistics.
    /// </summary>
	[Serializable]
	[Guid("1CA5AD3C-A4E8-4dc0-9C24-F6B59152DF15")]
    public class NSProcessMonScheduledItem : Policy, IItemScheduling
    {
        //==================================================================================
        // IItemScheduling
        //==================================================================================
        #region IItemScheduling Members
        public override void OnSchedule(string identifier)
        {
            base.OnSchedule(identifier);
            // Samples immediately after the base schedule handling completes.
            LogNow();
        }
        #endregion

        private void LogProcessStatistics(DataClassRow row, string processName)
        {
            bool found = false;

            // Stops at the first matching process that qualifies; a name with no running process
            // leaves found false and falls through to the -1 columns.
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                // Worker processes count only when they have loaded Brareza.Web.NS.dll, so
                // unrelated sites are skipped.
                if (processName == "aspnet_wp" || processName == "w3wp")
                {
                    foreach (ProcessModule m in p.Modules)
                    {
                        // Case-insensitive match on the module file name.
                        if (String.Compare(m.ModuleName, "Brareza.Web.NS.dll", true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                else
                {
                    found = true;
                }

                if (found)
                {
                    row.AddColumn(new DataClassColumn(processName + "_HandleCount", p.HandleCount.ToString()));
                    row.AddColumn(new DataClassColumn(processName + "_PrivateMemorySize", p.PrivateMemorySize64.ToString()));
                    // CPU time is truncated to whole seconds, so 12.9 seconds is logged as 12.
                    row.AddColumn(new DataClassColumn(processName + "_TotalProcessorTime", ((int)p.TotalProcessorTime.TotalSeconds).ToString()));

                    break; // When the BrireRenSvc service has been killed only one copy remains - there is never more than 1 active copy of any of these services
                }
            }

            if (!found)
            {
                row.AddColumn(new DataClassColumn(processName + "_HandleCount", "-1"));
                row.AddColumn(new DataClassColumn(processName + "_PrivateMemorySize", "-1"));
                row.AddColumn(new DataClassColumn(processName + "_TotalProcessorTime", "-1"));
            }
        }

        public void LogNow()
        {
            string[] processes = { "BrireRenSvc", 
                                "BrarezaSupportService", 
                                "AeXNSAgent", 
                                "aspnet_wp", 
                                "w3wp",
                                "inetinfo"};

            DataClassRow row = new DataClassRow();
            // Invariant culture and escaped colons keep the timestamp text identical whatever the
            // server's culture settings.
            row.AddColumn(new DataClassColumn("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture)));

            foreach (string processName in processes)
                LogProcessStatistics(row, processName);

            // The whole sample goes out as a single event against the process-statistics data
            // class.
            Brareza.NS.Logging.EventLog.ReportEvent(Core.NSProcessStatisticsDataClassGuid, row);
        }
    }
}
