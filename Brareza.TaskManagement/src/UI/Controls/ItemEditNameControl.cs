using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Icon, editable item name and description at the top of a create-new page.
	/// </summary>
	public class ItemEditNameControl : WebControl, INamingContainer
	{
		private readonly TextBox m_name = new TextBox();

		public string Name
		{
			get { EnsureChildControls(); return m_name.Text; }
			set { EnsureChildControls(); m_name.Text = value; }
		}

		/// <summary>
		/// The name new names are formed from (copies append " - ").
		/// </summary>
		public string BaseItemName
		{
			get { return (string)ViewState["BaseItemName"]; }
			set { ViewState["BaseItemName"] = value; }
		}

		public string Description
		{
			get { return (string)ViewState["Description"]; }
			set { ViewState["Description"] = value; }
		}

		public string IconUrl
		{
			get { return (string)ViewState["IconUrl"]; }
			set { ViewState["IconUrl"] = value; }
		}

		/// <summary>
		/// Client function an edit control calls with a new name to put it in the name box.
		/// </summary>
		public string ClientSideNameChangeFunction
		{
			get { return ClientID + "_SetName"; }
		}

		protected override void CreateChildControls()
		{
			m_name.ID = "name";
			m_name.Width = Unit.Percentage(100);
			Controls.Add(m_name);
			base.CreateChildControls();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<table width='100%'><tr>");
			if (!string.IsNullOrEmpty(IconUrl))
			{
				writer.Write("<td style='width:1px'><img src='{0}' alt=''/></td>", HttpUtility.HtmlAttributeEncode(IconUrl));
			}
			writer.Write("<td>");
			m_name.RenderControl(writer);
			writer.Write("<div>{0}</div></td></tr></table>", HttpUtility.HtmlEncode(Description));
			writer.WriteLine("<script type=\"text/javascript\">function {0}(name) {{ document.getElementById('{1}').value = name; }}</script>", ClientSideNameChangeFunction, m_name.ClientID);
		}
	}
}
