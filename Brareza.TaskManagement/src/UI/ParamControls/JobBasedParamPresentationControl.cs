/*
 * Extends the parameter presentation control so that a job task's input can be a typed value, the
 * output of an earlier task in the same job, or no value, picked from a drop-down that posts back
 * on change. CreateChildControls fills that mode drop-down, and CreateBasicView lays out three
 * panels when parameter mapping is allowed. UpdateFromJob must be called with the job to fill the
 * outputs drop-down. GetParameterValue and SetParameterValue translate between the selected mode
 * and a PreviousTaskOutputParameterValue, null, or the base control's value, and OnPreRender shows
 * the panel for the current mode. The CODE_ANALYSIS symbol keeps the conditional SuppressMessage
 * attribute in the build.
 */
#define CODE_ANALYSIS
// Keep using deprecated apis incase we ever go back to supporting 
// net4.0 scc, visual studio was refusing to compile the obsolete
// tags when specifying the targeted framework to version 4.0
#pragma warning disable 618

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Resources;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.StandardItems;
using Brareza.NS.UI.Controls;
using Brareza.NS.ContextManagement;
using Brareza.DotNetLib.Xml;
using Brareza.Database;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Exceptions;

using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.TaskAttributes;
using Brareza.TaskManagement.UI.Attributes;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.TaskManagement.UI.ParamControls
{	
	/// <summary>
	/// The fixed Guid attribute gives this control type a stable identifier.
	/// </summary>
	[Guid("a797c496-51bc-4ebf-ae13-44d092dabfc6")]
	public class JobBasedParamPresentationControl :
        ParamPresentationControl
	{
        /// <summary>
        /// One resource manager per type, shared by all instances, supplies the localized labels
        /// and error text.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(JobBasedParamPresentationControl));

        protected bool ShowTaskOutputOption
        {
            get
            {
                // Mapping is offered unless the task property carries
                // DontAllowParamMappingAttribute; when it is not offered, the base layout is used
                // and UpdateFromJob and OnPreRender skip their extra work.
                return !CachedTaskPropertyInfo.HasAttribute(typeof(DontAllowParamMappingAttribute));
            }
        }

        public override Object GetParameterValue(bool validate)
        {
            // Ensures the mode drop-down has its three items before its index is read.
            this.EnsureChildControls();

            // Index 1 is the "prevoutput" item added in CreateChildControls.
            if (1 == m_dropSpecifyType.SelectedIndex)
            {
                PreviousTaskOutputParameterValue outputVal = GetPrevOutputValue();
                // A null here means the task-output drop-down had no selected output (or only the
                // placeholder), so the mapping cannot be built.
                if (null == outputVal)
                    throw new ParameterValidationException(_rm.GetString("cannotuseprev"));
                return outputVal;
            }
            else if (2 == m_dropSpecifyType.SelectedIndex)  //Use no value.
            {
                return null;
            }
            else
            {
                // Index 0, "set value", hands off to the base control, which also does any
                // validation.
                return base.GetParameterValue(validate);
            }
        }
        public override void SetParameterValue(Object value)
        {
            this.EnsureChildControls();						

            if(value is PreviousTaskOutputParameterValue)
            {
                // Selecting index 1 before setting the output keeps the control in output mode
                // even if no listed output matches.
                m_dropSpecifyType.SelectedIndex = 1;
                //  update the drop down and set it to the
                //  specified value
                SetPrevOutputValue(value as PreviousTaskOutputParameterValue);
            }
            //NULL means use NO VALUE
            else if(null == value)
            {
                m_dropSpecifyType.SelectedIndex = 2;
                // The base control is given null too, so its editor is cleared.
                base.SetParameterValue(null);
            }
            else
            {
                m_dropSpecifyType.SelectedIndex = 0;
                base.SetParameterValue(value);
            }
        }

        public virtual JobParamControlValueType ParamValueType
        {
            get
            {
                EnsureChildControls();
                // The cast gives the enum member whose numeric value equals the drop-down index,
                // so the item order in CreateChildControls fixes the meaning.
                return (JobParamControlValueType)m_dropSpecifyType.SelectedIndex;
            }
        }

        protected DropDownList m_dropSpecifyType = new DropDownList();
        protected DropDownList m_dropTaskOutputs = new DropDownList();
        protected Panel m_panelSpecifyType = new Panel();

        //
        //  Custom control methods
        //
        protected void UpdateTaskOutputDropDown(
            TaskOutputDisplayCollection    coll)
        {
            // Keeps the current selection so it can be restored after the list is rewritten.
            string selected = m_dropTaskOutputs.SelectedValue;
            int selectedIdx = -1;
            bool changed = false;

            int i = 0;
            // First pass: removes listed outputs that are no longer in coll, comparing item values
            // with tod.ToString() case-insensitively. i advances only when an item is kept,
            // because RemoveAt shifts the later items down. The placeholder item added below is
            // also removed once an output exists whose string is not "0".
            while (i < m_dropTaskOutputs.Items.Count)
            {
                bool found = false;
                string str = m_dropTaskOutputs.Items[i].Value;
                foreach(TaskOutputDisplay  tod in coll.Values)
                {
                    if(String.Compare(str, tod.ToString(), true)  == 0)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found)
                {
                    m_dropTaskOutputs.Items.RemoveAt(i);
                    changed = true;
                }
                else
                {
                    if(null != selected && 
                        String.Compare(str, selected, true) == 0)
                    {
                        selectedIdx =  i;
                    }
                    i++;
                }
            }

            // Second pass: appends each output not yet listed, showing "TaskName - PropertyName"
            // with tod.ToString() as the value.
            foreach(TaskOutputDisplay tod in coll.Values)
            {
                bool found = false;
                foreach(ListItem li in m_dropTaskOutputs.Items)
                {
                    if(String.Compare(tod.ToString(), li.Value, true)  == 0)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found)
                {
                    m_dropTaskOutputs.Items.Add(new ListItem(String.Format("{0} - {1}", tod.TaskName, tod.PropertyName), tod.ToString()));
                    if(null != selected && 
                        String.Compare(tod.ToString(), selected, true) == 0)
                    {
                        selectedIdx = i;
                    }
                    changed = true;
                }
            }

            // The old selection is reapplied only if the list changed and the previously selected
            // value is still present.
            if(changed && -1 != selectedIdx && m_dropTaskOutputs.Items.Count > 0)
            {
   
                m_dropTaskOutputs.SelectedIndex = selectedIdx;
            }

            //  If there aren't any entries in the drop down, add in one that says
            //  "No previous task output."
            if (m_dropTaskOutputs.Items.Count == 0)
            {
                // The placeholder's value "0" contains no '.', so GetPrevOutputValue returns null
                // for it and GetParameterValue then rejects output mode.
                m_dropTaskOutputs.Items.Add(new ListItem(_rm.GetString("noprevoutput"), "0"));
                m_dropTaskOutputs.SelectedIndex = 0;
            }
            else if (-1 == m_dropTaskOutputs.SelectedIndex)
            {
                // Falls back to the first entry when nothing is selected.
                m_dropTaskOutputs.SelectedIndex = 0;
            }
        }

        public void UpdateFromJob(BaseJobRoot jobDocument, JobNodeGuid jobNodeGuid)
        {
            EnsureChildControls();	

            // The outputs come from LoadCompatibleJobOutputs for this job node and this property,
            // and the drop-down is updated to match them.
            if (ShowTaskOutputOption)
            {
                //
                //  find the valid task outputs
                //
                TaskOutputDisplayCollection coll = 
                    TaskOutputDisplayCollection.LoadCompatibleJobOutputs(
                        jobDocument, 
                        jobNodeGuid, 
                        CachedTaskPropertyInfo);

                UpdateTaskOutputDropDown(coll);
            }
        }

        protected override void CreateBasicView()
        {
            if(ShowTaskOutputOption)
            {
                // The controls are field instances created once per object, so building the view
                // twice would add them twice; this guard throws instead.
                if(Controls.Contains(m_panelSpecifyType))
                {
                    throw new Exception("Attempted to add duplicate controls");
                }

                // Short fixed IDs keep the client IDs the same across postbacks, so posted values
                // and view state map back to these controls.
                m_panelSpecifyType.ID = "m_pst";
                Controls.Add(m_panelSpecifyType);

                m_labelTitle.ID = "m_lt";
                // The first panel holds the title label and the mode drop-down.
                m_panelSpecifyType.Controls.Add(m_labelTitle);
                m_labelTitle.Text = String.Format(_rm.GetString("forParamUse"), DisplayName) + "&nbsp;";
                m_labelTitle.CssClass = "TaskInputPropertyRowParamName";

                m_dropSpecifyType.ID = "m_dst";
                m_panelSpecifyType.Controls.Add(m_dropSpecifyType);
                // A postback on change lets OnPreRender show the panel for the newly chosen mode.
                m_dropSpecifyType.AutoPostBack = true;
                m_dropSpecifyType.CssClass = "TaskInputPropertyRowItem";

                m_panelTitle.ID = "m_pt";
                // The title panel holds the outputs drop-down and is shown only in output mode.
                Controls.Add(m_panelTitle);

                m_dropTaskOutputs.ID = "m_dto";
                m_panelTitle.Controls.Add(m_dropTaskOutputs);
                m_dropTaskOutputs.CssClass = "TaskInputPropertyRowItem";

                m_panelControl.ID = "m_pc";
                Controls.Add(m_panelControl);

                // The edit control goes in its own panel, which is hidden unless the mode is "set
                // value".
                CreateInputParameterControl();
                ParamWebControl.ID = "m_pwc";
                m_panelControl.Controls.Add(ParamWebControl);
            }
            else
            {
                base.CreateBasicView();
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls ();
            // Filled only when empty, so repeated calls add no duplicates; the item values 0, 1
            // and 2 match the indexes tested elsewhere.
            if(0 == m_dropSpecifyType.Items.Count)
            {
                m_dropSpecifyType.Items.Add(new ListItem(_rm.GetString("setvalue"), "0"));
                m_dropSpecifyType.Items.Add(new ListItem(_rm.GetString("prevoutput"), "1"));
                m_dropSpecifyType.Items.Add(new ListItem(_rm.GetString("novalue"), "2"));
                m_dropSpecifyType.SelectedIndex = 0;
            }
        }

        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "Consult etrack #2996177")]
        protected PreviousTaskOutputParameterValue GetPrevOutputValue()
        {
            PreviousTaskOutputParameterValue val = null;
            // The value is expected in the form "JobNodeGuid.PropertyName". Text without a '.'
            // yields no value.
            if(null != m_dropTaskOutputs.SelectedValue)
            {
                // "abc.Out" gives JobNodeGuid("abc") and property "Out"; anything after a second
                // '.' is dropped.
                string[] vals = m_dropTaskOutputs.SelectedValue.Split(new char[]{'.'});
                if(vals.Length > 1)
                    val = new PreviousTaskOutputParameterValue(new JobNodeGuid(vals[0]), vals[1]);
            }
            return val;
        }

        protected void SetPrevOutputValue(PreviousTaskOutputParameterValue val)
        {
            // Builds the same "JobNodeGuid.PropertyName" form that GetPrevOutputValue splits, and
            // matches it against item values case-insensitively; with no match the selection is
            // left as it was.
            string outputString = string.Format("{0}.{1}", val.JobNodeGuid, val.PropertyName) ;

            for(int i = 0; i < m_dropTaskOutputs.Items.Count; i++)
            {
                if(string.Compare(outputString, m_dropTaskOutputs.Items[i].Value, true) == 0)
                {
                    m_dropTaskOutputs.SelectedIndex = i;
                    break;
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender (e);

            if (ShowTaskOutputOption)
            {
                // "Set value" shows the editor, "previous output" shows the outputs drop-down, and
                // "no value" shows only the mode selector.
                if (JobParamControlValueType.UseSetValue == ParamValueType)
                {
                    m_panelSpecifyType.Visible = true;
                    m_panelTitle.Visible = false;
                    m_panelControl.Visible = true;
                }
                else if (JobParamControlValueType.UsePreviousOutput == ParamValueType)
                {
                    m_panelSpecifyType.Visible = true;
                    m_panelTitle.Visible = true;
                    m_panelControl.Visible = false;
                }
                else
                {
                    m_panelSpecifyType.Visible = true;
                    m_panelTitle.Visible = false;
                    m_panelControl.Visible = false;
                }

                // Both drop-downs call the page's client-side dirty tracker when they change.
                m_dropTaskOutputs.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");

                m_dropSpecifyType.Attributes.Add("onchange", "m_basePageDirtyCtrl.setDirty();");				
            }
        }
	}
}
