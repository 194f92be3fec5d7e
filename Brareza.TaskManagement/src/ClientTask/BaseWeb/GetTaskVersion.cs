/*
 * Sends a remote task server the data of one task version, encrypted for that server. The version
 * guid and an optional strict flag come from request parameters. The data is loaded inside an
 * admin database context, serialised under <remoteTaskData> or <taskData> depending on its runtime
 * type, encrypted with the task server guid and written as Base64. HandleRequestParams rejects a
 * request without a usable version guid, and a failed load becomes an ObjectNotFound fault.
 */
using System;
using System.Text;
using System.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.Data;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;
using Brareza.NS.AgentManagement;
using Brareza.NS.ContextManagement;
using System.ServiceModel;
using Brareza.TaskManagement.ClientTask.Data;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public class GetTaskVersion : BaseRemoteTsXmlHttpHandler
    {
        public override bool IsReusable
        {
            get { return true; }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            var taskVersGuid = new TaskVersionGuid(Request.Params["version"]);
            // strict is parsed by BoolOps.Str2Bool with true as the default when the parameter is
            // missing.
            var strict = BoolOps.Str2Bool(Request.Params["strict"], true);
            byte[] encryptedOutput;
            string output;
            // Loading, serialising and encrypting all happen inside the top database context,
            // which is disposed before the Base64 text is written.
            using (AdminDatabaseContext.GetTopContext())
            {
                var data = GetClientTaskData(taskVersGuid, strict);
                // The element name follows the runtime type: a RemoteClientTaskData goes under
                // <remoteTaskData>, and any other ClientTaskData goes under <taskData>.
                var nodeName = data is RemoteClientTaskData ? "remoteTaskData" : "taskData";
                output = StringBuilderCache.ToXml(xwr =>
                    data.ToXml(xwr, nodeName)
                    );
                encryptedOutput = AgentDataProtection.EncryptPolicyContent(ClientTaskServerGuid, Encoding.UTF8.GetBytes(output), false);
            }
            wr.WriteRaw(Convert.ToBase64String(encryptedOutput));
            CustomAttributes["raw"].Enabled = true;
        }

        /// <summary>
        /// Any exception from the data engine, of whatever kind, is replaced by an ObjectNotFound
        /// fault naming the version, so the original exception does not reach the caller.
        /// </summary>
        static ClientTaskData GetClientTaskData(TaskVersionGuid taskVersGuid, bool strict)
        {
            try
            {
                return BrarezaSQLDataEngine.GetTaskItemData(taskVersGuid, strict);
            }
            catch
            {
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails { Code = OperationFaultCode.ObjectNotFound },
                                                                "Failed to get task data for task version " + taskVersGuid);
            }
        }

        internal override void HandleRequestParams()
        {
            base.HandleRequestParams();
            // If the "version" parameter is missing or parses to an empty guid, the result is an
            // ObjectNotFound fault that names the calling task server.
            if (ParseGuid(Request["version"]) == Guid.Empty)
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails { Code = OperationFaultCode.ObjectNotFound, LogLevel = OperationFaultLogLevel.Error },
                                                                "The handler called by Task Server '" + ClientTaskServerGuid + "' without 'version' parameter.");
        }
    }
}
