/*
 * Hosts a ResourceSelectorControl in dialog mode and exposes it through SelectorControl. Child
 * creation is forced during Init so the control exists before Load. Load then picks a data
 * provider, but only when FromWrapper is false.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.UI.Controls.SelectorWrappers;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	/// <summary>
	///	This container wraps an <see cref="Brareza.WebControls.ResourceSelectorControl"/> web control.
	/// </summary>
    [Guid("86B4CB4C-3A04-4b41-9349-BEEC24731FC5")]
	public class ResourceSelector : SelectorBase
	{
        protected Brareza.WebControls.ResourceSelectorControl sc;

        public override Brareza.WebControls.SelectorControlBase SelectorControl
        {
            get
            {
                return sc;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Creating children before base.OnInit ensures sc is built before OnLoad and
            // SelectorControl read it.
            EnsureChildControls();
            base.OnInit(e);
        }            

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Page.Title = "ResourceSelectorControl";

            if (FromWrapper == false)
            {
                // A DataProviderType query string value takes precedence; without it a
                // ResourceSelectorProvider instance is used.
                if (this.Page.Request.QueryString["DataProviderType"] != null)
                    sc.DataProviderType = this.Page.Request.QueryString["DataProviderType"];
                else
                    sc.DataProvider = new Brareza.NS.UI.DataProviders.ResourceSelectorProvider();
            }
        }

        protected override void CreateChildControls()
        {
            // Controls are cleared first, so a repeated call does not add a second selector.
            Controls.Clear();
            base.CreateChildControls();

            sc = new Brareza.WebControls.ResourceSelectorControl();
            sc.ID="sc";
            sc.OperatingMode = Brareza.WebControls.SelectorModes.Dialog;
            sc.ShowAdvancedSearchButton = false;
            // The fixed ID "sc" keeps the child's UniqueID the same across postbacks.
            Controls.Add(sc);

            ChildControlsCreated = true;
        }
    }
}
