/*
 * A web control that edits a previous-return-value task's condition list as rules in a
 * SimpleQueryBuilderControl. Each rule has three columns: the task output, the operator
 * (ConditionSearchSelectProvider2) and the compared value (ConditionSearchSelectProvider3).
 * CreateChildControls builds the layout and fills the output column from the job's outputs for
 * JobNodeGuid, so JobDocument and JobNodeGuid must be set before child controls are first created.
 * ResetControl loads saved entries as rules on the first request only. SaveTaskValues goes through
 * GetConditionList, which turns the rules back into entries and also rebuilds this node's input
 * parameter map in the job.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.WebControls;
using Guid = System.Guid;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Jobs.ConditionControls
{
    [System.Runtime.InteropServices.Guid("9a928327-7f1d-468f-a1d7-56809ee970b5")]
    public class PreviousReturnValueTaskEditControl : WebControl, IConditionTaskEditControlV2
    {
        #region Members
        protected IPreviousReturnValueTask m_task;
        protected BaseJobRoot m_job;
        protected Table m_layout;
        protected Table m_topLayout;

        /// <summary>
        /// A rule is invalid when it has no output value or empty value text; with zero rules the
        /// result is true.
        /// </summary>
        public Boolean ValidValues
        {
            get
            {
                for (Int32 i = 0; i < m_conditionBuilder.GetRuleCount(); i++)
                {
                    SimpleQueryBuilderRule rule = m_conditionBuilder.GetRule(i);
                    if (String.IsNullOrEmpty(rule.SearchSelectControl1SelectedItem.Value) ||
                        String.IsNullOrEmpty(rule.SearchSelectControl3SelectedItem.Text))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        protected JobNodeGuid m_jobNodeGuid = JobNodeGuid.EmptyNode;
        protected Label m_labelTaskOutput = new Label();
        protected Label m_labelConditionStatement = new Label();
        /// <summary>
        /// Columns 1, 2 and 3 of every rule carry the output, operator and value used by
        /// GetConditionList and OnResetControl.
        /// </summary>
        protected internal SimpleQueryBuilderControl m_conditionBuilder = new SimpleQueryBuilderControl();
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(PreviousReturnValueTaskEditControl));
        #endregion

        #region Construction
        public PreviousReturnValueTaskEditControl()
        {
            Load += PreviousReturnValueTaskEditControl_Load;
            m_conditionBuilder.SearchSelectControl1.MaxItemCount = -1;
        }
        #endregion

        #region Overridden methods

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Row 0 holds the nested table with the output label, row 1 the statement label and
            // row 2 the condition builder.
            m_layout = TableHelper.Create("m_layout", 1, 3, Controls);
            m_layout.Width = Unit.Percentage(100.0);
            m_layout.Rows[0].Height = Unit.Pixel(1);
            m_layout.CellPadding = 0;
            m_layout.CellSpacing = 0;

            m_topLayout = TableHelper.Create("m_topLayout", 2, 1, m_layout.Rows[0].Cells[0].Controls);
            m_topLayout.Width = Unit.Percentage(100.0);
            m_topLayout.Rows[0].Cells[0].Width = Unit.Pixel(1);
            m_topLayout.CellPadding = 0;
            m_topLayout.CellSpacing = 0;

            m_labelTaskOutput.ID = "m_labelTaskOutput";
            m_topLayout.Rows[0].Cells[0].Controls.Add(m_labelTaskOutput);

            m_labelConditionStatement.ID = "m_labelConditionStatement";
            m_layout.Rows[1].Cells[0].Controls.Add(m_labelConditionStatement);

            m_conditionBuilder.ID = "m_conditionBuilder";
            m_layout.Rows[2].Cells[0].Controls.Add(m_conditionBuilder);

            // MustMatch on the operator and value columns limits input to the items the providers
            // return.
            m_conditionBuilder.SearchSelectControl2.MustMatch = true;
            m_conditionBuilder.SearchSelectControl2.ShowDropDownArrow = true;
            m_conditionBuilder.SearchSelect2DataProvider = new ConditionSearchSelectProvider2();

            m_conditionBuilder.SearchSelectControl3.MustMatch = true;
            m_conditionBuilder.SearchSelectControl3.ShowDropDownArrow = true;
            m_conditionBuilder.SearchSelect3DataProvider = new ConditionSearchSelectProvider3();

            m_conditionBuilder.EnableNotCondition = false;

            // Runs inside CreateChildControls, so if JobDocument is still null at that point the
            // output list stays empty for this request.
            PopulateConditionBuilder();
        }


        protected override void OnLoad(EventArgs e)
        {
            // Both OnLoad and the Load handler call EnsureChildControls; only the first call
            // builds the children.
            EnsureChildControls();
            base.OnLoad(e);
        }

        protected void PopulateConditionBuilder()
        {
            m_conditionBuilder.SearchSelectControl3.DefaultText = String.Empty;
            LoadTaskOutputDropdown();
        }

        protected void LoadTaskOutputDropdown()
        {
            if (JobDocument != null)
            {
                TaskOutputDisplayCollection outputs = TaskOutputDisplayCollection.GetJobOutputs(JobDocument, JobNodeGuid);
                foreach (TaskOutputDisplay item in outputs.Values)
                {
                    // The value "nodeGuid.PropertyName" becomes BaseConditionEntry.Output and is
                    // split on the dot again in GetConditionList.
                    m_conditionBuilder.SearchSelectControl1.Add(String.Format("{0} - {1}", item.TaskName, item.PropertyName), String.Format("{0}.{1}", item.JobNode.JobNodeGuid, item.Property.Name));
                }
            }
        }
        #endregion

        #region Event Handlers
        private void PreviousReturnValueTaskEditControl_Load(object sender, EventArgs e)
        {
            EnsureChildControls();
        }
        #endregion

        #region ControlLogic
        protected void OnSaveTaskValues()
        {
            // Needs m_task, which SetTaskInstance or ResetControl(IBaseTask) sets.
            m_task.PrevReturnConfig.ConditionList = GetConditionList();
        }

        public BaseConditionEntryList GetConditionList()
        {
            EnsureChildControls();
            Dictionary<String, String> taskOutputCheckList = new Dictionary<String, String>();

            // JobDocument must be set. The node's whole parameter collection is replaced, so an
            // output no longer referenced by any rule loses its binding.
            JobDocument.InputParameterMap[JobNodeGuid] = new Brareza.DotNetLib.Collections.ParameterValueCollection();
            BaseConditionEntryList conditions = new BaseConditionEntryList();
            int count = m_conditionBuilder.GetRuleCount();
            for (int i = 0; i < count; ++i)
            {
                SimpleQueryBuilderRule rule = m_conditionBuilder.GetRule(i);
                var entry = new BaseConditionEntry();
                // The first rule has nothing before it, so its AND or OR choice is dropped and
                // stored as None.
                if (i == 0)
                {
                    entry.Condition = ConditionLineType.None;
                }
                else
                {
                    // The builder's condition name is parsed case-insensitively, so OR becomes
                    // ConditionLineType.Or.
                    entry.Condition = (ConditionLineType)(Enum.Parse(typeof(ConditionLineType), rule.Condition.ToString(), true));
                }
                entry.Output = rule.SearchSelectControl1SelectedItem.Value;
                // An empty operator selection defaults to Equals.
                if (String.Empty != rule.SearchSelectControl2SelectedItem.Value)
                    entry.Operator = (ConditionOperator)(Enum.Parse(typeof(ConditionOperator), rule.SearchSelectControl2SelectedItem.Value, true));
                else
                    entry.Operator = ConditionOperator.Equals;

                // Success outputs store the Boolean string from the value column; other outputs
                // store the text as typed, which ConditionSearchSelectProvider3 echoes unchanged.
                entry.Value = entry.Output.Contains("@Success") ? rule.SearchSelectControl3SelectedItem.Value : rule.SearchSelectControl3SelectedItem.Text;

                conditions.Add(entry);

                // Each output is bound once, matching the de-duplication in
                // ServerPreviousReturnValueTask.OnGetInputParameters.
                if (!taskOutputCheckList.ContainsKey(entry.Output))
                {
                    taskOutputCheckList.Add(entry.Output, null);
                    // Output needs at least one dot. For example, "n1.@Success" binds node "n1"
                    // and property "@Success" under the key "n1_@Success"; only the first two
                    // segments are used.
                    string[] array = entry.Output.Split('.');
                    JobDocument.InputParameterMap[JobNodeGuid][entry.Output.Replace(".", "_")] = new PreviousTaskOutputParameterValue(new JobNodeGuid(array[0]), array[1]);
                }
            }
            return conditions;
        }

        [Obsolete("OnResetControl() does not support handling of not saved condition. Use OnResetControl(BaseConditionEntryList conditions)")]
        protected void OnResetControl()
        {
            OnResetControl(m_task.PrevReturnConfig.ConditionList);
        }

        /// <summary>
        /// Adds rules without clearing existing ones. On postback it adds nothing, so the builder
        /// keeps its posted state.
        /// </summary>
        private void OnResetControl(IEnumerable<BaseConditionEntry> conditions)
        {
            EnsureChildControls();

            if (JobDocument == null)
            {
                // With no job the outputs cannot be resolved, so the control is disabled instead
                // of being filled.
                Enabled = false;
                return;
            }
            if (Page.IsPostBack)
            {
                return;
            }
            TaskOutputDisplayCollection outputs = TaskOutputDisplayCollection.GetJobOutputs(JobDocument, JobNodeGuid);
            foreach (BaseConditionEntry item in conditions)
            {
                // Text shown when a saved output is no longer among the job's outputs for this
                // node; the saved value is still kept.
                string outputDisplayText = _rm.GetString("(no longer valid)");

                if (outputs.ContainsKey(item.Output))
                {
                    outputDisplayText = String.Format("{0} - {1}", outputs[item.Output].TaskName, outputs[item.Output].PropertyName);
                }

                string opText = item.Operator.ToString();

                var rule = new SimpleQueryBuilderRule
                {
                    Condition = ConditionLineType.Or == item.Condition ? SimpleQueryBuilderRuleCondition.OR : SimpleQueryBuilderRuleCondition.AND,
                    SearchSelectControl1SelectedItem = new SimpleQueryBuilderRuleItem() { Text = outputDisplayText, Value = item.Output },
                    SearchSelectControl2SelectedItem = new SimpleQueryBuilderRuleItem() { Text = opText, Value = opText },
                    SearchSelectControl3SelectedItem = new SimpleQueryBuilderRuleItem() { Text = item.Value, Value = item.Value },
                };
                m_conditionBuilder.AddRule(rule);
            }
        }
        #endregion

        #region Implementation

        public BaseJobRoot JobDocument
        {
            get { return m_job; }
            set
            {
                m_job = value;
            }
        }

        public JobNodeGuid JobNodeGuid
        {
            get { return m_jobNodeGuid; }
            set
            {
                m_jobNodeGuid = value;
            }
        }


        public void SetTaskInstance(IBaseTask task)
        {
            // A direct cast, so a task of another type throws; SaveTaskValues uses "as" and skips
            // such a task instead.
            m_task = (IPreviousReturnValueTask)task;
        }

        public void SaveTaskValues(IBaseTask task)
        {
            IPreviousReturnValueTask prevReturnTask = task as IPreviousReturnValueTask;
            if (prevReturnTask != null)
                prevReturnTask.PrevReturnConfig.ConditionList = GetConditionList();
        }

        public void ResetControl(BaseConditionEntryList conditionList)
        {
            OnResetControl(conditionList);
        }

        public void ResetControl(IBaseTask task)
        {
            // Stores the task so that OnSaveTaskValues and OnResetControl() can use it later.
            m_task = (IPreviousReturnValueTask)task;
            OnResetControl((IEnumerable<BaseConditionEntry>)m_task.PrevReturnConfig.ConditionList);
        }

        public String ControlDescription
        {
            get
            {
                return "";
            }
        }

        #endregion
    }
}
