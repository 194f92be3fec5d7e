namespace Brareza.WebControls.Secure
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Web.UI.WebControls;
	using System.Web.UI;
	using System.Drawing;
	using Brareza.Common;

    /// <summary>
    /// Summary description for LinkButtonControl.
    /// </summary>
	[ToolboxBitmap( typeof( LinkButtonControl ), "LinkButtonControl.LinkButton.bmp" )]
	[Guid( "B1B73E2A-E110-450e-B21F-C0B13AC0952F" )]
    [ToolboxData("<{0}:LinkButtonControl runat=\"server\" text=\"LinkButtonControl\"></{0}:LinkButtonControl>")]
    [Designer( typeof( LinkButtonControlDesigner ) )]
    public class LinkButtonControl : LinkButton
	{
		/// <summary>
		/// Constructor for the LinkButtonControl
		/// </summary>
		public LinkButtonControl()
		{
			EnsureChildControls();
		}

		#region Properties
		/// <summary>
		/// Property: Text
		/// Type: string
		/// Description: Gets or sets the Text that will be in the LinkButtonControl
		/// </summary>
		[ Category( "Brareza" )]
		[ Description( "Gets or sets a String containing the text that will be displayed by the LinkButtonControl." ) ]
		[DefaultValue( "" )]
		[Localizable( false )]
		public new string Text
		{
			get
			{
				object text = ViewState["SecureText"];
				return text == null ? _Text : (string)text;
			}
			set
			{
				ViewState["SecureText"] = value;
			}
		}
		private string _Text = "";

        #endregion

        protected override void OnPreRender( EventArgs e )
		{
			base.Text = Escaping.Escape(Text, EscapeFor.Html);
			base.OnPreRender( e );
		}
	}
}
