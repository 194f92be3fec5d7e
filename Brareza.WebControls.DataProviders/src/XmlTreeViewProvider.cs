/*
 * Builds CheckableTreeViewNode trees from XML whose root element "Nodes" holds TreeViewNode
 * elements with ID attributes. GetTreeNodes takes the root's direct children and calls GetTreeNode
 * on each ID with one less depth. GetTreeNode finds the element by ID anywhere in the document,
 * copies its attributes, and recurses into its children while depth stays above zero.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.WebControls.DataProviders {
	public class XmlTreeViewProvider : ITreeViewProvider {
		public XmlDocument InputXml;

		#region ITreeViewProvider Members

		#region Constructors
		public XmlTreeViewProvider() {

		}

		public XmlTreeViewProvider(XmlDocument xmlDocument) {
			this.InputXml = xmlDocument;
		}
		#endregion


		public IList<ITreeViewNode> GetTreeNodes() {
			// int.MaxValue depth means the whole tree is built.
			return this.GetTreeNodes(int.MaxValue);
		}

		/// <summary>
		/// For depth 1, only the top-level nodes come back, without children, because each gets
		/// depth 0. Depth 2 adds their direct children. Depth 0 or less returns an empty list.
		/// </summary>
		public IList<ITreeViewNode> GetTreeNodes(int depth) {
			XmlNode nodes = this.InputXml.SelectSingleNode("Nodes");
			IList<ITreeViewNode> nodeList = new List<ITreeViewNode>();
			if (depth > 0) {
				foreach (XmlElement node in nodes.ChildNodes) {
					nodeList.Add(this.GetTreeNode(node.Attributes["ID"].Value, depth - 1));
				}
			}
			return nodeList;
		}

		public ITreeViewNode GetTreeNode(string nodeId, int depth) {
			// Finds the first element in document order whose ID matches. An unknown ID leaves
			// xmlNode null, and the attribute reads below throw NullReferenceException.
			XmlNode xmlNode = this.InputXml.DocumentElement.SelectSingleNode("//TreeViewNode[@ID='" + nodeId + "']");
			CheckableTreeViewNode viewNode = new CheckableTreeViewNode();
			if (xmlNode.Attributes["expanded"] != null) {
				viewNode.Expanded = bool.Parse(xmlNode.Attributes["expanded"].Value);
			}

			// ID, ImageUrl and Text are required. The boolean attributes go through bool.Parse,
			// which accepts "true" or "false" in any case and throws FormatException otherwise.
			viewNode.Id = xmlNode.Attributes["ID"].Value;
            viewNode.ImageUrl = xmlNode.Attributes["ImageUrl"].Value;
            viewNode.Text = xmlNode.Attributes["Text"].Value;
            viewNode.Checked = (xmlNode as XmlElement).HasAttribute("Checked") ? bool.Parse(xmlNode.Attributes["Checked"].Value) : false;

			if (xmlNode.Attributes["ShowCheckBox"] != null) {
				viewNode.ShowCheckBox = bool.Parse(xmlNode.Attributes["ShowCheckBox"].Value);
			}
			if (xmlNode.Attributes["Selected"] != null) {
				viewNode.Selected = bool.Parse(xmlNode.Attributes["Selected"].Value);
			}
			// A missing Selectable attribute defaults to true, while a missing Checked attribute
			// defaults to false.
			if (xmlNode.Attributes["Selectable"] != null) {
				viewNode.Selectable = bool.Parse(xmlNode.Attributes["Selectable"].Value);
			}
			else {
				viewNode.Selectable = true;
			}

			if (depth > 0) {
				// Children are fetched again by their ID, so with duplicate IDs the first element
				// in the document is used.
				foreach (XmlElement child in xmlNode.ChildNodes) {
					viewNode.ChildNodes.Add(this.GetTreeNode(child.Attributes["ID"].Value, depth - 1));
				}
			}
			return viewNode;
		}

		public void MoveTreeNode(string nodeId, string parentId) {
			throw new Exception("This is not implemented.");
		}

		public void RenameTreeNode(string nodeId, string newName) {
			throw new Exception("This is not implemented.");
		}

		public string CanRenameTreeNode(string nodeId, string newName) {
			// Returns "Not Supported" for any input, as does CanMoveTreeNode.
			return "Not Supported";
		}

		public string CanMoveTreeNode(string nodeId, string taragetId) {
			return "Not Supported";
		}

		#endregion
	}
}
