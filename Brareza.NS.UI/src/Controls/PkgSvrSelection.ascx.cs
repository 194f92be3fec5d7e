using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.UI.Controls.ViewControls;
using System.Resources;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.Query;
using RS=Brareza.Resource.StandardResources;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    ///    Control used to select package servers for packages
    /// </summary>
    [ ToolboxData( "<{0}:PkgSvrSelection runat=server></{0}:PkgSvrSelection>" )
    , Guid("2f40ae32-7c6b-4720-8743-9089767b284d")
    ]
    public class PkgSvrSelectionCtrl : PageCacheControl, INamingContainer
    {
        #region Invariant strings
        private class InvariantStrings
        {
            public InvariantStrings()
            {
                BrarezaResourceManager rMan = new BrarezaResourceManager  ( typeof( PkgSvrSelectionCtrl ) );

                lblSelection                = rMan.GetString( "lblSelection"                );
                lblFilter                   = rMan.GetString( "lblFilter"                   );
                lblShowUnassignedPkgSvrs    = rMan.GetString( "lblShowUnassignedPkgSvrs"    );
                lblShowUnassignedSites      = rMan.GetString( "lblShowUnassignedSites"      );
                lblShow                     = rMan.GetString( "lblShow"                     );
                lblAll                      = rMan.GetString( "lblAll"                      );
                lblAssigned                 = rMan.GetString( "lblAssigned"                 );
                lblUnassigned               = rMan.GetString( "lblUnassigned"               );
                lblAutoWarning              = rMan.GetString( "lblAutoWarning"              );
                ddvAll                      = rMan.GetString( "ddvAll"                      );
                ddvIndividual               = rMan.GetString( "ddvIndividual"               );
                ddvSite                     = rMan.GetString( "ddvSite"                     );
                ddvAuto                     = rMan.GetString( "ddvAuto"                     );
                mnuAllSites                 = rMan.GetString( "mnuAllSites"                 );
                mnuAssignedSites            = rMan.GetString( "mnuAssignedSites"            );
                mnuUnassignedSites          = rMan.GetString( "mnuUnassignedSites"          );
                mnuAllPkgSvrs               = rMan.GetString( "mnuAllPkgSvrs"               );
                mnuAssignedPkgSvrs          = rMan.GetString( "mnuAssignedPkgSvrs"          );
                mnuUnassignedPkgSvrs        = rMan.GetString( "mnuUnassignedPkgSvrs"        );
                colSelected                 = rMan.GetString( "colSelected"                 );
                colPackageSvrName           = rMan.GetString( "colPackageSvrName"           );
                colSiteName                 = rMan.GetString( "colSiteName"                 );
            }

            public string lblSelection;
            public string lblFilter;
            public string lblShowUnassignedPkgSvrs;
            public string lblShowUnassignedSites;
            public string lblShow;
            public string lblAll;
            public string lblAssigned;
            public string lblUnassigned;
            public string lblAutoWarning;

            public string ddvAll;
            public string ddvIndividual;
            public string ddvSite;
            public string ddvAuto;

            public string mnuAllSites;
            public string mnuAssignedSites;
            public string mnuUnassignedSites;
            public string mnuAllPkgSvrs;
            public string mnuAssignedPkgSvrs;
            public string mnuUnassignedPkgSvrs;

            public string colSelected;
            public string colPackageSvrName;
            public string colSiteName;
        }
        #endregion


        #region CheckBoxItemTemplate Class
        // Reference: http://msdn2.microsoft.com/en-us/library/system.web.ui.itemplate.aspx
        // (See section titled "Example" to see example that uses ITemplate in similar manner to here)
        private class CheckBoxItemTemplate : ITemplate
        {
            private string m_dataField = "";

            public void InstantiateIn( Control container )
            {
                CheckBox cb = new CheckBox();
                cb.DataBinding += new EventHandler( this.BindCheckBox );

                // Add a call to OnChangeCallback during the onclick event to notify the control of state changes
                cb.Attributes.Add("onclick", "javascript:OnChangeCallback();");

                container.Controls.Add( cb );
            }

            public void BindCheckBox( object sender, EventArgs e )
            {
                try
                {
                    CheckBox cb = sender as CheckBox;
                    if( null != cb )
                    {
                        cb.Checked = false;

                        // Get the dataitem
                        DataGridItem DGItem = (DataGridItem)( cb.NamingContainer );

                        // Get the dataitem row
                        DataRowView DataRow = DGItem.DataItem as DataRowView;

                        if( null != DataRow && DataRow[ m_dataField ] is int )
                        {
                            // Determine whether this item should be selected in the first place
                            int nSelection      = (int)( DataRow[ m_dataField ] );
                            cb.Checked          = ( 0 != nSelection );
                        }
                    }
                }
                catch( Exception e2 )
                {
                    EventLog.ReportException( "Unable to bind the CheckBoxItemTemplate instance to a data value.", e2 );
                    throw;
                }
            }

            public string DataField
            {
                get { return m_dataField; }
                set { m_dataField = value; }
            }
        }
        #endregion


        #region Fields/Properties

        // Controls
        private Label                   lblSelection;
        private Label                   lblAutoWarning;
        private DropDownList            ddFilter;
        private Label                   lblFilter;
        private DropDownList            ddSelection;
        private GridViewCtrl            grdSitesPkgSvrs;
       
        // Invariant strings
        private InvariantStrings        m_strings;
        
        // Field data
        private PkgSvrAssignmentType    m_lastMethod;
        private GuidCollection          m_selectedGuids;
        private GuidCollection          m_exceptionGuids;
        private Guid                    m_packageGuid;
        private PkgSvrSelectionFilter   m_currentFilter;
        private bool                    gridBound    = false;
        private string                  m_onchangeScript = "";
        #endregion

        
        #region Constructors

        /// <summary>
        ///     Public constructor
        /// </summary>
        public PkgSvrSelectionCtrl() : base()
        {
            m_strings = new InvariantStrings();
        }
        #endregion


        #region Public members
        /// <summary>
        ///     OnLoad implementation
        /// </summary>
        /// <param name="e">Event arguments being passed</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                EnsureChildControls();

                // Defaults are seeded only on the first request and only where nothing is cached
                // yet, so values already placed by SetPackageServerAssignment are kept.
                if( !this.Page.IsPostBack )
                {
                    if( null == LocalPageCache[ "LastMethodSelected" ] )
                        LocalPageCache[ "LastMethodSelected" ] = AssignmentType;
                    
                    if( null == LocalPageCache[ "SelectedGuids" ] )
                        LocalPageCache[ "SelectedGuids" ] = new GuidCollection();
                    
                    if( null == LocalPageCache[ "ExceptionGuids" ] )
                        LocalPageCache[ "ExceptionGuids" ] = new GuidCollection();

                    if( null == LocalPageCache[ "PackageGuid" ] )
                        LocalPageCache[ "PackageGuid" ] = Guid.Empty;

                    if( null == LocalPageCache[ "LastFilterSelected" ] )
                        LocalPageCache[ "LastFilterSelected" ] = PkgSvrSelectionFilter.ShowAll;
                }
                
                // These casts assume the first-load block has run, or that the entries survived in
                // the page cache; a missing entry makes the Guid and enum unboxing throw.
                m_lastMethod        = (PkgSvrAssignmentType)    LocalPageCache[ "LastMethodSelected"    ];
                m_packageGuid       = (Guid)                    LocalPageCache[ "PackageGuid"           ];
                m_selectedGuids     = (GuidCollection)          LocalPageCache[ "SelectedGuids"         ];
                m_exceptionGuids    = (GuidCollection)          LocalPageCache[ "ExceptionGuids"        ];
                // The filter is read from the posted drop-down value rather than from the
                // "LastFilterSelected" cache entry, which is written on first load but never read.
                // Parsing ignores case and throws if the value does not name a
                // PkgSvrSelectionFilter member.
                m_currentFilter     = (PkgSvrSelectionFilter)   Enum.Parse( typeof( PkgSvrSelectionFilter ), ddFilter.SelectedValue, true );

                // Exceptions are relative to the list being shown, so a change of assignment type
                // makes them meaningless and they are dropped before this request's checkbox
                // changes are merged in.
                if( m_lastMethod != this.AssignmentType )
                {
                    // The result type has changed to clear the exception list
                    m_exceptionGuids.Clear();
                }

                // Stored after the comparison above so the next postback can detect a change made
                // between the two requests.
                LocalPageCache[ "LastMethodSelected" ] = AssignmentType;

                // Update the exception list.
                bool bIsChecked;
                Guid guidRow;
                CheckBox cb;
                // The grid items here still hold the rows rendered on the previous request, with
                // checkbox state restored from the post, so this loop records what the user
                // changed before BindGrid rebinds and replaces them in OnPreRender.
                foreach( DataGridItem dgi in grdSitesPkgSvrs.Grid.Items )
                {
                    // Cell 2 is the hidden "Guid" bound column and cell 0 holds the checkbox from
                    // CheckBoxItemTemplate; these indexes follow the column order added in
                    // CreateChildControls, so reordering the columns breaks both reads.
                    guidRow     = new Guid( dgi.Cells[ 2 ].Text );
                    cb          = ( CheckBox )dgi.Cells[ 0 ].Controls[ 0 ];
                    bIsChecked  = cb.Checked;

                    // Exceptions record only differences from the stored assignment. Under
                    // Assigned every shown row starts checked, so a checked row is no exception;
                    // under Unassigned every row starts unchecked, so a checked row is one; under
                    // ShowAll the baseline is m_selectedGuids.
                    if( bIsChecked )
                    {
                        if( PkgSvrSelectionFilter.Assigned == m_currentFilter )
                        {
                            // If it's currently selected and it was in the list of exceptions previously, then remove it since we're showing the assigned packages filter 
                            if( m_exceptionGuids.Contains( guidRow ) )
                                m_exceptionGuids.Remove( guidRow );
                        }
                        else if( PkgSvrSelectionFilter.Unassigned == m_currentFilter )
                        {
                            // If it used to be not selected and now it is, then add it to the exceptions list
                            if( !m_exceptionGuids.Contains( guidRow ) )
                                m_exceptionGuids.Add( guidRow );
                        }
                        else if( PkgSvrSelectionFilter.ShowAll == m_currentFilter )
                        {
                            // If it used to be not selected (according to m_selectedGuids) and now it's selected, then add it to the exceptions list
                            if( !m_selectedGuids.Contains( guidRow ) )
                            {
                                if( !m_exceptionGuids.Contains( guidRow ) )
                                    m_exceptionGuids.Add( guidRow );
                            }
                            else
                            {
                                if( m_exceptionGuids.Contains( guidRow ) )
                                    m_exceptionGuids.Remove( guidRow );
                            }
                        }
                    }
                    else
                    {
                        // This branch mirrors the checked branch: an unchecked row is an exception
                        // only when its baseline state was checked.
                        if( PkgSvrSelectionFilter.Assigned == m_currentFilter )
                        {
                            // If it was selected before (since we're currently showing the assigned ones) and now it's not, then it's an exception
                            if( !m_exceptionGuids.Contains( guidRow ) )
                                m_exceptionGuids.Add( guidRow );
                        }
                        else if( PkgSvrSelectionFilter.Unassigned == m_currentFilter )
                        {
                            // The filter is set to not assigned so the just unselected item is no longer an exception
                            if( m_exceptionGuids.Contains( guidRow ) )
                                m_exceptionGuids.Remove( guidRow );
                        }
                        else if( PkgSvrSelectionFilter.ShowAll == m_currentFilter )
                        {
                            // If it used to be selected (according to m_selectedGuids) and now it's not selected, then add it to the exceptions list
                            if( m_selectedGuids.Contains( guidRow ) )
                            {
                                if( !m_exceptionGuids.Contains( guidRow ) )
                                    m_exceptionGuids.Add( guidRow );
                            }
                            else
                            {
                                if( m_exceptionGuids.Contains( guidRow ) )
                                    m_exceptionGuids.Remove( guidRow );
                            }
                        }
                    }
                }

                // Register a startup script for javascript method that dynamically updates the UI according to which items are currently selected
                // Specifically, script will hide the grid and spacer element if the currently selected item is "Individual" and will hide the 
                // other tables associated with the sites/package servers
                string   strScript =
                String.Format( @"<script language=""javascript"">

					function OnChangeCallback()
					{{
						try
						{{
							{1}
						}}
						catch( e )
						{{
							if( e instanceof Error )
							{{
								alert( 'The script passed to PkgSvrSelectionCtrl.OnChange has thrown an exception. Reason: ' + e.description );
							}}
							else
							{{
								alert( 'The script passed to PkgSvrSelectionCtrl.OnChange has thrown an exception' );
							}}
						}}
					}}

					function UpdateUI()
					{{
						var ddSelectionCtrl = document.getElementById( '{0}' );
						var divGridContainer = document.getElementById( 'divGridContainer' );
						var divFilterContainer = document.getElementById( 'divFilterContainer' );
                        var divAutoWarning = document.getElementById( 'divAutoWarning' );

						if( null == ddSelectionCtrl )
							return;

						if( ddSelectionCtrl.selectedIndex == 0 )
						{{
							if( null != divGridContainer )
								divGridContainer.style.display = 'none'

							if( null != divFilterContainer )
								divFilterContainer.style.display = 'none'
						}}
						else
						{{
							if( null != divGridContainer )
								divGridContainer.style.display = 'block'

							if( null != divFilterContainer )
								divFilterContainer.style.display = 'block'
						}}

                        if (ddSelectionCtrl.selectedIndex == 3)
                        {{
                            if (divAutoWarning != null)
                                divAutoWarning.style.display = 'block';
                        }}
                        else
                        {{
                            if (divAutoWarning != null)
                                divAutoWarning.style.display = 'none';
                        }}
					}}

					//
					//	Force an initial update
					//
					UpdateUI();

				</script>"
                , ddSelection.ClientID
                , m_onchangeScript );

                // The script is registered once per page under the key "UpdateUI", so only the
                // first instance of this control on a page emits it, and the fixed element ids in
                // it assume a single instance.
                if( !this.Page.ClientScript.IsStartupScriptRegistered( typeof( PkgSvrSelectionCtrl ), "UpdateUI" ) )
                    this.Page.ClientScript.RegisterStartupScript( typeof( PkgSvrSelectionCtrl ), "UpdateUI", strScript );

                // Update the textual items that are rendered on the screen
                foreach( DataGridColumn col in grdSitesPkgSvrs.Grid.Columns )
                {
                    // The name column header switches between site and package server wording
                    // because one grid serves both lists.
                    if( col is BoundColumn && ((BoundColumn)col).DataField == "Name" )
                        col.HeaderText =  ( ( PkgSvrAssignmentType.Site == this.AssignmentType )
                            ? m_strings.colSiteName
                            : m_strings.colPackageSvrName );
                }

                // Filter item texts are set by index and assume the three items added in
                // CreateChildControls, in ShowAll, Assigned, Unassigned order.
                if( PkgSvrAssignmentType.Individual == AssignmentType )
                {
                    ddFilter.Items[ 0 ].Text    = m_strings.mnuAllPkgSvrs;
                    ddFilter.Items[ 1 ].Text    = m_strings.mnuAssignedPkgSvrs;
                    ddFilter.Items[ 2 ].Text    = m_strings.mnuUnassignedPkgSvrs;
                }
                else if( PkgSvrAssignmentType.Site == AssignmentType )
                {
                    ddFilter.Items[ 0 ].Text    = m_strings.mnuAllSites;
                    ddFilter.Items[ 1 ].Text    = m_strings.mnuAssignedSites;
                    ddFilter.Items[ 2 ].Text    = m_strings.mnuUnassignedSites;
                }

                base.OnLoad( e );
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to load PkgSvrSelectionCtrl control", Ex );
                throw;
            }
        }

        /// <summary>
        ///     OnPreRender implementation
        /// </summary>
        /// <param name="e">Event arguments being passed</param>
        protected override void OnPreRender( EventArgs e )
        {
            // Bind the grid up front so that we properly record the exceptions.
            BindGrid();

            base.OnPreRender( e );
        }

        /// <summary>
        ///     CreateChildControls implementation.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                // Clearing first keeps a second call from adding duplicate child controls.
                Controls.Clear();

                base.CreateChildControls();

                // Create Controls
                lblSelection                        = new Label();
                lblSelection.ID                     = "lblSelection";
                lblSelection.CssClass               = "txtFldLabel";
                lblSelection.Text                   = m_strings.lblSelection;

                this.Controls.Add( lblSelection );

                ddSelection                         = new DropDownList();
                ddSelection.ID                      = "ddSelection";
                ddSelection.AccessKey               = UIUtilities.GetAccessKey( lblSelection.Text );
                ddSelection.AutoPostBack            = true;
                // The client-side handlers run before the automatic postback, so the grid and
                // filter are hidden or shown immediately.
                ddSelection.Attributes.Add( "onchange", "javascript:UpdateUI(); OnChangeCallback();" );
                ddSelection.SelectedIndexChanged    += new EventHandler( ddSelection_SelectionChanged );
                // The item order is relied on elsewhere: index 0 is All, 1 Individual, 2 Site and
                // 3 Auto, and both AssignmentType and the client script test these indexes.
                ddSelection.Items.Add( new ListItem( m_strings.ddvAll       , "All"         ) );
                ddSelection.Items.Add( new ListItem( m_strings.ddvIndividual, "Individual"  ) );
                ddSelection.Items.Add( new ListItem( m_strings.ddvSite      , "Site"        ) );
                ddSelection.Items.Add( new ListItem( m_strings.ddvAuto      , "Auto"        ) );

                this.Controls.Add( ddSelection );

                // The warning label exists only when no sites are defined; Render checks for null,
                // and the client script tolerates a missing divAutoWarning.
                if (!RS.SiteSubnetRelationCache.SitesExist)
                {
                    lblAutoWarning                  = new Label();
                    lblAutoWarning.ID               = "lblAutoWarning";
                    lblAutoWarning.CssClass         = "txtFldLabel";
                    lblAutoWarning.Text             = m_strings.lblAutoWarning;

                    Controls.Add(this.lblAutoWarning);
                }

                lblFilter                           = new Label();
                lblFilter.ID                        = "lblFilter";
                lblFilter.CssClass                  = "txtFldLabel";
                lblFilter.Text                      = m_strings.lblFilter;

                this.Controls.Add( lblFilter );

                ddFilter                            = new DropDownList();
                ddFilter.ID                         = "ddFilter";
                ddFilter.AccessKey                  = UIUtilities.GetAccessKey( lblFilter.Text );
                ddFilter.AutoPostBack               = true;
                ddFilter.SelectedIndexChanged       += new EventHandler( ddFilter_SelectedIndexChanged );
                // The values are enum names, so OnLoad can parse them back with Enum.Parse.
                ddFilter.Items.Add( new ListItem( m_strings.mnuAllPkgSvrs       , PkgSvrSelectionFilter.ShowAll.ToString()      ) );
                ddFilter.Items.Add( new ListItem( m_strings.mnuAssignedPkgSvrs  , PkgSvrSelectionFilter.Assigned.ToString()     ) );
                ddFilter.Items.Add( new ListItem( m_strings.mnuUnassignedPkgSvrs, PkgSvrSelectionFilter.Unassigned.ToString()   ) );

                this.Controls.Add( ddFilter );

                grdSitesPkgSvrs                     = new GridViewCtrl();
                grdSitesPkgSvrs.ID                              = "grdSitesPkgSvrs";
                grdSitesPkgSvrs.Grid.AllowActiveX               = false;
                grdSitesPkgSvrs.Grid.AllowDoubleClickPostBack   = false;
                grdSitesPkgSvrs.Grid.AllowDownlevelAutoPostBack = false;
                grdSitesPkgSvrs.Grid.AllowPaging                = true;
                grdSitesPkgSvrs.Grid.AutoGenerateColumns        = false;
                grdSitesPkgSvrs.Grid.IsSelectable               = false;
                // With paging, only the current page's rows exist as grid items, so checkbox
                // changes can only be captured for rows on the page that was posted.
                grdSitesPkgSvrs.Grid.PageSize                   = 10;
                grdSitesPkgSvrs.Width                           = Unit.Percentage( 100.0 );

                #region TemplateColumn Definition
                TemplateColumn templateColumnSelected       = new TemplateColumn();
                
                templateColumnSelected.HeaderStyle.HorizontalAlign  = HorizontalAlign.Center;
                templateColumnSelected.HeaderText                   = m_strings.colSelected;
                templateColumnSelected.ItemStyle.HorizontalAlign    = HorizontalAlign.Center;
                templateColumnSelected.ItemTemplate                 = new CheckBoxItemTemplate();
                templateColumnSelected.HeaderStyle.Width            = Unit.Percentage( 1.0 );
                ( ( CheckBoxItemTemplate )templateColumnSelected.ItemTemplate ).DataField = "Selected";
                #endregion

                #region Bound column definitions
                BoundColumn boundPkgSvrName     = new BoundColumn();
                boundPkgSvrName.DataField       = "Name";
                boundPkgSvrName.HeaderText      = m_strings.colPackageSvrName;
                boundPkgSvrName.ReadOnly        = true;
                boundPkgSvrName.Visible         = true;

                // This column is hidden but still rendered into the cell text that OnLoad and
                // BindGrid parse as a Guid.
                BoundColumn boundPkgSvrGuid     = new BoundColumn();
                boundPkgSvrGuid.DataField       = "Guid"; 
                boundPkgSvrGuid.ReadOnly        = true;
                boundPkgSvrGuid.Visible         = false;

                // Column order sets the cell indexes: 0 checkbox, 1 name, 2 guid.
                grdSitesPkgSvrs.Grid.Columns.Add( templateColumnSelected ); // Selected

                grdSitesPkgSvrs.Grid.Columns.Add( boundPkgSvrName   ); // Package server name
                grdSitesPkgSvrs.Grid.Columns.Add( boundPkgSvrGuid   ); // Package server guid
                #endregion

                this.Controls.Add( this.grdSitesPkgSvrs );

                this.ChildControlsCreated = true;
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to create the child controls for PkgSvrSelectionCtrl", Ex );
                throw;
            }
        }

        /// <summary>
        ///     Override of render method.
        /// </summary>
        /// <param name="htmlWriter">Html writer to write to.</param>
        protected override void Render( HtmlTextWriter htmlWriter )
        {
            try
            {
                // Parent calls this, but we can just call ours early
                this.EnsureChildControls();

                htmlWriter.WriteLine();
                htmlWriter.WriteLine( "<!-- Start of PkgSvrSelectionCtrl control -->" );
                htmlWriter.WriteLine();

                // Start of control
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Border    , "0"   );
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Cellpadding, "0"   );
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Cellspacing, "0"   );
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Width     , "100%" );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Table );

                // Selection label and drop down
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Style, "PADDING-TOP: 6px" );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Tr );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Td );
                lblSelection.RenderControl      ( htmlWriter );
                htmlWriter.Write                ( "&nbsp;" );
                ddSelection.RenderControl       ( htmlWriter );
                htmlWriter.RenderEndTag         (); // td
                htmlWriter.RenderEndTag         (); // tr

                if (null != this.lblAutoWarning)
                {
                    // Warning label
                    htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Style, "PADDING-TOP: 3px" );
                    // The id is placed on the row so that UpdateUI can show it only while Auto
                    // (index 3) is selected.
                    htmlWriter.AddAttribute         ( "id", "divAutoWarning" );
                    htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Tr );
                    htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Td );
                    this.lblAutoWarning.RenderControl( htmlWriter );
                    htmlWriter.RenderEndTag         ( ); // td
                    htmlWriter.RenderEndTag         ( ); // tr
                }
                
                // Sites/package servers list
                // Object model change - when ie fires the initial onchange event, I need the grid's id rendered
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Tr );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Td );
                // The ids divGridContainer and divFilterContainer are fixed strings that UpdateUI
                // looks up, so they must match the script.
                htmlWriter.AddAttribute         ( "id", "divGridContainer" );
                htmlWriter.AddAttribute         ( HtmlTextWriterAttribute.Style, "PADDING-TOP: 3px" );
                htmlWriter.AddStyleAttribute    ( "width", "99%" );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Div );
                htmlWriter.AddStyleAttribute    ( "border", "1px gray solid" );
                htmlWriter.AddStyleAttribute    ( "MARGIN-TOP", "6px" );
                htmlWriter.AddStyleAttribute    ( "width", "99%" );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Div );
                grdSitesPkgSvrs.RenderControl   ( htmlWriter );
                htmlWriter.RenderEndTag         (); // div
                htmlWriter.RenderEndTag         (); // div
                htmlWriter.RenderEndTag         (); // td
                htmlWriter.RenderEndTag         (); // tr

                // Package server selection label and drop down
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Tr );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Td );
                // Object model changes - UpdateUI routine needs the id
                htmlWriter.AddAttribute         ( "id", "divFilterContainer" );
                htmlWriter.AddStyleAttribute    ( "PADDING-TOP", "6px" );
                htmlWriter.RenderBeginTag       ( HtmlTextWriterTag.Div );
                lblFilter.RenderControl         ( htmlWriter );
                htmlWriter.Write                ( "&nbsp;" );
                ddFilter.RenderControl          ( htmlWriter );
                htmlWriter.RenderEndTag         (); // div
                htmlWriter.RenderEndTag         (); // td
                htmlWriter.RenderEndTag         (); // tr

                htmlWriter.RenderEndTag         (); // table

                // End of control
                htmlWriter.WriteLine();
                htmlWriter.WriteLine( "<!-- End of PkgSvrSelectionCtrl control -->" );
                htmlWriter.WriteLine();
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to render the HTML for PkgSvrSelectionCtrl", Ex );
                throw;
            }
        }

        /// <summary>
        ///     Event handler for drop-down list selected index change event for the filter drop-down
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        private void ddFilter_SelectedIndexChanged( object sender, EventArgs e )
        {
            // A new filter shows a different row set with a different baseline, so the page resets
            // to the first one and the exceptions are discarded.
            grdSitesPkgSvrs.Grid.CurrentPageIndex = 0;
            m_exceptionGuids.Clear();
        }

        /// <summary>
        ///     Event handler for drop-down list selected index change event
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        private void ddSelection_SelectionChanged( object sender, EventArgs e )
        {
            try
            {
                // As with the filter, switching the assignment type resets paging and clears the
                // exceptions recorded against the old list.
                grdSitesPkgSvrs.Grid.CurrentPageIndex = 0;
                m_exceptionGuids.Clear();
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to load the GUIDs of the selected sites or package servers for PkgSvrSelectionCtrl", Ex );
                throw;
            }
        }

        /// <summary>
        ///     Gets the list of all the guids of the sites or package servers that are currently selected.
        /// </summary>
        public GuidCollection SelectionGuids
        {
            get
            {
                // The value is read once so that every branch below works from the same assignment
                // type.
                PkgSvrAssignmentType    assignmentType  = AssignmentType;   // Preserve it just in case all is not actually All

                if( PkgSvrAssignmentType.All == assignmentType )
                    return new GuidCollection();

                EnsureChildControls();

                // Make sure the grid is bound
                if( !gridBound )
                    BindGrid();

                // Now make a copy of our selected guids so that we can make a set of modifications to the list before returning it
                GuidCollection      result          = m_selectedGuids.Copy();

                try
                {
                    // By default, we should have the selected guids and the exceptions selected
                    // BindGrid handles the regular logic, so we only need to handle the exceptions logic
                    if( PkgSvrSelectionFilter.Assigned == m_currentFilter )
                    {
                        // Since we're only showing the assigned, the exceptions became unselected (or unchecked)
                        // Thus, remove from the existing list of selected guids
                        foreach( Guid guidException in m_exceptionGuids )
                        {
                            if( result.Contains( guidException ) )
                                result.Remove( guidException );
                        }
                    }
                    else if( PkgSvrSelectionFilter.Unassigned == m_currentFilter )
                    {
                        // We're only displaying the unassigned ones.  Thus, our selected guids list is empty.
                        // We need to execute a query to get the list of all the assigned guids and then
                        // we append our selected ones to the list and return that.  So:
                        // result = All assigned + all selected
                        using( DatabaseContext dbContext = DatabaseContext.GetContext( true ) )
                        {
                            try
                            {
                                // Step 1: Create the temporary table of exceptions
                                SqlCommand  tblTempCmd          = (SqlCommand)dbContext.CreateCommand( "CREATE TABLE #ExceptionGuids( Guid uniqueidentifier PRIMARY KEY )" );

                                tblTempCmd.CommandType          = CommandType.Text;
                                tblTempCmd.Parameters.Clear();
                                tblTempCmd.ExecuteNonQuery();

                                // Step 2: Execute the stored procedure
                                if( PkgSvrAssignmentType.Individual == this.AssignmentType )
                                    tblTempCmd.CommandText = "spGetPkgSvrsForPkgSvrCtrl_Assigned";
                                else
                                    tblTempCmd.CommandText = "spGetSitesForPkgSvrCtrl_Assigned";

                                tblTempCmd.CommandType = CommandType.StoredProcedure;
                                tblTempCmd.Parameters.Clear();
                                tblTempCmd.Parameters.AddWithValue( "@PackageGuid", m_packageGuid );
                                IDataReader tblTempReader       = tblTempCmd.ExecuteReader();

                                // Step 3: Read the rows and add to the guids that were returned.
                                using( tblTempReader )
                                {
                                    while( tblTempReader.Read() )
                                    {
                                        // Null guids returned by the procedure are skipped.
                                        if( !tblTempReader.IsDBNull( 0 ) )
                                            result.Add( tblTempReader.GetGuid( 0 ) );
                                    }
                                }

                                // Step 4: Append all of our selected guids to this.
                                foreach( Guid guidSelected in m_exceptionGuids )
                                {
                                    if( !result.Contains( guidSelected ) )
                                        result.Add( guidSelected );
                                }

                                // Step 5: Drop the temp table
                                tblTempCmd.CommandText = "DROP TABLE #ExceptionGuids ";
                                tblTempCmd.CommandType = CommandType.Text;
                                tblTempCmd.Parameters.Clear();
                                tblTempCmd.ExecuteNonQuery();

                                dbContext.Commit();
                            }
                            catch
                            {
                                dbContext.Rollback();
                                throw;
                            }
                        }
                    }
                    else if( PkgSvrSelectionFilter.ShowAll == m_currentFilter )
                    {
                        // Since we're showing all, the exceptions are not selected (if they were selected originally)
                        // and were selected if they weren't selected originally (hence, XOR)
                        foreach( Guid guidException in m_exceptionGuids )
                        {
                            if( result.Contains( guidException ) )
                                result.Remove( guidException );
                            else
                                result.Add( guidException );
                        }
                    }
                }
                catch( Exception Ex )
                {
                	EventLog.ReportException( "Unable to retrieve the GUIDs of the selected sites or package servers for PkgSvrSelectionCtrl", Ex );
                    throw;
                }
                
                // Now, return the correct list
                return result;
            }
        }

        /// <summary>
        ///     Gets whether the user selected Auto
        /// </summary>
        public bool AutomaticSiteAssignment
        {
            get
            {
                // Auto is index 3 of ddSelection; AssignmentType reports it as Site.
                return ddSelection.SelectedIndex == 3;
            }
        }

        /// <summary>
        ///     Gets the type of assignment currently being displayed.  Note:  if this returns
        ///     All, you should disregard the selection guids.
        /// </summary>
        public PkgSvrAssignmentType AssignmentType
        {
            get
            {
                EnsureChildControls();

                PkgSvrAssignmentType  result;

                // Indexes 2 (Site) and 3 (Auto) both map to Site, and no index maps to
                // PackageServer.
                if( 0 == ddSelection.SelectedIndex )
                    result = PkgSvrAssignmentType.All;
                else if( 1 == ddSelection.SelectedIndex )
                    result = PkgSvrAssignmentType.Individual;
                else
                    result = PkgSvrAssignmentType.Site;

                return result;
            }
        }

        /// <summary>
        ///     Gets/sets the selection filter 
        /// </summary>
        public PkgSvrSelectionFilter SelectionFilter
        {
            get
            {
                EnsureChildControls();

                PkgSvrSelectionFilter result = PkgSvrSelectionFilter.ShowAll;

                // The item values are "ShowAll", "Assigned" and "Unassigned", compared ignoring
                // case; an unmatched value falls back to ShowAll.
                if( 0 == String.Compare( "SHOWALL", ddFilter.SelectedValue, true ) )
                    result = PkgSvrSelectionFilter.ShowAll;
                else if( 0 == String.Compare( "ASSIGNED", ddFilter.SelectedValue, true ) )
                    result = PkgSvrSelectionFilter.Assigned;
                else if( 0 == String.Compare( "UNASSIGNED", ddFilter.SelectedValue, true ) )
                    result = PkgSvrSelectionFilter.Unassigned;

                return result;
            }
            set
            {
                // Values other than these three leave the current selection unchanged.
                if( PkgSvrSelectionFilter.ShowAll == value )
                    ddFilter.SelectedIndex = 0;
                else if( PkgSvrSelectionFilter.Assigned == value )
                    ddFilter.SelectedIndex = 1;
                else if( PkgSvrSelectionFilter.Unassigned == value )
                    ddFilter.SelectedIndex = 2;
            }
        }

        /// <summary>
        ///     Gets/sets the onchange script called when the value of the checkbox changes.
        ///     A call to the client-side version of this will be executed when this happens.
        ///     Use sender and e to access the sender of the object (a checkbox) and event arguments (empty).
        /// </summary>
        public string OnChange
        {
            get
            {
                return m_onchangeScript;
            }
            set
            {
                // The script is inserted verbatim into the OnChangeCallback body in OnLoad and
                // takes effect only for the instance that first registers that script.
                m_onchangeScript = value;
            }
        }

        /// <summary>
        ///     Called by the form to set the control to use the package server, site or both
        /// </summary>
        /// <param name="packageGuid">Guid of the package being selected.</param>
        /// <param name="method">Selection method determining whether we show site or package servers</param>
        /// <param name="automaticallyAssignSites">Sites only; whether the selection of guids should be treated as automatic or not</param>
        public void SetPackageServerAssignment( Guid packageGuid, PkgSvrAssignmentType method, bool automaticallyAssignSites  )
        {
            try
            {
                EnsureChildControls();

                // The package guid is written to the cache, but m_packageGuid is loaded from it
                // only in OnLoad, so a call made after OnLoad takes effect on the next request.
                LocalPageCache[ "PackageGuid" ] = packageGuid;

                switch( method )
                {
                    case PkgSvrAssignmentType.All:
                        ddSelection.SelectedIndex = 0;
                        break;
                    case PkgSvrAssignmentType.Individual:
                        ddSelection.SelectedIndex = 1;
                        break;
                    // Any unlisted method, PackageServer included, falls through to the Site
                    // handling.
                    default:
                    case PkgSvrAssignmentType.Site:
                        if (automaticallyAssignSites)
                        {
                             ddSelection.SelectedIndex = 3;
                        }
                        else
                        {
                             ddSelection.SelectedIndex = 2;
                        }
                        break;
                }

                // Before OnLoad runs, m_exceptionGuids is still null, so a fresh collection is
                // placed in the cache; OnLoad then keeps it because it is no longer null.
                if( PkgSvrAssignmentType.Site == method || PkgSvrAssignmentType.Individual == method )
                {
                    if (m_exceptionGuids != null )
                    {
                        m_exceptionGuids.Clear();
                    }
                    else
                    {
                        LocalPageCache["ExceptionGuids"] = new GuidCollection();
                        m_exceptionGuids = (GuidCollection)LocalPageCache["ExceptionGuids"];
                    }
                }
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to set the package server assignment for PkgSvrSelectionCtrl", Ex );
                throw;
            }
        }

        /// <summary>
        ///     Method that is called to bind the data to the grid control
        /// </summary>
        private void BindGrid()
        {
            try
            {
                // Set before the query so that SelectionGuids does not bind again, even if this
                // attempt throws.
                gridBound                   = true;

                PkgSvrAssignmentType    paType  = this.AssignmentType;

                // Get the grid items if we're showing the site or pkg server list
                if( PkgSvrAssignmentType.Individual == paType || PkgSvrAssignmentType.Site == paType )
                {
                    DataTable               table   = GetAssignmentTable( paType );

                    grdSitesPkgSvrs.DataSource          = new DummyReport( table );
                    grdSitesPkgSvrs.DataBind();

                    // At this point, don't need the database any more

                    // Now, we need to handle the exceptions at the datagrid level (otherwise, the operations won't have the
                    // correct effect on the list).
                    Guid        guid;
                    CheckBox    cb;

                    // First, check/uncheck all exceptions, as relevant
                    if( PkgSvrSelectionFilter.ShowAll == m_currentFilter )
                    {
                        foreach( DataGridItem dgi in grdSitesPkgSvrs.Grid.Items )
                        {
                            guid    = new Guid( dgi.Cells[ 2 ].Text );

                            if( m_exceptionGuids.Contains( guid ) )
                            {
                                cb          = (CheckBox)    dgi.Cells[ 0 ].Controls[ 0 ];
                                cb.Checked  = !cb.Checked;
                            }
                        }
                    }

                    // Convert the table to a set of guids and the selected indicator
                    bool    bReset  = ( m_lastMethod != this.AssignmentType && PkgSvrAssignmentType.Individual == paType );
                    // Every bind rebuilds the baseline selected set from the database, so it
                    // tracks stored state, not user edits.
                    m_selectedGuids.Clear();
                    foreach( DataRow dr in table.Rows )
                    {
                        // Column 0 is the guid and column 2 the selected flag, so the procedures
                        // must return columns in that order.
                        if( (int)dr[ 2 ] != 0 )
                        {
                            m_selectedGuids.Add( (Guid)dr[ 0 ] );

                            // In this case, the checkbox that's selected
                            if( bReset )
                                m_exceptionGuids.Add( (Guid)dr[ 0 ] );
                        }
                    }

                    // If the method changed and this is pkg svr list, then reset all the checkboxes on it so that the default behavior will
                    // take place
                    if( bReset )
                    {
                        foreach( DataGridItem dgi in grdSitesPkgSvrs.Grid.Items )
                        {
                            cb          = (CheckBox)    dgi.Cells[ 0 ].Controls[ 0 ];
                            cb.Checked  = false;
                        }
                    }
                }
            }
            catch( Exception Ex )
            {
                EventLog.ReportException( "Unable to bind the grid to the GUIDs of the selected sites or package servers for PkgSvrSelectionCtrl", Ex );
                throw;
            }
        }

        /// <summary>
        ///     Actual query to be done here
        /// </summary>
        private DataTable GetAssignmentTable( PkgSvrAssignmentType method )
        {
            DataTable   adpTable    = null;

            try
            {
                using( DatabaseContext dbContext = DatabaseContext.GetContext() )
                {
                    // Create temporary table
                    SqlCommand      tmpTblCmd       = (SqlCommand)dbContext.CreateCommand( "CREATE TABLE #ExceptionGuids( Guid uniqueidentifier PRIMARY KEY )" );
                    tmpTblCmd.CommandType           = CommandType.Text;
                    tmpTblCmd.Parameters.Clear();
                    tmpTblCmd.ExecuteNonQuery();

                    tmpTblCmd.CommandText           = "INSERT INTO #ExceptionGuids( Guid ) VALUES( @Guid )";
                    // One parameter object is reused and only its value changes, so each exception
                    // is one insert; a duplicate guid would violate the primary key, and the
                    // collection avoids duplicates because every add checks Contains first.
                    SqlParameter    insertParam     = tmpTblCmd.Parameters.Add( "@Guid", SqlDbType.UniqueIdentifier );

                    foreach( Guid guid in m_exceptionGuids )
                    {
                        insertParam.Value = guid;
                        tmpTblCmd.ExecuteNonQuery();
                    }

                    // Call the actual stored procedure
                    if( PkgSvrAssignmentType.Individual == method )
                    {
                        if( PkgSvrSelectionFilter.Unassigned == m_currentFilter )
                        {
                            tmpTblCmd.CommandText = "spGetPkgSvrsForPkgSvrCtrl_Unassigned ";
                        }
                        else if( PkgSvrSelectionFilter.Assigned == m_currentFilter )
                        {
                            tmpTblCmd.CommandText = "spGetPkgSvrsForPkgSvrCtrl_Assigned ";
                        }
                        else
                        {
                            tmpTblCmd.CommandText = "spGetPkgSvrsForPkgSvrCtrl_All ";
                        }
                    }
                    else if( PkgSvrAssignmentType.Site == method )
                    {
                        if( PkgSvrSelectionFilter.Unassigned == m_currentFilter )
                        {
                            tmpTblCmd.CommandText = "spGetSitesForPkgSvrCtrl_Unassigned ";
                        }
                        else if( PkgSvrSelectionFilter.Assigned == m_currentFilter )
                        {
                            tmpTblCmd.CommandText = "spGetSitesForPkgSvrCtrl_Assigned ";
                        }
                        else
                        {
                            tmpTblCmd.CommandText = "spGetSitesForPkgSvrCtrl_All ";
                        }
                    }

                    tmpTblCmd.CommandType   = CommandType.StoredProcedure;
                    tmpTblCmd.Parameters.Clear();
                    // Any method other than Individual or Site leaves the insert text in place;
                    // BindGrid only passes Individual or Site.
                    tmpTblCmd.Parameters.AddWithValue( "@PackageGuid", m_packageGuid );
                    {
                        SqlDataAdapter adpTbl = (SqlDataAdapter)dbContext.CreateDataAdapter( tmpTblCmd );
                        adpTable                = new DataTable();
                        // The temp table is dropped only after Fill, because the procedure reads
                        // it during the fill.
                        adpTbl.Fill( adpTable );

                        // Now drop the temporary table
                        tmpTblCmd.CommandText       = "DROP TABLE #ExceptionGuids ";
                        tmpTblCmd.CommandType       = CommandType.Text;
                        tmpTblCmd.Parameters.Clear();
                        tmpTblCmd.ExecuteNonQuery();
                    }
                }
            }
            catch( Exception Ex )
            {
            	EventLog.ReportException( "Unable to retrieve the package server or site lists for PkgSvrSelectionCtrl", Ex );
                throw;
            }

            return adpTable;
        }
        #endregion
    }
}
