/*
 * Lets a policy action pick one asset status from a drop-down and stores that choice as
 * configuration XML. The constructor builds the label and the drop-down and fills the list
 * straight away. Each entry is a resource item of the fixed-asset state resource type, shown by
 * its name localized for the current UI culture, with its GUID string as the value.
 * ConfigurationXml writes the selected GUID into a statusPolicyAction/statusGuid element. When
 * assigned, it reads that element back and selects the matching entry, which works because the
 * list is already loaded by then.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza;
using Brareza.NS;
using Brareza.NS.StandardItems;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.DataAccessLayer;

using Brareza.AssetContractCommon;

using Brareza.AssetContractCommon.DataAccessLayer;
using System.Threading;

namespace Brareza.AssetContractCommon.NPSubscribers
{
	#region "UI Controls"

	/// <summary>
	/// Policy action control for choosing an asset status
	/// </summary>
    [Guid("195508bf-8655-32d0-959d-a5efe4b4dce2")]
    public class AssetStatusEditCtrl : Control, IPolicyActionUIControl
	{
		private Label lblSelectStatus;
		private DropDownList ddlSelectStatus;

		/// <summary>
		/// String lookups resolve against the resources of AssetStatusEditCtrl, the type passed to
		/// the base constructor of AssetStatusEditCtrlStrings.
		/// </summary>
		protected AssetStatusEditCtrlStrings resMgr = new AssetStatusEditCtrlStrings();

		public AssetStatusEditCtrl()
		{
			lblSelectStatus = new Label();
			lblSelectStatus.ID = "lblSelectStatus"; 
			lblSelectStatus.Text = resMgr.SELECT_ASSET_STATUS; 
			this.Controls.Add(lblSelectStatus);

			ddlSelectStatus = new DropDownList();
			ddlSelectStatus.ID = "ddlSelectStatus";

			// Filling here, during construction, means any later ConfigurationXml assignment finds
			// items to match the stored GUID against.
			PopulateList();
			this.Controls.Add(ddlSelectStatus);
		}
		
		#region IPolicyActionUIControl Members

		public string ConfigurationXml 
		{
			get
			{
				EnsureChildControls();
				StringWriter sw = null;
				XmlTextWriter xw = null;

				// generate xml string here
				sw = new StringWriter(); 
				xw = new XmlTextWriter(sw); 
				xw.Formatting = System.Xml.Formatting.Indented;
			
				// Produces indented XML: a statusPolicyAction root holding one statusGuid element
				// with the selected item's value, which is an empty element when nothing is
				// selected.
				xw.WriteStartElement("statusPolicyAction");
				xw.WriteElementString("statusGuid", ddlSelectStatus.SelectedValue);
				xw.WriteEndElement();
				
				return sw.ToString();
			}
			set
			{
				EnsureChildControls();
				
				XmlDocument configurationXd = new XmlDocument();
				// LoadXml throws on malformed text before the selection is touched, so the current
				// choice stays as it was.
				configurationXd.LoadXml(value);
				
				string statusGuid = XmlUtils.GetXmlNodeText(configurationXd.DocumentElement, "statusGuid");
				ddlSelectStatus.SelectedValue = statusGuid;
			}
		}

		#endregion

		
		#region Class Private Methods

		private void PopulateList()
		{
			//clear any items first
			ddlSelectStatus.Items.Clear();

			// Items are added in the order the query returns them; the Clear above means a
			// repeated call replaces the list rather than appending to it.
			Brareza.Database.DataAccessLayer.TypedRecordset<ResourceItemRow> stateList = DataAccessLayer<CommonDAL>.Instance.spCMDB_GetLocalisedResourceItemNamesByType(AssetConstants.constFixedAssetStateResourceTypeGuid, Thread.CurrentThread.CurrentUICulture.Name);
            foreach (ResourceItemRow stateRow in stateList)
            {
                ListItem li = new ListItem(stateRow.Name, stateRow.Guid.ToString());

                //add to the list
                ddlSelectStatus.Items.Add(li);
            }
		}
		#endregion

		#region "References used in this class"
		[Guid("417c2f74-e5f6-4cf5-9f62-5567668a899c")]
		protected class AssetStatusEditCtrlStrings : BrarezaResourceManager
		{
			public string SELECT_ASSET_STATUS
			{
				get
				{
					return GetString("select_asset_status");
				}
			}

			public AssetStatusEditCtrlStrings() : base(typeof(AssetStatusEditCtrl)) {}
		}
		#endregion
	}
	#endregion
}
