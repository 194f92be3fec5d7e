/*
 * Shared base for server maintenance cleanup tasks. It gives them a fixed tree icon, a numeric
 * ExcessWorkingDataRows output property, a CleanupTaskInstance for each execution and a Completed
 * helper that reports a row count. Subclasses work out how many rows they removed and return
 * Completed with that number, which also fills the output property.
 */
using System;
using System.Web.UI.WebControls;

using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.IO;
using Brareza.DotNetLib.Security;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;

namespace Brareza.TaskManagement.Maintenance
{
    [System.Runtime.InteropServices.Guid("BC255C5D-9EDF-496F-A5F4-C79A89A5D0F4")]
    public class CleanupTaskBase : ServerTasks.BaseServerTask, IItemPresentation, IItem
    {
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
        }

        protected override void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
        {
            base.OnGetOutputProperties(outputProps);
            // The property name matches the key written by Completed below, tying the declared
            // output to its value.
            TaskPropertyInfo taskPropertyInfo = new TaskPropertyInfo("ExcessWorkingDataRows", NumberDisplayType.DisplayTypeItemGuid, new PresentationAttribute(new Guid("c306653d-044e-461a-8622-08a284e3e419"), typeof(TextPresentationWebCtrl).GUID));
            outputProps.Add(taskPropertyInfo);
        }

        protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
        {
            return new CleanupTaskInstance();
        }

        /// <summary>
        /// Example: Completed(250) passes 250 as the first argument of ExecutionResult.Completed
        /// and again as the ExcessWorkingDataRows value, with true as the second argument.
        /// </summary>
        protected ExecutionResult Completed(int modifiedRows)
        {
            return ExecutionResult.Completed(modifiedRows, true, new ParameterValueCollection
            {
                {"ExcessWorkingDataRows", modifiedRows}
            });
        }
    }
}
