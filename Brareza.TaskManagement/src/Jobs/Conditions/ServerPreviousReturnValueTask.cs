/*
 * A condition task that, when run, evaluates its configured condition list against its input
 * parameter values and reports the resulting boolean as the task result, with exit code 0 and an
 * empty output collection. It declares one input parameter for each distinct output referenced by
 * the conditions, named by replacing dots with underscores. It reads and writes the condition list
 * in version XML under "compareValue". PreviousReturnValueTaskEditControl edits the list, and its
 * GetConditionList fills in the input parameter values under those same names.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.DotNetLib.Collections;
using Guid = System.Guid;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    // *** Do not change this guid! it is used to reference this task throughout the system! *** 
    [System.Runtime.InteropServices.Guid("aa961c93-5bbe-4146-9264-3b9280be48d9")]
    public class ServerPreviousReturnValueTask : TaskManagement.ServerTasks.BaseServerTask, IPreviousReturnValueTask, IConditionTask
    {
        /// <summary>
        /// The one configuration object behind input parameter declaration, evaluation and XML
        /// persistence; the edit control replaces its ConditionList through PrevReturnConfig.
        /// </summary>
        protected PreviousReturnConditionConfig m_config = new PreviousReturnConditionConfig();

        public PreviousReturnConditionConfig PrevReturnConfig { get { return m_config; } }
        /// <summary>
        /// Returns a new helper instance on every access.
        /// </summary>
        public TaskConditionNodeHelper NodeHelper { get { return new PreviousReturnConditionNodeHelper(); } }
        #region Construction
        public ServerPreviousReturnValueTask()
        {
            ItemAttributes = NS.ItemManagement.ItemAttributes.SystemItem;
        }
        #endregion

        #region BaseTask Members
        protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
        {
            return new ServerPreviousReturnValueTaskInstance();

        }
        /// <summary>
        /// Builds an input descriptor of the any-object display type, so a previous task's output
        /// of any type can be bound to it.
        /// </summary>
        public static TaskPropertyInfo PreviousReturnInputParameter(string parameterName)
        {
            return new TaskPropertyInfo(parameterName, AnyObjectDisplayType.DisplayTypeItemGuid, new Attribute[] { new PresentationAttribute(new Guid("a8fba3a6-9cd2-44ad-8f7b-7270581aeb81"), Guid.Empty) });
        }

        protected override void OnGetInputParameters(TaskPropertyInfoCollection inputParams)
        {
            // Used only as a set of outputs already seen; its values stay null.
            Dictionary<String, String> taskOutputCheckList = new Dictionary<String, String>();

            // Get Default Input Params
            base.OnGetInputParameters(inputParams);

            foreach (BaseConditionEntry entry in PrevReturnConfig.ConditionList)
            {
                // Two conditions on the same output produce one parameter, not two. For example,
                // two entries on "n1.Result" give a single parameter "n1_Result".
                if (!taskOutputCheckList.ContainsKey(entry.Output))
                {
                    taskOutputCheckList.Add(entry.Output, null);
                    // The underscored name must match the key GetConditionList writes into
                    // JobDocument.InputParameterMap, so the bound value reaches this parameter.
                    inputParams.Add(PreviousReturnInputParameter(entry.Output.Replace(".", "_")));
                }
            }
        }

        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            ParameterValueCollection temp = new ParameterValueCollection();
            Int32 exitCode = 0;
            // Only InputParameterValues feeds the evaluation, so conditions can see only the
            // outputs declared in OnGetInputParameters.
            Boolean conditionResult = PrevReturnConfig.EvaluateCondition(instance.InputParameterValues);
            return ExecutionResult.Completed(exitCode, conditionResult, temp);
        }

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);

            // The base fields are written first; OnFromVersionXml reads in the same order and must
            // use the same "compareValue" name.
            PrevReturnConfig.ToXml(xmlBuilder, "compareValue");
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);

            PrevReturnConfig.FromXml(itemNode, "compareValue");
        }
        #endregion

        #region Overpowers
        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("376b336f-9f78-43ac-9368-41c4fd8bd73d"); }
        }
        public override TaskEditControlClassGuid TaskEditControl
        {
            get { return new TaskEditControlClassGuid(typeof(UI.Jobs.ConditionControls.PreviousReturnValueTaskEditControl).GUID); }
        }
        #endregion
    }
}
