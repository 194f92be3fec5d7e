namespace Brareza.SV.Web.Controls
{
	using System;
	using System.Data;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Security;
	using System.Resources;

	using Brareza.SV;
	using Brareza.NS;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.Logging;
	using Brareza.NS.Security;
	using Brareza.NS.Exceptions;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.StandardItems.SoftwareDelivery;
	using Brareza.SV.Engine;
	using Brareza.SV.Constants;
	using Brareza.SV.Utilities;

	/// <summary>
	///		User control that manages the trustees allowed to install a program
	///		from the software portal, directly or on approval.
	/// </summary>
	public class ctrlSoftwarePortalSettings : System.Web.UI.UserControl
	{
		#region Protected members
		protected System.Web.UI.WebControls.Label lblInstallSoftware;
		protected System.Web.UI.WebControls.DataGrid dgInstallSoftware;
		protected System.Web.UI.WebControls.DataGrid dgInstallOnApproval;
		protected System.Web.UI.WebControls.ImageButton imgBtnRemoveInstallSoftware;
		protected System.Web.UI.WebControls.ImageButton imgBtnRemoveInstallOnApproval;
		protected System.Web.UI.WebControls.ImageButton imgBtnAddInstallSoftware;
		protected System.Web.UI.WebControls.ImageButton imgBtnAddInstallOnApproval;
		protected System.Web.UI.WebControls.Label lblInstallOnApproval;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnRoleSid;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hidFlag;
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(ctrlSoftwarePortalSettings ));
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnResults;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hndGrantFlag;
		protected string m_ItemGuid = String.Empty;
		protected System.Web.UI.WebControls.Label lblOwner;
		protected System.Web.UI.WebControls.Label lblOwnerValue;
		protected Brareza.NS.Security.ItemPermissionAccess readPermission = null;
		protected System.Web.UI.WebControls.Panel pnlOwner;
		protected System.Web.UI.WebControls.Button btnGrant;

		protected Brareza.NS.Security.TrusteeCollection m_trAIS = null;
		protected System.Collections.Specialized.StringCollection m_trRIS = null;
		protected System.Data.DataSet dsInstallSoftware = new DataSet();

		protected Brareza.NS.Security.ItemPermissionAccess ISPermission = null;

		protected Brareza.NS.Security.TrusteeCollection m_trAIOA = null;
		protected System.Collections.Specialized.StringCollection m_trRIOA = null;
		protected System.Data.DataSet dsInstallOnApproval = new DataSet();
		protected bool blnOkFlag = false;
		protected bool blnErrColl = false;
		protected bool blnErrRow = false;
		protected Brareza.NS.Security.ItemPermissionAccess IOAPermission = null;

		protected string m_strOwner = string.Empty;
		protected System.Web.UI.WebControls.Label lblISNoData;
		protected System.Web.UI.WebControls.Label lblIOANoData;

		protected Brareza.SV.Constants.UIMode m_PackageUIMode;
		protected Brareza.SV.Constants.Platforms m_Platforms;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnACETrusteesIS;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnACETrusteesIOA;
		private Brareza.NS.UI.Controls.WizardMode m_wizMode = Brareza.NS.UI.Controls.WizardMode.Simple;

		#endregion

		#region Privates
		private StringBuilder aceData = new StringBuilder();
		private string trusteeVar = string.Empty;
		private string strDomain = string.Empty;
		private string strUser = string.Empty;
		private string trusteeIdentity = string.Empty;
		private string scope = string.Empty;
		private string sidMember = string.Empty;
		#endregion

		#region Page load

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Added for checking whether a user has Privilege or no
			PrivilegeCollection	m_systemPrivilegeCollection = PrivilegePermission.GetEffectivePrivileges();
			if ( m_systemPrivilegeCollection.Contains( Guids.guidSWRDefinition ) )
			{
				imgBtnAddInstallSoftware.Enabled = true;
				imgBtnAddInstallOnApproval.Enabled = true;
				imgBtnRemoveInstallSoftware.Enabled = true;
				imgBtnRemoveInstallOnApproval.Enabled = true;
			}
			else
			{
				imgBtnAddInstallSoftware.Enabled = false;
				imgBtnAddInstallOnApproval.Enabled = false;
				imgBtnRemoveInstallSoftware.Enabled = false;
				imgBtnRemoveInstallOnApproval.Enabled = false;

				(this.Page as WebWizardPage).ClearMessages();
				(this.Page as WebWizardPage).AddMessage( string.Format(m_resMgr.GetString( "msgPrivileges" ), m_resMgr.GetString("msgSettings")), Brareza.NS.UI.Controls.MessageType.Warning); 
				(this.Page as WebWizardPage).ShowMessages();
			}

			m_ItemGuid = Guid.ToString();
			string strFlag = hndGrantFlag.Value;

			if (!IsPostBack)
			{
				SetLocalisedStrings();

				try
				{
					Fill_InstallSoftware();

					Fill_InstallOnApproval();					
					
				}
				catch (Exception exp)
				{
					EventLog.ReportError(exp.Message + "," + "ctrlSoftwarePortalSettings:Page_Load");
				}
			}
			else
			{			
				try
				{
					if ((strFlag.Equals("G")) == false)
					{					
						if (hidFlag.Value.Equals("IS"))
						{									
							Fill_InstallSoftware();
						}
						if (hidFlag.Value.Equals("IOA"))
						{
							Fill_InstallOnApproval();
						}
					}
					else if ( m_systemPrivilegeCollection.Contains( Guids.guidSWRDefinition ) )
					{				
						GrantPermission();
					}
				}
				catch (Exception exp)
				{
					EventLog.ReportError(exp.Message + "," + "ctrlSoftwarePortalSettings:Page_Load");
				}
				finally
				{					
					hndGrantFlag.Value = null;
					hidFlag.Value = null;
				}
			}

			//disable the checkboxes of the owner
			if (!WizardType.Equals(WizardMode.Simple))
			{
				for (int i = 0; i < dgInstallSoftware.Items.Count; i ++)
				{
					HtmlInputCheckBox cb = new HtmlInputCheckBox();
					cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[i]).Cells[0].Controls[1];
					string m_strTrustee = string.Format("{0}", cb.Value);
					string[] m_value = m_strTrustee.Split((char)0x5c);
					int match = m_value[1].IndexOf(m_resMgr.GetString("Owner"));
					if (match.Equals(-1)) ;
					else 
					{
						cb.Disabled = true;
					}
				}//for
			}//if

			if (WizardType.Equals(WizardMode.Simple))
			{
				ShowOwner();
				pnlOwner.Visible =  true;
			}
			else
			{
				pnlOwner.Visible = false;
			}	
		}
		#endregion

		#region Set Grid Column headings
		private void dgInstallSoftware_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			ListItemType itemType = e.Item.ItemType;

			if (itemType == ListItemType.Header)
			{
				for (int i = 0; i < 2; i ++)
				{
					e.Item.Cells[i].CssClass = "RowHeader";
				}

				e.Item.Cells[0].Text = m_resMgr.GetString("lblSelect");
				e.Item.Cells[1].Text = m_resMgr.GetString("lblInstallSoftware");
			}//if
		}


		private void dgInstallOnApproval_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			ListItemType itemType = e.Item.ItemType;

			if (itemType == ListItemType.Header)
			{
				for (int i = 0; i < 2; i ++)
				{
					e.Item.Cells[i].CssClass = "RowHeader";
				}

				e.Item.Cells[0].Text = m_resMgr.GetString("lblSelect");
				e.Item.Cells[1].Text = m_resMgr.GetString("lblInstallOnApproval");
			}
		}
		#endregion

		#region Remove Trustees

		/// <summary>
		/// Remove Trustees from Install Software grid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void imgBtnRemoveInstallSoftware_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			aceData = new StringBuilder();

			hdnACETrusteesIS.Value = string.Empty;

			HtmlInputCheckBox cb = new HtmlInputCheckBox();
			string strRemoveSid = string.Empty;

			for (int i = 0; i < dgInstallSoftware.Items.Count; i ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					strRemoveSid = GetTrusteeRemoveSid(cb.Value);
				
					// to delete the row with filter		
					DataView m_dvRow = ISViewState.Tables[0].DefaultView;
					m_dvRow.RowFilter = "[Install Software] ='" + cb.Value.Replace("'", "''") + "'";

					DataRow m_dtRow = m_dvRow[0].Row;				

					ISViewState.Tables[0].Rows.Remove(m_dtRow);				
				}
				
			}//for

			//Bind IS dataset
			dgInstallSoftware.DataSource = ISViewState;
			dgInstallSoftware.DataBind();

			//get the remaining trustees to save
			for (int j = 0; j < dgInstallSoftware.Items.Count; j ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[j]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					string strTrusteeAddResults = GetTrusteeSidValue(cb.Value);
					aceData.Append(strTrusteeAddResults);
					aceData.Append(";");
				}
			}
			
			if (!(dgInstallSoftware.Items.Count == 0))
			{
				hdnACETrusteesIS.Value = aceData.ToString();
				ShowGridMessage("IS", true);
			}
			else
			{
				hdnACETrusteesIS.Value = string.Empty;
				ShowGridMessage("IS", false);
			}//if
		}


		/// <summary>
		/// Remove trustees from Install On Approval grid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void imgBtnRemoveInstallOnApproval_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			aceData = new StringBuilder();

			hdnACETrusteesIOA.Value = string.Empty;

			HtmlInputCheckBox cb = new HtmlInputCheckBox();
			string strRemoveSid = string.Empty;

			for (int i = 0; i < dgInstallOnApproval.Items.Count; i ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallOnApproval.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					strRemoveSid = GetTrusteeRemoveSid(cb.Value);
					
					// to delete the row with filter		
					DataView m_dvRow = IOAViewState.Tables[0].DefaultView;
					m_dvRow.RowFilter = "[Install On Approval] ='" + cb.Value.Replace("'", "''") + "'";

					DataRow m_dtRow = m_dvRow[0].Row;				

					IOAViewState.Tables[0].Rows.Remove(m_dtRow);
				}
			}//for

			//Bind IOA dataset
			dgInstallOnApproval.DataSource = IOAViewState;
			dgInstallOnApproval.DataBind();

			//get the remaining trustees to save
			for (int j = 0; j < dgInstallOnApproval.Items.Count; j ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallOnApproval.Items[j]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					string strTrusteeAddResults = GetTrusteeSidValue(cb.Value);
					aceData.Append(strTrusteeAddResults);
					aceData.Append(";");
					
				}
			}

			if (!(dgInstallOnApproval.Items.Count == 0))
			{
				hdnACETrusteesIOA.Value = aceData.ToString();
				ShowGridMessage("IOA", true);
			}
			else
			{
				hdnACETrusteesIOA.Value = string.Empty;
				ShowGridMessage("IOA", false);
			}//if
		}

		#endregion

		#region web event handler

		/// <summary>
		///		Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"></see> that contains the event data.</param>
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
			this.dgInstallSoftware.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgInstallSoftware_ItemDataBound);
			this.dgInstallOnApproval.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgInstallOnApproval_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			this.imgBtnRemoveInstallSoftware.Click += new System.Web.UI.ImageClickEventHandler(this.imgBtnRemoveInstallSoftware_Click);
			this.imgBtnRemoveInstallOnApproval.Click += new System.Web.UI.ImageClickEventHandler(this.imgBtnRemoveInstallOnApproval_Click);

		}

		#endregion

		#region Public Property

		/// <summary>
		/// Get & Set UIMode
		/// </summary>
		public Brareza.SV.Constants.UIMode PackageUIMode
		{
			get
			{
				return m_PackageUIMode;
			}
			set
			{
				m_PackageUIMode = value;
			}
		}

		/// <summary>
		/// Get & Set Platforms
		/// </summary>
		public Brareza.SV.Constants.Platforms PackagePlatforms
		{
			get
			{
				return m_Platforms;
			}
			set
			{
				m_Platforms = value;
			}
		}
		/// <summary>
		///	Gets or sets Access Control List used to populate the grid.
		///		This property is stored in the view state between postbacks.
		///</summary>
		public AccessControlEntryCollection ACEs 
		{ 
			get { return (AccessControlEntryCollection)this.ViewState[this.GetType().FullName + "m_aces"];}
			set { this.ViewState[this.GetType().FullName + "m_aces"] = value;}
		}

		/// <summary>
		/// Gets or sets the owner assigned to the Trustee.
		/// </summary>
		public Trustee Owner
		{ 
			get { return (Trustee) this.ViewState[this.GetType().FullName + "m_owner"];}
			set	{this.ViewState[this.GetType().FullName + "m_owner"] = value;}
		}

		/// <summary>
		/// 	Sets the Guid of the item for which the security settings will be retrieved.
		///		This property is stored in the view state between postbacks.
		///	</summary>
		public Guid Guid 
		{ 
			get { object obj = this.ViewState[this.GetType().FullName + "m_guid"]; return obj != null ? (Guid)obj : Guid.Empty ; } 
			set { this.ViewState[this.GetType().FullName + "m_guid"] = value; }
		}

		/// <summary>
		///		Gets or sets information for and Item referred to by an Items property value.
		/// </summary>
		public Brareza.NS.ItemManagement.Item Item
		{
			get { object obj = this.ViewState[this.GetType().FullName + "m_item"]; return obj != null ? (Item)obj : null ; }
			set { this.ViewState[this.GetType().FullName + "m_item"] = value; }
		}

		/// <summary>
		/// Gets or sets the control's UserControls.WizardMode.Value. see enumeration for details.
		/// </summary>
		public Brareza.NS.UI.Controls.WizardMode WizardType
		{
			get {return m_wizMode;}
			set {m_wizMode = value;}
		}

		/// <summary>
		/// Get the add trustee collection.
		/// </summary>
		public Brareza.NS.Security.TrusteeCollection AIS
		{
			get { return m_trAIS;}
			set {m_trAIS = value;}
		}

		/// <summary>
		/// Get the removed trustee collection.
		/// </summary>
		public StringCollection RIS
		{
			get {return m_trRIS;}
			set {m_trRIS = value;}
		}

		/// <summary>
		/// Get the add trustee collection.
		/// </summary>
		public Brareza.NS.Security.TrusteeCollection AIOA
		{
			get { return m_trAIOA;}
			set {m_trAIOA = value;}
		}

		/// <summary>
		/// Get the removed trustee collection.
		/// </summary>
		public StringCollection RIOA
		{
			get {return m_trRIOA;}
			set {m_trRIOA = value;}
		}

		/// <summary>
		/// 	This GUI constant TrusteeOwner value
		/// </summary>
		public string TrusteeOwner
		{
			get {return m_strOwner; }
			set { m_strOwner = value;}
		}

		/// <summary>
		/// Gets or sets the current dataset for the Install Software grid.
		/// This property is stored in view state.
		/// </summary>
		public DataSet ISViewState
		{
			get { return ViewState["ISViewState"] as DataSet; }
			set { ViewState["ISViewState"] = value; }
		}

		/// <summary>
		/// Gets or sets the current dataset for the Install On Approval grid.
		/// This property is stored in view state.
		/// </summary>
		public DataSet IOAViewState
		{
			get { return ViewState["IOAViewState"] as DataSet; }
			set { ViewState["IOAViewState"] = value; }
		}

		#endregion

		#region Set Localised strings
		/// <summary>
		/// Setting localized strings
		/// </summary>
		private void SetLocalisedStrings()
		{
			try
			{
				lblInstallSoftware.Text = m_resMgr.GetString( "lblInstallSoftware" );
				lblInstallOnApproval.Text = m_resMgr.GetString( "lblInstallOnApproval" );

				imgBtnAddInstallSoftware.ToolTip = m_resMgr.GetString( "Add" );
				imgBtnAddInstallSoftware.ImageUrl = string.Format("{0}/icn20Add.gif", PathService.GetBrarezaImagesVirtualDir());
	
				imgBtnAddInstallOnApproval.ToolTip = m_resMgr.GetString( "Add" );
				imgBtnAddInstallOnApproval.ImageUrl = string.Format("{0}/icn20Add.gif", PathService.GetBrarezaImagesVirtualDir());

				imgBtnAddInstallSoftware.Attributes["onclick"] = string.Format ("return imgBtnAddInstallSoftware_OnClick()");
				imgBtnAddInstallOnApproval.Attributes["onclick"] = string.Format ("return imgBtnAddInstallOnApproval_OnClick()");

				btnGrant.Attributes["onclick"] = string.Format ("return Select()");
				
				lblOwner.Text = m_resMgr.GetString( "lblOwner" );

				imgBtnRemoveInstallSoftware.ToolTip = m_resMgr.GetString( "Remove" );
				imgBtnRemoveInstallSoftware.ImageUrl = string.Format("{0}/icn20Delete.gif", PathService.GetNSImagesVirtualDir());

				imgBtnRemoveInstallOnApproval.ToolTip = m_resMgr.GetString( "Remove" );
				imgBtnRemoveInstallOnApproval.ImageUrl = string.Format("{0}/icn20Delete.gif", PathService.GetNSImagesVirtualDir());

			}
			catch(Exception exc)
			{
				EventLog.ReportError(exc.Message + "," + "ctrlSoftwarePortalSettings:SetLocalisedStrings");
			}
		}

		#endregion

		#region fill Grid

		/// <summary>
		/// Fills the Install Software grid.
		/// In Add mode the grid is built by Fill_IS; otherwise the trustees
		/// of the program are loaded and kept in the view state.
		/// </summary>
		protected void Fill_InstallSoftware()
		{
			Trustee owner = null;
			if (WizardType.Equals(WizardMode.Simple))
			{
				Fill_IS();
			}
			else
			{
				ProgramItem o_program = Item.GetItem (Guid) as ProgramItem;

				dsInstallSoftware = new DataSet();

				dsInstallSoftware.Tables.Add("InstallSoftware");
				dsInstallSoftware.Tables[0].Columns.Add("Install Software");
				TrusteeCollection m_coll = SecurityService.GetEntityTrustees(o_program.Guid, Brareza.SV.Constants.Guids.ExecutePermission, out owner);
				TrusteeCollection m_collIOA = SecurityService.GetEntityTrustees(o_program.Guid, Brareza.SV.Constants.Guids.ExecuteOnApprovalPermission, out owner);

				foreach(Trustee trustee in m_coll)
				{
					if (m_collIOA.Contains(trustee)) 
					{
						m_collIOA.Remove(trustee); //no duplicates with execute and execute on approval
					}
				}
			
				// to add to the dataset
				foreach(Trustee trustee in m_coll)
				{
					DataRow m_dtrow_trustee = dsInstallSoftware.Tables["InstallSoftware"].NewRow();

					string m_strTrustee = SecurityTrusteeManager.GetName(trustee);

					if(trustee.Equals(owner))
					{
						// ADD text to the Owner
						m_dtrow_trustee["Install Software"] = string.Format ("{0}{1}", m_strTrustee, m_resMgr.GetString( "Owner" ));
					}
					else
					{
						m_dtrow_trustee["Install Software"] = m_strTrustee;
					}

					dsInstallSoftware.Tables["InstallSoftware"].Rows.Add(m_dtrow_trustee);

				}
				//read the sid from the grid and add that Sid to the dataset and plot in the grid
				if ( (!(hdnRoleSid.Value == string.Empty) || !(hdnResults.Value.Equals(string.Empty))) && hidFlag.Value.Equals("IS") )
				{
					Fill_Grid();
					dgInstallSoftware.DataSource = (DataSet)ViewState["dsIS"];
				}
				else
				{
					dgInstallSoftware.DataSource = dsInstallSoftware;
					ViewState["dsIS"] = dsInstallSoftware;
				}
				dgInstallSoftware.DataBind();
			}
		}

		/// <summary>
		/// Fills the Install On Approval grid.
		/// In Add mode the grid is built by Fill_IOA.
		/// </summary>
		protected void Fill_InstallOnApproval()
		{
			Trustee owner = null;
			if (WizardType.Equals(WizardMode.Simple))
			{
				Fill_IOA();
			}
			else
			{
				ProgramItem o_program = Item.GetItem (Guid) as ProgramItem;

				dsInstallOnApproval = new DataSet();

				dsInstallOnApproval.Tables.Add("InstallOnApproval");
				dsInstallOnApproval.Tables[0].Columns.Add("Install On Approval");

				TrusteeCollection m_coll = SecurityService.GetEntityTrustees(o_program.Guid, Guids.ExecutePermission, out owner);
				TrusteeCollection m_collIOA = SecurityService.GetEntityTrustees(o_program.Guid, Guids.ExecuteOnApprovalPermission, out owner);

				foreach(Trustee trustee in m_coll)
				{
					if (m_collIOA.Contains(trustee)) 
					{
						m_collIOA.Remove(trustee); //no duplicates with execute and execute on approval
					}
				}

				// to add to the dataset
				foreach(Trustee trustee in m_collIOA)
				{
					DataRow m_dtrow_trustee = dsInstallOnApproval.Tables["InstallOnApproval"].NewRow();

					string m_strTrustee = SecurityTrusteeManager.GetName(trustee);

					if(trustee.Equals(owner))
					{
						// ADD text to the Owner
						m_dtrow_trustee["Install On Approval"] = string.Format ("{0}{1}", m_strTrustee, m_resMgr.GetString( "Owner" ));
					}
					else{
						m_dtrow_trustee["Install On Approval"] = m_strTrustee;
					}
					dsInstallOnApproval.Tables["InstallOnApproval"].Rows.Add(m_dtrow_trustee);
				}//foreach

				if ( (!(hdnRoleSid.Value == string.Empty) || !(hdnResults.Value.Equals(string.Empty))) && hidFlag.Value.Equals("IOA") )
				{
					Fill_Grid();
					dgInstallOnApproval.DataSource = (DataSet)ViewState["dsIOA"];
				}
				else
				{
					dgInstallOnApproval.DataSource = dsInstallOnApproval;
					ViewState["dsIOA"] = dsInstallOnApproval;
				}
				dgInstallOnApproval.DataBind();
			}
		}
		#endregion

		#region fill grids, postback server method
		/// <summary>
		/// This method is called for the two grids (Install Software and 
		/// Install on Approval).  It adds the selected trustee to the grid
		/// named by the hidden flag.
		/// </summary>
		protected void Fill_Grid()
		{
			//get the sid from GetTrustee
			hdnRoleSid.Value = GetTrusteeSid();

			//copy the sid to the dataset and bind to the respective grid
			try
			{
				if (hidFlag.Value.Equals("IS"))
				{
					sidMember = SecurityTrusteeProvider.LookupNameFromSid (null, hdnRoleSid.Value);

					dsInstallSoftware = (DataSet)ViewState["dsIS"] ;
					DataView m_dv = dsInstallSoftware.Tables["InstallSoftware"].DefaultView;
					m_dv.Sort = "[Install Software] Desc";
					object m_sidMember = sidMember;
					DataRowView[] m_dvRows = new DataRowView[1];
					m_dvRows = m_dv.FindRows(m_sidMember);

					// to check if the row already exists
					if(Convert.ToInt32(m_dvRows.Length).Equals(1))
					{
						blnErrRow = true;
					}
					else
					{
						DataRow dtrow_trustee = dsInstallSoftware.Tables["InstallSoftware"].NewRow();
						dtrow_trustee["Install Software"] = sidMember;
						dsInstallSoftware.Tables["InstallSoftware"].Rows.Add(dtrow_trustee);

					}
				}
				else
				{
					sidMember = SecurityTrusteeProvider.LookupNameFromSid (null, hdnRoleSid.Value);
					dsInstallOnApproval = (DataSet)ViewState["dsIOA"] ;

					DataView m_dv = dsInstallOnApproval.Tables["InstallOnApproval"].DefaultView;
					m_dv.Sort = "[Install On Approval] Desc";
					object[] m_sidMember = new object[1];
					m_sidMember[0] = sidMember;
					DataRowView[] m_dvRows = new DataRowView[1];
					m_dvRows = m_dv.FindRows(m_sidMember);

					// to check if the row already exists
					if(Convert.ToInt32(m_dvRows.Length).Equals(1))
					{
						blnErrRow = true;
					}
					else
					{
						DataRow dtrow_trustee = dsInstallOnApproval.Tables["InstallOnApproval"].NewRow();
						dtrow_trustee["Install On Approval"] = sidMember;
						dsInstallOnApproval.Tables["InstallOnApproval"].Rows.Add(dtrow_trustee);
					}
				}
			}
			catch(Exception exc)
			{
				EventLog.ReportError(exc.Message + "," + "ctrlSoftwarePortalSettings:Fill_Grid");
				
			}
			finally
			{
				//empty the results
				hdnRoleSid.Value = string.Empty;
			}
			
		}
		#endregion

		#region check TrusteeCollection

		/// <summary>
		/// Check TrusteeCollection: checks if the collection contains the appropriate permission.
		/// </summary>
		/// <param name="collTrusteesInstall"></param>
		/// <param name="collTrusteesInstallOn"></param>
		protected void CheckCreatCollection(TrusteeCollection collTrusteesInstall, TrusteeCollection collTrusteesInstallOn)
		{
			try
			{
				StringCollection m_coll = SecurityService.GetUsersWithoutPrivilege(collTrusteesInstall, SecurityActivator.CreatePrivilege(new Guid(SecurityPrivilegeConstant.CreateCollectionsGuid)));
				StringCollection m_collIOA = SecurityService.GetUsersWithoutPrivilege(collTrusteesInstallOn, SecurityActivator.CreatePrivilege(new Guid(SecurityPrivilegeConstant.CreateCollectionsGuid)));

				if ((m_coll.Count > 0) || (m_collIOA.Count > 0)) 
				{
					blnErrColl = true;
				}
				else
				{
					blnErrColl = false;
				}
			}
			catch(Exception exc)
			{
				EventLog.ReportError(exc.Message + "," + "ctrlSoftwarePortalSettings:CheckCreatCollection");
			}
		}

		/// <summary>
		/// Check TrusteeCollection: checks if the collection contains the appropriate permission.
		/// </summary>
		/// <param name="strRoleSid"></param>
		/// <returns></returns>
		protected StringCollection CheckCreatCollection(string strRoleSid)
		{
			trusteeIdentity = strRoleSid;
			TrusteeType trType = TrusteeType.User;
			Trustee m_trustee = new Trustee(trusteeIdentity , trType);
			TrusteeCollection m_collTrustees = new TrusteeCollection ();                                                                        
			m_collTrustees.Add(m_trustee);
			StringCollection m_coll = SecurityService.GetUsersWithoutPrivilege (m_collTrustees, SecurityActivator.CreatePrivilege(new Guid(SecurityPrivilegeConstant.CreateCollectionsGuid)));

			return m_coll;
		}
		#endregion

		#region Get Trustee Sid
		/// <summary>
		/// Creates the string to store the Sid from the role/console/group.
		/// </summary>
		/// <returns></returns>
		private string GetTrusteeSid()
		{
			trusteeVar = string.Format("{0}", hdnResults.Value);
			string strSid = null;

			if (!trusteeVar.Equals(string.Empty))
			{
				try
				{
					string[] m_value = trusteeVar.Split((char)0x5c);

					if (m_value.Length > 1)
					{
						strSid = SecurityTrusteeProvider.LookupSidFromName(null,  m_value[1]);
					}

					if ( strSid != null)
					{
						hdnRoleSid.Value = strSid;
					}
				}
				catch(Exception exc)
				{
					EventLog.ReportError(exc.Message + "," + "ctrlSoftwarePortalSettings:GetTrusteeSid");
				}
				finally
				{
					//empty the results
					hdnResults.Value = string.Empty;
				}
			}//if hdnResults

			return hdnRoleSid.Value;
		}
		#endregion

		#region Save permissions to DB

		#region Grant Permissions on button click.
		/// <summary>
		/// Grant Permission: To save the respective trustee to the database.
		/// </summary>
		public void GrantPermission()
		{
			//set Install Software perm
			SaveInstallSoftware();

			//set Install on Approval perm
			SaveInstallOnApproval();

			Page_Reload();
		}

		/// <summary>
		///	Save the selected trustees and permissions for Install Software.
		///	Trustees saved and Permission saved in the database are from 
		///	the objects passed as params.
		/// </summary>
		protected void SaveInstallSoftware()
		{
			//declare the permissions
			ISPermission = SecurityActivator.CreateItemPermissionAccess(Brareza.SV.Constants.Guids.ExecutePermission);
			readPermission = SecurityActivator.CreateItemPermissionAccess(SecurityPermissionConstant.ReadPermissions);
			ItemPermissionAccessCollection m_permCollection = new ItemPermissionAccessCollection ();
			if  (  (ISPermission != null) 	&& (readPermission != null)	)
			{
				m_permCollection.Add(ISPermission);
				m_permCollection.Add(readPermission);
			}

			Trustee trustee = null;
			HtmlInputCheckBox cb = new HtmlInputCheckBox();

			// iterate all grid records
			for (int i = 0; i < dgInstallSoftware.Items.Count; i ++)
			{

				cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					//TRUSTEE RESOLUTION STEP I

					//split the name from the access control structure
					trusteeVar = string.Format("{0}", cb.Value);
					string[] m_value = trusteeVar.Split((char)0x5c);

					int match = m_value[1].IndexOf("(");
					if (match.Equals(-1)) ;
					else 
					{
						string st = m_value[1];
						st = st.Substring(0,match);
						m_value[1] = st;
					}

					trustee = SecurityTrusteeManager.GetTrustee(m_value[0], TrusteeType.User,m_value[1]);

					//TRUSTEE RESOLUTION STEP II

					Trustee newTrustee = null;
					trusteeIdentity = trustee.Identity;
					TrusteeType type = TrusteeType.User;
					scope = SecurityTrusteeManager.GetDomain ();
					newTrustee = new Trustee (trusteeIdentity, type);
			

					//now update the access control list
					AllowAccessControlEntry m_ace = new AllowAccessControlEntry (newTrustee, m_permCollection);

					SecurityDescriptor m_appSecurityDescriptor = null;
					if (Guid != Guid.Empty)
					{
						bool rights = true;
						m_appSecurityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(Guid, rights);

						if (m_appSecurityDescriptor != null)
						{
							//Store the current ACL and the owner
							ACEs = m_appSecurityDescriptor.DiscretionaryAccessControlList.AccessControlEntries;
							Owner = m_appSecurityDescriptor.Owner;

						}
					}

					//Remove the ACEs
					foreach (AllowAccessControlEntry acetemp in ACEs)
					{
						if (m_ace.Trustee.Identity == acetemp.Trustee.Identity && acetemp.InheritsFrom == Guid.Empty)
						{
							ACEs.Remove ((AccessControlEntry) acetemp);
						}
					}
					//Save
					if (m_permCollection.Count != 0)
					{
						ACEs.Add ((AccessControlEntry) m_ace);
					}
					SaveDACL ();
				}//if
				else
				{
					trusteeVar = string.Format("{0}", cb.Value);
					string[] m_value = trusteeVar.Split((char)0x5c);

					int match = m_value[1].IndexOf("(");
					if (match.Equals(-1)) ;
					else 
					{
						string st = m_value[1];
						st = st.Substring(0,match);
						m_value[1] = st;
					}
					string m_sid = SecurityTrusteeProvider.LookupSidFromName(m_value[0], m_value[1]);
					SecurityDescriptor m_appSecurityDescriptor = null;

					if (Guid != Guid.Empty)
					{
						Item = (Item)Item.GetItem(Guid);
						if(Item == null)
						{
							throw new BrireRenItemNotFoundException();
						}

						bool rights = true;
						m_appSecurityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(Item.SecurityGuid, rights);

						if (m_appSecurityDescriptor != null)
						{
							//Store the current ACL and the owner
							ACEs = m_appSecurityDescriptor.DiscretionaryAccessControlList.AccessControlEntries;

							for(int j = ACEs.Count - 1; j >= 0; j--)
							{
								AllowAccessControlEntry m_aceEntry = (AllowAccessControlEntry) ACEs[j];
								Trustee m_trustee = m_aceEntry.Trustee;
								Guid m_parentguid = m_aceEntry.InheritsFrom;
								if (string.Compare(m_sid, m_trustee.Identity, true) == 0 && m_parentguid == Guid.Empty)
								{
									ACEs.Remove ((AccessControlEntry) m_aceEntry);
								}
							}
						}
					}

					SaveDACL ();
				}//end else
			}

		}

		/// <summary>
		/// Save the selected trustees and permissions for Install on Approval.
		/// Trustees saved and Permission saved in the database are from 
		/// the objects passed as params.
		/// </summary>
		protected void SaveInstallOnApproval()
		{
			//declare the permissions
			IOAPermission = SecurityActivator.CreateItemPermissionAccess(Guids.ExecuteOnApprovalPermission);
			readPermission = SecurityActivator.CreateItemPermissionAccess(SecurityPermissionConstant.ReadPermissions);
			ItemPermissionAccessCollection m_permCollection = new ItemPermissionAccessCollection ();
			if  (  (IOAPermission != null) 	&& (readPermission != null)	)
			{
				m_permCollection.Add(IOAPermission);
				m_permCollection.Add(readPermission);
			}

			Trustee trustee = null;
			HtmlInputCheckBox cb = new HtmlInputCheckBox();
			for (int i = 0; i < dgInstallOnApproval.Items.Count; i ++)
			{
				
				cb = (HtmlInputCheckBox)((TableRow)dgInstallOnApproval.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					//TRUSTEE RESOLUTION STEP I

					//split the name from the access control structure
					trusteeVar = string.Format("{0}",cb.Value);

					string[] m_value = trusteeVar.Split((char)0x5c);

					int match = m_value[1].IndexOf("(");
					if (match.Equals(-1)) ;
					else 
					{
						string st = m_value[1];
						st = st.Substring(0,match);
						m_value[1] = st;
					}

					trustee = SecurityTrusteeManager.GetTrustee(m_value[0], TrusteeType.User,m_value[1]);

					//TRUSTEE RESOLUTION STEP II

					Trustee newTrustee = null;
					trusteeIdentity = trustee.Identity;
					TrusteeType type = TrusteeType.User;
					scope = SecurityTrusteeManager.GetDomain ();
					newTrustee = new Trustee (trusteeIdentity, type);

					//now update the access control list
					AllowAccessControlEntry m_ace = new AllowAccessControlEntry (newTrustee, m_permCollection);

					SecurityDescriptor m_appSecurityDescriptor = null;
		
					if (Guid != Guid.Empty)
					{
						bool rights = true;
						m_appSecurityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(Guid, rights);

						if (m_appSecurityDescriptor != null)
						{
							//Store the current ACL and the owner
							ACEs = m_appSecurityDescriptor.DiscretionaryAccessControlList.AccessControlEntries;
							Owner = m_appSecurityDescriptor.Owner;

						}
					}

					//Remove the ACEs
					foreach (AllowAccessControlEntry acetemp in ACEs)
					{
						if (m_ace.Trustee.Identity == acetemp.Trustee.Identity && acetemp.InheritsFrom == Guid.Empty)
						{
							ACEs.Remove ((AccessControlEntry) acetemp);
						}
					}
					//Save
					if (m_permCollection.Count != 0)
					{
						ACEs.Add ((AccessControlEntry) m_ace);
					}
					SaveDACL ();
				}//checked
				else
				{
					trusteeVar = string.Format("{0}",cb.Value);
						
					string[] m_value = trusteeVar.Split((char)0x5c);

					int match = m_value[1].IndexOf("(");
					if (match.Equals(-1)) ;
					else 
					{
						string st = m_value[1];
						st = st.Substring(0,match);
						m_value[1] = st;
					}
					string m_sid = SecurityTrusteeProvider.LookupSidFromName(m_value[0], m_value[1]);
					SecurityDescriptor m_appSecurityDescriptor = null;

					if (Guid != Guid.Empty)
					{
						Item = (Item)Item.GetItem(Guid);
						if(Item == null)
						{
							throw new BrireRenItemNotFoundException();
						}

						bool rights = true;
						m_appSecurityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(Item.SecurityGuid, rights);

						if (m_appSecurityDescriptor != null)
						{
							//Store the current ACL and the owner
							ACEs = m_appSecurityDescriptor.DiscretionaryAccessControlList.AccessControlEntries;

							for(int j = ACEs.Count - 1; j >= 0; j--)
							{
								AllowAccessControlEntry m_aceEntry = (AllowAccessControlEntry) ACEs[j];
								Trustee m_trustee = m_aceEntry.Trustee;
								Guid m_parentguid = m_aceEntry.InheritsFrom;
								if (string.Compare(m_sid, m_trustee.Identity, true) == 0 && m_parentguid == Guid.Empty)
								{
									ACEs.Remove ((AccessControlEntry) m_aceEntry);
								}
							}
						}
					}

					SaveDACL ();
				}//end else
			}//for

		}

		/// <summary>
		/// The method to save the Discretionary access control lists based 
		/// on the respective Trustee and Permissions.
		/// </summary>
		/// <returns></returns>
		private bool SaveDACL()
		{
			bool m_returnValue = true;
			SecurityDescriptor m_appSecurityDescriptor = null;
			DiscretionaryAccessControlList m_applicationDACL = new DiscretionaryAccessControlList();

			m_appSecurityDescriptor =  SecurityHierarchyManager.GetEntitySecurityDescriptor(Guid);
			m_appSecurityDescriptor.Copy();
			m_applicationDACL.AccessControlEntries = ACEs;
			m_appSecurityDescriptor.DiscretionaryAccessControlList = m_applicationDACL;
			SecurityDescriptorFlag rewritesecurity = SecurityDescriptorFlag.DiscretionaryAccessControlListCompleteRewrite;
			SecurityHierarchyFlag setflags = new SecurityHierarchyFlag ();

			SecurityHierarchyManager.SetEntitySecurityDescriptor(Guid , m_appSecurityDescriptor , rewritesecurity, setflags);		
			return m_returnValue;
		}
		#endregion

		#region Page reload
		/// <summary>
		/// Post-back: Page refresh to load the grid with Trustees and permissions 
		/// for both: Install Software and Install on Approval.
		/// </summary>
		private void Page_Reload()
		{
			//Load Install On Approval grid
			Fill_InstallOnApproval();

			//Load Install Software grid
			Fill_InstallSoftware();
		}
		#endregion

		#endregion

		#region Fill Grids for post back methods
		/// <summary>
		/// Method to populate the selected Trustees for both the IS and IOA 
		/// with the respective access permissions.
		/// </summary>
		public void GetISIOATrustee()
		{
			//Get Install Software trustees
			GetISTrustee();

			//Get Install On Approval trustees
			GetIOATrustee();

		}

		/// <summary>
		/// Method to get the selected Trustees for Install Software 
		/// with the respective access permissions, used for saving
		/// into the Data base while additing the Program Item.
		/// </summary>
		protected void GetISTrustee()
		{
			//get the trustee names from the grid
			HtmlInputCheckBox cb = new HtmlInputCheckBox();

			AIS  = new TrusteeCollection();	
			RIS  = new StringCollection();

			for (int i = 0; i < dgInstallSoftware.Items.Count; i ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					AIS.Add(GetTrusteeAddValue(cb.Value));
				}
				if (cb.Checked != true)
				{
					RIS.Add(GetTrusteeRemoveSid(cb.Value));
				}
			}//for
		}

		/// <summary>
		/// Method to get the selected Trustees for Install On Approval
		/// with the respective access permissions, used for saving
		/// into the Data base while additing the Program Item.
		/// </summary>
		protected void GetIOATrustee()
		{
			HtmlInputCheckBox cb = new HtmlInputCheckBox();

			AIOA  = new TrusteeCollection();	
			RIOA  = new StringCollection();

			for (int i = 0; i < dgInstallOnApproval.Items.Count; i ++)
			{
				cb = (HtmlInputCheckBox)((TableRow)dgInstallOnApproval.Items[i]).Cells[0].Controls[1];

				if (cb.Checked == true)
				{
					AIOA.Add(GetTrusteeAddValue(cb.Value));
				}
				if (cb.Checked != true)
				{
					RIOA.Add(GetTrusteeRemoveSid(cb.Value));
				}
			}//for
		}
		#endregion

		#region Wizardtype : Add; Fill IS
		/// <summary>
		/// Fills the Install Software grid with new IS trustees for the package 
		/// in Add Package Wizard.
		/// </summary>
		private void Fill_IS()
		{
			//setting the columns
			dsInstallSoftware =new DataSet();
			dsInstallSoftware.Tables.Add("InstallSoftware");
			dsInstallSoftware.Tables[0].Columns.Add("Install Software");

			//get the sid from GetTrustee
			hdnRoleSid.Value = GetTrusteeSid();

			// to add to the dataset
			if (!hdnRoleSid.Value.Equals(string.Empty))
			{
				//pop up warning that collection not contained
				StringCollection collmsg = CheckCreatCollection(hdnRoleSid.Value);
				if (collmsg.Count > 0)
				{
					ShowWarning ("C");
				}

				//copy the sid to the dataset and add and bind to the grid
				sidMember = SecurityTrusteeProvider.LookupNameFromSid (null, hdnRoleSid.Value);

				if ( ISViewState != null)
				{
					dsInstallSoftware = this.ISViewState;
				}
				// to check whether there are rows present in the dataset
				if (!(dsInstallSoftware.Tables[0].Rows.Count.Equals(0)))
				{
					DataView m_dv = dsInstallSoftware.Tables["InstallSoftware"].DefaultView;
					m_dv.Sort = "[Install Software] Desc";
					object m_sidMember = sidMember;
					DataRowView[] m_dvRows = new DataRowView[1];
					m_dvRows = m_dv.FindRows(m_sidMember);

					// to check if the row already exists
					if(Convert.ToInt32(m_dvRows.Length).Equals(1))
					{
						blnErrRow = true;
					}
					else
					{
						blnErrRow = false;
					}
				}

				if (blnErrRow.Equals(false))
				{
					DataRow dtrow_trustee = dsInstallSoftware.Tables["InstallSoftware"].NewRow();
					dtrow_trustee["Install Software"] = sidMember;
					dsInstallSoftware.Tables["InstallSoftware"].Rows.Add(dtrow_trustee);
				}
				else
				{
					ShowWarning("D");
				}
				ISViewState = dsInstallSoftware;

			}//if (!hdnRoleSid.Value.Equals(string.Empty))

			// to check if the dataset is not empty
			if (ISViewState != null)
			{
				ShowGridMessage ("IS", true);
				dgInstallSoftware.DataSource = ISViewState;
				dgInstallSoftware.DataBind();

				for (int i = 0; i < dgInstallSoftware.Items.Count; i ++)
				{
					HtmlInputCheckBox cb = new HtmlInputCheckBox();
					cb = (HtmlInputCheckBox)((TableRow)dgInstallSoftware.Items[i]).Cells[0].Controls[1];

					// to check the checkboxes for both selected and not selected trustees.
					string strTrusteeAddResults = string.Empty;
					if (cb.Checked || !cb.Checked)
					{
						//get the remaining trustees to save
						//TRUSTEE RESOLUTION STEP 3
						strTrusteeAddResults = GetTrusteeRemoveSid (cb.Value);
						aceData.Append(strTrusteeAddResults);
						aceData.Append(";");
					}

					foreach (string str in RIS)
					{
						//signifies that trustee has been removed
						if (strTrusteeAddResults.Equals(str))
						{
							cb.Checked = false;
						}
					}
				}//for check trustees
				hdnACETrusteesIS.Value = aceData.ToString();
			}//if ISViewState not empty
			else
			{
				hdnACETrusteesIS.Value = string.Empty;
				ShowGridMessage("IS", false);
			}
		}
		#endregion

		#region Wizardtype : Add; Fill IOA
		/// <summary>
		/// Fills the Install On Approval grid with new IOA trustees for the package 
		/// in Add Package Wizard.
		/// </summary>
		private void Fill_IOA()
		{
			//setting the columns
			dsInstallOnApproval = new DataSet();
			dsInstallOnApproval.Tables.Add("InstallOnApproval");
			dsInstallOnApproval.Tables[0].Columns.Add("Install On Approval");

			//get the sid from GetTrustee
			hdnRoleSid.Value = GetTrusteeSid();

			// to add to the dataset
			if (!hdnRoleSid.Value.Equals(string.Empty))
			{
				//copy the sid to the dataset and bind to the respective grid
				sidMember = SecurityTrusteeProvider.LookupNameFromSid (null, hdnRoleSid.Value);
				if ( IOAViewState != null)
				{
					dsInstallOnApproval = this.IOAViewState;
				}

				// to check whether there are rows present in the dataset
				if (!(dsInstallOnApproval.Tables[0].Rows.Count.Equals(0)))
				{
					DataView m_dv = dsInstallOnApproval.Tables["InstallOnApproval"].DefaultView;
					m_dv.Sort = "[Install On Approval] Desc";
					object m_sidMember = sidMember;
					DataRowView[] m_dvRows = new DataRowView[1];
					m_dvRows = m_dv.FindRows(m_sidMember);

					// to check if the row already exists
					if(Convert.ToInt32(m_dvRows.Length).Equals(1))
					{
						blnErrRow = true;
					}
					else
					{
						blnErrRow = false;
					}
				}
					
				if (blnErrRow .Equals(false))
				{
					DataRow dtrow_trustee = dsInstallOnApproval.Tables["InstallOnApproval"].NewRow();
					dtrow_trustee["Install On Approval"] = sidMember;
					dsInstallOnApproval.Tables["InstallOnApproval"].Rows.Add(dtrow_trustee);
				}
				else
				{
					ShowWarning("D");
				}
				IOAViewState = dsInstallOnApproval;
			}

			// to check if the dataset is not empty
			if (IOAViewState != null)
			{
				ShowGridMessage ("IOA", true);
				dgInstallOnApproval.DataSource = IOAViewState;
				dgInstallOnApproval.DataBind();

				//get the remaining trustees to save
				for (int i = 0; i < dgInstallOnApproval.Items.Count; i ++)
				{
					HtmlInputCheckBox cb = new HtmlInputCheckBox();
					cb = (HtmlInputCheckBox)((TableRow)dgInstallOnApproval.Items[i]).Cells[0].Controls[1];

					// to check the checkboxes for both selected and not selected trustees.
					string strTrusteeAddResults = string.Empty;
					if (cb.Checked || !cb.Checked)
					{
						//get the remaining trustees to save
						//TRUSTEE RESOLUTION STEP 3
						strTrusteeAddResults = GetTrusteeRemoveSid (cb.Value);
						aceData.Append(strTrusteeAddResults);
						aceData.Append(";");
					}

					foreach (string str in RIOA)
					{
						//signifies that trustee has been removed
						if (strTrusteeAddResults.Equals(str))
						{
							cb.Checked = false;
						}
					}
				}
				hdnACETrusteesIOA.Value = aceData.ToString();
			}//IOAViewState
			else
			{
				hdnACETrusteesIOA.Value = string.Empty;
				ShowGridMessage("IOA", false);
			}
		}
		#endregion

		#region getTrustee add, remove + SID values
		/// <summary>
		/// Method to get the trustees and their permissions to add to the database.
		/// </summary>
		/// <param name="strTrusteeName"></param>
		/// <returns></returns>
		private Trustee GetTrusteeAddValue (string strTrusteeName)
		{
			Trustee m_trustee = null;

			//TRUSTEE RESOLUTION STEP I

			//split the name from the access control structure
			trusteeVar = string.Format("{0}",strTrusteeName);

			string[] m_value = trusteeVar.Split((char)0x5c);

			int match = m_value[1].IndexOf("(");
			if (match.Equals(-1)) ;
			else 
			{
				string st = m_value[1];
				st = st.Substring(0,match);
				m_value[1] = st;
			}

			strDomain =     m_value[0].Trim();
			strUser   =     m_value[1].Trim();

			m_trustee = SecurityTrusteeManager.GetTrustee(strDomain, TrusteeType.User,strUser);

			//TRUSTEE RESOLUTION STEP II

			Trustee newTrustee = null;
			trusteeIdentity = m_trustee.Identity;
			TrusteeType type = TrusteeType.User;
			scope = SecurityTrusteeManager.GetDomain ();
			newTrustee = new Trustee (trusteeIdentity, type);
			return newTrustee;
		}

		/// <summary>
		/// Method to remove trustees from the respective grids.
		/// </summary>
		/// <param name="strTrusteeName"></param>
		/// <returns></returns>
		private string GetTrusteeRemoveSid (string strTrusteeName)
		{
			trusteeVar = string.Format("{0}",strTrusteeName);

			string[] m_value = trusteeVar.Split((char)0x5c);

			// Added for setting Owner to decision if lowest permission		
			int match = m_value[1].IndexOf("(");

			if (!match.Equals(-1)) 
			{
				string st = m_value[1];
				st = st.Substring(0,match);
				m_value[1] = st;

				string m_owner = SecurityTrusteeProvider.LookupSidFromName(m_value[0], m_value[1]);
				TrusteeOwner = m_owner;
			}

			strDomain =     m_value[0].Trim();
			strUser   =     m_value[1].Trim();

			return SecurityTrusteeProvider.LookupSidFromName(strDomain, strUser);
		}

		/// <summary>
		/// Method to get the trustees and their permissions to add to the database.
		/// </summary>
		/// <param name="strTrusteeName"></param>
		/// <returns></returns>
		private string GetTrusteeSidValue (string strTrusteeName)
		{
			return GetTrusteeRemoveSid(strTrusteeName);
		}
		#endregion

		#region Owner

		/// <summary>
		/// Sets the owner.
		/// </summary>
		private void ShowOwner()
		{
			Trustee o_owner = null;
			string m_authName = null;
			try
			{
				m_authName = SecurityContextManager.GetAuthenticationNameFromContext();
				o_owner = SecurityTrusteeManager.GetTrustee(TrusteeType.User, m_authName);
				if ( o_owner != null )
				{
					lblOwnerValue.Text = m_authName;
				}
			}
			catch (Exception ex)
			{
				string strError = ex.Message;
				string strMsg = string.Format("Unable to retrieve the current Owner. {0}",strError);
				EventLog.ReportError(strMsg);
			}
		}

		#endregion

		/// <summary>
		/// Hook for warning messages about a missing collection privilege ("C")
		/// or an already added trustee ("D"); no message is shown.
		/// </summary>
		/// <param name="strColl"></param>
		private void ShowWarning(string strColl)
		{
		}

		/// <summary>
		/// Method to pop-up the grid message, displays in respective grids.
		/// </summary>
		/// <param name="strType"></param>
		/// <param name="blnDisplay"></param>
		private void ShowGridMessage (string strType, bool blnDisplay)
		{
			if (strType.Equals("IS"))
			{
				if (blnDisplay.Equals(false))
				{
					lblISNoData.Visible = true;
					dgInstallSoftware.Visible = false;
					if (!lblISNoData.Equals(m_resMgr.GetString("lblNoRecordMessage")))
					{
						lblISNoData.Text =  m_resMgr.GetString("lblNoRecordMessage");
					}
				}
				else
				{
					lblISNoData.Visible = false;
					dgInstallSoftware.Visible = true;
				}
			}//if type

			if (strType.Equals("IOA"))
			{
				if (blnDisplay.Equals(false))
				{
					lblIOANoData.Visible = true; 
					dgInstallOnApproval.Visible = false;
					if (!lblIOANoData.Equals(m_resMgr.GetString("lblNoRecordMessage")))
					{
						lblIOANoData.Text =  m_resMgr.GetString("lblNoRecordMessage");
					}
				}
				else
				{
					lblIOANoData.Visible = false; 
					dgInstallOnApproval.Visible = true;
				}
			}//if type
		}
	}
}
