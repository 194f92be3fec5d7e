using System;
using System.Web;
using System.Web.UI;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Picks one task in the item picker dialog; Changed is raised on the postback that changes the pick.
	/// </summary>
	public class TaskPickerCtrl : BasePickerControl
	{
		public event EventHandler Changed;

		private readonly HiddenInputCtrl m_selected = new HiddenInputCtrl();

		public NSItemGuid SelectedTaskGuid
		{
			get { object o = ViewState["SelectedTaskGuid"]; return o != null ? new NSItemGuid((Guid)o) : NSItemGuid.EmptyItem; }
			set { ViewState["SelectedTaskGuid"] = value != null ? value.Guid : Guid.Empty; }
		}

		public NSInterfaceGuid IncludeInterface { get; set; }

		public NSInterfaceGuid ExcludeInterface { get; set; }

		/// <summary>
		/// Link text while no task is picked.
		/// </summary>
		public string SelectText { get; set; }

		protected override string SelectedValueText
		{
			get
			{
				IItem task = SelectedTaskGuid.IsNotEmpty() ? Item.GetItem(SelectedTaskGuid.Guid) : null;
				return task != null ? task.Name : SelectText;
			}
		}

		protected override void CreateChildControls()
		{
			m_selected.ID = "sel";
			m_selected.PostBack += OnSelected;
			Controls.Add(m_selected);
			base.CreateChildControls();
		}

		private void OnSelected(object sender, EventArgs e)
		{
			Guid picked;
			if (Guid.TryParse(m_selected.Value, out picked) && picked != SelectedTaskGuid.Guid)
			{
				SelectedTaskGuid = new NSItemGuid(picked);
				EventHandler handler = Changed;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}

		protected override void RenderScript(HtmlTextWriter writer)
		{
			string url = "/Brareza/TaskManagement/PreviewItemPicker.aspx?selectedNodeGuid=" + SelectedTaskGuid.Guid
				+ (IncludeInterface.IsNotEmpty() ? "&includeInterface=" + IncludeInterface.Guid : null)
				+ (ExcludeInterface.IsNotEmpty() ? "&excludeInterface=" + ExcludeInterface.Guid : null);
			writer.WriteLine("function {0}() {{", OnEditJavascriptFunction);
			writer.WriteLine("  var picked = window.showModalDialog('{0}', null, 'dialogWidth:700px;dialogHeight:550px;');", HttpUtility.JavaScriptStringEncode(url));
			writer.WriteLine("  if (picked) {{ document.getElementById('{0}').value = picked; {1}; }}", m_selected.ClientID, Page.ClientScript.GetPostBackEventReference(m_selected, string.Empty));
			writer.WriteLine("}");
		}
	}
}
