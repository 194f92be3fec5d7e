/*
 * Page whose only behavior is localizing lblHeading: OnInit builds a binder that maps
 * lblHeading.Text to the lblheading.text key in pageStrings, whose resources load from the base
 * type of the runtime page class, which is this class for a compiled .aspx. Page_Init and
 * Page_Load are wired but empty.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Brareza.NS.UI;

namespace Brareza.TaskManagement.Web.ClientTask
{
    [Guid( "c0661408-5861-4cb6-b0c0-b6655907502e" )]
    public class Default : BrarezaPage
    {
        protected global::System.Web.UI.WebControls.Label lblHeading;
        protected Brareza.Common.UI.Components.StringLocalizationBinder stringLocalizationBinder;
        protected Brareza.Common.UI.Components.PageStringLocalization pageStrings;

        protected override void OnInit( EventArgs args )
        {
            this.InitializeComponent();
            base.OnInit( args );
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();

            this.stringLocalizationBinder = new Brareza.Common.UI.Components.StringLocalizationBinder( this.components );
            this.pageStrings = new Brareza.Common.UI.Components.PageStringLocalization();

            // 
            // stringLocalizationBinder
            // 
            this.stringLocalizationBinder.Culture = new System.Globalization.CultureInfo( "en-US" );
            this.stringLocalizationBinder.LocalizationBindings.Add( new Brareza.Common.UI.LocalizationBinding( "lblHeading", "Text", "pageStrings", "lblheading.text" ) );
            this.stringLocalizationBinder.Name = "stringLocalizationBinder";
            this.components.Add( this.stringLocalizationBinder, "stringLocalizationBinder" );
            this.stringLocalizationBinder.SetRootComponent( this );
            // 
            // pageStrings
            // 
            this.components.Add( this.pageStrings, "pageStrings" );
            this.pageStrings.LoadResources( this.GetType().BaseType );

            this.Load += delegate( object o, EventArgs args )
            {
                this.Page_Load( o, args );
            };

            this.Init += delegate( object o, EventArgs args ) 
            { 
                this.Page_Init( o, args ); 
            };
        }

        private void Page_Init( object sender, EventArgs args )
        {
        }

        private void Page_Load( object sender, EventArgs args )
        {
        }


        private IContainer components = new Container();
    }
}
