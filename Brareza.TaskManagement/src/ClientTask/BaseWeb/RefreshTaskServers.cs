/*
 * Lets a request from the local machine trigger RemotingProxy.RefreshTaskInstances(true), while
 * any other caller gets an InvalidOperation fault and nothing is refreshed. No response content is
 * written in either case.
 */
using System.Xml;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib.Configuration;
using Brareza.TaskManagement.Common.Configuration;
using System.ServiceModel;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public class RefreshTaskServers : BaseNsXmlHttpHandler
    {
        public override bool IsReusable
        {
            get { return true; }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            // method MUST be accessed from local machine
            if (Request.IsLocal)
            {
                RemotingProxy.RefreshTaskInstances(true);
            }
            else
            {
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails { Code = OperationFaultCode.InvalidOperation, LogLevel = OperationFaultLogLevel.Error },
                                                                "The handler can be called only from local machine.");
            }
        }
    }
}
