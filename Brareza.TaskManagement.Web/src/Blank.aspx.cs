/*
 * Renders an empty page whose Page_Load only forces the child controls to be created.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.NS.UI;
using Brareza.WebControls;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Web
{
	[Guid("3eeb83c0-b41c-4d1b-8372-0df1c316ad9e")]
	public class Blank : BrarezaPage
	{
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlTitle title;
		protected System.Web.UI.HtmlControls.HtmlForm mainForm;
		#endregion

		#region Page_Load
		protected void Page_Load(object sender, EventArgs e)
		{
			EnsureChildControls();
		}
		#endregion
	}
}
