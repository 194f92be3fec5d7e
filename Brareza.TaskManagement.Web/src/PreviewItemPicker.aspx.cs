/*
 * Dialog page hosting an item picker that is set up entirely from request parameters. Each
 * property parses its parameter again on every access, and most fall back to an empty or default
 * value when it is absent. CreateChildControls copies these onto the picker and wires the OK and
 * Cancel buttons to client script. OnInit installs InfoProvider for callbacks, so the client can
 * ask whether the chosen items match the class filter, and OnLoad sets the title from a string
 * resource.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Text;
using Brareza.TaskManagement.Common;
using System.Runtime.InteropServices;
using Brareza.WebControls;

using Brareza.NS.UI;
using System.Data;
using Brareza.NS;
using Brareza.TaskManagement.UI.Controls;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;

using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.UI.XmlCallback;
using System.Linq;
using Brareza.NS.UI.DataProviders;


namespace Brareza.TaskManagement.Web
{
    /// <summary>
    /// Preview item picker.
    /// </summary>
    [Guid( "a205bf1d-3c81-481c-b21a-e00f487c0181" )]
    public class PreviewItemPicker : UI.BrarezaPageInstanceCachePage
    {
        #region Html Controls and other variables

        protected HtmlForm mainForm;
        protected SectionLayoutControl m_pageLayout;
        protected DialogTitleControl m_dialogTitle;
        protected PreviewItemPickerControl m_picker;
        protected DialogBannerBottomControl m_dialogBottom;
        protected CallbackControl ctlPageCallback;

        #endregion 

        #region Properties and Initialization
        
        protected Guid[] RequiredPermissions { get
        {
            return TextParsing.ParseGuidListPlain( Page.Request.Params["requiredPermissions"], ',' );
        }}

        /// <summary>
        /// Pairs the two lists by position: rootItemGuids=a,b with rootTreeGuids=t1,t2 gives (t1,a)
        /// and (t2,b). Lists of different lengths throw.
        /// </summary>
        protected List<TreeAndItemPair> RootItems
        {
            get
            {
                Guid[] rootItems = TextParsing.ParseGuidListPlain( Page.Request.Params[ "rootItemGuids" ], ',' );
                Guid[] rootTrees = TextParsing.ParseGuidListPlain( Page.Request.Params[ "rootTreeGuids" ], ',' );

                if ( rootItems.Length != rootTrees.Length )
                {
                    throw new Exception( "Must supply an equal number of tree guids and root item guids" );
                }

                List<TreeAndItemPair> allDetails = new List<TreeAndItemPair>( rootItems.Length );

                for ( int i = 0; i < rootItems.Length; i++ )
                {
                    allDetails.Add( new TreeAndItemPair( new NSTreeGuid( rootTrees[ i ] ), new NSItemGuid( rootItems[ i ] ) ) );
                }

                return allDetails;
            }
        }

        /// <summary>
        /// Gives the empty item when the parameter is absent or empty.
        /// </summary>
        protected NSItemGuid ItemGuid
        {
            get
            {
                string rawItemGuid = Page.Request.Params[ "ItemGuid" ];

                if ( string.IsNullOrEmpty( rawItemGuid ) )
                    return NSItemGuid.EmptyItem;

                return new NSItemGuid( rawItemGuid );
            }
        }

        /// <summary>
        /// Without a baseClassFilter parameter, the literal class guid here is used.
        /// </summary>
        protected Guid BaseClassFilter { get
        {
            string guidStringBaseClassFilter = Page.Request.Params[ "baseClassFilter" ];

            if ( string.IsNullOrEmpty( guidStringBaseClassFilter ) )
                return new Guid( "23502311-8884-4c4f-b768-f2112d0c0748" );

            return new Guid( guidStringBaseClassFilter );
        }}

        /// <summary>
        /// Gives the empty interface guid when the parameter is absent or empty.
        /// </summary>
        protected NSInterfaceGuid IncludeInterface
        {
            get
            {
                string rawIncludeInterface = Page.Request.Params[ "includeInterface" ];

                if ( string.IsNullOrEmpty( rawIncludeInterface ) )
                    return NSInterfaceGuid.EmptyInterface;

                return new NSInterfaceGuid( rawIncludeInterface );
            }
        }

        /// <summary>
        /// Reads the excludeInterface parameter; like IncludeInterface, it gives the empty
        /// interface when that parameter is absent.
        /// </summary>
        protected NSInterfaceGuid ExcludeInterface
        {
            get
            {
                string rawIncludeInterface = Page.Request.Params[ "excludeInterface" ];

                if ( string.IsNullOrEmpty( rawIncludeInterface ) )
                    return NSInterfaceGuid.EmptyInterface;

                return new NSInterfaceGuid( rawIncludeInterface );
            }
        }

        /// <summary>
        /// OnLoad uses this guid with the "title" key to look up the dialog title.
        /// </summary>
        protected Guid TitleStringGuid
        {
            get
            {
                string titleStringGuid = Page.Request.Params["titleStringGuid"];

                if ( string.IsNullOrEmpty( titleStringGuid ) )
                    return new Guid("a213a22f-a3f7-462b-8463-264d3cc99fae"); // This is the guid of the Select Package string, so this should be the backup, should we not be given one

                return new Guid(titleStringGuid);
            }
        }

        protected NSItemGuid SelectedNodeGuid
        {
            get
            {
                string raw = Page.Request.Params["selectedNodeGuid"];

                if ( string.IsNullOrEmpty( raw ) ) 
                    return NSItemGuid.EmptyItem;

                return new NSItemGuid( raw );
            }
        }

        /// <summary>
        /// Read from the query string only, unlike the other settings, which come from
        /// Request.Params.
        /// </summary>
        private bool MultiselectAllowed
        {
            get
            {
                return BoolOps.Str2Bool( Request.QueryString["multiselect"] ); 
            }
        }

        /// <summary>
        /// Runs after the base class builds its controls. A selected item is passed on only when
        /// one was requested, so otherwise the picker keeps its own default.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            m_picker.RootFolders = this.RootItems;
            m_picker.BaseClassGuid = new NSClassGuid( this.BaseClassFilter );
            m_picker.RequiredPermissions = this.RequiredPermissions;
            m_picker.IncludeInterface = this.IncludeInterface;
            m_picker.ExcludeInterface = this.ExcludeInterface;
            m_picker.ItemGuid = this.ItemGuid;
            m_picker.MultiselectAllowed = this.MultiselectAllowed;
            
            if ( !SelectedNodeGuid.IsEmpty() )
            {
                m_picker.SelectedItemGuid = SelectedNodeGuid;
            }
            
            // OK runs pageOkClick and returns false so no postback happens. Cancel closes the
            // dialog and passes back an XML-escaped result marked canceled.
            m_dialogBottom.ConfirmationControl.ButtonOK.ClientSideOnClick = "pageOkClick(); return false;";
            m_dialogBottom.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow('" + Escaping.Escape( @"<dialog result=""canceled""/>", EscapeFor.Xml ) + "');";
        }

        /// <summary>
        /// Server side of the page callback. It answers the string "true" or "false".
        /// </summary>
        internal class InfoProvider : IProvider
        {
            [CallbackControlPermissible(true)]
            public string ValidateItems(string sBaseClassGuid, string sItemGuids)
            {
                // Both arguments are comma-separated guid lists. The data layer returns the item
                // guids that pass the non-resource and class filter, and the answer is "true" only
                // when it returns as many guids as were submitted.
                List<Guid> guids = GuidOps.SplitAsList(sItemGuids, true, ',');
                List<Guid> baseClassFilter = GuidOps.SplitAsList(sBaseClassGuid, true, ',');
                bool retValue = false;

                Set<Guid> goodGuids = Brareza.NS.DataAccessLayer.DataAccessLayer<Brareza.NS.ItemManagement.DataAccessLayer.ItemHelperDal>.Instance.spFilterNonResourceItemGuidsByClassGuidsICollection(guids, baseClassFilter, true);

                if (goodGuids.Count == guids.Count)
                {
                    retValue = true;
                }

                if (!retValue)
                {
                    return "false";
                }

                return "true";
            }
        }
        
        /// <summary>
        /// The provider is attached once the base initialization has run, so callbacks on this
        /// request can use it.
        /// </summary>
        protected override void OnInit( EventArgs e )
        {
            base.OnInit( e );

            this.ctlPageCallback.DataProvider = new InfoProvider();
        }
        
        /// <summary>
        /// EnsureChildControls makes sure the picker is configured before ShowSearch and the title
        /// are set.
        /// </summary>
        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );
            this.EnsureChildControls();

            m_dialogTitle.Text = StringManager.GetString( TitleStringGuid, "title" );
            m_picker.ShowSearch = true;
        }
        
        #endregion 
    }
}
