/*
 * Abstract server control that shows the current selection as a link plus an edit icon, opens a
 * client-side selector dialog hosted in a CustomSelectorWrapper, and turns the user's choice back
 * into a GUID collection on postback. Subclasses supply the dialog plugin type and its serialized
 * state, which are read only in CreateChildControls. In the browser, the registered script writes
 * the chosen GUIDs, comma-joined, into a hidden field and posts back. RaisePostBackEvent converts
 * that text to XML stored in ViewState, and PickerApplied parses it, replaces the selection and
 * raises Change when it differs. Display settings and the selection persist across postbacks in a
 * positional ViewState array.
 */
using Brareza.AssetContractCommon.Interfaces;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.Resource;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    /// <summary>
    /// Summary description for BasePickerCtrl.
    /// </summary>
    [Guid("AE4A2071-171D-45b3-A42B-1A5B02CE630F")]
    public abstract class BasePickerCtrl : CompositeControl, IPostBackEventHandler
    {
        /// <summary>
        /// The dialog title, tooltip, error text and placeholder names all come from resources of
        /// BasePickerCtrl, whatever the derived type.
        /// </summary>
        private Brareza.NS.Utilities.BrarezaResourceManager resMgr = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(BasePickerCtrl));
        /// <summary>
        /// The constructor overwrites this with the localized "emptydisplay" string; it is shown
        /// when nothing is selected.
        /// </summary>
        protected string m_emptydisplay = "[unlocalized]";
        protected string m_imagedisplay = "edit16.png";
        /// <summary>
        /// The image URL is m_imagepath + m_imagedisplay with no separator added, so the path must
        /// end in a slash.
        /// </summary>
        protected string m_imagepath = "/Brareza/AssetContractCommon/Images/ResourceTypes/";
        /// <summary>
        /// At most this many names are listed; longer selections get a trailing " ...".
        /// </summary>
        protected int m_maxinlist = 3;
        protected bool m_showimage = true;
        protected int m_dialogwidth = 480;
        protected int m_dialogheight = 660;
        /// <summary>
        /// Created empty in the constructor, replaced wholesale by SelectedResources and
        /// PickerApplied, and round-tripped through ViewState slot 10.
        /// </summary>
        protected GuidCollection m_selected;
        protected bool m_isreadonly;
        protected Guid m_resourceTypeGuid = Guid.Empty;
        protected string m_DialogUrl;
        protected bool m_controlvisible = true;
        protected bool m_singleSelect = false;

        /// <summary>
        /// Controls invisible until needed.
        /// </summary>
        protected HyperLink m_linkText = new HyperLink();
        protected HyperLink m_linkButton = new HyperLink();
        /// <summary>
        /// Receives the comma-joined GUID text written by the client script before postback.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden m_hiddenReturnValue = new System.Web.UI.HtmlControls.HtmlInputHidden();
        /// <summary>
        /// Where user settings are stored.
        /// </summary>
        protected string m_UserSettingsKey = string.Empty;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
        public string NoResourceString
        {
            get { return m_emptydisplay; }
            set { m_emptydisplay = value; }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public GuidCollection SelectedResources
        {
            get { return m_selected; }
            set
            {
                EnsureChildControls();
                // The wrapper exists only after CreateChildControls, hence EnsureChildControls
                // first; the selection is rebuilt into a new GuidCollection from a Set<Guid>, and
                // the wrapper's list is cleared and refilled to match.
                m_selected = new GuidCollection(new Set<Guid>(value));
                m_customSelectorWrapper.ClearSelectedItems();
                Item resItem;
                foreach (Guid id in m_selected)
                {
                    resItem = null;
                    if (Item.TryGetItem<Item>(id, out resItem))
                    {
                        m_customSelectorWrapper.AddSelectedItem(resItem.Guid, resItem.Name);
                    }
                    else
                    {
                        // An unresolvable GUID stays selected and is listed under the localized
                        // "text_nonreadable" name.
                        m_customSelectorWrapper.AddSelectedItem(id, resMgr.GetString("text_nonreadable"));
                    }
                }
                // The value shouldn't throw off the user.
                // Reset selected value afterwards.
                m_hiddenReturnValue.Value = "";
            }
        }
        public bool IsReadOnly
        {
            get { return m_isreadonly; }
            set
            {
                // base.Enabled is set rather than this.Enabled, because the override below calls
                // back into IsReadOnly and would recurse without end.
                m_isreadonly = value;
                // Disable the hyperlinks.
                base.Enabled = !m_isreadonly;
            }
        }

        /// <summary>
        /// Enabled is just the inverse of IsReadOnly and ignores base.Enabled: Enabled = false sets
        /// IsReadOnly = true, which sets base.Enabled = false, which CreateChildControls copies
        /// onto both links.
        /// </summary>
        public override bool Enabled
        {
            get { return !IsReadOnly; }
            set { IsReadOnly = !value; }
        }

        public bool EditButtonVisible
        {
            get { return m_showimage; }
            set { m_showimage = value; }
        }
        public int DialogWidth
        {
            get { return m_dialogwidth; }
            set { m_dialogwidth = value; }
        }
        public int DialogHeight
        {
            get { return m_dialogheight; }
            set { m_dialogheight = value; }
        }

        public string ImageDisplay
        {
            get { return m_imagedisplay; }
            set { m_imagedisplay = value; }
        }
        public string ImagePath
        {
            get { return m_imagepath; }
            set { m_imagepath = value; }
        }
        /// <summary>
        /// When false, CreateChildControls builds no link table and OnPreRender adds no click
        /// handlers, but the wrapper, hidden field and script are still emitted, so
        /// GetFunctionCallScript can still open the dialog.
        /// </summary>
        public bool ControlVisible
        {
            get { return m_controlvisible; }
            set { m_controlvisible = value; }
        }

        /// <summary>
        /// Gets whatever was last written to the hidden field.
        /// </summary>
        [
            DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),
            Browsable( false )
        ]
        public string ReturnValue
        {
            get
            {
                // Stored under a key prefixed with UniqueID; returns an empty string until
                // RaisePostBackEvent sets it.
                object val = ViewState[ UniqueID + "ReturnValue" ];
                if ( val != null )
                {
                    return ( string ) val;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState[ UniqueID + "ReturnValue" ] = value;
            }
        }


        public bool SingleSelect
        {
            get
            {
                return m_singleSelect;
            }
            set
            {
                m_singleSelect = value;
            }
        }

        public string UserSettingsKey
        {
            set { m_UserSettingsKey = value; }
        }

        /// <summary>
        /// Field that stores the code that executes client side before we pass on the 'ok'
        /// </summary>
        private string m_ClientSideOnOkClick;

        /// <summary>
        /// Code that's executed client side before we pass on the 'ok'
        /// </summary>
        public virtual string ClientSideOnOkClickBeforeReturn
        {
            get { return m_ClientSideOnOkClick; }
            // Inserted verbatim as placeholder {4} inside the generated OK handler, ahead of the
            // return call, so it must be complete JavaScript statements; null formats as nothing.
            set { m_ClientSideOnOkClick = value; }
        }


        protected BasePickerCtrl() : base()
        {
            m_emptydisplay = resMgr.GetString( "emptydisplay" );
            // Never null after construction, which SelectedResourceString and PickerApplied rely
            // on.
            m_selected = new GuidCollection();
        }

        /// <summary>
        /// Script registered with the page to show the dialog.
        /// </summary>
        private string m_loadScript = @"
			<script lang='javascript'>
			<!--
		
			// Argument 0 control ID
			// Argument 1 CustomSelectorControl ClientID
            // Argument 2 the postback string
			// Argument 3 m_hiddenReturnValue ID
            // Argument 4 public client side ok click jScript Function

            var {0}_windowCloseFunction = null;
			var {0}_FunctionSaved = false;

			function {0}_OpenModal() {{		
                try {{ EGC_hideAllGrids(); }} catch(e) {{}} // hide any active X grids on the page to prevent submarining	                
                {1}.show(); 

                // intercept the onclick for the close button
				if ({0}_FunctionSaved == false)
				{{
	                {0}_windowCloseFunction = {1}._windowInstance.closeButton.onclick;
					{0}_FunctionSaved = true;
				}}
                {1}._windowInstance.closeButton.onclick = {0}_WindowClose;
            }}

            function {0}_WindowClose()
            {{
               {1}._windowInstance.closeButton.onclick = {0}_windowCloseFunction; // reset the button onclick so we don't have recusion problems next time around
               if ({0}_windowCloseFunction != null) 
                   {0}_windowCloseFunction();	                
                try {{ EGC_showAllHiddenGrids(); }} catch(e) {{}}		                
            }}

            
            function {0}_ClientSideOkClicked()
            {{
                {4}
                {0}_ReturnSelection();
            }}

            function {0}_ReturnSelection()
            {{        
                try {{ EGC_showAllHiddenGrids(); }} catch(e) {{}}	                
                if( {1} != null ) 
                {{                    
                    var obj = document.getElementById(""{3}"");
					if ( obj != null)
					{{
						obj.value = {1}.selectedGuids;                        
                        if({1}.selectedGuids[0] == '{{00000000-0000-0000-0000-000000000000}}')
                        {{							                            
                            alert('{5}');                            
                        }}
                        {2};                            
					}}
                }}
            }}

            function {0}_CancelSelection()
            {{        
                try {{ EGC_showAllHiddenGrids(); }} catch(e) {{}}		                
            }}
			// -->
			</script>";
        /// <summary>
        /// Client script template for the dialog.
        /// </summary>
        protected string LoadScript
        {
            // The template goes through string.Format in OnPreRender, so every literal brace is
            // doubled; a single brace added to the JavaScript would throw FormatException. {0} is
            // this ClientID, {1} the wrapper ClientID, {2} the postback reference, {3} the hidden
            // field ClientID, {4} ClientSideOnOkClickBeforeReturn, {5} the localized error text.
            // OpenModal saves the close button's original handler once and swaps in WindowClose,
            // which restores and calls it. ReturnSelection copies selectedGuids into the hidden
            // field and runs the postback.
            get { return m_loadScript; }
            // A replacement template must keep the same placeholders and the same brace escaping.
            set { m_loadScript = value; }
        }

        /// <summary>
        /// Null until CreateChildControls runs; the members that use it call EnsureChildControls
        /// first or run after OnLoad has.
        /// </summary>
        private CustomSelectorWrapper m_customSelectorWrapper;

        protected abstract Type CustomSelectorPluginType
        {
            get;
        }

        protected abstract string CustomSelectorPluginStateString
        {
            get;
        }

        public string GetFunctionCallScript()
        {
            EnsureChildControls();
            // With ClientID "ctl00_Picker1" this returns "ctl00_Picker1_OpenModal()", the function
            // defined by the registered script.
            string functionName = string.Format("{0}_OpenModal()", this.ClientID); // call a universal modal function picker for all pickers
            return functionName;
        }


        /// <summary>
        /// Creates the actual hyperlink to pop up the window.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps repeated calls from adding duplicate children.
            Controls.Clear();

            base.CreateChildControls();

            // Create the selection controller
            m_customSelectorWrapper = new CustomSelectorWrapper();
            // A fixed ID under this naming container makes the wrapper's ClientID unique per
            // picker, which the script uses as {1}.
            m_customSelectorWrapper.ID = "csw";
            m_customSelectorWrapper.Title = resMgr.GetString( "Title" );
            m_customSelectorWrapper.PluginType = CustomSelectorPluginType;
            // Single-select turns off both the picklist and multiple selection.
            m_customSelectorWrapper.UsePicklist = !SingleSelect;
            m_customSelectorWrapper.AllowMultipleSelect = !SingleSelect;
            // The derived state string is captured here once; later changes to the settings it is
            // built from do not reach the wrapper.
            m_customSelectorWrapper.PluginStateString = CustomSelectorPluginStateString;
            m_customSelectorWrapper.ClearDataCacheOnLoad = true;
            this.Controls.Add( m_customSelectorWrapper );

            // Create the text display
            System.Web.UI.WebControls.Table table = new System.Web.UI.WebControls.Table();
            TableRow tRow = new TableRow();
            TableCell tCell = new TableCell();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            tRow.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;

            if ( m_controlvisible )
            {
                m_linkText.ID = "EditLink";
                // Placeholder text only; Render replaces it with the current selection.
                m_linkText.Text = m_emptydisplay + "&nbsp;";
                m_linkText.Enabled = base.Enabled;
                m_linkText.Visible = true;
                // The HyperLink fields are reused across calls, so any earlier href is removed
                // before "#" is added; the dialog is opened by the onclick added in OnPreRender.
                if ( m_linkText.Attributes[ "href" ] != null )
                {
                    m_linkText.Attributes.Remove( "href" );
                }
                m_linkText.Attributes.Add( "href", "#" );
                
                tCell.Controls.Add( m_linkText );
                tRow.Cells.Add( tCell );

                tCell = new TableCell();
                // Create an image to pop up a window
                System.Web.UI.WebControls.Image im = new System.Web.UI.WebControls.Image();
                im.ID = "EditImage";
                im.BorderWidth = 0;
                im.ToolTip = resMgr.GetString( "editimagetooltip" );
                im.AlternateText = "";
                // With the defaults this yields
                // "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png".
                im.ImageUrl = m_imagepath + m_imagedisplay;
                m_linkButton.Enabled = base.Enabled;
                m_linkButton.ID = "EditButton";
                m_linkButton.Controls.Add( im );
                if ( m_linkButton.Attributes[ "href" ] != null )
                {
                    m_linkButton.Attributes.Remove( "href" );
                }
                m_linkButton.Attributes.Add( "href", "#" );
                if ( !m_showimage )
                {
                    m_linkButton.Visible = false;
                }
                tCell.Controls.Add( m_linkButton );
                tRow.Cells.Add( tCell );

                table.Rows.Add( tRow );
                Controls.Add( table );
            }
            // Always added, even when ControlVisible is false, because the script writes the
            // selection into it by its ClientID.
            m_hiddenReturnValue.ID = "ReturnValue";
            Controls.Add( m_hiddenReturnValue );

            ChildControlsCreated = true;
        }

        public event EventHandler Change;
        /// <summary>
        /// Only PickerApplied calls this, only when the parsed selection differs, and it passes
        /// null for e.
        /// </summary>
        protected void OnChange( object sender, EventArgs e )
        {
            if ( Change != null )
            {
                Change( sender, e );
            }
        }
        protected override void OnLoad( EventArgs e )
        {
            // Sets no-cache headers and ensures the child controls exist before postback events
            // run against the wrapper.
            NoCache();
            EnsureChildControls();
            base.OnLoad( e );
        }
        /// <summary>
        /// Refreshes the selection text before drawing.
        /// </summary>
        /// <param name="output"></param>
        protected override void Render( HtmlTextWriter output )
        {
            try
            {
                // At design time only a bracketed ID is drawn.
                if ( Page.Site != null && Page.Site.DesignMode )
                {
                    output.Write( string.Format( "<a href=\"\">[{0}]</a>", ID ) );
                }
                else
                {
                    // Recomputed at render time so the text reflects any selection applied during
                    // postback events.
                    m_linkText.Text = SelectedResourceString();
                    base.Render( output );
                }
            }
            catch ( Exception ex )
            {
                throw new BrireRenException( "Failed to render the control.", ex );
            }
        }

        protected override void OnPreRender( EventArgs e )
        {
            try
            {
                string functionCallScript; // the JScript to be called.

                if ( m_controlvisible )
                {
                    functionCallScript = GetFunctionCallScript();

                    m_linkText.Attributes.Add("onclick", functionCallScript);
                    m_linkButton.Attributes.Add( "onclick", functionCallScript );
                }
                // These names match functions in the script template; the wrapper calls them when
                // OK or Cancel is clicked.
                m_customSelectorWrapper.ClientSideOnOkClick = string.Format( "{0}_ClientSideOkClicked", ClientID );
                m_customSelectorWrapper.ClientSideOnCancelClick = string.Format( "{0}_CancelSelection", ClientID );

                // Register this client side call
                string postback = Page.ClientScript.GetPostBackEventReference(this, "selectresource");                
                // The postback carries the argument "selectresource", but RaisePostBackEvent
                // ignores it and reads the hidden field instead.
                string javaScriptClosingBlock = string.Format( LoadScript, ClientID, m_customSelectorWrapper.ClientID, postback, m_hiddenReturnValue.ClientID, ClientSideOnOkClickBeforeReturn, resMgr.GetString( "err_IncorrectSelectionMade" ) );
                // The key UniqueID + "_LoadScript" gives each picker its own block; registering
                // the same type and key again is ignored.
                Page.ClientScript.RegisterClientScriptBlock( typeof( string ), UniqueID + "_LoadScript", javaScriptClosingBlock );

                Page.RegisterRequiresRaiseEvent( this );
            }
            catch ( Exception ex )
            {
                throw new BrireRenException( "Failed to render the client side script to show the modal dialog.", ex );
            }
            base.OnPreRender( e );
        }

        protected string SelectedResourceString()
        {
            StringBuilder newDisplay = new StringBuilder();

            if ( m_selected == null || m_selected.Count == 0 )
            {
                newDisplay.Append( m_emptydisplay );
            }
            else
            {
                ArrayList resources = new ArrayList();
                int iNum = 0;
                // The inner loop stops at the limit, so this runs once: with five selected and a
                // limit of 3 it collects three names, 3 < 3 fails, and the text becomes "A, B, C
                // ...&nbsp;"; with two selected it becomes "A, B&nbsp;".
                while ( resources.Count < m_maxinlist && resources.Count < m_selected.Count )
                {
                    if ( iNum >= m_selected.Count )
                    {
                        break;
                    }
                    try
                    {
                        foreach ( Guid guid in m_selected )
                        {
                            // An item that cannot be resolved is listed under a localized
                            // placeholder name instead of stopping the render.
                            Item resItem;
                            resources.Add( Item.TryGetItem<Item>( guid, out resItem ) ? resItem.Name : resMgr.GetString( "text_nonreadable" ) );
                            if ( resources.Count >= m_maxinlist )
                            {
                                break;
                            }
                        }
                    }
                    catch ( Exception ex )
                    {
                        throw new BrireRenException( "Failed to get the names of the selected collections.", ex );
                    }
                }
                {
                    int iResNum = 0;
                    string sep = string.Empty;
                    foreach ( string name in resources )
                    {
                        if ( iResNum >= m_maxinlist )
                        {
                            break;
                        }
                        else
                        {
                            newDisplay.Append( sep );
                            // Names are HTML-encoded because the link text is written as HTML,
                            // which the appended &nbsp; also relies on.
                            newDisplay.Append( System.Web.HttpUtility.HtmlEncode( name ) );
                            sep = ", ";
                            iResNum++;
                        }
                    }
                }
                // The ellipsis depends on the total selection count, not on how many names were
                // listed.
                if ( m_selected.Count > m_maxinlist )
                {
                    newDisplay.Append( " ...&nbsp;" );
                }
                else
                {
                    newDisplay.Append( "&nbsp;" );
                }
            }
            return newDisplay.ToString();
        }

        protected virtual void PickerApplied( object sender, EventArgs e )
        {
            try
            {
                bool fireChangeValue = false;
                // An empty ReturnValue (nothing posted, or ConvertToXml failed) leaves the
                // selection unchanged.
                if ( ReturnValue != "" )
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser fetches no external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.LoadXml( ReturnValue );
                    GuidCollectionUnique temp = new GuidCollectionUnique();
                    XmlNodeList nl = doc.SelectNodes( "//Item" );
                    // The expected input looks like "<Items><Item guid='...' /></Items>"; each
                    // Item needs a guid attribute, and an empty Items element yields an empty set
                    // that clears the selection.
                    if ( nl != null && nl.Count > 0 && nl[ 0 ].Attributes.Count > 0 )
                    {
                        foreach ( XmlNode node in nl )
                        {
                            temp.Add( new Guid( node.Attributes[ "guid" ].Value ) );
                        }
                    }
                    // The comparison must happen before m_selected is overwritten, or no change
                    // would ever be seen.
                    if ( !m_selected.Equals( temp ) )
                    {
                        fireChangeValue = true;
                    }
                    m_selected = temp;
                    // Going through the property refills the wrapper's list and clears the hidden
                    // field.
                    SelectedResources = m_selected;
                    if ( fireChangeValue )
                    {
                        OnChange( sender, null );
                    }
                }
            }
            catch ( Exception ex )
            {
                throw new BrireRenException( "Failed to apply the changes made from applying the dialog.", ex );
            }
        }


        protected override void LoadViewState(object savedState)
        {
            // Each index must match the one SaveViewState uses; a null slot leaves the current
            // field value, and ReturnValue lives inside the base state in slot 0.
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                if (state[0] != null)
                {
                    base.LoadViewState(state[0]);
                }
                if (state[1] != null)
                {
                    m_emptydisplay = (string)state[1];
                }
                if (state[2] != null)
                {
                    m_imagedisplay = (string)state[2];
                }
                if (state[3] != null)
                {
                    m_imagepath = (string)state[3];
                }
                if (state[4] != null)
                {
                    m_DialogUrl = (string)state[4];
                }

                if (state[5] != null)
                {
                    m_dialogwidth = (int)state[5];
                }
                if (state[6] != null)
                {
                    m_dialogheight = (int)state[6];
                }
                if (state[7] != null)
                {
                    m_showimage = (bool)state[7];
                }
                if (state[8] != null)
                {
                    m_maxinlist = (int)state[8];
                }
                if (state[9] != null)
                {
                    m_isreadonly = (bool)state[9];
                }
                if (state[10] != null)
                {
                    // Only the field is restored; the wrapper's list is refilled only when
                    // SelectedResources is assigned.
                    m_selected = (GuidCollection)state[10];
                }
                if (state[11] != null)
                {
                    m_controlvisible = (bool)state[11];
                }
                if (state[12] != null)
                {
                    m_resourceTypeGuid = (Guid)state[12];
                }
                if (state[13] != null)
                {
                    m_singleSelect = (bool)state[13];
                }
            }
        }

        protected override object SaveViewState()
        {
            // Any new entry needs the same index in LoadViewState.
            object[] state = new object[15];
            state[0] = base.SaveViewState();
            state[1] = m_emptydisplay;
            state[2] = m_imagedisplay;
            state[3] = m_imagepath;
            state[4] = m_DialogUrl;
            state[5] = m_dialogwidth;
            state[6] = m_dialogheight;
            state[7] = m_showimage;
            state[8] = m_maxinlist;
            state[9] = m_isreadonly;
            state[10] = m_selected;
            state[11] = m_controlvisible;
            state[12] = m_resourceTypeGuid;
            state[13] = m_singleSelect;
            return state;
        }

        protected void NoCache()
        {
            // These headers ask browsers and proxies not to cache the page, so an old copy with a
            // stale selection is not shown.
            Page.Response.Expires = 0;
            Page.Response.ExpiresAbsolute = DateTime.Now;
            Page.Response.AddHeader( "Pragma", "no-cache" );
            Page.Response.AddHeader( "Cache-control", "private" );
            Page.Response.CacheControl = "no-cache";
        }

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent( string eventArgument )
        {
            // This holds the comma-joined text of the wrapper's selectedGuids array, written by
            // the client ReturnSelection function.
            string strReturnValue = m_hiddenReturnValue.Value;
            if ( strReturnValue != null )
            {
                // The XML is stored in ViewState, then PickerApplied parses it.
                string strReturnValueXml = ConvertToXml( strReturnValue );
                ReturnValue = strReturnValueXml;
            }
            // since we've gotten this far, we're guaranteed to have selected a group now - apply it
            PickerApplied( this, new EventArgs() );
        }

        #endregion

        private string ConvertToXml( string strReturnValue )
        {
            string strXML = "";
            try
            {
                // "{a},{b}" splits into two entries; an empty string splits into one empty entry.
                string[] guids = strReturnValue.Split( ',' );
                StringWriter writer = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter( writer );
                bool firstOnly = false;
                // In single-select mode only the first GUID is written.
                if ( SingleSelect )
                {
                    firstOnly = true;
                }

                xmlWriter.WriteStartElement( "Items" );
                // For empty input no Item is written, giving an empty Items element, which
                // PickerApplied turns into an empty selection.
                if ( guids.Length > 0 && guids[ 0 ] != String.Empty )
                {
                    foreach ( string guid in guids )
                    {
                        xmlWriter.WriteStartElement( "Item" );
                        // A malformed GUID throws here; the catch below logs it and returns "", so
                        // PickerApplied leaves the selection unchanged.
                        Guid convGuid = new Guid( guid );
                        xmlWriter.WriteStartAttribute( "guid", "" );
                        // Guid.ToString writes the hyphenated form without braces, whatever format
                        // the input had.
                        xmlWriter.WriteString( convGuid.ToString() );
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteEndElement();
                        if ( firstOnly )
                        {
                            break;
                        }
                    }
                }
                xmlWriter.WriteEndElement();

                // no double quotes
                strXML = writer.ToString();
                // The result looks like "<Items><Item guid='...' /></Items>".
                strXML = strXML.Replace( "\"", "'" );

                xmlWriter.Close();
            }
            catch ( Exception ex )
            {
                // After logging, the method returns an empty string.
                EventLog.ReportException( "error", ex );
            }
            return strXML;
        }
    }
}
