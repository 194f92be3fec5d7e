/*
 * A web control that writes its Text value straight into the page. Because Render is overridden
 * whole, no wrapping element is emitted and WebControl attributes such as CssClass or Style are
 * not rendered.
 */
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

namespace Brareza.Common.UI
{
	/// <summary>
	///		Summary description for CommsSpeed.
	/// </summary>
	[Guid("3F1CA726-A676-458d-A3AE-6C3328121E01")]
	[DefaultProperty("Text"), ToolboxData("<{0}:CommsSpeedCtrl runat=server></{0}:CommsSpeedCtrl>")]
	public class CommsSpeedCtrl : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Null until set. The DefaultValue attribute only guides designer serialization and does
		/// not initialize the field.
		/// </summary>
		private string text = null;
		[Bindable(true), Category("Appearance"), DefaultValue("")] 
		public string Text 
		{
			get 
			{
				return text;
			}
			set 
			{
				text = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Text);
		}
	}
}
