/*
 * Shows the details of one task execution instance. The container stacks a toolbar with a Refresh
 * button above a detail control and writes two script functions. Refresh posts back through the
 * toolbar; Resize measures the detail area and runs a body that the detail control supplies. The
 * detail control shows a status control, whose type the instance names, and, unless the output
 * holds only exception entries, an expandable section listing output values through
 * TaskInstanceOutputDisplayControl. Each level resolves the instance GUID from the
 * TaskInstanceGuid request parameter unless Initialize supplied an instance. It then loads the
 * instance, its task version and its output values lazily and hands them down.
 */
using System;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics.CodeAnalysis;

using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.UI.TaskControls
{
    public class TaskInstanceDetailControlContainer :
        FullPanel,
        INamingContainer
    {
        protected TaskInstanceGuid m_taskInstanceGuid = TaskInstanceGuid.EmptyInstance;
        /// <summary>
        /// Resolved on first read from Request.Params, keeping only the text before the first '|'.
        /// For example, "G|2" becomes "G". A value already set by Initialize or the setter is kept.
        /// </summary>
        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "This is false positive. Data is read from request itself and cannot contain manually modified content.") ]
        public TaskInstanceGuid TaskInstanceGuid
        {
            get
            {
                if (m_taskInstanceGuid.IsEmpty())
                {
                    string sGuid = Page.Request.Params["TaskInstanceGuid"];
                    int barSlash = sGuid.IndexOf('|');
                    if (barSlash > -1)
                        sGuid = sGuid.Substring(0, barSlash);
                    m_taskInstanceGuid = new TaskInstanceGuid(sGuid);
                }

                return m_taskInstanceGuid;
            }
            set { m_taskInstanceGuid = value; }
        }

        /// <summary>
        /// The toolbar is also the postback target of the Refresh script function.
        /// </summary>
        protected WebControls.ToolbarControl m_toolbar = new WebControls.ToolbarControl();
        protected TaskInstanceDetailControl m_detail = new TaskInstanceDetailControl();

        public TaskInstanceDetailControlContainer()
            : base()
        {
            PreRender += new EventHandler(TaskInstanceDetailControlContainer_PreRender);
            Load += new EventHandler(TaskInstanceDetailControlContainer_Load);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Style["overflow-x"] = "hidden";
            Style["overflow-y"] = "hidden";
            Style["height"] = "100%";

            m_toolbar.ID = "m_toolbar";
            Controls.Add(m_toolbar);

            m_detail.ID = "m_detail";
            m_detail.Style.Add("position", "absolute");
            // Positioned absolutely below the 24px toolbar band and stretched to the bottom of the
            // container.
            m_detail.Style.Add("top", "24px");
            m_detail.Style.Add("bottom", "0");
            m_detail.Style.Add("width", "95%");
            // Reading the property here may resolve the GUID from the request before it is passed
            // down.
            m_detail.TaskInstanceGuid = TaskInstanceGuid;
            // Instance data is forwarded only if Initialize ran before child creation. Otherwise
            // the detail control loads it itself by GUID.
            if (null != m_info) m_detail.Initialize(Info);
            Controls.Add(m_detail);
        }

        public virtual void Initialize(ITaskExecutionInstance instance)
        {
            m_info = instance;
            // The GUID comes from the instance, so the request parameter is not consulted
            // afterwards.
            m_taskInstanceGuid = instance.TaskInstanceGuid;

            if (null != m_detail)
            {
                // m_detail comes from a field initializer, so it is forwarded here even before
                // CreateChildControls. CreateChildControls forwards it again, and either order
                // leaves the detail control initialized.
                m_detail.Initialize(m_info);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
            // For a ClientID of c1, this writes c1Refresh(), which posts back through the toolbar
            // with an empty argument, and c1Resize(). The resize function reads the detail
            // element's clientHeight into nDetailHeight, the variable the detail control's resize
            // body expects. Any script error inside it is swallowed by the empty catch.
            writer.WriteLine(
            @"
function {0}()
{{
	{1};
}}

function {2}()
{{
	try
	{{
		var divDetail = document.getElementById('{3}');
		var nDetailHeight = divDetail.clientHeight;
		{4}
	}}
	catch(e) {{}}
}}

",
            RefreshFunction,
            Page.ClientScript.GetPostBackEventReference( m_toolbar, string.Empty ),
            ResizeFunction,
            m_detail.ClientID,
            m_detail.ResizeFunctionBody
            );
            writer.WriteLine("</script>");
        }

        protected string RefreshFunction
        {
            get { return String.Concat(ClientID, "Refresh"); }
        }

        protected string ResizeFunction
        {
            get { return String.Concat(ClientID, "Resize"); }
        }

        protected void BuildToolbarButtons()
        {
            WebControls.ToolbarButtonControl refresh = new WebControls.ToolbarButtonControl();
            refresh.ID = "refresh";
            refresh.Text = Brareza.TaskManagement.Resources.GetString("refresh");
            refresh.LeftIconUrl = "/Brareza/NS/Images/icn20Refresh.gif";
            // Clicking the button calls the Refresh function written by Render.
            refresh.ClientSideOnClick = String.Concat(RefreshFunction, "();");
            m_toolbar.ToolbarButtons.Add(refresh);
        }

        private void TaskInstanceDetailControlContainer_Load(object sender, EventArgs e)
        {
            // Buttons are added on every Load.
            BuildToolbarButtons();
        }

        private void TaskInstanceDetailControlContainer_PreRender(object sender, EventArgs e)
        {
        }

        protected ITaskExecutionInstance m_info;
        public TaskVersionGuid TaskVersionGuid
        {
            get { return Info.TaskVersionGuid; }
        }

        protected IBaseTask m_task;
        public IBaseTask Task
        {
            get
            {
                return m_task ?? (m_task = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid));
            }
        }

        public ITaskExecutionInstance Info
        {
            get
            {
                return m_info ?? (m_info = Brareza.TaskManagement.Data.TaskExecutionInstance.GetTaskInstance(TaskInstanceGuid));
            }
        }

    }

    /// <summary>
    /// Shows the status detail control for one execution instance and, when there are output values
    /// worth showing, an expandable output section. It also supplies script that sizes that section
    /// to the space left.
    /// </summary>
    [System.Runtime.InteropServices.Guid("65e2b1eb-81f9-4f2c-ac80-10067e7786d9")]	// Brareza.TaskManagement.UI.TaskControls.TaskInstanceDetailControl
    public class TaskInstanceDetailControl :
        Controls.BaseCallbackControl,
        INamingContainer
    {
        protected TaskInstanceGuid m_taskInstanceGuid = TaskInstanceGuid.EmptyInstance;
        /// <summary>
        /// Same resolution as the container's property: from Request.Params, cut at the first '|',
        /// unless already set.
        /// </summary>
        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "This is false positive. Data is read from request itself and cannot contain manually modified content.")]
        public TaskInstanceGuid TaskInstanceGuid
        {
            get
            {
                if (m_taskInstanceGuid.IsEmpty())
                {
                    string sGuid = Page.Request.Params["TaskInstanceGuid"];
                    int barSlash = sGuid.IndexOf('|');
                    if (barSlash > -1)
                        sGuid = sGuid.Substring(0, barSlash);
                    m_taskInstanceGuid = new TaskInstanceGuid(sGuid);
                }
                return m_taskInstanceGuid;
            }
            set { m_taskInstanceGuid = value; }
        }

        protected WebControls.ExpandableStatusControl m_sectionSummary = new WebControls.ExpandableStatusControl();
        protected Panel m_panelSummarySpacing = new Panel();
        protected ExpandableSectionControl m_sectionOutput;
        protected Panel m_panelOutputSpacing;
        protected TaskInstanceOutputDisplayControl m_outputControl;

        public TaskInstanceDetailControl()
            : base()
        {
            Load += new EventHandler(TaskInstanceDetailControl_Load);
            PreRender += new EventHandler(TaskInstanceDetailControl_PreRender);

            Style["overflow-y"] = "auto";
            Style["display"] = "block";
            Style["position"] = "relative";
            Style["padding-left"] = "8px";
            Style["padding-right"] = "8px";
            Style["padding-top"] = "4px";
            Style["padding-bottom"] = "0px";
            // The underscore-prefixed property with an expression value is the IE-specific form
            // noted on the line; it sets the width to the parent's client width minus 16px.
            Style["_width"] = "expression(eval(this.parentElement.clientWidth-16))";    // IE-Specific
            m_panelSummarySpacing.CssClass = "BrarezaTMPageBodySpacingDiv";
        }

        protected override void CreateChildControls()
        {
            m_panelSummarySpacing.ID = "m_pSS";
            Controls.Add(m_panelSummarySpacing);

            try
            {
                // The status control's type is named by the instance, and the control must
                // implement ITaskStatusDetailControl.
                WebControl statusDetail = (WebControl)ClassActivator.CreateInstance(Info.TaskInstanceStatusDetailControl.Guid);
                ITaskStatusDetailControl asAlDetailCtrl = (ITaskStatusDetailControl)statusDetail;
                asAlDetailCtrl.Initialize(Info);
                statusDetail.ID = "m_status";
                m_panelSummarySpacing.Controls.Add(statusDetail);

                Literal lit = new Literal();
                lit.ID = "l";
                lit.Text = "<br><br>";
                m_panelSummarySpacing.Controls.Add(lit);

                // The output section is built only when ShouldHideSectionOutput returns false.
                // When it is skipped, m_sectionOutput stays null, which Load and
                // ResizeFunctionBody test for.
                if (!ShouldHideSectionOutput(OutputPropertiesInfo))
                {

                    m_sectionOutput = new ExpandableSectionControl();
                    m_sectionOutput.ID = "m_sectionOutput";
                    m_sectionOutput.Expanded = true;
                    m_sectionOutput.EnableVerticalScroll = true;
                    Controls.Add(m_sectionOutput);

                    m_panelOutputSpacing = new Panel();
                    m_panelOutputSpacing.ID = "m_panelOutputSpacing";
                    m_panelOutputSpacing.CssClass = "BrarezaTMPageBodySpacingDiv";
                    m_sectionOutput.Controls.Add(m_panelOutputSpacing);

                    m_outputControl = new TaskInstanceOutputDisplayControl();
                    m_outputControl.ID = "m_outputControl";
                    m_outputControl.TaskInstanceGuid = TaskInstanceGuid;
                    // The output control gets m_info, the instance loaded by Info just above, so
                    // it does not reload it by GUID.
                    m_outputControl.Initialize(m_info);
                    m_panelOutputSpacing.Controls.Add(m_outputControl);
                }

            }
            catch
            {
                // Any failure while building the status or output parts, including loading the
                // instance, shows a not-found status control under the same ID.
                WebControl noInstance = new InstanceNotFoundTaskStatusControl();
                noInstance.ID = "m_status";
                m_panelSummarySpacing.Controls.Add(noInstance);
            }
        }

        private void TaskInstanceDetailControl_Load(object sender, EventArgs e)
        {
            EnsureChildControls();
            // EnsureChildControls runs first, because the section exists only after
            // CreateChildControls has decided to build it.
            if (null != m_sectionOutput) m_sectionOutput.HeaderText = Brareza.TaskManagement.Resources.GetString("outputProperties");
        }

        private void TaskInstanceDetailControl_PreRender(object sender, EventArgs e)
        {

        }

        public virtual void Initialize(ITaskExecutionInstance instance)
        {
            m_info = instance;
            m_taskInstanceGuid = instance.TaskInstanceGuid;
            // Caching the output values here lets ShouldHideSectionOutput use them without another
            // lookup.
            m_outputPropertiesInfo = instance.OutputPropertyValues;
        }


        /// <summary>
        /// Empty when there is no visible output section. Otherwise it is script that sets the
        /// output content height to nDetailHeight minus the status height, the section header
        /// height and 10, with a floor of 30. For example, 500 - 200 - 25 - 10 gives 265, while 200
        /// - 180 - 25 - 10 gives -15, which becomes 30.
        /// </summary>
        public string ResizeFunctionBody
        {
            get
            {
                string sRetVal = string.Empty;
                if (null != m_sectionOutput && m_sectionOutput.Visible)
                {
                    string resizeFunctionBodyText =
            @"
	var divStatusSection = document.getElementById('{0}');
	var nStatusHeight = divStatusSection.offsetHeight;

	var divOutputSection = document.getElementById('{1}_dom');
	var divOutputSectionContent = document.getElementById('{1}_contentDiv');
	var nOutputSectionHeight = divOutputSection.offsetHeight;
	var nOutputSectionContentHeight = divOutputSectionContent.offsetHeight;
	var nHeaderHeight = nOutputSectionHeight - nOutputSectionContentHeight;
	var ctlOutputSection = window.{1};
	var nCalcContentHeight = nDetailHeight - nStatusHeight - nHeaderHeight - 10;
	if (nCalcContentHeight < 30)
		nCalcContentHeight = 30;
	ctlOutputSection.setHeight(nCalcContentHeight);
";
                    sRetVal = String.Format(resizeFunctionBodyText, m_panelSummarySpacing.ClientID, m_sectionOutput.ClientID);
                }
                return sRetVal;
            }
        }

        protected override string AdditionalCallbackUrlParams
        {
            get
            {
                // The callback URL carries the instance GUID, which the TaskInstanceGuid getter
                // reads back from Request.Params on the callback request.
                return String.Format("&TaskInstanceGuid={0}",
                    TaskInstanceGuid);
            }
        }

        protected Brareza.TaskManagement.Data.ITaskExecutionInstance m_info;
        public TaskVersionGuid TaskVersionGuid
        {
            get { return Info.TaskVersionGuid; }
        }

        protected IBaseTask m_task;
        public IBaseTask Task
        {
            get
            {
                return m_task ?? (m_task = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid));
            }
        }

        public ITaskExecutionInstance Info
        {
            get
            {
                return m_info ?? (m_info = TaskExecutionInstance.GetTaskInstance(TaskInstanceGuid));
            }
        }

        protected ParameterValueCollection m_outputPropertiesInfo;
        public ParameterValueCollection OutputPropertiesInfo
        {
            // Loaded from Info only when Initialize did not supply the values.
            get { return m_outputPropertiesInfo ?? (m_outputPropertiesInfo = Info.OutputPropertyValues); }
        }

        private static bool ShouldHideSectionOutput(ParameterValueCollection properties)
        {
            int catchAll = (null != properties ? properties.Count : 0);
            switch (catchAll)
            {
                case 0:
                    return true;
                case 1:
                    return (properties.ContainsKey("@ExceptionType") || properties.ContainsKey("@Exception"));

                case 2:
                    return (properties.ContainsKey("@ExceptionType") && properties.ContainsKey("@Exception"));
                default:
                    return false;

            }
        }
    }



    /// <summary>
    /// Lays out a two-column table of captions and display controls, one row for each output value
    /// that the task's definition describes with a PresentationAttribute.
    /// </summary>
    [System.Runtime.InteropServices.Guid("f16be2a2-6574-40d6-9627-6f06d4d4a1a3")]	// Brareza.TaskManagement.UI.TaskControls.TaskInstanceOutputDisplayControl
    public class TaskInstanceOutputDisplayControl : WebControl
    {
        protected Table m_layout = new Table();

        protected TaskInstanceGuid m_taskInstanceGuid;
        public TaskInstanceGuid TaskInstanceGuid
        {
            get { return m_taskInstanceGuid; }
            set { m_taskInstanceGuid = value; }
        }

        protected ITaskExecutionInstance m_taskInstance;
        public ITaskExecutionInstance TaskInstance
        {
            get
            {
                // Loaded by GUID only when Initialize did not supply an instance.
                return m_taskInstance ?? (m_taskInstance = (TaskExecutionInstance.GetTaskInstance(TaskInstanceGuid)));
            }
        }

        protected IBaseTask m_task;
        protected IBaseTask Task
        {
            get
            {
                // The task definition comes from the instance's version GUID.
                return m_task ?? (m_task = (IBaseTask)VersionItem.GetVersion(TaskInstance.TaskVersionGuid));
            }
        }

        public TaskInstanceOutputDisplayControl()
            : base()
        {

        }

        public virtual void Initialize(ITaskExecutionInstance instance)
        {
            m_taskInstance = instance;
        }

        protected override void CreateChildControls()
        {
            m_layout.ID = "m_layout";
            Controls.Add(m_layout);
            // Each row's caption cell takes 10% of this 95% width and the display control fills
            // the rest.
            m_layout.Width = Unit.Percentage(95);

            ParameterValueCollection properties = TaskInstance.OutputPropertyValues;

            if (properties != null && properties.Count > 0)
            {
                foreach (string sTemp in properties.Keys)
                {
                    string rowCaption;
                    ITaskPropertyDisplayCtrl rowDisplayCtrl;
                    // Values with no matching output property, no presentation attribute or a
                    // false ShouldDisplay produce no row.
                    if (GetDisplayNameAndControl(sTemp, out rowCaption, out rowDisplayCtrl))
                    {
                        TableRow row = new TableRow();
                        m_layout.Rows.Add(row);
                        row.Cells.Add(new TableCell());
                        row.Cells.Add(new TableCell());

                        row.Cells[0].VerticalAlign = VerticalAlign.Top;
                        row.Cells[0].Width = Unit.Percentage(10);

                        Literal lit = new Literal();
                        lit.ID = "l";
                        row.Cells[0].Controls.Add(lit);
                        lit.Text = string.Format("<span><nobr>{0}:&nbsp;</nobr></span>", rowCaption);

                        ((Control)rowDisplayCtrl).ID = JavascriptHelper.FixControlName(sTemp);
                        row.Cells[1].Controls.Add((Control)rowDisplayCtrl);
                    }
                }
            }
        }

        protected bool GetDisplayNameAndControl(string nextName, out string displayName, out ITaskPropertyDisplayCtrl displayControl)
        {
            displayName = string.Empty;
            displayControl = null;
            bool ret = false;
            // Keys are looked up in the task's OutputProperties definition, not in the instance's
            // values.
            if (Task.OutputProperties.ContainsKey(nextName))
            {
                TaskPropertyInfo nextInfo = Task.OutputProperties[nextName];
                PresentationAttribute presentationAttrib = (PresentationAttribute)nextInfo.FindAttribute(typeof(PresentationAttribute));
                if (presentationAttrib != null)
                {
                    displayName = presentationAttrib.Name;
                    displayControl = (ITaskPropertyDisplayCtrl)ClassActivator.CreateInstance(presentationAttrib.ControlGuid);
                    // The control is initialized before ShouldDisplay is read, so that flag can
                    // depend on the instance's value. A control may be returned together with
                    // false.
                    displayControl.Initialize(presentationAttrib, nextName, TaskInstance);
                    ret = displayControl.ShouldDisplay;
                }
            }
            return ret;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Only the table is rendered, with no wrapping tag for this control.
            base.RenderChildren(writer);
        }
    }
}
