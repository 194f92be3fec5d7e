/*
 * Renders a bottom bar for a dialog page that holds a hidden spinner image and a confirmation
 * control. Both children exist from construction. CreateChildControls configures them and adds
 * them to the control tree, and Render emits them right-aligned inside hard-coded divs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
    #region DialogBannerBottomControl



    public class DialogBannerBottomControl : WebControl, INamingContainer
    {
        #region Properties
        /// <summary>
        /// EnsureChildControls runs first, so the caller gets an image whose id, source and hidden
        /// style are already set.
        /// </summary>
        public HtmlImage Spinner
        {
            get
            {
                EnsureChildControls();
                return _imgSpinner;
            }
        }

        HtmlImage _imgSpinner = new HtmlImage();


        public Brareza.WebControls.PageConfirmationControl ConfirmationControl
        {
            get
            {
                EnsureChildControls();
                return m_confirmation;
            }
        }

        //Response To the confirmation control
        protected Brareza.WebControls.PageConfirmationControl m_confirmation = new Brareza.WebControls.PageConfirmationControl();
        #endregion Properties

        #region Constructors
        public DialogBannerBottomControl()
            : base()
        {
            // Defaults the confirmation to the success type; callers can change this through
            // ConfirmationControl.
            m_confirmation.Type = Brareza.WebControls.PageConfirmationType.Success;
        }
        #endregion Constructors

        #region Plumbing
        protected override void CreateChildControls()
        {
            _imgSpinner.ID = "imgSpinner";
            _imgSpinner.Src = "/Brareza/Console/images/grid/spinner.gif";
            _imgSpinner.Style.Add( HtmlTextWriterStyle.Width, "16px" );
            _imgSpinner.Style.Add( HtmlTextWriterStyle.Height, "16px" );
            _imgSpinner.Style.Add( HtmlTextWriterStyle.PaddingLeft, "10px" );
            _imgSpinner.Style.Add( HtmlTextWriterStyle.PaddingRight, "5px" );
            // The spinner starts hidden and stays invisible until other code changes its display
            // style.
            _imgSpinner.Style.Add( HtmlTextWriterStyle.Display, "none" );

            this.Controls.Add( _imgSpinner );

            m_confirmation.ID = "m_confirmation";
            this.Controls.Add( m_confirmation );
        }

        /// <summary>
        /// Replaces the WebControl rendering entirely, so this control's own tag, id, CssClass and
        /// style are never emitted; only the literal divs and the children appear.
        /// </summary>
        protected override void Render( HtmlTextWriter writer )
        {
            //########BOTTOM OF PAGE
            writer.WriteLine( "<div style=\"display: block; " +
                "position: absolute; " +
                "height: 3.0em; " +
                "bottom: 0px; " +
                "left: 0px; " +
                "right: 0px; " +
                @"#width: expression( eval( this.parentElement.clientWidth ) ); " +
                "font-weight: bold; " +
                "background-color: whitesmoke; " +
                "border-top: 1px solid lightgrey; " +
                "overflow: hidden;" +
                "\">" );

            writer.WriteLine( "<div class=\"BrarezaFullSizeRelativeDiv\" style=\"text-align: right; padding-top: 6px\">" );
            // This inner div is absolutely positioned at the right edge with 8px of padding, which
            // lines the children up against the right side of the 3em bar.
            writer.WriteLine( "<div style=\"display: inline; position: absolute; right: 0px; padding-right: 8px\">" );
            // Children render in the order CreateChildControls added them: spinner first, then the
            // confirmation.
            this.RenderChildren( writer );
            writer.WriteLine( "</div>" );
            writer.WriteLine( "</div>" );
            writer.WriteLine( "</div>" );
        }
        #endregion Plumbing
    }
    #endregion
}
