namespace Brareza.TaskManagement.UI.Controls
{
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	
	using Brareza.NS.UI;
    using Brareza.NS.Utilities;
	using Brareza.TaskManagement.TaskTypes;
	using Brareza.WebControls;


	/// <summary>
	/// Renders the Editor Page Header for dialogs. 
	/// </summary>
	public class DialogHeader : WebControl
	{
		private string m_text = string.Empty;
		private string m_Description = string.Empty;
		private string m_titleCssClass = "EditDisplayTitle";

		/// <summary>
		/// Property <c>Text</c> represents the "Text" attribute of the editor pagetitle control.
		/// Use this to set the page title text for the editor page description. 
		/// This will automatically create the necessary client script to render the XHTML structure
		/// in the browser.
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// Property <c>DescriptionText</c> represents the "Description" attribute of the editor pagetitle control.
		/// Use this to set the page title  for the editor page description. 
		/// This will automatically create the necessary client script to render the XHTML structure
		/// in the browser.
		/// </summary>
		public string DescriptionText
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		/// <summary>
		/// Property <c>TitleCssClass</c> represents the styling of the title text of the editor pagetitle control.
		/// </summary>
		public string TitleCssClass
		{
			get { return m_titleCssClass; }
			set { m_titleCssClass = value; }
		}
		
		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("<table style='border:0px solid black;width:100%;border-collapse:collapse;'>");
			writer.WriteLine("<tr>");
			writer.WriteLine("<td rowspan='2'>");
			writer.WriteLine("</td>");
			writer.WriteLine("<td style='width:100%;vertical-align:top;'><table style='border-width:0px;border-collapse:collapse;width:100%;'>");
			writer.WriteLine("<tr>");
			writer.WriteLine("<td><div id='m_pageTitle_pagetitle' style='cursor:arrow;border-width:0px;background-color:transparent;height:18px;overflow:hidden;font-size:14px;width:70%;' class='{1}'><span>{0}</span></div><input name='m_pageTitle$pagetitleInput' type='text' value='{0}' maxlength='250' id='m_pageTitle_pagetitleInput' class='DialogHeaderConfig' onfocus='select();' style='width:70%;display:none;' /></td>", (System.Web.HttpUtility.HtmlEncode(Text) ?? string.Empty).Replace("'", "&#39;"), this.m_titleCssClass);
			writer.WriteLine("</tr>");
			writer.WriteLine("</table>");
			writer.WriteLine("<table style='border-width:0px;border-collapse:collapse;width:100%;height:4px;' height='4'>");
			writer.WriteLine("<tr style='height:4px;'>");
			writer.WriteLine("<td id='m_pageTitle_TableLineRow1Cell1' style='background-repeat:repeat-x;margin-left:3px;height:4px;background-color:transparent;background-image:url(awc.axd?r=line.gif&amp;d=PageTitleControl&amp;v=2019410);'></td>");
			writer.WriteLine("</tr>");
			writer.WriteLine("</table>");
			writer.WriteLine("<table style='border-width:0px;border-collapse:collapse;width:100%;'>");
			writer.WriteLine("<tr>");
			writer.WriteLine("<td><div id='m_pageTitle_pageDescription' style='cursor:arrow;overflow:hidden;height:12px;border-width:0px;background-color:transparent;width:70%;' class='DialogHeaderDescriptionConfig'><span>{0}</span></div><input name='m_pageTitle$pageDescriptionInput' type='text' value='{0}' maxlength='1000' id='m_pageTitle_pageDescriptionInput' class='DialogHeaderDescriptionConfig' onfocus='select();' style='width:70%;display:none;' /></td>", (System.Web.HttpUtility.HtmlEncode(DescriptionText) ?? string.Empty).Replace("'", "&#39;"));
			writer.WriteLine("</tr>");
			writer.WriteLine("</table>");
			writer.WriteLine("</td>");
			writer.WriteLine("</tr>");
			writer.WriteLine("</table>");
		}
	}
}
