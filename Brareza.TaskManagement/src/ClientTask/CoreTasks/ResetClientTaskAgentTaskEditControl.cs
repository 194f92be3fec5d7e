using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI;
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.ClientTask.CoreTasks
{
  /// <summary>
  /// This class is a reset client task edit control.
  /// </summary>
  [Guid("f4c03080-1ee8-4830-8b3b-c15e5d9ececd")]
  public class ResetClientTaskAgentTaskEditControl : WebControl, INamingContainer, ITaskEditControl
  {
    /// <summary>
    /// Private variable to maintain task
    /// </summary>
    private ResetClientTaskAgentTask m_task;

    /// <summary>
    /// Private variable to maintain UI
    /// </summary>
    private System.Web.UI.WebControls.Panel m_panelSpacing = new Panel();
    private System.Web.UI.WebControls.CheckBox m_checkCheckNSForNewSiteServiceList = new CheckBox();
    private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ResetClientTaskAgentTaskEditControl));

    /// <summary>
    /// Constructor
    /// </summary>
    public ResetClientTaskAgentTaskEditControl()
      : base()
    {
    }

    /// <summary>
    /// Private routine to set initial value.
    /// </summary>
    private void SetInitialValues()
    {
      // Make sure that all controls are created
      EnsureChildControls();

      // Set task's control from task's data.
      m_checkCheckNSForNewSiteServiceList.Checked = m_task.CheckNSForUpdatedSiteServerList;

      // The label comes from resources on every reset, so it follows the current request's
      // resource lookup.
      m_checkCheckNSForNewSiteServiceList.Text = _rm.GetString("checkServerList");
    }

    /// <summary>
    /// Private routine to save task.
    /// </summary>
    private void SaveTask()
    {
      // Make sure that all controls are created
      EnsureChildControls();

      // Requires SaveTaskValues to have set m_task first; otherwise this throws on null.
      m_task.CheckNSForUpdatedSiteServerList = m_checkCheckNSForNewSiteServiceList.Checked;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Child controls must exist before postback data is applied, or the checkbox state would be
      // lost.
      EnsureChildControls();
    }

    protected override void CreateChildControls()
    {
      // Fixed IDs keep the posted checkbox value bound to the same control across postbacks.
      m_panelSpacing.ID = "m_panelSpacing";
      Controls.Add(m_panelSpacing);

      m_panelSpacing.Style["padding-left"] = "3px";
      m_panelSpacing.Style["padding-top"] = "2px";
      m_panelSpacing.Style["padding-bottom"] = "6px";


      m_checkCheckNSForNewSiteServiceList.ID = "m_checkCheckNSForNewSiteServiceList";
      m_panelSpacing.Controls.Add(m_checkCheckNSForNewSiteServiceList);

      // Marks the page dirty on the client whenever the box is clicked, so unsaved changes are
      // noticed.
      m_checkCheckNSForNewSiteServiceList.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");

    }

    #region ITaskEditControl Members

    /// <summary>
    /// Interface method. It sets task instance.
    /// </summary>
    /// <param name="task">Task instance of this class.</param>
    public void SetTaskInstance(IBaseTask task)
    {}

    /// <summary>
    /// Interface method. It saves task data.
    /// </summary>
    /// <param name="task">Task instance of this class.</param>
    public void SaveTaskValues(IBaseTask task)
    {
      // The cast throws if a task of any other type is passed in.
      m_task = (ResetClientTaskAgentTask)task;
      SaveTask();
    }

    /// <summary>
    /// Interface method, Reset Task's control.
    /// </summary>
    /// <param name="task">Task instance of this class</param>
    public void ResetControl(IBaseTask task)
    {
      m_task = (ResetClientTaskAgentTask)task;
      SetInitialValues();
    }

    /// <summary>
    /// Sets control description for this task type
    /// </summary>
    public string ControlDescription
    {
      get { return _rm.GetString("description"); }
    }
    #endregion
  }
}
