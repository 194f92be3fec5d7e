/*
 * Builds display lists of the task outputs available to a given node of a job, keyed as the node
 * Guid and the property name joined by a period. GetAllTasksBeforeNode supplies the candidates:
 * every task node that comes before the given node in the order root.GetAllNodes returns.
 * GetJobOutputs keeps the outputs of tasks that opt into available output, while
 * LoadCompatibleJobOutputs keeps only outputs convertible to one required input. Both load each
 * task version through VersionItem.GetVersion and list only outputs whose PresentationAttribute
 * has a non-empty name.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Common;


namespace Brareza.TaskManagement.UI.ParamControls
{
	/// <summary>
	/// This class collects all the TaskPropertyOutputs and only returns the 
	/// matching types for display that we have controls for
	/// </summary>
	public class TaskOutputDisplayCollection : Dictionary<string,TaskOutputDisplay>
	{
        /// <summary>
        /// The given node and everything after it are excluded; when the node is not found, bFound
        /// stays false and every task node in the job is returned.
        /// </summary>
        public static List<IBaseTaskJobNode> GetAllTasksBeforeNode(BaseJobRoot root, JobNodeGuid lastNode, out bool bFound)
        {
            bFound = false;
            List<IBaseTaskJobNode> TaskNodes = new List<IBaseTaskJobNode>();
            List<IBaseJobNode> allNodes = root.GetAllNodes();
            for (int i = 0; i < allNodes.Count; i++)
            {
                if (allNodes[i].JobNodeGuid == lastNode)
                {
                    bFound = true;
                    break;
                }

                if (allNodes[i] is IBaseTaskJobNode)
                {
                    TaskNodes.Add(allNodes[i] as IBaseTaskJobNode);
                }
            }

            return TaskNodes;
        }

        public static TaskOutputDisplayCollection GetJobOutputs(BaseJobRoot root, JobNodeGuid lastNode)
        {
            bool bFound;
            // bFound is ignored here, so an unknown lastNode yields the outputs of every task in
            // the job.
            List<IBaseTaskJobNode> TaskNodes = GetAllTasksBeforeNode(root, lastNode, out bFound);
            TaskOutputDisplayCollection collection = new TaskOutputDisplayCollection();

            foreach (IBaseTaskJobNode task in TaskNodes)
            {
                if (task.UseAvailableOutput)
                {
                    BaseTask taskVersion = (BaseTask)VersionItem.GetVersion(task.TaskVersionGuid);
                    TaskPropertyInfoCollection outputs = taskVersion.OutputProperties;
                    foreach (TaskPropertyInfo info in outputs.Values)
                    {
                        Brareza.TaskManagement.UI.Attributes.PresentationAttribute attr =
                            (Brareza.TaskManagement.UI.Attributes.PresentationAttribute)info.FindAttribute(typeof(Brareza.TaskManagement.UI.Attributes.PresentationAttribute));
                        if (attr != null && !String.IsNullOrEmpty(attr.Name))
                        {
                            // Keys look like "{node guid}.Result"; Dictionary.Add throws
                            // ArgumentException if the same key is added twice.
                            collection.Add(String.Format("{0}.{1}", task.JobNodeGuid, info.Name), 
                                new TaskOutputDisplay(task, taskVersion.Name, info, attr.Name));
                        }
                    }
                }
            }

            return collection;
        }

        public static TaskOutputDisplayCollection LoadCompatibleJobOutputs(BaseJobRoot root, JobNodeGuid jobNodeGuid, TaskPropertyInfo requiredInputInfo)
        {
            bool bFound;
            List<IBaseTaskJobNode> TaskNodes = GetAllTasksBeforeNode(root, jobNodeGuid, out bFound);
            // An unknown node throws here instead of returning the outputs of every task.
            if (!bFound)
            {
                throw new Exception("Unable to find node guid in job document.  The jobNodeGuid parameter must be part of the given job");
            }
            TaskOutputDisplayCollection collection = new TaskOutputDisplayCollection();
            

            foreach (IBaseTaskJobNode task in TaskNodes)
            {
                // Tasks whose version Guid is a key in root.Conditions are skipped entirely.
                if (!root.Conditions.ContainsKey(task.TaskVersionGuid.Guid))
                {
                    BaseTask taskVersion = (BaseTask)VersionItem.GetVersion(task.TaskVersionGuid);
                    TaskPropertyInfoCollection outputs = taskVersion.OutputProperties;
                    foreach (TaskPropertyInfo info in outputs.Values)
                    {
                        // CanConvertTo loads display type items for each output checked, so the
                        // cost grows with the number of outputs.
                        if (info.CanConvertTo(requiredInputInfo))
                        {
                            Brareza.TaskManagement.UI.Attributes.PresentationAttribute attr =
                                (Brareza.TaskManagement.UI.Attributes.PresentationAttribute)info.FindAttribute(typeof(Brareza.TaskManagement.UI.Attributes.PresentationAttribute));
                            if (attr != null && !String.IsNullOrEmpty(attr.Name))
                            {
                                collection.Add(String.Format("{0}.{1}", task.JobNodeGuid, info.Name),
                                    new TaskOutputDisplay(task, taskVersion.Name, info, attr.Name));
                            }
                        }
                    }
                }
            }
            return collection;
        }
	}
}
