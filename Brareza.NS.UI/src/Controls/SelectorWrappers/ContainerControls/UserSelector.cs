/*
 * Hosts a single user selector control and exposes it through SelectorControl. OnInit forces
 * CreateChildControls to run first, so the selector exists before OnLoad gives it a data provider.
 * The provider comes from the request's DataProviderType query value when one is present;
 * otherwise a UserSelectorProvider instance is used.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

using Brareza.NS.UI.DataProviders;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.WebControls;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	[Guid("9891704D-E1E0-4cfc-B117-405B1D65CAB2")]
	public class UserSelector : SelectorBase
	{
		/// <summary>
		/// Null until CreateChildControls runs; SelectorControl returns this same instance.
		/// </summary>
		protected Brareza.WebControls.UserSelectorControl sc;

		#region properties

		public override Brareza.WebControls.SelectorControlBase SelectorControl
		{
			get { return sc; }
		}

		#endregion properties

		#region event handlers

		protected override void OnInit(EventArgs e)
		{
			// Builds the children here so sc is already set when OnLoad assigns its provider.
			this.EnsureChildControls();
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Page.Title = "UserSelectorControl";

			// A query-string DataProviderType takes precedence; only when it is absent is a
			// provider object assigned directly.
			if( this.Page.Request.QueryString["DataProviderType"] != null )
				sc.DataProviderType = this.Page.Request.QueryString["DataProviderType"];
			else
				sc.DataProvider = new Brareza.NS.UI.DataProviders.UserSelectorProvider();
		}

		protected override void CreateChildControls()
		{
			// Clearing first keeps a repeated call from adding a second selector.
			this.Controls.Clear();
			base.CreateChildControls();

			sc = new Brareza.WebControls.UserSelectorControl();
			sc.ID = "sc";
			sc.OperatingMode = Brareza.WebControls.SelectorModes.Dialog;

			this.Controls.Add(sc);
			// Marks the children as built, so later EnsureChildControls calls do not rebuild them.
			this.ChildControlsCreated = true;
		}
		#endregion
	}
}
