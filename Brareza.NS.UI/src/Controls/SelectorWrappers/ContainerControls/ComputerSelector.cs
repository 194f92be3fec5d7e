/*
 * Hosts a computer selector control, in dialog mode, as a page-level selector. The control is
 * built during OnInit through EnsureChildControls. When the selector is not used from a wrapper,
 * OnLoad then assigns its data source: a provider type named in the query string, or else a
 * default ComputerSelectorProvider.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Common.UI;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.UI.DataProviders;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.WebControls.DataProviders;
using Brareza.NS.Security;
using System.Web.UI;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	/// <summary>
	/// Summary description for ComputerSelectorControl.
	/// </summary>
	[Guid("00B331DE-99A0-4d3b-ADC9-AEF106742991")]
	public class ComputerSelector : SelectorBase
	{
		protected Brareza.WebControls.ComputerSelectorControl sc = null;

		public override SelectorControlBase SelectorControl
		{
			get
			{
				return sc;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Child controls are built before base initialization, so sc exists from
			// initialization onward rather than only on demand.
			EnsureChildControls();
			base.OnInit (e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad( e );
			Page.Title = "ComputerSelectorControl";

			if(FromWrapper == false)
			{
                if(Page.Request.QueryString["DataProviderType"] != null )
                {
                    sc.DataProviderType =  Page.Request.QueryString["DataProviderType"];
                    // Returning here skips the default provider; the named provider type takes its
                    // place.
                    return;
                }
				sc.DataProvider = new ComputerSelectorProvider();
			}
		}

		protected override void CreateChildControls()
		{
			// Clearing first lets a repeated call replace the controls instead of adding a second
			// selector.
			Controls.Clear();
			base.CreateChildControls();

			// Set up the basic columns to be filtered on
			sc = new Brareza.WebControls.ComputerSelectorControl();
			sc.ID = "sc";
			sc.OperatingMode = SelectorModes.Dialog;

			Controls.Add(sc);

			ChildControlsCreated = true;
		}
	}
}
