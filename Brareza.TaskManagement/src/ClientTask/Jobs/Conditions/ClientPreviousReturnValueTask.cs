using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.UI.Jobs.ConditionControls;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
    [Guid("bb001914-e9a1-44b1-ae78-65155e80e643")]
    public class ClientPreviousReturnValueTask : RemoteExecClientTask, IPreviousReturnValueTask, IConditionTask
    {
        #region Member Variables

        protected PreviousReturnConditionConfig m_config = new PreviousReturnConditionConfig();

        #endregion Member Variables

        #region Properties

        public PreviousReturnConditionConfig PrevReturnConfig
        {
            get { return m_config; }
        }

        public TaskConditionNodeHelper NodeHelper
        {
            get { return new PreviousReturnConditionNodeHelper(); }
        }

        /// <see cref="Brareza.TaskManagement.Data.BaseTaskType.TaskTypeItem"/>
        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("cd0c238c-a950-4b90-93be-af35eeb2e5f1"); }
        }

        /// <see cref="Brareza.TaskManagement.Data.BaseTaskType.TaskEditControl"/>
        public override TaskEditControlClassGuid TaskEditControl
        {
            get{ return new TaskEditControlClassGuid(typeof(PreviousReturnValueTaskEditControl).GUID); }
        }

        #endregion Properties

        #region Methods

        public ClientPreviousReturnValueTask()
        {
            // Marked hidden so these condition tasks do not appear as standalone items.
            base.ItemAttributes = Brareza.NS.ItemManagement.ItemAttributes.Hidden;
        }

        /// <see cref="BaseTask.CreateNewExecutionInstanceObject"/>
        protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
        {
            return new ClientPreviousReturnValueTaskInstance();
        }


        /// <summary>
        /// Get the input parameters for this task.
        /// </summary>
        /// <param name="inputParams">The list that the parameters will be added to.</param>
        /// <see cref="BaseTask.OnGetInputParameters"/>
        protected override void OnGetInputParameters(TaskPropertyInfoCollection inputParams)
        {
            base.OnGetInputParameters(inputParams);

            // Using a dictionary to keep track of the unique previous task names through out the 
            // condition config
            Dictionary<string, string> prevTask = new Dictionary<string, string>(1);
            // One input parameter is added for each distinct previous-task output, even when
            // several conditions use it. Dots are replaced by underscores in the name, e.g.
            // "Task.Out" gives "Task_Out". Two outputs that differ only by "." against "_" would
            // produce the same name.
            foreach (BaseConditionEntry condition in PrevReturnConfig.ConditionList)
            {
                if (prevTask.ContainsKey(condition.Output) == false)
                {
                    // Unique previous task name found... create a meta parameter
                    prevTask.Add(condition.Output, null);
                    inputParams.Add(ServerPreviousReturnValueTask.PreviousReturnInputParameter(condition.Output.Replace(".", "_")));
                }
            }
        }

        /// <see cref="BaseTask.OnToVersionXml"/>
        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            // The config is written under the element name "compareValue"; reading it back must
            // use the same name.
            m_config.ToXml(xmlBuilder, "compareValue");
        }

        /// <see cref="BaseTask.OnFromVersionXml"/>
        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);
            m_config.FromXml(itemNode, "compareValue");
        }

        #endregion Methods


        #region ClientTask Overrides

        /// <summary>
        /// Gets the handler information to send to the client for this client task to execute.
        /// </summary>
        /// <value>The client task handler list.</value>
        public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get
            {
                // The client agent picks the .NET handler by this key and type name.
                return new ClientAgentHandlerCollection
                {
                    {".NETCLR Client Task Server", "Brareza.ClientTask.Server.Jobs.ClientPreviousReturnTaskHandler, Brareza.ClientTask.Server, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"}
                };
            }
        }

        /// <summary>
        /// Gets the XML to send to the client side task handler to execute. 
        /// </summary>
        /// <value>The client task handler XML.</value>
        public override string ClientAgentHandlerXml
        {
            get
            {
                var config = m_config;
                // The client receives the same "compareValue" XML that is saved with the version.
                string xml = StringBuilderCache.ToXml(xwr => config.ToXml(xwr, "compareValue"));
                return xml;
            }
        }
        #endregion ClientTask Overrides
    }
}
