/*
 * Configures the base selector as a group picker with a picklist. It sets the resource texts, the
 * grid and picklist layout, open/save and the folder drop-down, plus an optional toolbar button
 * for building a target. All setup happens in OnInit before base.OnInit, so the base control
 * initialises with these values. The two public properties decide whether that button is added and
 * what client code its click runs.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.WebControls.Secure;
using Brareza.Profiling.CodeProfiling;
using System.Drawing;

namespace Brareza.WebControls
{
    [Guid("693BF088-F21B-44f0-B32D-7C7D4C48F9F7")]
    [ToolboxData("<{0}:ResourceTargetSelectorControl runat=server></{0}:ResourceTargetSelectorControl>")]
    [Designer(typeof(ResourceTargetSelectorControlDesigner))]
    [ToolboxBitmap(typeof(SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp")]
    [RenderCssAndJSFiles(false, true)]
    [DefaultProperty("Name")]
    public class ResourceTargetSelectorControl : SelectorControlBase
    {
        ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

        private string _ClientSideOnTargetBuilderButtonClick = string.Empty;
        private Boolean _ShowTargetBuilderButton = true;

        public ResourceTargetSelectorControl()
            :
            base()
        {
        }

        /// <summary>
        /// Read only in OnInit, so it has to be set before Init, for example in markup. A null or
        /// empty value leaves the button with no click handler of its own.
        /// </summary>
        public string ClientSideOnTargetBuilderButtonClick
        {
            get { return _ClientSideOnTargetBuilderButtonClick; }
            set { _ClientSideOnTargetBuilderButtonClick = value; }
        }

        /// <summary>
        /// Also read only in OnInit. When false, no build-target button is added to the grid
        /// toolbar, and changing the value after Init does not alter a toolbar that is already
        /// built.
        /// </summary>
        public Boolean ShowTargetBuilderButton
        {
            get { return _ShowTargetBuilderButton; }
            set { _ShowTargetBuilderButton = value; }
        }


        protected override void OnInit(EventArgs e)
        {
            //First set the base properties
            this.Title = rm.GetString("SelectComputers");
            // Turns on the picklist whose layout and ID are set further down.
            this.UsePicklist = true;

            this.ResourceType = this.rm.GetString("resourceType");
            this.ResourceTypeSingle = this.rm.GetString("resource");
            this.AvailableResourceTypeText = this.rm.GetString("availResType");
            this.SelectedResourceTypeText = this.rm.GetString("selectedResType");
            
            this.NoResourceTypeFoundText = this.rm.GetString("NoResTypeFound");
            this.NoResourceTypeSelectedText = this.rm.GetString("NoResTypeSelected");
            this.SelectText = this.rm.GetString("SelectAGroup");
            //more base properties

            EnableSelectedCount = true;
            // The selected count is shown with the out-of wording, whereas the target builder
            // control switches that wording off.
            EnableOutOfWording = true;
            DisableBackground = true;

            this.grid.FillContainer = true;

            this.grid.ShowRefresh = false;
            this.grid.ShowSearch = false;

            this.grid.ShowAdvancedSearchButton = false;

            if (ShowTargetBuilderButton)
            {
                ToolbarButtonControl resourceTargetBuilderButton = new ToolbarButtonControl();
                resourceTargetBuilderButton.Text = this.rm.GetString("buildTarget");
                resourceTargetBuilderButton.LeftIconUrl = ResourceDealer.GetResourceLink("targetBuilder.gif", "ResourceTargetSelectorControl");

               

                if (ClientSideOnTargetBuilderButtonClick != null && ClientSideOnTargetBuilderButtonClick != string.Empty)
                {
                    resourceTargetBuilderButton.ClientSideOnClick = ClientSideOnTargetBuilderButtonClick;
                }

                grid.Toolbar.ToolbarButtons.Add(resourceTargetBuilderButton);
            }

            this.picklist.FillContainer = true;
            this.picklist.ShowRefresh = false;

            // Fixed IDs for the two grids; ASP.NET builds each grid's ClientID from them.
            this.grid.ID = "ResourceTargetSelectorGrid";

            this.picklist.ID = "picklistGrid";

            // The grid's column header and the picklist's column both use the localized group-name
            // text.
            this.GridColumnNames.Add(this.rm.GetString("groupname"));

            this.PicklistColumnName = this.rm.GetString("groupname");


            this.EnableOpenSave = true;

            this.EnableFolderDropDown = true;
           



            //has to be at the end
            base.OnInit(e);

            

        }        
    }
}
