using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Serialization;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.TaskAttributes;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.Jobs
{
    /// <summary>
    /// The root node for a server job
    /// </summary>
    [Guid("5c7df3e0-020c-4e13-a7fe-418913009e6a")]
    public class ServerJobRoot : BaseJobRoot, IServerJobExecution
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerJobRoot));

        /// <see cref="Brareza.TaskManagement.Common.Jobs.BaseJobRoot.ExecuteUI"/>
        public override string ExecHandlerNodeType
        {
            get { return typeof(ServerJobRoot).AssemblyQualifiedName; }
        }

        /// <summary>
        /// Text for Root Display Node
        /// </summary>
        protected virtual string RootText
        {
            get { return _rm.GetString("roottext"); }
        }

        /// <summary>
        /// ToolTip for Root Display Node
        /// </summary>
        protected virtual string RootToolTip
        {
            get { return _rm.GetString("roottip"); }
        }

        /// <summary>
        /// URL to icon for Root Display Node
        /// </summary>
        protected virtual string RootIconUrl
        {
            get { return "/Brareza/TaskManagement/ClientTask/images/icn20clienttask.gif"; }
        }

        /// <summary>
        /// Text for Stop Job Display Node
        /// </summary>
        protected virtual string JobStopText
        {
            get { return _rm.GetString("stoptext"); }
        }

        /// <summary>
        /// Tool Tip for Stop Job Display Node
        /// </summary>
        protected virtual string JobStopToolTip
        {
            get { return _rm.GetString("stoptip"); }
        }

        /// <summary>
        /// URL to icon for Stop Job Display Node
        /// </summary>
        protected virtual string JobStopIconUrl
        {
            get { return "/Brareza/TaskManagement/images/jobstop.gif"; }
        }

        public ServerJobRoot()
        {
        }

        /// <summary>
        ///  Add Display Nodes to the root node for a server job
        /// </summary>
        public override void AddDisplayNodes(JobDisplayNode node)
        {
            // The root display node takes this job's guid, so items dropped on it go into the job
            // itself.
            JobDisplayNode root = new JobDisplayNode(
                RootIconUrl,
                RootText,
                RootToolTip,
                JobNodeGuid,
                JobNodeGuid.EmptyNode,
                DisplayNodeDragDrop.Destination,
                string.Empty,
                string.Empty);

            node.SubNodes.Add(root);
            base.AddDisplayNodes(root);

            // Adding the stop job display node

            JobDisplayNode jobStopNode = new JobDisplayNode(
                JobStopIconUrl,
                JobStopText,
                JobStopToolTip,
                JobNodeGuid.EmptyNode,
                JobNodeGuid.EmptyNode,
                DisplayNodeDragDrop.Destination,
                string.Empty,
                string.Empty);

            // The stop node goes next to the root rather than under it, and it has an empty guid
            // because it stands for no real job node.
            node.SubNodes.Add(jobStopNode);
        }

        /// <summary>
        /// Determines whether a parameter is filter and should not be part
        /// of input requirements IPageInputContainer
        /// </summary>
        /// <param name="paramName">parameter to check</param>
        /// <returns>Returns true if the parameter is a built-in parameter
        /// for the client job. These parameters should not be exposed in
        /// the input requirements. Returns false if the parameter is a
        /// parameter create by the job designer.</returns>
        protected virtual bool IsFilteredParam(string paramName)
        {
            return false;
        }

        /// <summary>Gets the required input for the ServerJobRoot.</summary>
        /// <remarks>
        /// 	<para>Required input are properties of Tasks inside the job that are marked with the given attribute types, and do not use I/O mapping with other tasks or job.</para>
        /// </remarks>
        /// <param name="excludeInputMapParams">true to not include inputs that mapped to other job task or job inputs.</param>
        /// <param name="requiredPresentAttributes">List of attributes that the parameters must be marked with.</param>
        /// <param name="requiredNotPresentAttributes">List of attributes that the parameters must not be marked with.</param>
        /// <returns>Returns a TaskPropertyInfoCollection with the required inputs.</returns>
        public virtual TaskPropertyInfoCollection BuildJobRequiredInput(bool excludeInputMapParams, Type[] requiredPresentAttributes, Type[] requiredNotPresentAttributes)
        {
            TaskPropertyInfoCollection props = new TaskPropertyInfoCollection();

            // Task nodes are looked up fresh on each call, so the result reflects the job's
            // current contents and never a cached list.
            Dictionary<JobNodeGuid, IBaseTaskJobNode> taskNodes = GetTaskNodes();

            foreach (IBaseTaskJobNode taskJobNode in taskNodes.Values)
            {
                // Resolving the task version can throw when the version no longer exists; nothing
                // here catches it, so one deleted task stops the whole collection.
                IBaseTask task = (IBaseTask)taskJobNode.TaskVersionGuid.GetVersion();
                TaskPropertyInfoCollection taskInputs = task.GetFilteredInputParameters(requiredPresentAttributes, requiredNotPresentAttributes);

                // Remove Mapped Parameters from inputs if requested
                if (excludeInputMapParams)
                {
                    // The map is rebuilt inside the loop, once per task node, before it is read
                    // for that node's parameters.
                    UpdateInputParameterMap();
                }

                foreach (TaskPropertyInfo prop in taskInputs.Values)
                {
                    bool addProp = false;

                    // Filtered parameters are never added, whether or not they are mapped; in this
                    // base class nothing is filtered.
                    if (IsFilteredParam(prop.Name) == false)
                    {
                        addProp = true;
                        // A parameter counts as supplied only when the map holds a non-null value
                        // for it; a key mapped to null still shows up as required input.
                        if (excludeInputMapParams && m_inputParameterMap.ContainsKey(((IBaseJobNode)taskJobNode).JobNodeGuid) == true)
                        {
                            ParameterValueCollection job2TaskParams = m_inputParameterMap[((IBaseJobNode)taskJobNode).JobNodeGuid];
                            if (job2TaskParams.ContainsKey(prop.Name) == true && job2TaskParams[prop.Name] != null)
                            {
                                addProp = false;
                            }
                        }
                    }

                    if (addProp == true)
                    {
                        // Prefixing with the node guid keeps same-named inputs of different tasks
                        // apart, e.g. "Path" on two tasks becomes "{guid1}.Path" and
                        // "{guid2}.Path". The change is made on the property object itself.
                        prop.Name = string.Format("{0}.{1}", ((IBaseJobNode)taskJobNode).JobNodeGuid, prop.Name);

                        prop.RemoveAttributes(typeof(IrrelevantStandaloneAttribute));

                        props.Add(prop);
                    }
                }
            }

            return props;
        }


        /// <summary>
        /// Executes the node.
        /// </summary>
        /// <param name="instance">The job instance that is being executed</param>
        /// <param name="jobState">State for the current job execution</param>
        /// <returns><see cref="ServerJobExecStatus"/></returns>
        public ServerJobExecStatus Execute(Hashtable jobState, ITaskExecutionInstance instance)
        {
            // The executed-nodes table must already be in jobState; if it is missing, the Contains
            // call below throws a null reference.
            Hashtable executedNodes = (Hashtable)jobState["@ExecutedNodes"];

            ServerJobExecStatus status = ServerJobExecStatus.Continue;

            // Each pass walks the sub nodes in order and runs those without a recorded result.
            // Sleep or Done stops the pass, and a pass that runs nothing ends the job as Done.
            do
            {
                bool executed = false;

                for (int index = 0; index < SubNodes.Count; index++)
                {
                    //Don't execute nodes which have returned a finite status
                    IServerJobExecution execution = (IServerJobExecution)SubNodes[index];
                    // A key whose value is null counts as not finished, so that node runs again on
                    // the next pass.
                    if (executedNodes.Contains(execution.JobNodeGuid) == false || executedNodes[execution.JobNodeGuid] == null)
                    {
                        status = execution.Execute(jobState, instance);
                        executed = true;

                        if (status == ServerJobExecStatus.Sleep || status == ServerJobExecStatus.Done)
                        {
                            break;
                        }
                    }
                }
                
                // Every sub node already has a non-null result, so nothing is left to run;
                // returning Done here is what ends the loop.
                if (executed == false)
                {
                    status = ServerJobExecStatus.Done;
                }

            } while (status == ServerJobExecStatus.Continue);

            return status;
        }
    }
}
