using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.SV.Resources;

namespace Brareza.SV.Web.Controls
{
	/// <summary>
	/// Task status panel; the host page must be an SVTaskUI, since Page_Load casts Page to it and
	/// reads its Advertisement and hidden fields.
	/// </summary>
	public abstract class advStatus : System.Web.UI.UserControl
	{
		protected Brareza.SV.Resources.ResourceManagerEx	m_resMgr			= new Brareza.SV.Resources.ResourceManagerEx( typeof( advStatus ) );
		protected System.Web.UI.WebControls.Label			lblDisplayName;
		protected System.Web.UI.WebControls.Label			lblName;
		protected System.Web.UI.WebControls.DropDownList	ddDateFilter;
		
		protected Brareza.SV.Tasks.SVTask m_advItem = null;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if( !IsPostBack )
			{
				// Cleared first so the ten filter entries appear once even if the list already
				// holds items from markup.
				ddDateFilter.Items.Clear();
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Today"), "Today") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Yesterday"), "Yesterday") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("PastWeek"), "Past Week") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("PastMonth"), "Past Month") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Last10"), "Last 10") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Last25"), "Last 25") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("All"), "All") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Failed"), "Failed") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("NotRun"), "Not Run") );
				ddDateFilter.Items.Add( new ListItem(m_resMgr.GetString("Successful"), "Successful") );

				// ListItem equality compares text and value, so the text here must match what was
				// added above or IndexOf returns -1 and the selection becomes invalid.
				ddDateFilter.SelectedIndex = ddDateFilter.Items.IndexOf(new ListItem(m_resMgr.GetString("Last10"), "Last 10"));
				((SVTaskUI)Page).tbddDateFilterID.Value = ddDateFilter.ClientID;
        
				// Read only on first load; on postback m_advItem stays null, so any later use must
				// check for that.
				m_advItem = ((SVTaskUI)Page).Advertisement;
				((SVTaskUI)Page).tbGuidSelected.Value = m_advItem.Guid.ToString();
			}
		}

		/// <summary>
		/// Handles the Init event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Init(object sender, System.EventArgs e)
		{
			// Runs at Init, before view state loads, so the labels are set on every request rather
			// than kept in view state.
			lblDisplayName.Text	= m_resMgr.GetString( "lblDisplayName" );
			lblName.Text			= m_resMgr.GetString( "lblName" );
		}

		#region Web Form Designer generated code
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
		}
		#endregion
	}
}
