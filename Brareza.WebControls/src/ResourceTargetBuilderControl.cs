/*
 * Builds a resource target: a grid of resources narrowed by a filter builder, which can be saved
 * and reopened as a named group through the open/save dialog. Mode picks the selector dialog URL,
 * the captions and the filter builder's operating mode, while an explicit SelectorUrl overrides
 * the URL choice. OnInit wires the grid, the filter builder and a results panel. OnLoad applies
 * the mode text and, when OpenedId or ReplacedId is set, loads the saved group's XML into the
 * filter builder. At render, script links the client grid object to the filter builder, and each
 * grid callback can install new filter XML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.WebControls.Secure;
using Brareza.Profiling.CodeProfiling;
using System.Drawing;
using System.Xml;

namespace Brareza.WebControls
{
    [RenderCssAndJSFiles(true, true)]
    [Guid("E0600040-767C-4a87-9FB8-7289BDC9F961")]
    [ToolboxData("<{0}:ResourceTargetBuilderControl runat=server></{0}:ResourceTargetBuilderControl>")]
    [Designer(typeof(ResourceTargetBuilderControlDesigner))]
    [ToolboxBitmap(typeof(ResourceTargetBuilderControl), "ResourceTargetBuilderControl.ResourceTargetBuilderControl.bmp")]
    public class ResourceTargetBuilderControl : SelectorControlBase, IMenuProvider, IProvider
    {
        /// <summary>
        /// This is the same URL the Mode setter picks for All. It stays in place until Mode or
        /// SelectorUrl changes it.
        /// </summary>
        private string _SelectorUrl = "/brareza/ns/admin/dialogs/ResourceSelectorControlStandAlone.aspx";
        ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        private FilterBuilderControl FilterBuilder = new FilterBuilderControl();
        private LabelControl resultsLabel = new LabelControl();
        private ResourceTargetBuilderMode _Mode;
        /// <summary>
        /// Becomes true once SelectorUrl is assigned. From then on, the Mode setter leaves
        /// _SelectorUrl alone, whichever of the two was set first.
        /// </summary>
        private Boolean customUrlGotSet = false;

        // Shows the group drop-down, so the user can pick another group to build from.
        public bool AllowGroupChange;

        /// <summary>
        /// Setting Mode also switches the selector dialog URL unless a custom URL was given. A
        /// value outside All, Computers and Users keeps the current URL. The captions and filter
        /// mode for the chosen Mode are applied later, in OnLoad.
        /// </summary>
        public ResourceTargetBuilderMode Mode { 
            get { return _Mode; } 
            set 
            {

                if (!customUrlGotSet)
                {
                    switch (value)
                    {
                        case ResourceTargetBuilderMode.All: _SelectorUrl = "/brareza/ns/admin/dialogs/ResourceSelectorControlStandAlone.aspx"; break;
                        case ResourceTargetBuilderMode.Computers: _SelectorUrl = "/brareza/ns/admin/dialogs/ComputerSelectorControlStandAlone.aspx"; break;
                        case ResourceTargetBuilderMode.Users: _SelectorUrl = "/brareza/ns/admin/dialogs/UserSelectorControlStandAlone.aspx"; break;
                    }
                }
                _Mode = value;
            }
        }


        public string SelectorUrl
        {
            get { return _SelectorUrl; }
            set
            {
                customUrlGotSet = true;
                _SelectorUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the column in the grid's data source for the item names
        /// </summary>
        [Localizable(false)]
        [Description("Gets or sets the name of the column in the grid's data source for the item names")]
        [Category("Brareza")]
        public string NameColumnDataFieldName
        {
            get
            {
                return this.NameColumnDataField;
            }
            set
            {
                this.NameColumnDataField = value;
            }
        }

       

        /// <summary>
        /// Configures the base selector and the grid before base.OnInit runs at the end, so the
        /// base sees every setting made here. The Mode-specific captions are set in OnLoad instead.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            OpenSaveUrl = "/brareza/ns/admin/dialogs/ResourceGroupOpenSaveControlStandAlone.aspx";

            this.MinHeight = 555;

            // The soft height after load is not enabled for user agents that report "msie 6.0". If
            // UserAgent is null, it is enabled.
            if (this.Page.Request.UserAgent == null || this.Page.Request.UserAgent.ToLower().IndexOf("msie 6.0") == -1)
            {
                this.selectorWindow.EnableSoftHeightAfterLoad = true;
            }

          
            EnableSelectedCount = true;
            EnableOutOfWording = false;

            EnableSelectedCountRepresentsTotal = true;

            UseStatusPanel = true;

            grid.ShowAdvancedSearchContent = true;
            grid.AdvancedSearchHeaderText = rm.GetString("advancedSearchText");

            grid.FillContainer = true;

            grid.ID = "targetBuilderGrid";

         
          

            // Off here; OnLoad turns it on only when AllowGroupChange is true.
            EnableFolderDropDown = false;


            EnableOpenSave = true;
            EnableSavingOnOkClick = true;


            EditingTitle = rm.GetString("editSelectedGroup") + " - ";

            grid.ShowAdvancedSearchClose = false;
            grid.ShowSearch = false;

            this.GridPageSize = 12;

            grid.CssClassRow = "SelectorRow";
            grid.CssClassAlternatingRow = "SelectorRowEvens";

            
          

            // Before each grid callback, grid_GridBeforeCallback may switch the grid's data
            // provider and apply filter XML sent from the client.
            grid.GridBeforeCallback += new GridCallbackEventHandler(grid_GridBeforeCallback);


            
            grid.EnableDataSourceResetOnCallback = true;

            // The localized format string holds the placeholders {FiltersString} and
            // {AppliedString}. Both are replaced with localized words before the result goes to
            // the grid.
            string countFormatString  = rm.GetString("appliedFiltersFormatString");
            countFormatString = countFormatString.Replace("{FiltersString}", rm.GetString("filters"));
            countFormatString = countFormatString.Replace("{AppliedString}", rm.GetString("applied"));
            grid.CriteriaCountFormatString = countFormatString;

            grid.UseInternalGridCallback = true;
            
            // The filter builder gets a back reference to this control and is placed in the grid's
            // advanced search area. OnLoad enables that area while hiding its toggle button.
            FilterBuilder.SelectorControl = this;
            grid.AdvancedSearchControls.Add(FilterBuilder);
            
            Panel resultInfo = new Panel();
            resultInfo.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            resultInfo.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
            resultInfo.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            resultInfo.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");

            resultInfo.Controls.Add(resultsLabel);

            HtmlInputButton updateButton = new HtmlInputButton();
            updateButton.ID = "updateButton";
            updateButton.Value = this.rm.GetString("updateGrid");
            updateButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            // The button starts hidden. Its registered client click handler calls loadGrid, and
            // the button is also registered as a client object named updateButton.
            updateButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            updateButton.Style.Add(HtmlTextWriterStyle.MarginLeft, "10px");

            ScriptManager.ClientEvents.Add(updateButton, "click", "#thisObj.loadGrid();");
            ScriptManager.ClientObjects.AddControl("updateButton", updateButton, ScriptManager.ClientObject.ServerControlType.HtmlElement);

            resultInfo.Controls.Add(updateButton);
            grid.AdvancedSearchControls.Add(resultInfo);



            GridColumnNames.Add(this.rm.GetString("name"));
          
            this.SelectText = rm.GetString("all");

            // Called last, so the base initialisation sees every setting made above.
            base.OnInit(e);
        }


        

        

        protected override void OnLoad(EventArgs e)
        {
          
           
            
            // This first switch sets the results label and the singular resource type text. The
            // second switch, inside the profiler, sets the plural type, the title and the filter
            // builder's mode. A Mode outside the three cases leaves all of these unchanged.
            switch (Mode)
            {
                case ResourceTargetBuilderMode.All: this.resultsLabel.Text = this.rm.GetString("ResultsLabelResources");
                                                    ResourceTypeSingle = this.rm.GetString("resourceList"); 
                                                    break;
                case ResourceTargetBuilderMode.Computers: this.resultsLabel.Text = this.rm.GetString("ResultsLabelComputers");
                                                          ResourceTypeSingle = this.rm.GetString("computerList"); 
                                                          break;
                case ResourceTargetBuilderMode.Users: this.resultsLabel.Text = this.rm.GetString("ResultsLabelUsers");
                                                      ResourceTypeSingle = this.rm.GetString("userList"); 
                                                      break;
            }
            this.AdvancedSearchHeaderText = this.rm.GetString("AdvancedSearchHeaderText");
            





            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
    
                switch (Mode)
                {
                    case ResourceTargetBuilderMode.All:
                        ResourceType = rm.GetString("resources");
                        Title = this.rm.GetString("SelectResources");
                        FilterBuilder.OperatingMode = FilterBuilderModes.All;
                        break;
                    case ResourceTargetBuilderMode.Computers:
                        ResourceType = rm.GetString("computers");
                        Title = this.rm.GetString("SelectComputers"); 
                        FilterBuilder.OperatingMode = FilterBuilderModes.Computers;
                        break;
                    case ResourceTargetBuilderMode.Users:
                        ResourceType = rm.GetString("users");
                        Title = this.rm.GetString("SelectUsers");
                        FilterBuilder.OperatingMode = FilterBuilderModes.Users;
                        break;
                }
                
                // AllowGroupChange is read here rather than in OnInit, so a value set any time
                // before this control's Load still takes effect.
                EnableFolderDropDown = AllowGroupChange;
                grid.ShowAdvancedSearchButton = false;
                grid.EnableAdvancedSearch = true;

                grid.EnableContextMenu = true;
                // This control supplies the grid's context menu through its IMenuProvider GetMenu
                // methods.
                grid.ContextMenuDataProvider = this;
                
                FilterBuilder.SelectorUrl = SelectorUrl;


                // DataProvider must already be set at this point, because FilterBuilderProvider
                // and OpenSaveDataProvider are read from it with no null check on DataProvider
                // itself.
                FilterBuilder.DataProvider = this.DataProvider.FilterBuilderProvider;

                if (this.DataProvider.OpenSaveDataProvider != null)
                {
                    // A saved group is loaded only when an open/save provider exists and an id was
                    // given. When both ids are set, OpenedId is used over ReplacedId.
                    if (!string.IsNullOrEmpty(OpenedId) || !string.IsNullOrEmpty(ReplacedId))
                    {
                        string id = !string.IsNullOrEmpty(OpenedId) ? OpenedId : ReplacedId;
                        XmlDocument xml;
                        using (CodeProfiler cpOpenObject = CodeProfiler.StartProfiling(GetType().FullName, "OpenSaveOpenObject"))
                        {
                            xml = DataProvider.OpenSaveDataProvider.OpenObject(id);
                        }
                        // The first node of the returned XML must carry collectionName and name
                        // attributes, or reading .Value throws NullReferenceException.
                        // referenceCount is optional; when present, it must parse as an integer,
                        // so referenceCount="3" sets refCount to 3.
                        this.SelectText = xml.FirstChild.Attributes["collectionName"].Value;
                        // The name is stored HTML-decoded, so "A &amp; B" becomes "A & B", and the
                        // decoded name then appears in the editing title.
                        this.name = HttpUtility.HtmlDecode(xml.FirstChild.Attributes["name"].Value);

                        if (((XmlElement)xml.FirstChild).HasAttribute("referenceCount"))
                        {
                            this.refCount = int.Parse(xml.FirstChild.Attributes["referenceCount"].Value);
                        }

                        this.Title = rm.GetString("editSelectedGroup") + " - " + name;
                        // The filter builder rebuilds its filters from the saved group's XML.
                        FilterBuilder.FilterXml = xml;
                    }
                }



                // base.OnLoad runs after all the setup above and inside the profiler, so its time
                // is measured together with the rest of OnLoad.
                base.OnLoad(e);
            }
        }

        

        protected override void OnPreRender(EventArgs e)
        {
            // A read-only target disables the filter builder; GetMenu likewise returns no exclude
            // item in that case.
            if (this.ReadOnly)
            {
                this.FilterBuilder.Enabled = false;
            }

            base.OnPreRender(e);
        }

       
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // This is set at render time, when the filter builder's ClientID is final. The grid's
            // clear button then calls reset on the client filter builder.
            grid.ClientSideOnAdvancedSearchClearButtonClick = FilterBuilder.ClientID + ".reset";
          
            base.RenderBeginTag(writer);
          
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);

            // The emitted script retries every 100 ms until both this control's and the filter
            // builder's client objects exist on window. It then attaches the filter builder as
            // searchControl and publishes this control as window.targetBuilder. It is written
            // after the end tag, so it follows the control's markup.
            StringBuilder sb = new StringBuilder();


            sb. AppendLine("<script type=\"text/javascript\">");
            sb.AppendLine("function addFilterBuilder_" + ClientID + "(){");
            sb.AppendLine("if (window." + ClientID + " && window." + FilterBuilder.ClientID + "){");
            sb.AppendLine(ClientID + ".searchControl= " + FilterBuilder.ClientID + ";");
            sb.AppendLine("window.targetBuilder = " + ClientID + ";");
            sb.AppendLine("}else{");
            sb.AppendLine("window.setTimeout('addFilterBuilder_" + ClientID + "()', 100);");
            sb.AppendLine("}");
            sb.AppendLine("}");
            sb.AppendLine("addFilterBuilder_" + this.ClientID + "();");
            sb.AppendLine("</script>");
            
            writer.Write(sb.ToString());
        }


        private void grid_GridBeforeCallback(GridControlCallbackEventArgs e)
        {
           
            // A null parameter or the value "empty" keeps the grid's current data provider. Any
            // other value switches it to the target's grid provider.
            if (e.Parameter != null && e.Parameter != "empty")
            {
                grid.DataProvider = DataProvider.GridDataProvider;     
            }


            // The second parameter, when present and not "undefined", is filter XML from the
            // client. With XmlResolver set to null, no external resources are resolved while
            // loading, and malformed XML makes LoadXml throw. The filter goes to whichever
            // provider the grid now has.
            if (e.Parameters != null)
                if (e.Parameters.Length > 1 && !string.IsNullOrEmpty(e.Parameters[1]) && e.Parameters[1] != "undefined")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.XmlResolver = null;
                    xml.LoadXml(e.Parameters[1]);
                    grid.DataProvider.FilterXml = xml;
                }
        }

        #region IMenuProvider Members

        public MenuItemControlCollection GetMenu()
        {
            return GetMenu(string.Empty);
        }

        /// <summary>
        /// Wraps the single id in a list. GetMenu() passes an empty id, which ends up as an empty
        /// id string.
        /// </summary>
        public MenuItemControlCollection GetMenu(string id)
        {
            List<string> ids = new List<string>();
            ids.Add(id);
            return GetMenu(ids);
        }

        /// <summary>
        /// Joins the ids with commas and trims trailing commas, so ["4", "7"] gives "4,7", an empty
        /// list gives "", and ["4", ""] gives "4" because TrimEnd removes every trailing comma.
        /// </summary>
        public MenuItemControlCollection GetMenu(List<string> ids)
        {

            string idString = string.Empty;
            foreach (string s in ids)
            {
                idString += s + ",";
            }
            idString = idString.TrimEnd( new char[] { ',' });
            MenuItemControlCollection menu = new MenuItemControlCollection();


            // A read-only target gets an empty menu. Otherwise, the single exclude item calls
            // excludeItems on the client filter builder with the joined ids.
            if (!this.ReadOnly)
            {

                MenuItemControl mic = new MenuItemControl();
                mic.Text = this.rm.GetString("exclude");
                mic.ClientSideOnClick = FilterBuilder.ClientID + ".excludeItems(\"" + idString +  "\")";

                menu.Add(mic);
               
             }
            
            return menu;

        }

        #endregion
    }
}
