/*
 * Hosts a ResourceTargetBuilderControl as the selector of a SelectorBase page. When the page is
 * not opened from a wrapper, it configures the control from the query string. OnInit forces
 * CreateChildControls to build the control first, so by OnLoad the RTBC field is set and its mode,
 * data provider, selector window, opened object and width can be applied.
 */
using System;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using Brareza.WebControls;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.Targeting;

using Brareza.NS.UI.DataProviders;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
    /// <summary>
    /// Wrapper for ResourceTargetBuilderControl
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("3188AF02-94D9-416e-B43F-76763DD4AC15")]
    public class ResourceTargeBuilder : SelectorBase
    { 

        protected ResourceTargetBuilderControl RTBC;

        public override SelectorControlBase SelectorControl
        {
            get
            {
                return this.RTBC;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Building children here, before base.OnInit, ensures RTBC exists before OnLoad or
            // SelectorControl use it; otherwise RTBC would still be null at load.
            EnsureChildControls();
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Page.Title = "ResourceTargetBuilderControl";

            // None of the query-string settings below are applied when FromWrapper is true.
            if (FromWrapper == false)
            {
                if (!string.IsNullOrEmpty(Page.Request.QueryString["mode"]))
                {
                    // Parsing ignores case, so mode=computers matches Computers; a name that is
                    // not in ResourceTargetBuilderMode makes Enum.Parse throw.
                    this.RTBC.Mode = (ResourceTargetBuilderMode)Enum.Parse(typeof(ResourceTargetBuilderMode), Page.Request.QueryString["mode"], true);
                }
                else
                {
                    this.RTBC.Mode = ResourceTargetBuilderMode.All;
                }

                // Mode picks the data provider and the selector window as a pair. Computers and
                // Users each get their own pair, and every other mode, All included, gets the
                // general resource provider and ResourceSelector.
                if (RTBC.Mode == ResourceTargetBuilderMode.Computers)
                {
                    this.RTBC.DataProvider = new ResourceTargetComputerBuilderProvider();
                    RTBC.SelectorUrl = VirtualControlHandler.GetVirtualWindowPath(Page, typeof(ComputerSelector).GUID);
                }
                else if (RTBC.Mode == ResourceTargetBuilderMode.Users)
                {
                	this.RTBC.DataProvider = new ResourceTargetUserBuilderProvider();
                    RTBC.SelectorUrl = VirtualControlHandler.GetVirtualWindowPath(Page, typeof(UserSelector).GUID);
                }
                else if (RTBC.Mode != ResourceTargetBuilderMode.Users
                          && RTBC.Mode != ResourceTargetBuilderMode.Computers)
                {
                    this.RTBC.DataProvider = new ResourceTargetBuilderProvider();
                    RTBC.SelectorUrl = VirtualControlHandler.GetVirtualWindowPath(Page, typeof(ResourceSelector).GUID);
                }

                if (!string.IsNullOrEmpty(Page.Request.QueryString["objId"]))
                    RTBC.OpenedId = Page.Request.QueryString["objId"];

                // Width takes Unit syntax such as 600px or 50%; without it the control is 900
                // pixels wide.
                if (!string.IsNullOrEmpty(Page.Request.QueryString["width"]))
                {
                    RTBC.Width = Unit.Parse(Page.Request.QueryString["width"]);
                }
                else
                {
                    RTBC.Width = Unit.Pixel(900);
                }
                if (!string.IsNullOrEmpty(Page.Request.QueryString["objId"]))
                    RTBC.SelectedObjectId = Page.Request.QueryString["objId"];
            }
        }

        /// <summary>
        /// Clearing first keeps a repeated call from adding a second RTBC; the control runs in
        /// Selector operating mode under the fixed ID RTBC.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            base.CreateChildControls();

            RTBC = new ResourceTargetBuilderControl();

            RTBC.ID = "RTBC";
            RTBC.OperatingMode = SelectorModes.Selector;
            this.Controls.Add(RTBC);

            this.ChildControlsCreated = true;
        }
    }
}
