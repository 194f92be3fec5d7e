/*
 * Edit control for a computer type association that shows or hides two data class editors on the
 * same page, depending on whether the selected computer type is a server type. On the first
 * request the check runs in OnPreRender; afterwards it runs from the Change handler that OnLoad
 * attaches. The check reads only the first selected association. The editors are found by walking
 * the page's control tree for a ResourceDetailsEditCtrl.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using System.Collections;
using System.Web.UI;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.NS.ResourceManagement;

using Brareza.Resource;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Utilities;
using System.Collections.Generic;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;

using Brareza.AssetContractCommon.Controls.EditControls;

namespace Brareza.AssetContractCommon.Controls
{
	///Since we need to process server type specific logic behind computer type editing control, this derived control is necessary.
	[Guid("eaa33e2e-da81-487b-a263-2a386103631e")]
	public class ComputerTypeResourceAssociationEditControl : AssetSevenResourceAssociationPicker
	{
		#region Member variables
		/// <summary>
		/// Resource manager bound to this control's type; DisplayName reads its txtstr_ctlname
		/// string.
		/// </summary>
		protected class ComputerTypeResourceAssociationEditControlString : BrarezaResourceManager
		{
			public ComputerTypeResourceAssociationEditControlString(): base(typeof(ComputerTypeResourceAssociationEditControl))
			{
			}
		}
		/// <summary>
		/// Static, so one instance is created lazily and shared by all controls of this type.
		/// </summary>
		static private ComputerTypeResourceAssociationEditControlString m_resMgr = null;
		private ComputerTypeResourceAssociationEditControlString ResMgr
		{
			get
			{
				if (m_resMgr==null)
				{
					m_resMgr = new ComputerTypeResourceAssociationEditControlString();
				}
				return m_resMgr;
			}			
		}
		#endregion

		#region Constructor 
		public ComputerTypeResourceAssociationEditControl()
		{
		}
		#endregion
	
		#region Methods and event handler
		protected override void OnLoad(EventArgs e)
		{
			EnsureChildControls();
			base.OnLoad(e);
			// Attached on every request, since event subscriptions are not kept between requests;
			// on postbacks this handler is the only path that rechecks the selection.
			this.Change += new EventHandler(ComputerTypeResourceAssociationEditControl_Change);
		}	
		
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (!Page.IsPostBack)
			{
				CheckSelectedComputerType();
			}
		}

		/// <summary>
		/// Get display name
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return ResMgr.GetString("txtstr_ctlname");
			}
		}

		private void ComputerTypeResourceAssociationEditControl_Change(object sender, EventArgs e)
		{
			CheckSelectedComputerType();
		}

		private void CheckSelectedComputerType()
		{
			GuidCollection selectedAssociations = this.AssociationsList;
			bool isServerType = false;
			// An empty selection, or a first GUID that is not a ComputerTypeItem, counts as not a
			// server type and hides both editors.
			if (selectedAssociations != null && selectedAssociations.Count > 0)
			{
				Guid assocationGuid = selectedAssociations[0];
				ComputerTypeItem ctItem = Item.GetItem(assocationGuid) as ComputerTypeItem;
				if (ctItem != null)
				{
					isServerType = ctItem.IsServerType;
				}
			}
			SetRelatedDataClassEditControl(isServerType);
		}
		
		private void SetRelatedDataClassEditControl(bool isServerType)
		{
			// Keys of the two data class controls toggled below.
			Guid serverDataClassGuid = new Guid("0a1cdae8-7ac4-4676-9f84-51d626cfd274");
			Guid hardwareDataClassGuid = new Guid("fccd91e2-177d-4279-b21e-d36a7019b2f0");
			ResourceDetailsEditCtrl resourceDetailsEditCtrl = null;

			// The search is two levels deep: first the direct children of the page's first control
			// whose type is exactly Panel, then the first control in each whose type is exactly
			// ResourceDetailsEditCtrl. Subclasses and deeper nesting are not matched.
			ControlCollection rootControlCollection = this.Page.Controls[0].Controls;
			System.Collections.IEnumerator enumerator = rootControlCollection.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Object childObject = enumerator.Current;
				if (childObject != null && childObject.GetType().Equals(typeof(System.Web.UI.WebControls.Panel)))
				{
					System.Web.UI.WebControls.Panel childPanel = childObject as System.Web.UI.WebControls.Panel;
					ControlCollection controlCollection = childPanel.Controls;
					System.Collections.IEnumerator panelControlenumerator = controlCollection.GetEnumerator();
					while (panelControlenumerator.MoveNext())
					{
						Object panelObject = panelControlenumerator.Current;
						if (panelObject.GetType().Equals(typeof(ResourceDetailsEditCtrl)))
						{
							resourceDetailsEditCtrl = panelObject as ResourceDetailsEditCtrl;
							break;
						}
					}
					// Stops at the first panel that holds the editor.
					if (resourceDetailsEditCtrl != null)
					{
						break;
					}
				}

			}
			// If no editor is found, nothing is changed or logged.
			if (resourceDetailsEditCtrl != null)
			{
				DataClassEditControlCollection dataClassControlCollection = resourceDetailsEditCtrl.DataClassControls;
				DataCenterSingleRowDataClassControl serverDataClassControl = dataClassControlCollection[serverDataClassGuid] as DataCenterSingleRowDataClassControl;
				DataCenterSingleRowDataClassControl hardwareDataClassControl = dataClassControlCollection[hardwareDataClassGuid] as DataCenterSingleRowDataClassControl;

				//set server data class edit control        
				if (serverDataClassControl != null)
				{
					// Visible and IsHidden are always set together, and both editors follow the
					// same flag; a missing editor only logs a warning.
					if (isServerType)
					{
						serverDataClassControl.Visible = true;
						serverDataClassControl.IsHidden = false;
					}
					else
					{
						serverDataClassControl.Visible = false;
						serverDataClassControl.IsHidden = true;
					}
				}
				else
				{
					EventLog.ReportWarning(string.Format("can not get data class web control for {0}.", serverDataClassGuid));
				}

				if (hardwareDataClassControl != null)
				{
					if (isServerType)
					{
						hardwareDataClassControl.Visible = true;
						hardwareDataClassControl.IsHidden = false;
					}
					else
					{
						hardwareDataClassControl.Visible = false;
						hardwareDataClassControl.IsHidden = true;
					}
				}
				else
				{
					EventLog.ReportWarning(string.Format("can not get data class web control for {0}.", hardwareDataClassGuid));
				}
			}
		}
		#endregion
	}
}
