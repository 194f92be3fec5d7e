using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Control that handles saving and restoring current scroll position across refresh and save/restore
	/// of the currently visible form within a page.
	/// </summary>
	[ToolboxData("<{0}:AutoPageScrollerControl runat=server></{0}:AutoPageScrollerControl>")]
	public class AutoPageScrollerControl : WebControl
	{
		private const string m_controlName = "AutoPageScrollerControl";
		private const string m_stateNameX = m_controlName + "_HiddenStateXPos";
		private const string m_stateNameY = m_controlName + "_HiddenStateYPos";
		
		protected override void OnLoad(EventArgs e) {
			base.OnLoad (e);

			// Needed so that we have a place to store the "saved" scroll position between postbacks
			// and when saving/restoring a form.
			this.Page.RegisterHiddenField(m_stateNameX, this.Page.Request.Form[m_stateNameX]);
			this.Page.RegisterHiddenField(m_stateNameY, this.Page.Request.Form[m_stateNameY]);
		}
		     
		protected override void Render(HtmlTextWriter writer) {
			// The startup script key is fixed, so a second instance on the page throws here.
			if (this.Page.IsStartupScriptRegistered(m_controlName)) {
				throw new InvalidOperationException("Control can only be used once per page.");
			}

			// Adds startup script specific to each page (but register once so as to optimize output html).
			this.Page.RegisterStartupScript(m_controlName, string.Format(@"
	<script language=""javascript"" id=""{0}"">
		window.detachEvent(""onload"", {0}_OnLoad);
		window.attachEvent(""onload"", {0}_OnLoad);
		window.detachEvent(""onscroll"", {0}_OnUnload);
		window.attachEvent(""onscroll"", {0}_OnUnload);

		function {0}_OnLoad()
		{{
			window.scrollTo(0, 0);
			
			var oStateX = document.getElementById(""{1}"");
			var oStateY = document.getElementById(""{2}"");

			var nPosX = 0;
			if (oStateX != null)
			{{
				nPosX = parseInt(oStateX.value);
				if (isNaN(nPosX) || (nPosX < 0))
					nPosX = 0;
			}}

			var nPosY = 0;
			if (oStateY != null)
			{{
				nPosY = parseInt(oStateY.value);
				if (isNaN(nPosY) || (nPosY < 0))
					nPosY = 0;
			}}

			window.scrollTo(nPosX, nPosY);
			return true;
		}}

		function {0}_OnUnload()
		{{
			var oStateX = document.getElementById(""{1}"");
			var oStateY = document.getElementById(""{2}"");

			if ((oStateX != null) && (oStateY != null))
			{{
				oStateX.value = document.body.scrollLeft;
				oStateY.value = document.body.scrollTop;
			}}

			return true;
		}}
	</script>", m_controlName, m_stateNameX, m_stateNameY));
       
			this.RenderChildren(writer);
		}
	}
}
