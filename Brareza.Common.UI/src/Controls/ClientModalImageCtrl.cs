/*
 * Renders a clickable image whose onclick script comes from the inherited ClientModalCtrl,
 * followed by whatever the base control renders.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace Brareza.Common.UI.Controls
{
	[ToolboxData( "<{0}:ClientModalImageCtrl runat=server></{0}:ClientModalImageCtrl>" )]

	[DefaultProperty("ModalUrl")]
	[GuidAttribute("A2B13952-1C2E-420c-9038-38A97DA24604")]

	public class ClientModalImageCtrl : ClientModalCtrl
	{
		private string myImageUrl;

		[DefaultValue( "" )]
		[Bindable( true )]
		[Description( "The URL of the image" )]
		[Category( "Appearance" )]
		public string ImageUrl 
		{
			get { return myImageUrl; }
			set { myImageUrl = value; }
		}

		protected override void Render( HtmlTextWriter output)
		{
			string onclick = GetOnClickString();

			// The URL and tooltip are attribute-encoded, while the onclick script is written
			// exactly as GetOnClickString returns it.
			output.Write( "<img src=\"{0}\" onclick=\"{1}\" alt=\"{2}\">", HttpUtility.HtmlAttributeEncode( ImageUrl ), onclick, HttpUtility.HtmlAttributeEncode( ToolTip ) );

			base.Render( output );
		}
	}
}
