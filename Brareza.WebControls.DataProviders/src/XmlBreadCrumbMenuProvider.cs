/*
 * Builds menu items from the children of an item element in InputXml, found by its ID attribute.
 * GetMenu() starts from the first item under the document's first child. The list overload uses
 * only its first id, and both end in GetMenu(string). InputXml must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.WebControls.DataProviders {
	public class XmlBreadCrumbMenuProvider : IMenuProvider {

		public XmlDocument InputXml;

		#region "Constructors"
		public XmlBreadCrumbMenuProvider() {


		}

		public XmlBreadCrumbMenuProvider(XmlDocument xmlDoc) {
			this.InputXml = xmlDoc;
		}
		#endregion

		#region IMenuProvider Members

		public MenuItemControlCollection GetMenu() {
			List<string> selectedItems = new List<string>();
			// Assumes the document's first child is the element holding the item elements. That
			// first item must carry an ID attribute.
			selectedItems.Add(InputXml.FirstChild.SelectSingleNode("item").Attributes["ID"].Value);
			return GetMenu(selectedItems);
		}

		public MenuItemControlCollection GetMenu(string id) {

			MenuItemControlCollection mic = new MenuItemControlCollection();
			// The // path searches at any depth and returns the first item in document order whose
			// ID equals id.
			XmlElement containerNode = (XmlElement)InputXml.SelectSingleNode("//item[@ID=\"" + id + "\"]");

			if (containerNode != null) {
				// Each child node is cast to XmlElement, so comment or text children throw
				// InvalidCastException. Every child needs both ID and Text attributes.
				foreach (XmlElement child in containerNode.ChildNodes) {
					MenuItemControl item = new MenuItemControl();
					item.Value = child.Attributes["ID"].Value;
					item.Text = child.Attributes["Text"].Value;
					mic.Add(item);
					
				}
			}
			else {
				throw new Exception("requested id is not found in any Xml element.");
			}

			return mic;
		}

		public MenuItemControlCollection GetMenu(List<string> ids) {
			string selectedId;
			// An empty list gives an empty collection. Ids after the first are ignored.
			if (ids.Count > 0) {
				selectedId = ids[0];
				return this.GetMenu(selectedId);
			}
			else {
				return new MenuItemControlCollection();
			}
		}


		#endregion
	}
}
