using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.WebControls.Secure;

namespace Brareza.TaskManagement.UI.TaskControls
{
    /// <summary>
    /// This control class displays the status of children instances
    /// It shows the number of children at each execution status and the percentage of participating 
    /// members at each status..
    /// 
    /// Notes:
    /// - Modifying the status summary layout:
    /// 1. To modify the status layout, modify the TaskStatusDetailsControl.ascx file that
    ///    is included in this class.
    /// 2. In the XML add a tag for each control on the page that will be manipulated in
    ///    in this control class.
    /// 3. In the code-behind section, set the text properties of the controls to the resource locale keys
    ///    and set the visible properties to true or false as appropriate.
    /// </summary>
    [Guid("c2c1564b-36ad-47f6-8a15-7867ce36ba8d")]
    public class BaseChildTaskStatusControl : BaseCallbackControl, INamingContainer, IChildInstanceStatusControl
    {
        /// <summary>
        /// The following fields are used to construct the control
        /// </summary>
        private const string taskStatusDetailsControlPath = "~/Controls/TaskStatusDetailsControl.ascx";

        /// <summary>
        /// field to hold the instance object
        /// </summary>
        protected ITaskExecutionInstance m_instance = null;

        /// <summary>
        /// internal parent instance getter and setter
        /// </summary>
        protected ITaskExecutionInstance Instance
        {
            get
            {
                // The instance is looked up once per control object and cached; every later read
                // in the same request reuses it, so status counts and start time come from one
                // snapshot.
                if (m_instance == null)
                {
                    m_instance = TaskExecutionInstance.GetTaskInstance(TaskInstanceGuid);
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Returns the task instance guid, read from the request when not set
        /// </summary>
        [SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "This is false positive. Data is read from request itself and cannot contain manually modified content.")]
        protected TaskInstanceGuid TaskInstanceGuid
        {
            get
            {
                // An empty guid means Initialize was not called, so the guid falls back to the
                // TaskInstanceGuid query or form value of the current request.
                if (m_taskInstanceGuid.IsEmpty())
                {
                    m_taskInstanceGuid = new TaskInstanceGuid(Page.Request.Params["TaskInstanceGuid"]);
                }

                return m_taskInstanceGuid;
            }
        }

        protected override string AdditionalCallbackUrlParams
        {
            get
            {
                // Callbacks arrive as separate requests, so the guid is appended to the callback
                // URL to let the getter above find the same instance again.
                return string.Format(@"&TaskInstanceGuid={0}", TaskInstanceGuid);
            }
        }

        /// <summary>
        /// Hold the task instance
        /// </summary>
        protected TaskInstanceGuid m_taskInstanceGuid = TaskInstanceGuid.EmptyInstance;

        /// <summary>
        /// Set the style of the root div used by this control so that the page
        /// does not need to do the following
        /// {
        ///     _width: 100%;
        ///     #width: expression(eval(this.parentElement.clientWidth));
        ///     display: block;
        ///     overflow: hidden;
        ///     position: relative;
        /// }
        /// </summary>
        public BaseChildTaskStatusControl()
            : base()
        {
            // The underscore and hash prefixed properties are passed through as written; they
            // apply only in browsers that read those hacked property names and are ignored by the
            // rest.
            Style.Add("_width", "100%");
            Style.Add("#width", "expression(eval(this.parentElement.clientWidth))");
            Style.Add("display", "block");
            Style.Add("overflow", "hidden");
            Style.Add("position", "relative");
        }

        /// <summary>
        ///     Overrides Render on the Base Callback Control.
        ///     Renders the html status control to the appropriate place
        /// </summary>
        /// <param name="writer">StringWriter used to send back html to the client side</param>
        protected override void RenderInnerHtml(HtmlTextWriter writer)
        {
            try
            {
                // A throwaway Page is used only as a host for LoadControl, so the user control is
                // built outside the real page tree and disposed after its HTML is captured.
                using (Page childControlHolder = new Page())
                {
                    //get the entire child status information
                    Control childStatus = childControlHolder.LoadControl(taskStatusDetailsControlPath);

                    //the text format to provide to the lable items, figure ##,### % accuracy
                    string stringFormat = Resources.GetString("numformat");

                    //Get the complete Set of Status Counts
                    TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo childStatusItems = Instance.GetChildInstancesStatusInfo();

                    //used to accumulate the labels which need to display on each item
                    List<LabelInfo> displayNames = new List<LabelInfo>();
                    // Names hold resource keys that are localized later, while values hold already
                    // formatted text that is written as is.
                    List<LabelInfo> displayValues = new List<LabelInfo>();

                    //add the standard headers
                    displayNames.AddRange(new[]
                    {
                        new LabelInfo("lNameStartTime", "starttime"),
                        new LabelInfo("lNameStartedBy", "executedby"),
                        new LabelInfo("lNameTotalComputers", "totalcomputers")
                    });

                    displayValues.AddRange(new[]
                    {
                        new LabelInfo("lValueStartTime", Instance.StartTime.ToString(CultureInfo.CurrentUICulture)),
                        new LabelInfo("lValueStartedBy", Instance.ExecutedBy),
                        new LabelInfo("lValueTotalComputers", childStatusItems.CountTotal.ToString(CultureInfo.CurrentUICulture))
                    });

                    //check if Status Counts of children InProgress
                    if (childStatusItems.CountInProgress == 0)
                    {
                        //Children didn't start: Hide inprogress from Status Control
                        SetControlVisibility(childStatus, "trInProgress", false);
                    }
                    else
                    {
                        //Children are running or already finished: set the inprogess value
                        displayNames.Add(new LabelInfo("lNameInProgress", "inProgress"));
                        displayValues.Add(new LabelInfo("lValueInProgress", string.Format(stringFormat, childStatusItems.CountInProgress, childStatusItems.PercentInProgress)));

                        //check if any children got past the queued state
                        if (childStatusItems.CountStarted == 0 && childStatusItems.CountStopRequested == 0)
                        {
                            //Children didn't begin running: Hide Running from control
                            SetControlVisibility(childStatus, "trRunning", false);
                        }
                        else
                        {
                            //set the running value
                            displayNames.Add(new LabelInfo("lNameRunning", "running"));
                            // Stop requested children still count as running, so the count is the
                            // sum of both; for example 3 started plus 1 stop requested shows 4,
                            // next to PercentStarted.
                            displayValues.Add(new LabelInfo("lValueRunning", string.Format(stringFormat, childStatusItems.CountStarted + childStatusItems.CountStopRequested, childStatusItems.PercentStarted)));
                        }


                        //check if any children are still queued (notstarted)
                        if (childStatusItems.CountNotStarted == 0)
                        {
                            //All the children have gone passed queued: hide Not Started from the control
                            SetControlVisibility(childStatus, "trQueued", false);
                        }
                        else
                        {
                            //set the queued value
                            displayNames.Add(new LabelInfo("lNameQueued", "queued"));
                            displayValues.Add(new LabelInfo("lValueQueued", string.Format(stringFormat, childStatusItems.CountNotStarted, childStatusItems.PercentNotStarted)));
                        }
                    }

                    //check if any children have finished
                    if (childStatusItems.CountFinished == 0)
                    {
                        //children are still working on it - hide finished from the control
                        SetControlVisibility(childStatus, "trFinished", false);
                    }
                    else
                    {
                        //children have completed 
                        displayNames.Add(new LabelInfo("lNameFinished", "finished"));
                        displayValues.Add(new LabelInfo("lValueFinished", string.Format(stringFormat, childStatusItems.CountFinished, childStatusItems.PercentFinished)));

                        //check if any children have failed
                        if (childStatusItems.CountFailed == 0)
                        {
                            //all children succeeded - hide Failed from the control
                            SetControlVisibility(childStatus, "trFailed", false);
                        }
                        else
                        {
                            //some children failed - set the failed portion of the control to display
                            displayNames.Add(new LabelInfo("lNameFailed", "failed"));
                            displayValues.Add(new LabelInfo("lValueFailed", string.Format(stringFormat, childStatusItems.CountFailed, childStatusItems.PercentFailed)));
                        }

                        //check if any children succeeded
                        if (childStatusItems.CountSucceeded == 0)
                        {
                            //all children failed - hide succeed from the control
                            SetControlVisibility(childStatus, "trSucceeded", false);
                        }
                        else
                        {
                            //some children succeeded - set the succeeded portion of the control to display
                            displayNames.Add(new LabelInfo("lNameSucceeded", "succeeded"));
                            displayValues.Add(new LabelInfo("lValueSucceeded", string.Format(stringFormat, childStatusItems.CountSucceeded, childStatusItems.PercentSucceeded)));
                        }

                        //check if any children replicated
                        if (childStatusItems.CountReplicated <= 0)
                        {
                            //all children are without replicated - hide replicated from the control
                            SetControlVisibility(childStatus, "trReplicated", false);
                        }
                        else
                        {
                            //some children are replicated - set the replicated portion of the control to display
                            displayNames.Add(new LabelInfo("lNameReplicated", "replicated"));
                            displayValues.Add(new LabelInfo("lValueReplicated", string.Format(stringFormat, childStatusItems.CountReplicated, childStatusItems.PercentReplicated)));
                        }
                    }

                    //set the labels in the control
                    SetLabelControlText(childStatus, displayNames, true);

                    //set the values in the control - NO localization!
                    SetLabelControlText(childStatus, displayValues, false);

                    //render out the control to the html response
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // The child control renders into a string first and only then is copied
                        // into the response writer, so a rendering failure writes nothing partial.
                        using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                        {
                            childStatus.RenderControl(htmlWriter);
                            writer.Write(stringWriter.ToString());
                        }
                    }
                }
            }
            catch (HttpException)
            {
                // Couldn't load the control. Log the error so that the problem is visible.
                SellarixLog.ReportError("Unable to load control \"{0}\".", taskStatusDetailsControlPath);
            }
        }

        /// <summary>
        ///     Sets a control's visibility.
        /// </summary>
        /// <param name="parentControl">Parent Control that has the control with <paramref name="controlId"/>.</param>
        /// <param name="controlId">ID of the child control whose label has to be set.</param>
        /// <param name="visible">
        ///     "true" if the control is visible; otherwise "false".
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SetControlVisibility(Control parentControl, string controlId, bool visible)
        {
            // A missing row id is logged rather than thrown, so an edited ascx that drops a row
            // still renders.
            Control childControl = parentControl.FindControl(controlId);
            if (childControl != null)
            {
                childControl.Visible = visible;
            }
            else
            {
                // Couldn't find control
                SellarixLog.ReportError("Unable to find control with name {0} in the parent control \"{1}\".", controlId, taskStatusDetailsControlPath);
            }
        }

        /// <summary>
        ///     Sets labels' text.
        /// </summary>
        /// <param name="parentControl">Parent Control that has the control with <paramref name="controlId"/>.</param>
        /// <param name="labels">List of all the label controls in the control.</param>
        /// <param name="enableLocalization">"true" enables localization; otherwise "false".</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SetLabelControlText(Control parentControl, IEnumerable<LabelInfo> labels, bool enableLocalization)
        {
            foreach (LabelInfo labelInfo in labels)
            {
                // The direct cast throws InvalidCastException if a found control is not a
                // LabelControl; only a missing control is handled.
                LabelControl labelWebControl = (LabelControl)parentControl.FindControl(labelInfo.ControlId);
                if (labelWebControl != null)
                {
                    labelWebControl.Text = enableLocalization ? Resources.GetString(labelInfo.ControlText) : labelInfo.ControlText;
                }
                else
                {
                    // Couldn't find label control
                    SellarixLog.ReportError("Unable to find label control with name {0} in the parent control \"{1}\".", labelInfo.ControlId, taskStatusDetailsControlPath);
                }
            }
        }

        /// <summary>Initializes the specified task instance GUID.</summary>
        /// <param name="taskInstanceGuid">The task instance GUID.</param>
        public void Initialize(TaskInstanceGuid taskInstanceGuid)
        {
            // Setting the guid here takes precedence over the request value, because the getter
            // reads the request only while the guid is empty.
            m_taskInstanceGuid = taskInstanceGuid;
        }

        /// <summary>
        ///     The javascript refresh function text.
        /// </summary>
        public string ClientSideRefresh
        {
            // Yields a call statement such as "Name();" that a parent control can embed in its own
            // script.
            get { return string.Format(@"{0}();", RefreshControlFunctionName); }
        }
    }

    /// <summary>
    /// Class to Manage display name/value pair for labels on the status control
    /// </summary>
    internal class LabelInfo
    {
        internal LabelInfo(string controlId, string controlText)
        {
            ControlId = controlId;
            ControlText = controlText;
        }

        internal string ControlText { get; private set; }
        internal string ControlId { get; private set; }
    }
}
