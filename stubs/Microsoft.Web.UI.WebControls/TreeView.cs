// Stand-in for Microsoft.Web.UI.WebControls.TreeView: renders its nodes as nested HTML lists
// (the down-level rendering; no client behaviour is served, so no browser counts as up-level).
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Web.UI.WebControls
{
	public class TreeView : WebControl
	{
		private readonly TreeNodeCollection m_nodes = new TreeNodeCollection();

		public TreeView() : base(HtmlTextWriterTag.Div)
		{
		}

		public TreeNodeCollection Nodes
		{
			get { return m_nodes; }
		}

		public string ImageUrl { get; set; } = string.Empty;

		public string Target { get; set; }

		protected bool IsUpLevelBrowser
		{
			get { return false; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, m_nodes);
		}

		private void RenderNodes(HtmlTextWriter writer, TreeNodeCollection nodes)
		{
			if (nodes.Count == 0)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (TreeNode node in nodes)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.CheckBox)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
					if (node.Checked)
						writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
					writer.RenderBeginTag(HtmlTextWriterTag.Input);
					writer.RenderEndTag();
				}
				string image = string.IsNullOrEmpty(node.ImageUrl) ? ImageUrl : node.ImageUrl;
				if (!string.IsNullOrEmpty(image))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(image));
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				if (!string.IsNullOrEmpty(node.NavigateUrl))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, node.NavigateUrl);
					if (!string.IsNullOrEmpty(Target))
						writer.AddAttribute(HtmlTextWriterAttribute.Target, Target);
				}
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(node.Text ?? string.Empty);
				writer.RenderEndTag();
				RenderNodes(writer, node.Nodes);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
