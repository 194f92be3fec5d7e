using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Drawing;
using System.Web;
using ComponentArt.Web.UI;
using System.Runtime.InteropServices;

namespace Brareza.WebControls.Secure
{
	/// <summary>
	/// Summary description for TextBoxControl.
	/// </summary>
	[ToolboxData("<{0}:TextBoxControl runat=\"server\"></{0}:TextBoxControl>"),
    Designer(typeof(TextBoxControlDesigner)), 
    ToolboxBitmap(typeof(TextBoxControl), "TextBoxControl.TextBoxControl.bmp")]
    [System.Runtime.InteropServices.Guid("575DA06A-DB74-40f0-B46F-54897CAF38FD")]
	public class TextBoxControl : TextBox
	{
        /// <summary>
        /// Left unset, this field holds the enum's zero value, and Text uses that mode on every
        /// read.
        /// </summary>
        TextBoxEscapingMode _EscapingMode;

        /// <summary>
        /// Gets or sets the escaping mode used when accessing the Text property.  This controls the internal use of the Brareza.Common.Escaping library.
        /// </summary>
        [Category("Brareza"), DefaultValue(""), Description("Gets or sets the escaping mode used when accessing the Text property.  This controls the internal use of the Brareza.Common.Escaping library."), Localizable(false)]
        public TextBoxEscapingMode EscapingMode
        {
            get
            {
                return _EscapingMode;
            }
            set
            {
                _EscapingMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the control should be enabled. Defaults to true.
        /// </summary>
        [Localizable(true), Category("Brareza"), DefaultValue(""), Description("Gets or sets whether the control should be enabled. Defaults to true.")]
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the text in the TextBoxControl, escaped according to the EscapingMode property.
        /// </summary>
        [DefaultValue(""), Description("Gets or sets the text in the TextBoxControl, escaped according to the EscapingMode property."), Category("Brareza"), Localizable(false)]
        public new string Text
        {
            get
            {
                string escapedText = base.Text;
                // Only the getter escapes; the setter stores raw text, so reading Text and
                // assigning it back can escape it twice. A mode outside these three cases returns
                // the raw text.
                switch (_EscapingMode)
                {
                    case TextBoxEscapingMode.EscapeForHTML:
                        escapedText = Brareza.Common.Escaping.Escape(base.Text, Brareza.Common.EscapeFor.Html);
                        break;
                    case TextBoxEscapingMode.EscapeForSQL:
                        escapedText = Brareza.Common.Escaping.Escape(base.Text, Brareza.Common.EscapeFor.Sql);
                        break;
                    case TextBoxEscapingMode.Normal:
                        escapedText = base.Text;
                        break;
                }
                return escapedText;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Gets the text from the TextBoxControl after it has been escaped for Html.
        /// </summary>
        [DefaultValue(""), Category("Brareza"), Description("Gets the text from the TextBoxControl after it has been escaped for Html."), Obsolete("This property is obsoleted.  Please use the EscapingMode property, followed by the Text property, to achieve the same results.  Obsoleted 7-30-07."), Localizable(false)]
        public string TextSafeForHtml
        {
            get
            {
                // Always HTML-escapes, whatever EscapingMode is set to.
                return Brareza.Common.Escaping.Escape(base.Text, Brareza.Common.EscapeFor.Html);
            }
        }

        /// <summary>
        /// Gets the text from the TextBoxControl after it has been escaped for Sql.
        /// </summary>
        [DefaultValue(""), Description("Gets the text from the TextBoxControl after it has been escaped for Sql."), Category("Brareza"), Obsolete("This property is obsoleted.  Please use the EscapingMode property, followed by the Text property, to achieve the same results.  Obsoleted 7-30-07."), Localizable(false)]
        public string TextSafeForSql
        {
            get
            {
                // Always SQL-escapes, whatever EscapingMode is set to.
                return Brareza.Common.Escaping.Escape(base.Text, Brareza.Common.EscapeFor.Sql);
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public TextBoxControl()
		{
            //Call this to make the Controls collection present.
            EnsureChildControls();
		}

        /// <summary>
        /// Handles pre-rendering UI changes such as background color if disabled.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPreRender(EventArgs e)
        {
            //If we are disabled then show this control with a gray background.
            if (Enabled == false)
            {
                // Added on every disabled prerender, setting the same key each time; the style is
                // never removed if the control is enabled again later.
                Style.Add("background-color", "#eeeeee");
            }
            base.OnPreRender(e);
        }
    }
}
