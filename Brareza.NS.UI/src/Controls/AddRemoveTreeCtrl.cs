using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.Common;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// One of the two trees of the add/remove control: containers and nodes shown as nested lists, whose client side
	/// moves nodes between the trees and posts the keys each tree then holds in its hidden field.
	/// </summary>
	public class AddRemoveTreeCtrl : WebControl, IPostBackDataHandler
	{
		public class AddRemoveTreeNode
		{
			public object Key;
			public string Text;
			public string ParentKey;
			public string Image;
			public bool IsContainer;
		}

		private readonly List<AddRemoveTreeNode> m_items = new List<AddRemoveTreeNode>();
		private readonly Dictionary<string, string> m_nodeImages = new Dictionary<string, string>();
		private readonly Dictionary<string, string> m_containerImages = new Dictionary<string, string>();

		public AddRemoveTreeCtrl() : base(HtmlTextWriterTag.Div)
		{
		}

		public int TreeHeight { get; set; }

		public string ImageDirectory { get; set; } = "";

		/// <summary>
		/// The client side lets one node at a time be selected.
		/// </summary>
		public bool SingleSelect { get; set; }

		public IList<AddRemoveTreeNode> Items
		{
			get { return m_items; }
		}

		public void SetNodeImage(string nodeType, string image)
		{
			m_nodeImages[nodeType] = image;
		}

		public void AddContainerImage(string containerType, string image)
		{
			m_containerImages[containerType] = image;
		}

		public void ClearAll()
		{
			m_items.Clear();
		}

		public void AddContainer(string key, string name, string parentKey, string containerType)
		{
			string image;
			m_containerImages.TryGetValue(containerType, out image);
			m_items.Add(new AddRemoveTreeNode { Key = key, Text = name, ParentKey = parentKey, Image = image, IsContainer = true });
		}

		public void AddNode(string key, string name, string parentKey)
		{
			string image;
			m_nodeImages.TryGetValue("default", out image);
			m_items.Add(new AddRemoveTreeNode { Key = key, Text = name, ParentKey = parentKey, Image = image });
		}

		private string KeysFieldID
		{
			get { return ClientID + "_keys"; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		/// <summary>
		/// The posted keys are the nodes the tree holds after the user's moves.
		/// </summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[KeysFieldID];
			if (posted == null)
				return false;
			m_items.Clear();
			foreach (string key in Escaping.DecodeList(posted))
				m_items.Add(new AddRemoveTreeNode { Key = key, Text = key });
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (TreeHeight > 0)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height, TreeHeight + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "auto");
			if (SingleSelect)
				writer.AddAttribute("singleSelect", "true");
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			List<string> keys = new List<string>();
			foreach (AddRemoveTreeNode node in m_items)
				keys.Add(Convert.ToString(node.Key));
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, KeysFieldID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, KeysFieldID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Escaping.EncodeList(keys));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			RenderChildren(writer, "");
		}

		private void RenderChildren(HtmlTextWriter writer, string parentKey)
		{
			List<AddRemoveTreeNode> children = m_items.FindAll(n => (n.ParentKey ?? "") == parentKey || (parentKey == "" && !m_items.Exists(p => Convert.ToString(p.Key) == n.ParentKey)));
			if (children.Count == 0)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (AddRemoveTreeNode node in children)
			{
				writer.AddAttribute("key", Convert.ToString(node.Key));
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (!string.IsNullOrEmpty(node.Image))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageDirectory + node.Image);
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				writer.WriteEncodedText(node.Text ?? "");
				if (node.IsContainer)
					RenderChildren(writer, Convert.ToString(node.Key));
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
