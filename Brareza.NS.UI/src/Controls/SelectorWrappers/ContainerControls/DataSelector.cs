/*
 * Hosts a DataSelectorControl in dialog mode as its only added child, and passes it an OpenSaveUrl
 * taken from the query string.
 */
using System;
using Brareza.WebControls;

using System.Runtime.InteropServices;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	[Guid("B35EBB1A-7E4E-4b63-9E64-3B3EA6F9A6C3")]
	public class DataSelector : SelectorBase
	{
		protected DataSelectorControl sc;

		public override SelectorControlBase SelectorControl
		{
			get { return sc; }
		}

		protected override void OnInit(EventArgs e)
		{
			// Children are created during Init, so sc exists before base.OnInit runs and before
			// OnLoad uses it.
			EnsureChildControls();
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.Page.Title = "DataSelectorControl";

			// OpenSaveUrl is copied only when the parameter is present; otherwise the control
			// keeps its own value.
			if (this.Page.Request.QueryString["OpenSaveUrl"] != null)
			{
				sc.OpenSaveUrl = this.Page.Request.QueryString["OpenSaveUrl"];
			}
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			base.CreateChildControls();

			sc = new DataSelectorControl(); 
			sc.ID = "sc";
			sc.OperatingMode = SelectorModes.Dialog;
			Controls.Add(sc);
			ChildControlsCreated = true;
		}

	}
}
