/*
 * A server task that, when executed, wakes the computers targeted by a client config policy by
 * running an associated WakeOnLan task. OnExecute resolves ClientPolicyGuid to a
 * ClientConfigPolicy, expands the policy's resource targets into distinct computer guids and
 * passes them to the WakeOnLan task as its resources parameter. The WakeOnLan task is found
 * through an item reference keyed by WakeOnLanTaskReferenceHint; when that reference is missing,
 * GetWolTask can create a hidden WakeOnLan task and record the reference. The policy guid
 * round-trips through version XML as a single attribute.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Targeting;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ServerTasks;
using Brareza.SoftwareManagement.ClientTasks;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using System.Xml;
using Resource = Brareza.NS.ResourceManagement.Resource;
using Brareza.NS.Scoping;
using Brareza.Profiling.CodeProfiling;
using System.Collections;
using Brareza.Common;
using Brareza.NS;
using Brareza.SoftwareManagement.Utilities;
using System.Runtime.InteropServices;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("77186402-61B5-4021-BB82-1E3825FAED73")]
    public class PolicyPowerManagementTask : BaseServerTask
    {
        /// <summary>
        /// Guid.Empty means no policy is linked; OnExecute then returns null without touching any
        /// targets.
        /// </summary>
        public Guid ClientPolicyGuid = Guid.Empty;

        public PolicyPowerManagementTask()
        {
        }


        /// <summary>
        /// Serves both as the key into References and as the hint stored when the reference is
        /// added, so lookup and creation must use this same string.
        /// </summary>
        public static string WakeOnLanTaskReferenceHint { get { return "PolicyPowerManagement uses WOL Task"; } }

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            xmlBuilder.WriteStartElement("policyPowerManagementTask");
            xmlBuilder.WriteAttributeString("policyGuid", ClientPolicyGuid.ToString());
            xmlBuilder.WriteEndElement();
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("CCDD3609-1D53-4F23-9293-0310F8DFD227"); }
        }

        /// <summary>
        /// When the attribute is absent, the current guid is kept. Invalid guid text makes the Guid
        /// constructor throw, and no catch is present here.
        /// </summary>
        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);

            XmlElement element = (XmlElement)itemNode.SelectSingleNode("policyPowerManagementTask");
            if (element != null)
            {
                if (element.HasAttribute("policyGuid"))
                {
                    ClientPolicyGuid = new Guid(element.GetAttribute("policyGuid"));
                }
            }

        }

        protected override ExecutionResult OnExecute(ITaskExecutionEngine engine, IServerTaskExecutionInstance instance, TaskInstanceRequest request)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("PolicyPowerManagementTask", "OnExecute"))
            {
                // The short-circuit skips TryGetItem for an empty guid. Either failure returns
                // null rather than a completed result.
                if (Guid.Empty == ClientPolicyGuid || !Item.TryGetItem<ClientConfigPolicy>(ClientPolicyGuid, out ClientConfigPolicy policy))
                {
                    if (cp != null)
                    {
                        CodeProfiler.AttachFunctionParameter(cp, "NoAssociatedPolicy", "true");
                    }
                    return null;
                }
       
                // otherwise, need to build a list of targeted objects and execute task on these objects
                GuidCollection resources = new GuidCollection();
                // Returns members per target, so one computer can appear under several targets;
                // the loop below removes duplicates.
                IDictionary<Guid, Common.Collections.Generic.ISet<Guid>> memberDictionary = ResourceTargetHelper.GetTargetsMembers(policy.ResourceTargets.Keys);
                if (memberDictionary != null)
                {
                    foreach (var key in memberDictionary.Keys)
                    {
                        var val = memberDictionary[key];
                        foreach (Guid newGuid in val)
                        {
                            // Keeps only computer resources and each guid once. Example: target A
                            // holds c1, c2 and a non-computer u1, and target B holds c2 and c3;
                            // the result is c1, c2, c3.
                            if (((Brareza.NS.ResourceManagement.Resource.GetResourceType(newGuid))==Brareza.NS.ResourceManagement.ResourceType.ComputerResourceTypeGuid) && !resources.Contains(newGuid))
                            {
                                resources.Add(newGuid);
                            }
                        }
                    }

                }

                if (cp != null)
                {
                    CodeProfiler.AttachFunctionParameter(cp, "TargetmembersCount", resources.Count);
                }

                // The WakeOnLan task runs only when at least one computer was found.
                if (resources.Count > 0)
                {
                    // get WOL task
                    WakeOnLan wolTask = GetWolTask(cp);
                    if (null != wolTask)
                    {
                        // execute the task
                        ParameterValueCollection parameters = new ParameterValueCollection();
                        parameters.Add(InputParamConstants.ResourcesParameterName, resources);
                        // The WakeOnLan task is addressed by its item guid used as a version guid;
                        // the outcome of the call is not inspected.
                        TaskManagement.BaseTask.ExecuteTask(new TaskVersionGuid(wolTask.Guid), wolTask.Name, parameters);
                    }

                }
                // A completed result is returned whether or not a WakeOnLan task was found or
                // executed.
                return ExecutionResult.Completed(0, true, new ParameterValueCollection());
            }
        }

        /// <summary>
        /// With no stored reference, it creates and links a new WakeOnLan task only when
        /// createIfNotExists is true, and otherwise returns null. With a reference, it loads the
        /// child item using lf. Only when lf includes the Native flag does it copy this task's
        /// MaxRunTimeInMinutes onto the WakeOnLan task, saving only if the value differed.
        /// SingletonTaskSchedule passes false and Default, so it never creates a task or triggers
        /// that sync.
        /// </summary>
        internal WakeOnLan GetWolTask(CodeProfiler cp, bool createIfNotExists = true, ItemLoadFlags lf = ItemLoadFlags.WriteableIgnoreAll)
        {
            WakeOnLan wolTask = null;

            if (References[WakeOnLanTaskReferenceHint].Count == 0)
            {
                //Policy reference is crucial but there may be old policies without that, so create new WOL task that is a part of the policy
                if (createIfNotExists)
                {
                    wolTask = CreateNativeWolTask();

                    if (cp != null)
                    {
                        CodeProfiler.AttachFunctionParameter(cp, "NewWolTask", wolTask.ToString());
                    }
                }
            }
            else
            {
                wolTask = Item.GetItem<WakeOnLan>(References.GetFirst(WakeOnLanTaskReferenceHint).ChildItemGuid, lf);

                if (cp != null)
                {
                    CodeProfiler.AttachFunctionParameter(cp, "ExistingWolTask", wolTask?.ToString());
                }

                // A bitwise test, so the sync also runs when Native is combined with other flags.
                if (null != wolTask && ItemLoadFlags.Native == (lf & ItemLoadFlags.Native))
                {
                    //the WOL task may be user's one....
                    if (wolTask.TaskKillProperties.MaxRunTimeInMinutes != TaskKillProperties.MaxRunTimeInMinutes)
                    {
                        wolTask.TaskKillProperties.MaxRunTimeInMinutes = TaskKillProperties.MaxRunTimeInMinutes;
                        wolTask.Save();
                    }
                }
            }

            return wolTask;
        }


        /// <summary>
        /// Creates a hidden WakeOnLan task named "Execute " plus this task's name, using this
        /// task's kill properties. It places the task under ProductGuid and in this task's folder,
        /// then adds a DependentChild reference to its guid. Saving this task afterwards stores the
        /// reference, so later GetWolTask calls find the existing task instead of creating another.
        /// </summary>
        private WakeOnLan CreateNativeWolTask()
        {
            var wolTask = new WakeOnLan() { Name = "Execute " + this.Name, ItemAttributes = ItemAttributes.Hidden ,
                                            TaskKillProperties = this.TaskKillProperties };
            wolTask.Create(ProductGuid);
            wolTask.MoveToFolder(ParentFolderGuid); //ParentFolderGuid of PolicyPowerManagementTask is ALSO ParentFolderGuid of WOL task
            this.References[WakeOnLanTaskReferenceHint].Add(wolTask.Guid, WakeOnLanTaskReferenceHint, ItemReferenceType.DependentChild);
            this.Save();
            return wolTask;
        }
    }
}
