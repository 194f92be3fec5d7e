/*
 * Applies one edit to a job document kept in session state and returns the job's display tree as
 * XML. The query string supplies the session key, the operation name in Function, the target node
 * and, for drag-and-drop, the new parent node. WriteResponse dispatches on Function, runs the
 * matching edit against JobRoot and then writes the display nodes inside a job element.
 * IRequiresSessionState gives the handler access to the session.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.SessionState;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Common.Jobs.Exceptions;
using Brareza.TaskManagement.Common.XmlHttp;
using System.Web;
using System.IO;
using Brareza.NS.Logging;
using System.Xml;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    [Guid("bae4d8cb-4f3e-4043-8ed8-8ad200cdd09c")]
    public class JobCallback : BaseXmlXmlHttpCallback, IRequiresSessionState
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(JobCallback));

        /// <summary>
        /// Cache for the job document, filled lazily by JobRoot from the session on first use
        /// within this handler instance.
        /// </summary>
        protected BaseJobRoot m_jobDocument;

        protected string Function
        {
            get { return Request.QueryString["Function"]; }
        }

        protected JobNodeGuid NodeGuid
        {
            get { return new JobNodeGuid(Request.QueryString["NodeGuid"]); }
        }

        protected string SessionItem
        {
            get { return Request.QueryString["sessionItem"]; }
        }

        protected BaseJobRoot JobRoot
        {
            get
            {
                // If the session entry is missing or is not a BaseJobRoot, the as-cast yields null
                // and the field stays null, so the next access looks in the session again.
                if (m_jobDocument == null)
                    m_jobDocument = HttpContext.Current.Session[SessionItem] as BaseJobRoot;
                return m_jobDocument;
            }
        }

        protected void WriteJobResponse(XmlTextWriter wr)
        {
            var jobWriter = new StringWriter();
            var jobwr = new XmlTextWriter(jobWriter);
            this.JobRoot.ToXml(jobwr);

            // Display nodes are built from the job root after the edit has been applied, so the
            // response reflects the new order or deletion.
            var jobDisplayNode = new JobDisplayNode();
            this.JobRoot.AddDisplayNodes(jobDisplayNode);

            using (new ElementWriter(wr, "job"))
            {
                jobDisplayNode.ToXml(wr);
            }
        }

        protected void DeleteJobNode()
        {
            this.JobRoot.DeleteNode(this.NodeGuid);
        }

        protected void MoveJobNodeUp()
        {
            this.JobRoot.MoveNodeUp(this.NodeGuid);
        }

        protected void MoveJobNodeDown()
        {
            this.JobRoot.MoveNodeDown(this.NodeGuid);
        }

        protected void DragDropJobNode()
        {
            // The new parent comes from ParentNodeGuid, while the node being moved comes from
            // NodeGuid.
            JobNodeGuid newParentGuid = new JobNodeGuid(Request.QueryString["ParentNodeGuid"]);

            this.JobRoot.DragDropNode(NodeGuid, newParentGuid);
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            try
            {
                // The comparison is case-sensitive, so "delete" or a missing Function reaches the
                // final branch and throws, and nothing is written.
                if (string.Compare(Function, "Delete") == 0)
                {
                    DeleteJobNode();
                }
                else if (string.Compare(Function, "MoveUp") == 0)
                {
                    MoveJobNodeUp();
                }
                else if (string.Compare(Function, "MoveDown") == 0)
                {
                    MoveJobNodeDown();
                }
                else if (string.Compare(Function, "DragDrop") == 0)
                {
                    DragDropJobNode();
                }
                else
                    throw new Exception("Unknown job function: " + Function);
                // Runs only after a successful edit; because it is inside the try block, a
                // JobNodeReferenceException from the edit skips it, and the response holds only
                // the message element.
                WriteJobResponse(wr);
            }
            catch (JobNodeReferenceException)
            {
                // Only JobNodeReferenceException is turned into a localized message; any other
                // exception, including an unknown function, propagates to the caller.
                using (new ElementWriter(wr, "message"))
                {
                    wr.WriteCData(_rm.GetString("taskReferenced"));
                }
            }
        }

        public JobCallback()
        {

        }
    }

}
