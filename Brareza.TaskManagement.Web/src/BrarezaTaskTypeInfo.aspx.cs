/*
 * Shows an information page for the item named by the ItemGuid query value, with localized help
 * text and a link to the RoleSecManager page for that item. OnInit sets up the localization
 * components, loads the item and hands its Guid to the page-title and breadcrumb providers before
 * the base initialization runs. OnLoad then ensures the controls exist and fills the help label,
 * the link and the help control. Strings come from the nested resource manager, which resolves its
 * keys against this page's type.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.Web
{
    using System.Diagnostics.CodeAnalysis;

    using Brareza.NS.ItemManagement;
    using Brareza.NS.UI.DataProviders;
    using Brareza.TaskManagement.Constants;
    using Brareza.TaskManagement.UI;

    [Guid("250a7d54-c026-49c9-8b24-38f9767acaa7")]
    public class BrarezaTaskTypeInfo : BrarezaPageInstanceCachePage
    {
        #region Controls

        protected Brareza.Common.UI.Components.StringLocalizationBinder stringLocalizationBinder;
        protected Brareza.Common.UI.Components.PageStringLocalization pageStrings;
        protected IItem m_config;
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;
        protected Brareza.WebControls.HelpControl m_helpCtrl;
        protected Brareza.NS.UI.Controls.PageTitleTreeHookupControl pageTitleTreeHookupControl;
        protected Brareza.WebControls.VirtualWindowManagerControl windowManager;
        protected Brareza.WebControls.BreadCrumbControl m_breadCrumbCtrl;
        protected Brareza.WebControls.PageTitleControl m_pageTitleCtrl;
        protected System.Web.UI.WebControls.Label m_Help;
        protected System.Web.UI.WebControls.HyperLink m_Link;

        #endregion

        protected Guid ItemGuid
        {
            // new Guid throws when the query value is missing or is not a valid Guid.
            get { return new Guid( Request.QueryString[ "ItemGuid" ] ); }
        }

        protected override void OnInit( EventArgs args )
        {
            InitializeComponent();
            // Done before base.OnInit, so the item is loaded and both providers are assigned
            // before the base page's Init work runs.
            m_config = Brareza.NS.ItemManagement.Item.GetItem( this.ItemGuid );
            m_pageTitleCtrl.DataProvider = new NSPageTitleProvider( m_config.Guid );
            m_breadCrumbCtrl.DataProvider = new NSBreadCrumbProvider( m_config.Guid );

            base.OnInit( args );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.stringLocalizationBinder = new Brareza.Common.UI.Components.StringLocalizationBinder( this.components );
            this.pageStrings = new Brareza.Common.UI.Components.PageStringLocalization();

            // 
            // stringLocalizationBinder
            // 
            this.stringLocalizationBinder.Culture = new System.Globalization.CultureInfo( "en-US" );
            this.stringLocalizationBinder.LocalizationBindings.Add( new Brareza.Common.UI.LocalizationBinding( "m_Heading", "Text", "pageStrings", "lblheading.text" ) );
            this.stringLocalizationBinder.Name = "stringLocalizationBinder";
            this.components.Add( this.stringLocalizationBinder, "stringLocalizationBinder" );
            this.stringLocalizationBinder.SetRootComponent( this );
            // 
            // pageStrings
            // 
            this.components.Add( this.pageStrings, "pageStrings" );
            this.pageStrings.LoadResources( this.resMgr );
        }

        [ SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is the standard use for a helper method" ) ]
        protected void InitializeControls()
        {
            m_Help.Text = resMgr.HELP_TEXT;
            m_Link.Text = resMgr.LINK_TEXT;
            // The item Guid goes into the query string in its default hyphenated form, and
            // srmview=allitem is fixed.
            m_Link.NavigateUrl = string.Format( "/Brareza/NS/RoleSecMgr/RoleSecManager.aspx?ItemGuid={0}&srmview=allitem", this.ItemGuid.ToString() );

            // The help page ID is the same Guid as this class's Guid attribute, wrapped in braces.
            this.m_helpCtrl.PageID = "{" + new Guid( "250a7d54-c026-49c9-8b24-38f9767acaa7" ).ToString() + "}";
            this.m_helpCtrl.ProductID = Constants.Guids.Product.ToString();
        }

        protected override void OnLoad( System.EventArgs e )
        {
            base.OnLoad( e );
            // Runs after base.OnLoad and before InitializeControls, so the labels and link exist
            // before their text is set.
            this.EnsureChildControls();

            InitializeControls();
        }

        /// <summary>
        /// Typed accessors for this page's localized strings, looked up against the
        /// BrarezaTaskTypeInfo type.
        /// </summary>
        protected class BrarezaTaskTypeInfoStrings : Brareza.NS.Utilities.BrarezaResourceManager
        {
            public string PAGETITLE
            {
                get { return this.GetString( "m_pageStrings.ls.pagetitle" ); }
            }

            public string HELP_TEXT
            {
                get { return this.GetString( "pageStrings.ls.help.text" ); }
            }

            public string LINK_TEXT
            {
                get { return this.GetString( "pageStrings.ls.link.text" ); }
            }

            /// <summary>
            /// The base gets the page type rather than this nested type, so keys resolve against
            /// the page's resources.
            /// </summary>
            public BrarezaTaskTypeInfoStrings()
                : base( typeof( BrarezaTaskTypeInfo ) )
            {
            }
        }

        /// <summary>
        /// As a field initializer it runs before OnInit, so it is ready when InitializeComponent
        /// passes it to pageStrings.LoadResources.
        /// </summary>
        protected BrarezaTaskTypeInfoStrings resMgr = new BrarezaTaskTypeInfoStrings();
        private IContainer components = new Container();
    }
}
