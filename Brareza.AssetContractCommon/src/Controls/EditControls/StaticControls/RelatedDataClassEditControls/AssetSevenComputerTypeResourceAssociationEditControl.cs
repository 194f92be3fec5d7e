/*
 * Computer-type association picker that shows or hides two related data class edit controls on the
 * resource details editor, depending on whether the chosen computer type is a server type. The
 * check runs during pre-render on the first, non-postback request and again whenever the picker
 * raises Change. Both paths go through CheckSelectedComputerType, which reads the first selected
 * association and passes a flag to SetRelatedDataClassEditControl. That method finds the editor by
 * control ID on the page and toggles Visible and IsHidden on each target control.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.UI;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.StaticControls.RelatedDataClassEditControls;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using AacDrcEditControl = Brareza.AssetContractCommon.Controls.EditControls;

namespace Brareza.AssetContractCommon.Controls.EditControls.StaticControls.RelatedDataClassEditControls
{
	[Guid("21cc44e3-3723-445d-871b-9a95089abf72")]
	public class AssetSevenComputerTypeResourceAssociationEditControl : AssetSevenResourceAssociationPicker
	{
		/// <summary>
		/// internal resource manager, place all internal strings here
		/// </summary>
		protected class AssetSevenComputerTypeResourceAssociationEditControlString : BrarezaResourceManager
		{
			public AssetSevenComputerTypeResourceAssociationEditControlString() : base(typeof(AssetSevenComputerTypeResourceAssociationEditControl)) {}
		}
		/// <summary>
		/// One resource manager shared by all instances, created on first access through ResMgr.
		/// </summary>
		private static AssetSevenComputerTypeResourceAssociationEditControlString m_resMgr = null;
		private AssetSevenComputerTypeResourceAssociationEditControlString ResMgr
		{
			get
			{
				if( m_resMgr == null )
					m_resMgr = new AssetSevenComputerTypeResourceAssociationEditControlString();
				return m_resMgr;
			}
		}


		/// <summary>
		/// ctor
		/// </summary>
		public AssetSevenComputerTypeResourceAssociationEditControl()
		{
		}


		protected override void OnLoad( EventArgs e )
		{
			// Child controls are built before the base load runs. The Change handler is attached
			// afterwards on every load, since a new control instance is created for each request.
			EnsureChildControls();
			base.OnLoad (e);
			this.Change += new EventHandler(ComputerTypeResourceAssociationEditControl_Change);
		}

		
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );
			// Only the initial request runs the check here; on postbacks a changed selection
			// reaches it through the Change handler.
			if ( Page.IsPostBack != true )
			{
				CheckSelectedComputerType();
			}
		}


		/// <summary>
		/// DisplayName to show in a group edit UI
		/// </summary>
		public override string DisplayName
		{
			get
			{
				// Localized name looked up by the key txtstr_ctlname.
				return ResMgr.GetString("txtstr_ctlname");
			}
		}
		
		
		private void ComputerTypeResourceAssociationEditControl_Change(object sender, EventArgs e)
		{
			CheckSelectedComputerType();
		}


		private void CheckSelectedComputerType()
		{
			// Only the first association counts. An empty or null list, or a GUID that does not
			// resolve to a ComputerTypeItem, leaves the flag false, which hides both controls; a
			// single selected type whose IsServerType is true gives true and shows them.
			GuidCollection gc = this.AssociationsList;
			bool bIsServerType = false;
			if (gc != null && gc.Count > 0)
			{
				Guid computerTypeGuid = gc[0];
				ComputerTypeItem selectedComputerTypeItem = Item.GetItem(computerTypeGuid) as ComputerTypeItem;
				if (selectedComputerTypeItem != null)
				{
					bIsServerType = selectedComputerTypeItem.IsServerType;
				}
			}
			SetRelatedDataClassEditControl(bIsServerType);
		}


		private void SetRelatedDataClassEditControl(bool isServerType)
		{
			Guid dataCenter7WebServerDCGuid		= new Guid("0a1cdae8-7ac4-4676-9f84-51d626cfd274");
            Guid dataCenter7PhysicalLocationDCGuid = new Guid("fccd91e2-177d-4279-b21e-d36a7019b2f0");

			// Assumes the page has at least one child control. The editor is searched by ID under
			// Page.Controls[0]; if it is not found or is another type, nothing is changed and
			// nothing is logged.
			ResourceDetailsEditCtrl rdec = this.Page.Controls[0].FindControl("resourceDetailsEditor") as Brareza.AssetContractCommon.Controls.ResourceDetailsEditCtrl;
			if (rdec != null)
			{
				DataClassEditControlCollection dcecc = rdec.DataClassControls;
				// Lookups by data class GUID; a missing entry, or one of another type, yields null
				// and is handled below.
				DataCenterSingleRowDataClassControl webServerEditControl = dcecc[dataCenter7WebServerDCGuid] as DataCenterSingleRowDataClassControl;
				DataCenterSingleRowDataClassControl physicalLocService = dcecc[dataCenter7PhysicalLocationDCGuid]  as DataCenterSingleRowDataClassControl;

				// Visible and IsHidden are always set as opposites. Each control is handled on its
				// own, so a missing one logs a warning without stopping the other.
				if (webServerEditControl != null)
				{
					if (isServerType)
					{
						webServerEditControl.Visible = true;
						webServerEditControl.IsHidden = false;
					}
					else
					{
						webServerEditControl.Visible = false;
						webServerEditControl.IsHidden = true;
					}
				}
				else
				{
					EventLog.ReportWarning(string.Format("can not get data class web control for {0}.", dataCenter7WebServerDCGuid));
				}
				if (physicalLocService != null)
				{
					if (isServerType)
					{
						physicalLocService.Visible = true;
						physicalLocService.IsHidden = false;
					}
					else
					{
						physicalLocService.Visible = false;
						physicalLocService.IsHidden = true; 
					}
				}
				else
				{
					EventLog.ReportWarning(string.Format("can not get data class web control for {0}.", dataCenter7PhysicalLocationDCGuid));
				}
			}
		}
	}
}
