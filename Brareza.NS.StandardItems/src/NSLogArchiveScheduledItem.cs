/*
 * A scheduled policy that moves aged log files into a Backup folder next to each log, loads every
 * moved file into the database and then deletes the folder. The age threshold is a duration plus a
 * TimeUnit, 1 Day by default. It is persisted twice: as item XML by OnToXml/OnFromXml and as
 * policy state by OnSaveState/OnRestoreState, under different element names. OnSchedule calls
 * ArchiveNow(false), so only files older than the threshold move; ArchiveNow(true) moves every
 * matching file. Log locations come from the subkeys of a LocalMachine registry key.
 */
using System;
using System.IO;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

using Microsoft.Win32;
using Brareza.Common;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.ItemManagement;
using System.Runtime.InteropServices;


namespace Brareza.NS.StandardItems
{
    [Serializable]
    [Guid("CCF695DA-9CD2-4e94-A248-12EAB2500C53")]
    public class NSLogArchiveScheduledItem : Policy, IItemScheduling
    {
        /// <summary>
        /// These element names are used only by OnToXml and OnFromXml; OnSaveState and
        /// OnRestoreState use duration and timeUnits instead.
        /// </summary>
        public readonly string ArchiveIfOlderThanDurationElementName = "archiveIfOlderThanDuration";
        public readonly string ArchiveIfOlderThanTimeUnitElementName = "archiveIfOlderThanTimeUnit";

        /// <summary>
        /// Together with the unit below, the default of 1 Day archives files last written more than
        /// one day ago.
        /// </summary>
        private int m_ArchiveIfOlderThanDuration = 1;
        public int ArchiveIfOlderThanDuration
        {
            get { return m_ArchiveIfOlderThanDuration; }
            set { m_ArchiveIfOlderThanDuration = value; }
        }

        private TimeUnit m_ArchiveIfOlderThanTimeUnit = TimeUnit.Day;
        public TimeUnit ArchiveIfOlderThanTimeUnit
        {
            get { return m_ArchiveIfOlderThanTimeUnit; }
            set { m_ArchiveIfOlderThanTimeUnit = value; }
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // A missing element falls back to 1; non-numeric text makes int.Parse throw.
            m_ArchiveIfOlderThanDuration = int.Parse(XmlUtils.GetXmlNodeText(itemNode, ArchiveIfOlderThanDurationElementName, "1"));
            // The unit is parsed by name, case-insensitively, and defaults to Day. OnToXml writes
            // it with format g, so it reads back the same.
            m_ArchiveIfOlderThanTimeUnit = (TimeUnit)Enum.Parse(typeof(TimeUnit), XmlUtils.GetXmlNodeText(itemNode, ArchiveIfOlderThanTimeUnitElementName, Enum.Format(typeof(TimeUnit), TimeUnit.Day, "g")), true);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteElementString(ArchiveIfOlderThanDurationElementName, m_ArchiveIfOlderThanDuration.ToString());
            xmlBuilder.WriteElementString(ArchiveIfOlderThanTimeUnitElementName, Enum.Format(typeof(TimeUnit), m_ArchiveIfOlderThanTimeUnit, "g"));
        }

        public override void OnSchedule(string identifier)
        {
            base.OnSchedule(identifier);

            // Scheduled runs keep the age threshold rather than archiving everything.
            ArchiveNow(false);
        }

        public void ArchiveNow(bool bArchiveAll)
        {
            // Stays empty when no log had matching files, which skips the final delete. Otherwise
            // it holds the last Backup folder created.
            string backupLogsDir = string.Empty;

            // Each subkey describes one log through its FilePath and FileName values.
            using (RegistryKey listofLogRegKey = Registry.LocalMachine.OpenSubKey(@"Software\Brareza\eXpress\Event Logging"))
            {
                string[] logNames = listofLogRegKey.GetSubKeyNames();
                foreach (string logName in logNames)
                {
                    using (RegistryKey logRegKey = listofLogRegKey.OpenSubKey(logName))
                    {
                        try
                        {
                            string strTransferLogFilePath = (string)logRegKey.GetValue("FilePath");
                            string strTransferLogFileName = (string)logRegKey.GetValue("FileName");

                            string strTransferLogFilePathAndName = Path.Combine(strTransferLogFilePath, strTransferLogFileName);
                            string transferLogFileNameNoExt = Path.GetFileNameWithoutExtension(strTransferLogFilePathAndName);
                            string ext = Path.GetExtension(strTransferLogFilePathAndName);

                            // The pattern also matches rolled-over copies: for FileName a.log it
                            // is a*.log, which matches a.log, a1.log and ab.log.
                            string fileSpec = string.Format("{0}*{1}", transferLogFileNameNoExt, ext);

                            string[] logFiles = Directory.GetFiles(strTransferLogFilePath, fileSpec);

                            // A log with no files on disk is skipped before any Backup folder is
                            // created for it.
                            if (logFiles.Length == 0)
                                continue;

                            backupLogsDir = Path.Combine(strTransferLogFilePath, "Backup");

                            try
                             {
                                // Clears what an earlier run left behind; any failure, including a
                                // missing folder, is ignored.
                                Directory.Delete(backupLogsDir, true); //Delete if directory exists
                             }
                            catch {}

                            DirectoryInfo backupLogsDirInfo = Directory.CreateDirectory(backupLogsDir);

                            foreach (string logFileName in logFiles)
                            {
                                DateTime lastWriteTime = File.GetLastWriteTimeUtc(logFileName);
                                TimeSpan fileAge = DateTime.UtcNow - lastWriteTime;

                                // Whatever span Utils.GetTimeSpan returns is truncated to whole
                                // days. A span of 1.9 days gives 1, and any span under one day
                                // gives 0, so every file qualifies.
                                int ageSpanInDays = (int)Utils.GetTimeSpan(m_ArchiveIfOlderThanDuration, m_ArchiveIfOlderThanTimeUnit).TotalDays;
                                // bArchiveAll skips the age check. Otherwise, with a threshold of
                                // 1, a file last written 0.6 days ago stays where it is.
                                if (!bArchiveAll && fileAge.TotalDays < ageSpanInDays)
                                    continue;

                                string dstFilename = Path.Combine(backupLogsDirInfo.FullName, Path.GetFileName(logFileName));

                                // Up to five immediate attempts, with no delay between them. After
                                // the fifth failure the file stays in place and is not loaded.
                                int retryCount = 0;
                                bool moveSucceeded = false;
                                bool keepRetrying;
                                do
                                {
                                    try
                                    {
                                        File.Move(logFileName, dstFilename);
                                        moveSucceeded = true;
                                    }
                                    catch
                                    {
                                        retryCount++;
                                    }
                                    keepRetrying = !moveSucceeded && retryCount < 5;
                                } while (keepRetrying);

                                // Only moved files are loaded, and from their new path inside the
                                // Backup folder.
                                if(moveSucceeded)
                                {
                                    EventLogLoader.LoadEventLogToDB(dstFilename);
                                }
                            }
                        }
                        finally
                        {
                            if (logRegKey != null)
                                logRegKey.Dispose();
                        }
                    }
                }
            }

            //Delete Temporary files
            if (backupLogsDir.CompareTo(string.Empty) != 0)
                Directory.Delete(backupLogsDir, true);
        }

        protected override void OnSaveState( System.Xml.XmlTextWriter xmlBuilder )
		{
			EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", this.Name));
            
			// Write out our policy data
			xmlBuilder.WriteStartElement("policyData");
			base.OnSaveState (xmlBuilder);
            // Written after the base state inside policyData. ToString writes the unit name, which
            // OnRestoreState parses back case-sensitively.
            xmlBuilder.WriteElementString("duration", this.ArchiveIfOlderThanDuration.ToString());
            xmlBuilder.WriteElementString("timeUnits", this.ArchiveIfOlderThanTimeUnit.ToString());
			xmlBuilder.WriteEndElement();
		}

		protected override void OnRestoreState( System.Xml.XmlElement restoreXmlElement )
		{
			EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", this.Name));
			base.OnRestoreState (restoreXmlElement);
            // Both elements must be present: if one is missing, SelectSingleNode returns null and
            // reading InnerText throws.
            this.ArchiveIfOlderThanDuration = Convert.ToInt32(restoreXmlElement.SelectSingleNode( "duration" ).InnerText);
            this.ArchiveIfOlderThanTimeUnit = (TimeUnit)Enum.Parse(typeof(TimeUnit), restoreXmlElement.SelectSingleNode("timeUnits").InnerText);
		}
	}
}
