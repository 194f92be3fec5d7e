/*
 * A user control for editing an advertisement task. It is hosted on an SVTaskUI page, which
 * supplies the task and the write permission. Init loads the localized checkbox text, and Load
 * copies the task's name, description, event tracking and download options into child controls on
 * the first request only. PreRender sets the labels and enables or disables the inputs.
 * SetAdvertisement writes the control values back into a task.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.Common;
using Brareza.Common.UI;
using Brareza.NS;
using Brareza.NS.Logging;


using Brareza.SV.Resources;
using Brareza.SV.Tasks;
using Brareza.NS.UI;

namespace Brareza.SV.Web.Controls
{
	/// <summary>
	///		Summary description for advAdvanced.
	/// </summary>
	public class advAdvanced : System.Web.UI.UserControl
	{
		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are attached before base.OnInit raises Init, so Page_Init runs during this same
		/// call.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
      this.Load += new System.EventHandler(this.Page_Load);
      this.Init += new System.EventHandler(this.Page_Init);
      this.PreRender += new System.EventHandler(this.Page_PreRender);
    }
		#endregion

    #region Map Methods
    public bool HaveWritePermission
    {
      get
      {
        // This cast throws if the control is placed on a page that is not SVTaskUI.
        return ((Brareza.SV.Web.SVTaskUI)this.Page).HaveWritePermission;
      }
    }
    #endregion

    #region EventHandlers
    private void Page_Init(object sender, EventArgs e)
    {
      // ASP.NET compiles the ascx into a subclass of this class, so BaseType names advAdvanced for
      // the resource lookup. Page_Load's error path and PreRender both depend on this field being
      // set here.
      m_resMgr = new ResourceManagerEx(this.GetType().BaseType);

      this.cbTrackEvents.Text = m_resMgr.GetString("cbTrackEvents");
      this.cbTrackEvents.AccessKey = UIUtilities.GetAccessKey(this.cbTrackEvents.Text);
      this.cbTrackEvents.ToolTip = m_resMgr.GetString("cbTrackEventsTT");
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        m_advItem = ((Brareza.SV.Web.SVTaskUI)this.Page).Advertisement;
        // On postback the child controls keep the values the user posted, and reloading from the
        // task would overwrite those edits.
        if (!IsPostBack && (m_advItem != null))
        {
          LoadAdvertisement();
        }
      }
      catch (Exception ex)
      {
        ((SVTaskUI)Page).SetMessage(String.Format("{0}: {1}", 
          m_resMgr.GetString("errAdvTabLoadFailed"), ex.Message), false);
      }
    }

    private void Page_PreRender(object sender, System.EventArgs e)
    {
      this.ctrlNameDesc.NameLText = m_resMgr.GetString("lblDisplayName");
      this.ctrlNameDesc.DescriptionLText = m_resMgr.GetString("lblDisplayDescription");
      this.UpdateUI();
    }

    /// <summary>
    /// Dereferences m_advItem without a check, so it must only be called when the task is non-null.
    /// </summary>
    public void LoadAdvertisement()
    {
      this.ctrlNameDesc.Name = m_advItem.DisplayName;
      this.ctrlNameDesc.Description = m_advItem.DisplayDescription;

      this.cbTrackEvents.Checked = m_advItem.StatusEventsEnabled;
      ctrlDownloadExecutionOption.UseDefaults = m_advItem.UseClientDownloadDefaults;
      // Each paired flag is set as the opposite of its partner: UseSpecific is the inverse of
      // UseDefaults, and BeforeExecution is the inverse of Immediate.
      ctrlDownloadExecutionOption.UseSpecific = !ctrlDownloadExecutionOption.UseDefaults;
      ctrlDownloadExecutionOption.Immediate = m_advItem.DownloadImmediately;
      ctrlDownloadExecutionOption.BeforeExecution = !ctrlDownloadExecutionOption.Immediate;
      ctrlDownloadExecutionOption.MulticastPackage = m_advItem.MulticastDownload;
    }

    /// <summary>
    /// Reads the current control values, so on postback it returns the user's edits rather than
    /// what the task held before.
    /// </summary>
    public void SetAdvertisement(ref SVTask advItem)
    {
      // Check for Mandatory fields.
      this.CheckMandatory();

      // Set Task 
      advItem.DisplayName = ctrlNameDesc.Name.Trim();
      advItem.DisplayDescription = ctrlNameDesc.Description.Trim();
      advItem.StatusEventsEnabled = cbTrackEvents.Checked;
      advItem.UseClientDownloadDefaults = ctrlDownloadExecutionOption.UseDefaults;

        // if we dont have defaults, we are in the use specific and below 
        // is hardcoded for now...
        if (ctrlDownloadExecutionOption.UseSpecific)
        {          
            // With specific options, only the multicast and immediate settings come from the
            // controls. DownloadOption and both speed limits keep whatever the task already had.
            advItem.MulticastDownload = ctrlDownloadExecutionOption.MulticastPackage;

            if (ctrlDownloadExecutionOption.Immediate)
            {
                advItem.DownloadImmediately = true;
            }
            else
            {
                advItem.DownloadImmediately = false;
            }
        }
        else // retain default values........
        {
            // With defaults, the download settings are overwritten with fixed values whatever the
            // controls show.
            advItem.DownloadImmediately = true;
            advItem.DownloadOption = Brareza.NS.StandardItems.SoftwareDelivery.DownloadOption.Always;
            advItem.MinimumExecutionSpeed = -1;
            advItem.MinimumDownloadSpeed = -1;
            advItem.MulticastDownload = Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Default;
        }

    }

    private void CheckMandatory()
    {
    }

    private void UpdateUI()
    {
      // The permission is read once and applied to all three inputs.
      bool m_bHaveWritePermission = this.HaveWritePermission;
      this.ctrlNameDesc.UpdateUI(m_bHaveWritePermission);
      this.cbTrackEvents.Enabled = m_bHaveWritePermission;
      ctrlDownloadExecutionOption.UpdateUI(m_bHaveWritePermission);
    }

    #endregion

    #region Global Fields
    protected System.Web.UI.WebControls.CheckBox cbTrackEvents;

    protected Controls.ctrlNameDescription ctrlNameDesc;
    protected Controls.ctrlDownloadExecutionOption ctrlDownloadExecutionOption;
    private ResourceManagerEx m_resMgr;

    private Brareza.SV.Tasks.SVTask m_advItem; // Advertisement Object
    #endregion
  }
}
