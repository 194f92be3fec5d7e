using System;
using Brareza.NS.AgentManagement.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
    /// <summary>
    /// This class encapsulates some utilities for pushing the eXpress Client
    /// </summary>
    public static class ClientPushUtils
    {
        public static readonly Guid StringBaseGuid = new Guid("{582A38EF-5EB7-4cdb-8C47-42239F929517}");

        [CLSCompliant(false)]
        public static String _AgentInstServiceName = "Alvovio Management Agent Installation Service";

        /// <summary>
        /// Adds a reference in m_InstallationLog table which would link the computer guid to the string reference.
        /// this is used to store a friendly log message in the place of the Text field.
        /// </summary>
        /// <param name="resourceGuid">The resource to be referenced to</param>
        /// <param name="stringRef">The reference to place in the Text field when this resource's log is being displayed for view</param>
        /// <returns>
        /// The guid used for the string reference
        /// </returns>
        public static String CreatePushLogReference(Guid resourceGuid, string stringRef)
        {
            // The braced form, such as {xxxxxxxx-...}, is the key used to look up the reference
            // and is returned on success.
            var result = resourceGuid.ToString("B");

            // The display link embeds the computer guid so the log view can find the stored log
            // for that computer.
            var newOid = DataAccessLayer<AgentInstallationLogDal>.Instance.AddInstallationLogReference(ClientPushUtils.StringBaseGuid, stringRef, result, string.Format("<a href=/Brareza/NS/Admin/ClientManagement/AgentInstLogView.aspx?Guid={0} target=_blank>[{1}]</a>", resourceGuid, "view_log"), "view_log");

            // if we couldn't save the reference (error with the procedure) then return the plain string reference
            if (newOid == 0)
            {
                result = stringRef;
                EventLog.ReportWarning(string.Format("Creating of push log message based on reference '{0}' failed for resource {1}", stringRef, resourceGuid));
            }
            return result;
        }

        public static void UpdatePushStatus(Guid computerGuid, int iHresult, string sPushError)
        {
            // Empty guids are skipped without touching the database.
            if (computerGuid == Guid.Empty)
                return;

            try
            {
                DataAccessLayer<AgentPushDal>.Instance.spUpdateClientPushStatus(computerGuid, iHresult, sPushError);
            }
            catch (Exception ex)
            {
                var message = "Failed to update the push status values for: " + computerGuid; 

                EventLog.ReportException(message, ex);
                // Unlike CreatePushLogReference, a failure here is both logged and rethrown, so
                // callers must expect an exception.
                throw new BrireRenException(message,ex);
            }
        }
    }
}
