/*
 * Serializable item task that watches a pushed agent installation on a remote machine and records
 * its failure log. ExecuteTask waits on a stop event between checks and asks the remote
 * installation service for its status under the stored credentials. When the status is 1, it reads
 * the install log from the machine's ADMIN$ share, stores it, creates a log reference and updates
 * the push status. OnToXml and OnFromXml persist the target, log name, credentials and resource
 * id, with the credentials encrypted under the "NS.AgentSettings" key.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.AgentManagement.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
    [Serializable]
    [Obsolete("Use ClientPushCoreTask due to ET#3670419 - Agent push causes bloat to the Item table that is not being automatically removed.")]
    [System.Runtime.InteropServices.Guid("2375E0E2-6B22-4681-B982-1BA4C8C73E47")]
	internal class ClientPushStatusItemTask : Item, IItemTask
	{
        #region fields
        private const string LogCategory = "ClientPushStatusTask";

        /// <summary>
        /// Wait time between two checks of the remote client, in minutes
        /// </summary>
        private const int _nIterationTimeOut = 15;

        /// <summary>
        /// Maximum number of checks while the installation service is still working
        /// </summary>
        private const int _Iterations = 96;

        /// <summary>
        /// Set by Stop to end the wait in ExecuteTask; if Stop runs before ExecuteTask, the event
        /// stays set and the first wait returns at once.
        /// </summary>
        private readonly AutoResetEvent _StopRequested = new AutoResetEvent(false);

        /// <summary>
        /// Built from _nIterationTimeOut, so each wait lasts 15 minutes; with 96 iterations the
        /// task watches for at most 1440 minutes.
        /// </summary>
        private readonly TimeSpan _logWaitingTimeout = new TimeSpan(0, _nIterationTimeOut, 0);
        #endregion

        #region properties
        public string DestMachine { get; set; }

        public string LogFileName { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public Guid ComputerGuid { get; set; }
        #endregion

        /// <summary>
        /// For "PC01" this returns \\PC01\ADMIN$.
        /// </summary>
        private static string GetRemoteAdminShare(string strRemoteMachineName)
        {
            return "\\\\" + strRemoteMachineName + "\\ADMIN$";
        }

        private string PollLogFile(string strDestMachineName)
        {
            // Starts empty so the catch blocks can log it even if building the path throws.
            string logFileName = "";
            try
            {
                string remoteAdminShare = GetRemoteAdminShare(Utilities.RemoteConnection.ConvertIpv6AddressToLiteralFormat(strDestMachineName));
                // With LogFileName "setup.log" and machine "PC01" this gives
                // \\PC01\ADMIN$\setup.log.
                logFileName = string.Format("{0}\\{1}", remoteAdminShare, LogFileName);

                return File.ReadAllText(logFileName);
            }
            catch (IOException ioEx)
            {
                string warningMsg = "Failed to read the eXpress Client installation log from " + logFileName + ". Error: " + ioEx.Message;
                EventLog.ReportWarning(warningMsg, LogCategory);
            }
            catch (Exception ex)
            {
                string errMsg = "Failed to read eXpress Client installation log from " + logFileName + ".";
                EventLog.ReportException(errMsg, ex);
            }

            // Any failure yields an empty string, which ExecuteTask treats the same as a missing
            // log.
            return string.Empty;
        }

        #region IItemTask Members

        public bool IsStoppable
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns null; the outcome is reported only through the event log, the
        /// installation log table and the push status.
        /// </summary>
        public object ExecuteTask(Hashtable taskArgs, ItemTaskState state)
        {
            int numberOfIterations = _Iterations;
            try
            {
                // WaitOne returns false after the timeout, so each check, including the first,
                // happens only after a full 15 minute wait; a signal from Stop returns true and
                // ends the loop.
                while (numberOfIterations > 0 && !_StopRequested.WaitOne(_logWaitingTimeout))
                {
                    EventLog.ReportVerbose("Poll remote client '" + ComputerGuid + "' for failed install log. Iteration " + numberOfIterations + "from " + _Iterations);

                    // The remote service query and the share read inside the using block run under
                    // the credentials decrypted in OnFromXml.
                    DiscoveryAccess defAccess = DiscoveryAccess.Create(UserName, UserPassword);
                    using (defAccess.Enter())
                    {
                        // A negative status ends the watch, and any status other than 1 uses up
                        // one iteration; only a status of 1 leads to reading the log.
                        var remoteServiceStatus = RemoteServiceMgr.QueryServiceStatus(DestMachine, ClientPushUtils._AgentInstServiceName);
                        if (remoteServiceStatus < 0)
                        {
                            EventLog.ReportVerbose("Service '" + ClientPushUtils._AgentInstServiceName + "' on client '" + ComputerGuid + "' completed its work successfully.");
                            break;
                        }

                        if (remoteServiceStatus != 1)
                        {
                            EventLog.ReportVerbose(string.Format("Service '" + ClientPushUtils._AgentInstServiceName + "' is still working on client '" + ComputerGuid + "' continue waiting..."));
                            numberOfIterations--;
                            continue;
                        }

                        // if we found installation log, this means issues happened on client,  issue is created
                        // and task is stopped
                        string installLogStr = PollLogFile(DestMachine);

                        // An empty result covers both a missing file and a read error from
                        // PollLogFile.
                        if (!string.IsNullOrEmpty(installLogStr))
                        {
                            DataAccessLayer<AgentInstallationLogDal>.Instance.AddInstallationLog(ComputerGuid, installLogStr);
                            ClientPushUtils.CreatePushLogReference(ComputerGuid, string.Empty); // this has to happen after the install counter is updated
                            // UpdatePushStatus returns without a call when ComputerGuid is
                            // Guid.Empty and rethrows database failures as BrireRenException,
                            // which the catch below logs.
                            ClientPushUtils.UpdatePushStatus(this.ComputerGuid, 0, this.ComputerGuid.ToString("B"));
                        }
                        else
                        {
                            EventLog.ReportVerbose("Install log was not found on client '" + ComputerGuid + "'.");
                        }

                        // Once the log has been looked for, the task ends whether or not a log was
                        // found.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed status update, is logged here instead of being
                // passed to the caller.
                EventLog.ReportError(string.Format("Error executing Task {0} ({1}). Exception: {2}", Name, Guid, ex));
            }
            return (null);
        }

        public void Stop()
        {
            EventLog.ReportVerbose("Task " + Name + "(" + Guid + ") stopped by external request.");

            // The auto-reset event wakes the waiting ExecuteTask loop, which then exits.
            this._StopRequested.Set();
        }

        #endregion

        #region Item Members

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            DestMachine = XmlUtils.GetXmlNodeText(itemNode, "destination", string.Empty);
            LogFileName = XmlUtils.GetXmlNodeText(itemNode, "logName", string.Empty);
            // One key instance decrypts both credentials and is disposed afterwards; empty
            // elements skip decryption and stay empty.
            using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
            {
                UserName = XmlUtils.GetXmlNodeText(itemNode, "user", string.Empty);
                if (!string.IsNullOrEmpty(UserName))
                    UserName = BasicCrypto.DecryptStringFromBase64String(UserName, keyInfo);
                UserPassword = XmlUtils.GetXmlNodeText(itemNode, "userPass", string.Empty);
                if (!string.IsNullOrEmpty(UserPassword))
                    UserPassword = BasicCrypto.DecryptStringFromBase64String(UserPassword, keyInfo);
            }
            // A missing resourceId gives Guid.Empty, which makes UpdatePushStatus a no-op.
            ComputerGuid = XmlUtils.GetXmlNodeGuid(itemNode, "resourceId", Guid.Empty);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteElementString("destination", DestMachine);
            xmlBuilder.WriteElementString("logName", LogFileName);
            // Empty credentials are left out, and OnFromXml then reads them back as empty strings.
            using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
            {
                if (!string.IsNullOrEmpty(UserName))
                    xmlBuilder.WriteElementString("user", BasicCrypto.EncryptToBase64String(UserName, keyInfo));
                if (!string.IsNullOrEmpty(UserPassword))
                    xmlBuilder.WriteElementString("userPass", BasicCrypto.EncryptToBase64String(UserPassword, keyInfo));                             
            }
            // Written in the default hyphenated format without braces, unlike the "B" format
            // passed to UpdatePushStatus.
            xmlBuilder.WriteElementString("resourceId", ComputerGuid.ToString());
        }

        #endregion
    }
}
