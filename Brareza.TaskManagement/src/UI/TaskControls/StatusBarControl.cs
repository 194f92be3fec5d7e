using Brareza.TaskManagement.Common;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// This class is a web control wrapper for the StatusBar class.
	/// </summary>
	public class StatusBarControl : WebControl
	{
		/// <summary>
		/// Starts as an empty bar with all widths zero so Render works before a bar is assigned.
		/// </summary>
		protected StatusBar m_statusBar = new StatusBar(0,0,0,0,string.Empty);

		/// <summary>
		/// Gets and Sets the internal StatusBar class of this object.
		/// </summary>
		public StatusBar StatusBar
		{
			get 
			{
				return m_statusBar;
			}
			set
			{
				m_statusBar = value;
			}						
		}

		/// <summary>
		/// Render to HtmlTextWriter writer
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			m_statusBar.WriteStatusBarHtml(writer);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Registered once per page under a fixed key, so many status bars share one copy of
			// the script.
			Page.ClientScript.RegisterClientScriptBlock(typeof(StatusBarControl), "tmOnStatusBarOver", "function tmOnStatusBarOver(t) { if(t.title == null || t.title =='') t.title = t.innerText; }", true);
		}
	}
}
