using System;
using System.Collections.Specialized;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The console tree that fills itself on the client from the console web service: renders the tree's element
	/// with its settings, and keeps the selected node in a hidden field that posts back.
	/// </summary>
	public class TreeViewCtrl3 : BaseTreeViewCtrl, IPostBackDataHandler
	{
		public string WebService { get; set; } = "";
		public string TreeLicenceFilePath { get; set; } = "";
		public string CabPath { get; set; } = "";
		public string BehaviorPath { get; set; } = "";
		public override string ImagePath { get; set; } = "";
		public Guid TreeGuid { get; set; }

		public string SelectedNode
		{
			get { return (string)ViewState["SelectedNode"] ?? ""; }
			set { ViewState["SelectedNode"] = value; }
		}

		private string SelectedNodeID
		{
			get { return ClientID + "_selected"; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[SelectedNodeID];
			if (posted == null || posted == SelectedNode)
				return false;
			SelectedNode = posted;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute("treeGuid", TreeGuid.ToString());
			writer.AddAttribute("webService", WebService);
			writer.AddAttribute("behaviorPath", BehaviorPath);
			writer.AddAttribute("systemImagesPath", ImagePath);
			writer.AddAttribute("target", Target);
			writer.AddAttribute("defaultPage", DefaultPage);
			writer.AddAttribute("selectedInputField", SelectedNodeID);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, SelectedNodeID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, SelectedNodeID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedNode);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}
	}
}
