/*
 * Code-behind for a page whose designer setup binds lblHeading's Text to the "lblheading.text"
 * string of pageStrings, which loads its resources from a DefaultStrings manager built for the
 * Default type, with the binder's culture fixed to en-US.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.UI;
using System.Runtime.InteropServices;
using Brareza.Common.UI;
using Brareza.Common.UI.Components;
using System.Globalization;
using System.Resources;

namespace Brareza.TaskManagement.Web {
    [Guid("1a6feaa7-7d91-4349-985a-3bde25208531")]
    public class Default : BrarezaPage {
        protected DefaultStrings resMgr = new DefaultStrings();
        protected Label lblHeading;
        protected Brareza.Common.UI.Components.StringLocalizationBinder stringLocalizationBinder;
        protected Brareza.Common.UI.Components.PageStringLocalization pageStrings;
        protected HtmlForm Form1;

        #region Web Designer generated code
        override protected void OnInit(EventArgs args) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so that the Init and Load handlers it
            // attaches are already in place when base.OnInit raises Init.
            base.OnInit(args);
        }

        /// <summary>
        /// The binder is created in the components container, added to it and rooted at this page
        /// before pageStrings loads from resMgr, so the "pageStrings" and "lblHeading" names in the
        /// binding refer to members of this page.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            stringLocalizationBinder = new Brareza.Common.UI.Components.StringLocalizationBinder( this.components );
            this.pageStrings = new Brareza.Common.UI.Components.PageStringLocalization();
            this.stringLocalizationBinder.Culture = new CultureInfo( "en-US" );
            this.stringLocalizationBinder.LocalizationBindings.Add( new Brareza.Common.UI.LocalizationBinding( "lblHeading", "Text", "pageStrings", "lblheading.text" ) );
            this.stringLocalizationBinder.Name = "stringLocalizationBinder";
            this.components.Add( this.stringLocalizationBinder, "stringLocalizationBinder" );
            this.stringLocalizationBinder.SetRootComponent( this );

            this.components.Add(this.pageStrings, "pageStrings");
            this.pageStrings.LoadResources(this.resMgr);

            this.Load += new EventHandler( this.Page_Load );
            this.Init += new EventHandler( this.Page_Init );

        }
        #endregion

        private void Page_Init( object sender, EventArgs args ) {

        }
        private void Page_Load( object sender, EventArgs args ) {

        }

        #region resource manager
        protected class DefaultStrings : BrarezaResourceManager {
            public DefaultStrings() : base( typeof( Default ) ) {
            }

            public String LBLHEADING_TEXT {
                get {
                    return GetString("pageStrings.ls.lblheading.text");
                }
            }
        }

        #endregion

        #region helpers
        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
        #endregion
    }
}
