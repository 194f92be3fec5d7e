/*
 * Specializes the server job editor for client jobs by overriding the type GUIDs that its dialog
 * URLs and picker filters are built from. New tasks are filtered to a client task base type, and
 * new conditions use a client condition task class and a client if-then-else node type.
 * Existing-task picking is filtered to a client task base class. It also turns on
 * internal-parameter filtering in the job tree and reads the new-task tooltip from its own
 * resources.
 */
using System;
using System.Text;
using Brareza.TaskManagement.Common;
using System.Web.UI;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.ClientTask.Jobs.Conditions;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.UI.Controls;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.ClientTask.UI.Controls
{
    /// <summary>
    /// This control edits Client jobs.
    /// </summary>
    [System.Runtime.InteropServices.Guid("56790ff0-87e8-46c8-be3c-b5a4eba9acf0")]
    public class ClientJobEditCtrl : ServerJobEditControl
    {
        protected BrarezaResourceManager m_ctrm = new BrarezaResourceManager( typeof( ClientJobEditCtrl ) );

        /// <summary>
        /// The base constructor reads this value when it builds the job tree. Because it returns a
        /// constant, the override already applies at that point.
        /// </summary>
        protected override bool FilterInternalParameters
        {
            get { return ( true ); }
        }

        protected override string NewTaskToolTip
        {
            get { return ( m_ctrm.GetString( "newtaskdesc" ) ); }
        }

        protected override Guid AddNewTaskBaseTypeGuid
        {
            get { return ( typeof( BaseClientTaskType ).GUID ); }
        }

        public override NSClassGuid ConditionTaskClassGuid
        {
            get { return ( new NSClassGuid( typeof( ClientPreviousReturnValueTask ).GUID ) ); }
        }

        public override Guid AddNewConditionNodeTypeGuid
        {
            get { return (typeof( ClientIfThenElseJobNode ).GUID); }
        }

        public override Guid AddExistingTaskBaseClassGuid
        {
            get { return (typeof( BaseClientTask ).GUID); }
        }
    }
}
