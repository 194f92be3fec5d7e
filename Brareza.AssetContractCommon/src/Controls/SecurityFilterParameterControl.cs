using System;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Settings;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ParamControls;
using Brareza.NS.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	///	This Class is used as a parameter for CMDB views. It will verify if Security settings have been defined.
	///		If associated or permission security is enabled, an information icon and a message
	///		stating that the results are security filtered are displayed.
	///	If Security settings are not enabled, nothing is displayed.
	/// </summary>
	[Guid("0967BBBB-28EB-44fa-82D9-DA3C7A0A404C")]
	public class SecurityFilterParameterControl : BaseParameterCtrl, INamingContainer
	{
		private BrarezaResourceManager m_resManager;

		/// <summary>
		/// Constructor, sets up the resource manager and creates the control tree.
		/// </summary>
		public SecurityFilterParameterControl()
		{
			// The constructor calls EnsureChildControls, so the resource manager must exist before
			// that call.
			this.m_resManager =  new BrarezaResourceManager(typeof (SecurityFilterParameterControl));
			EnsureChildControls();
		}

		/// <summary>
		/// CreateChildControls, Clears the child controls and verifies the Security Settings on the CMDB
		///		If associated or permission security is enabled, it will display an information icon and 
		///		a message that the results on this page are security filtered.
		/// </summary>
		protected override void CreateChildControls()
		{
			// IsInTable is set before base.CreateChildControls, which builds RHSPanel.
			IsInTable = true;

			// Controls.Clear runs first so that rebuilding does not add the icon and message
			// twice.
			Controls.Clear();

			base.CreateChildControls ();
			
			// The settings item is loaded with NoCache, so it is fetched fresh on every build.
			// If the item is missing or of another type, nothing is shown.
			CMDBGlobalSettings setting = Item.GetItem(AssetConstants.AssetGlobalSettingsItemGuid, ItemLoadFlags.NoCache) as CMDBGlobalSettings;
			if(setting != null)
			{
				if (setting.EnableAssociatedSecurity || setting.EnablePermissionSecurity )
				{
					Image img = new Image();
					img.ImageUrl  = "/Brareza/Images/icn20Info.gif";
					RHSPanel.Controls.Add(img);
					
					Label indicator = new Label();
					indicator.ID  = "indicator";
					indicator.CssClass = "txtGray";
					indicator.Text = m_resManager.GetString("securityFilterMessage");
					RHSPanel.Controls.Add(indicator);
				}
			}
			// ChildControlsCreated is set so that later EnsureChildControls calls do not rebuild
			// the tree.
			ChildControlsCreated = true;
		}
		/// <summary>
		/// DataUpdate, not used
		/// </summary>
		/// <param name="parameter"></param>
		public override void DataUpdate(Brareza.NS.StandardItems.Query.Parameter parameter)
		{
		}
	}
}
