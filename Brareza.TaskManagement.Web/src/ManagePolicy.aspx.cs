/*
 * Shows an edit page for one task management policy item, hosting an edit control and a target
 * control that the policy item creates itself. CreateChildControls builds and wires both controls.
 * Page_Load fills them from the cached policy on the first request and re-adds the On/Off menu on
 * postback. OnOkClicked copies both controls' values into a fresh uncached copy and saves it. The
 * page dirty control drives client script that enables Save and Cancel only after a change, and
 * HierarchyManagementHandler fills the hierarchy control's excluded list from whichever
 * hierarchy-editable properties are editable.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Brareza;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Threading;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.WebControls;

using Brareza.TaskManagement;
using Brareza.TaskManagement.TaskBasedPolicies;
using Brareza.TaskManagement.Exceptions;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.PolicyControls;
using Brareza.TaskManagement.UI.Policies;

namespace Brareza.TaskManagement.Web
{
	[Guid( "ade312b5-d69a-4868-b870-c298a2a0aa5d" )]
	public class ManagePolicy : Brareza.TaskManagement.UI.PolicyControls.TaskManagementPolicyPage, Brareza.TaskManagement.UI.IPageDirtyControlPage
	{
		#region Data Members
		private Brareza.TaskManagement.UI.PolicyControls.ITaskManagementPolicyEditControl _editControl;
		private Brareza.TaskManagement.UI.PolicyControls.ITaskManagementPolicyEditControl _targetControl;
		protected System.Web.UI.HtmlControls.HtmlTitle pageTitle;
		protected System.Web.UI.HtmlControls.HtmlForm mainForm;
		protected Brareza.NS.UI.Controls.PageTitleTreeHookupControl pageTitleTreeHookupControl;
		protected Brareza.NS.UI.Controls.MessagingCtrl m_messagingCtrl;
		protected Brareza.WebControls.VirtualWindowManagerControl windowManager;
		protected Brareza.WebControls.HelpControl m_helpCtrl;
		protected Brareza.WebControls.BreadCrumbControl m_breadCrumbCtrl;
		protected Brareza.WebControls.HierarchyControl hierarchyControl;
		protected Brareza.WebControls.PageTitleControl m_pageTitleCtrl;
		protected Brareza.WebControls.StatusPanelControl m_statusPanel;
		protected Brareza.WebControls.ExpandableStatusControl m_policySection;
		protected Brareza.WebControls.ExpandableStatusControl m_statusSection;
		protected Brareza.WebControls.PageConfirmationControl m_pageConfirmation;
		protected Brareza.WebControls.PageDirtyControl m_basePageDirtyCtrl;
		protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;
        protected Brareza.NS.Utilities.BrarezaResourceManager m_rm = new Brareza.NS.Utilities.BrarezaResourceManager( typeof( Brareza.TaskManagement.Web.ManagePolicy ) );		
		#endregion
		#region Properties
		/// <summary>
		/// True only when the item lacks the ReadOnly attribute bit and the security cache grants
		/// Write; for read-only items the permission check is skipped. It is evaluated again on
		/// each access, so several uses per request repeat the check.
		/// </summary>
		protected bool UserCanModify
		{
			get
			{
				bool bCanModify = false;
				if( ( ( int )PolicyItem.ItemAttributes & ( int )Brareza.NS.ItemManagement.ItemAttributes.ReadOnly ) == 0 )
					bCanModify = SecurityCache.Demand( PolicyItem.Guid, SecurityPermissionConstant.Write );
				return bCanModify;
			}
		}
		#endregion

		#region Controls
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Both controls come from the policy item, so the concrete policy type decides the
			// page's editing UI; each is initialized with the policy before being placed in a
			// section.
			_editControl = PolicyItem.CreatePolicyEditControl();
			_targetControl = PolicyItem.CreatePolicyTargetControl();

			_editControl.Initialize( PolicyItem );
			_targetControl.Initialize( PolicyItem );

			( ( System.Web.UI.WebControls.WebControl )_editControl ).Enabled = UserCanModify;	
			// Disabling both the edit control and its section leaves the page viewable but not
			// editable for users who fail UserCanModify.
			m_policySection.Enabled = UserCanModify;

			( ( Control )_editControl ).ID = "m_editControl";
			// Fixed IDs give the dynamically added controls stable client IDs across postbacks, so
			// their posted values and view state line up again.
			m_policySection.Controls.Add( ( Control )_editControl );

			( ( Control )_targetControl ).ID = "m_targetControl";
			m_statusSection.Controls.Add( ( Control )_targetControl );

			// Event wiring is not kept between requests, so the handlers are attached again each
			// time child controls are created.
			m_pageConfirmation.ButtonApply.Click += new EventHandler( OnOkClicked );
			m_pageConfirmation.ButtonCancel.Click += new EventHandler( OnCancelClicked );

			// Each request starts with an empty status panel and shows only messages added during
			// that request.
			m_statusPanel.RemoveAllMessages();
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Discards posted edits by reloading both controls from the cached PolicyItem, then marks
		/// the page clean so the client script disables Save and Cancel again.
		/// </summary>
		private void OnCancelClicked( object sender, EventArgs e )
		{
			InitializeControls();
			m_statusPanel.AddMessage( Resources.GetString( "clientSideScheduleReset" ), StatusType.Information );
			m_basePageDirtyCtrl.Dirty = false;
		}

		/// <summary>
		/// Order of steps: both controls write into the policy, the enabled flag follows the
		/// section's status, the policy is saved, and only after a successful save are V2 controls
		/// notified and the page marked clean.
		/// </summary>
		private void OnOkClicked( object sender, EventArgs e )
		{
			try
			{
				//Get another instance so we don't use the cached version.  We don't want persist edits in cache.
				ITaskManagementPolicy policy = Brareza.NS.ItemManagement.Item.GetItem<ITaskManagementPolicy>( ItemGuid.Guid, ItemLoadFlags.NoCache );

				_editControl.OnSavePolicy( policy );
				_targetControl.OnSavePolicy( policy );
				policy.Enabled = (m_policySection.Status == ExpandableStatus.Active);
				policy.Save();

				{
					// Controls that implement the V2 interface get a post-save callback; others
					// are skipped.
					ITaskManagementPolicyEditControlV2 editControlV2 = _editControl as ITaskManagementPolicyEditControlV2;
					if (null != editControlV2)
					{
						editControlV2.OnPolicySaved(policy);
					}
				}
				{
					ITaskManagementPolicyEditControlV2 targetControlV2 = _targetControl as ITaskManagementPolicyEditControlV2;
					if (null != targetControlV2)
					{
						targetControlV2.OnPolicySaved(policy);
					}
				}

				//To ensure client-side retargeting is reflected on the policy, we force a refresh of the node in the navigator.
				Page.ClientScript.RegisterStartupScript( typeof( string ), "tmRefreshTreeNode", ClientID + "_tmRefreshTreeNode();", true );

				m_statusPanel.AddMessage( Resources.GetString( "clientSideScheduleSaved" ), StatusType.Information );
                m_basePageDirtyCtrl.Dirty = false;
			}
			catch ( System.ArgumentOutOfRangeException argumentOutOfRangeException )
			{
				// Range errors are shown as informational text, and the page stays dirty because
				// Dirty is cleared only on the success path.
				m_statusPanel.AddMessage( argumentOutOfRangeException.Message, StatusType.Information );
			}
			catch ( Exception exception )
			{
				// UI validation exceptions carry a message meant for the user, so it is shown as
				// is; any other failure is logged and replaced by a generic resource string.
				if ( exception is Brareza.TaskManagement.UI.Exceptions.IUIValidationException )
				{
					m_statusPanel.AddMessage( exception.Message, StatusType.Error );
				}
				else
				{
					EventLog.ReportException( "Error saving client-side schedule", exception );
					m_statusPanel.AddMessage( Resources.GetString( "clientScheduleSaveError" ), StatusType.Error );
				}
			}
		}
		#endregion
       
		#region QMgmt Handling
		/// <summary>
		/// Calls EnsureChildControls first because it runs from Page_Load and from the cancel
		/// handler, and the controls exist only after CreateChildControls. The section status
		/// mirrors PolicyItem.Enabled, e.g. an enabled policy shows Active, which OnOkClicked maps
		/// back to Enabled = true.
		/// </summary>
		protected void InitializeControls()
		{
			EnsureChildControls();
			_editControl.OnLoadPolicy( PolicyItem );
			_targetControl.OnLoadPolicy( PolicyItem );
			m_policySection.Status = PolicyItem.Enabled ? ExpandableStatus.Active : ExpandableStatus.Inactive;
			BuildEnablePolicyMenu();
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Providers are set in OnInit, keyed on the item GUID, so they are ready before Page_Load
		/// and CheckSecurity read hierarchyControl.DataProvider.
		/// </summary>
		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );
			m_pageTitleCtrl.DataProvider = new NSPageTitleProvider( ItemGuid.Guid );
			m_breadCrumbCtrl.DataProvider = new NSBreadCrumbProvider( ItemGuid.Guid );
			hierarchyControl.DataProvider = new HierarchyProvider( ItemGuid.Guid );
		}
		/// <summary>
		/// Does nothing unless the item is hierarchy managed. It excludes controls from two
		/// sources: those the edit control reports as always editable, and per-property controls
		/// for each editable HierarchyEditableProperty.
		/// </summary>
		private	void HierarchyManagementHandler()
		{
			if( hierarchyControl.DataProvider.IsHierarchyManaged )
			{
				hierarchyControl.ExcludedControls.Add( m_breadCrumbCtrl );
				hierarchyControl.ExcludedControls.Add( m_statusPanel );
				hierarchyControl.ExcludedControls.Add( m_helpCtrl );

				IItemHierarchyEditable itemHierarchyEditable = Brareza.NS.ItemManagement.Item.GetItem( ItemGuid.Guid ) as IItemHierarchyEditable;

				var itemIsHierarchyEditable = false;

				var editHierarchyControl = _editControl as ITaskManagementPolicyEditHierarchyControl;
				if(null != editHierarchyControl)
				{
					// The count change shows whether AlwaysHierarchyEditable returned anything,
					// e.g. 3 entries before and 5 after marks the item editable.
					var sizeBeforeAdd = hierarchyControl.ExcludedControls.Count;
					var controls = editHierarchyControl.AlwaysHierarchyEditable();
					hierarchyControl.ExcludedControls.AddRange(controls);
					itemIsHierarchyEditable = (hierarchyControl.ExcludedControls.Count > sizeBeforeAdd);
				}

				if( itemHierarchyEditable != null )
				{
					foreach( HierarchyEditableProperty property in itemHierarchyEditable.HierarchyEditableProperties )
					{
						if( property.Editable )
						{
							itemIsHierarchyEditable = true;
							// The schedule property excludes the On/Off menu items and the edit
							// control, the active-enabled property only the menu items, and the
							// resource-targets property only the target control.
							if( property.Name == ClientSideTaskSchedule.HEP_SCHEDULE )
							{
								hierarchyControl.ExcludedControls.AddRange( m_policySection.MenuItemControls.OfType<Control>() );
								hierarchyControl.ExcludedControls.Add( ( Control )_editControl );
							}
							if( property.Name == Item.NameOfItemActiveEnabledHep )
							{
								hierarchyControl.ExcludedControls.AddRange( m_policySection.MenuItemControls.OfType<Control>() );
							}
							if( property.Name == ClientConfigPolicy.NameOfResourceTargetsHep )
							{
								hierarchyControl.ExcludedControls.Add( ( Control )_targetControl );
							}

                            // Edit controls can add their own controls for any property name,
                            // beyond the three handled above.
                            if (null != editHierarchyControl)
                            {
                                foreach (var control in editHierarchyControl.HierarchyManagementHandler(property.Name))
                                    hierarchyControl.ExcludedControls.Add(control);
                            }
						}

					}
					// Reached only when the item implements IItemHierarchyEditable, so controls
					// added by AlwaysHierarchyEditable alone never exclude m_pageConfirmation.
					if( itemIsHierarchyEditable )
						hierarchyControl.ExcludedControls.Add( m_pageConfirmation );
				}
			}
		}

		/// <summary>
		/// On a first request the controls are loaded from the policy, which also adds the menu. On
		/// postback the dynamically added On/Off items are created again.
		/// HierarchyManagementHandler runs last because it reads those menu items and both
		/// controls.
		/// </summary>
		protected void Page_Load( object sender, EventArgs e )
		{
			EnsureChildControls();
			m_policySection.HeaderText = _editControl.ControlDescription;
			m_statusSection.HeaderText = _targetControl.ControlDescription;

			if( PolicyItem is ClientSideTaskSchedule )
			{
				// Client-side task schedules share one help page keyed by the type's GUID; other
				// policies use the item's own GUID, both in braced "B" format.
				m_helpCtrl.PageID = typeof(ClientSideTaskSchedule).GUID.ToString("B");
			}
			else
			{
				m_helpCtrl.PageID = ItemGuid.Guid.ToString( "B" );
			}

			m_helpCtrl.ProductID = Brareza.TaskManagement.Constants.Guids.Product.ToString();

			if( !Page.IsPostBack )
			{
				InitializeControls();
			}
			else if( UserCanModify )
			{
				CreatePolicyMenuItems();
			}
			HierarchyManagementHandler();
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			m_basePageDirtyCtrl.ClientSideOnClean = "g_pageOnGoesCleanHandler()";
			m_basePageDirtyCtrl.ClientSideOnDirty = "g_pageOnGoesDirtyHandler()";

			//Disable the save and cancel buttons and set up a handler to disable them when the item is marked dirty
			StringWriter writer = new StringWriter();
			// Doubled braces come out of the format call as literal JavaScript braces, while {0}
			// and {1} take the two button client IDs.
			writer.WriteLine
			(@"
				function UpdateSaveAndCancel( disabled )
				{{
					document.getElementById( '{0}' ).disabled = disabled;
					document.getElementById( '{1}' ).disabled = disabled;
				}}",
					m_pageConfirmation.ClientID + "_ctl00_0",	//The save button
					m_pageConfirmation.ClientID + "_ctl00_1"	//The cancel button
				);

			// Only users who can modify get buttons that follow the dirty state; otherwise Dirty
			// is forced false so both buttons are emitted disabled.
			if( UserCanModify )
			{
				writer.Write
				(@"
				addPageOnGoesCleanHandler( 'UpdateSaveAndCancel( true )' );
				addPageOnGoesDirtyHandler( 'UpdateSaveAndCancel( false )' );
				"
				);
			}
			else
			{
				m_basePageDirtyCtrl.Dirty = false;
			}

			// A clean page opens with Save and Cancel disabled until the dirty handler enables
			// them.
			if( !m_basePageDirtyCtrl.Dirty )
			{
				writer.WriteLine( "UpdateSaveAndCancel( true );" );
			}
				// Defines the ClientID-prefixed refresh function that the startup script
				// registered in OnOkClicked calls after a save.
				writer.WriteLine
				(@"
				function {0}_tmRefreshTreeNode()
				{{
					try {{
						MessagingCtrl_SendMessage( 'refreshnode', null );
					}}
					catch( e ) {{ alert( e ); }}
				}}
			", ClientID);

			Page.ClientScript.RegisterStartupScript( GetType(), "UpdateSaveAndCancel", writer.ToString(), true );

			// Security notices are added only on the first request, so postbacks don't repeat
			// them.
			if( !Page.IsPostBack )
			{
				//Security checks
				CheckSecurity();
			}

			//Some policy fields ask for confirmation before changed settings are saved
			ICachedStringBuilder stringBuilder = StringBuilderCache.Get(800);
			// Emits per-page state, prefixed with ClientID. Field scripts call the request
			// function, which replaces the default prompt with any different non-empty string,
			// marks the page dirty and arms the confirmation.
			stringBuilder.AppendLine("<script language='javascript'>");
			stringBuilder.AppendLine("var " + ClientID + "_isChangesConfirmationRequested = false;");
			stringBuilder.AppendLine("var " + ClientID + "_textChangesConfirmation = \"" + Resources.GetString("confirmNewSettings") + "\";");
			stringBuilder.AppendLine("function " + ClientID + "_RequestChangesConfirmation(textConfirmation)");
			stringBuilder.AppendLine("{");
			// localeCompare returns nonzero when the texts differ, so an identical or empty text
			// keeps the current prompt.
			stringBuilder.AppendLine(" if(typeof textConfirmation == \"string\" && textConfirmation && textConfirmation.localeCompare(" + ClientID + "_textChangesConfirmation))");
			stringBuilder.AppendLine(" {");
			stringBuilder.AppendLine("     " + ClientID + "_textChangesConfirmation = textConfirmation;");
			stringBuilder.AppendLine(" }");
			stringBuilder.AppendLine(" m_basePageDirtyCtrl.setDirty();");
			stringBuilder.AppendLine(" " + ClientID + "_isChangesConfirmationRequested = true;");
			stringBuilder.AppendLine("}");
			stringBuilder.AppendLine("</script>");
			Page.ClientScript.RegisterClientScriptBlock(typeof (string), ClientID, stringBuilder.ToString());
			// Apply asks confirm() only after a confirmation was requested; cancelling returns
			// false and stops the postback.
			m_pageConfirmation.ButtonApply.ClientSideOnClick = "if(" + ClientID  + "_isChangesConfirmationRequested && !confirm(" + ClientID + "_textChangesConfirmation)){return false;}";
		}

		/// <summary>
		/// The three checks are independent, so a page can show up to three notices at once.
		/// </summary>
		private void CheckSecurity()
		{
			if( !SecurityCache.Demand( PolicyItem.Guid, SecurityPermissionConstant.Write ) )
			{
				m_statusPanel.AddMessage( Resources.GetString( "userCantModifyPolicy" ), StatusType.Information );
			}
			if( ( ( int )PolicyItem.ItemAttributes & ( int )Brareza.NS.ItemManagement.ItemAttributes.ReadOnly ) != 0 )
			{
				m_statusPanel.AddMessage( Resources.GetString( "readOnlyPolicy" ), StatusType.Information );				
			}
			if( hierarchyControl.DataProvider.IsHierarchyManaged )
			{
				m_statusPanel.AddMessage( Resources.GetString( "hierarchyManagedPolicy" ), StatusType.Information );
			}
		}	
	
		#endregion

		#region Other Protected Members / Methods 
		/// <summary>
		/// Exposes the dirty control through IPageDirtyControlPage.
		/// </summary>
		public Brareza.WebControls.PageDirtyControl PageDirtyControl
		{
			get
			{
				return m_basePageDirtyCtrl;
			}
		}
		#endregion

		#region Policy Item Menu

		/// <summary>
		/// The SelectedOn check prevents duplicates. For example, on a cancel postback Page_Load
		/// already added the items, so InitializeControls skips them here.
		/// </summary>
		protected void BuildEnablePolicyMenu()
		{
			if( UserCanModify && !m_policySection.MenuItemControls.OfType<Control>().Any( c => c.ID == "SelectedOn" ) )
			{
				CreatePolicyMenuItems();
			}	
		}

		/// <summary>
		/// The items carry no server click handler; selection runs client-side through
		/// setPolicyEnabled.
		/// </summary>
		private void CreatePolicyMenuItems()
		{
			MenuItemControl menuOn = new MenuItemControl();
			menuOn.Text = m_rm.GetString( "m_strings.ls.On" );
			menuOn.ID = "SelectedOn";
			menuOn.LeftIconUrl = @"/Brareza/images/green.gif";
			menuOn.ClientSideOnClick = "setPolicyEnabled(true);";
			m_policySection.MenuItemControls.Add( menuOn );

			MenuItemControl menuOff = new MenuItemControl();
			menuOff.Text = m_rm.GetString( "m_strings.ls.Off" );
			menuOff.ID = "SelectedOff";
			menuOff.ClientSideOnClick = "setPolicyEnabled(false);";
			menuOff.LeftIconUrl = @"/Brareza/images/red.gif";
			m_policySection.MenuItemControls.Add( menuOff );
		}
		#endregion
	}
}
