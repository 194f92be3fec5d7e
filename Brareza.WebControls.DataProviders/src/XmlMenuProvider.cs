/*
 * Builds a flat menu from the child elements of the root element "items". Every overload ends in
 * GetMenu(), so any id arguments have no effect on the result. InputXml must be set before any
 * call.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.WebControls.DataProviders {
	public class XmlMenuProvider : IMenuProvider {
		public XmlDocument InputXml;
		#region IMenuProvider Members

		#region Constructors
		public XmlMenuProvider() {
		}

		public XmlMenuProvider(XmlDocument xmlDoc) {
			this.InputXml = xmlDoc;
		}
		#endregion

		public MenuItemControlCollection GetMenu() {
			MenuItemControlCollection mic = new MenuItemControlCollection();
			// The path is relative to the document node, so the root element itself must be named
			// items.
			XmlElement containerNode = (XmlElement)InputXml.SelectSingleNode("items");

			if (containerNode != null) {
				foreach (XmlElement child in containerNode.ChildNodes) {

					MenuItemControl item = new MenuItemControl();

					// A child whose LookId is "BreakItemLook" is skipped entirely. Other LookId
					// values are copied onto the item.
					if (child.Attributes["LookId"] != null) {
						item.LookID = child.Attributes["LookId"].Value;
						if (child.Attributes["LookId"].Value == "BreakItemLook")
							continue;
					}
					// Every child that is kept needs ID and Text attributes.
					item.Value = child.Attributes["ID"].Value;
					item.Text = child.Attributes["Text"].Value;

					if (child.Attributes["ClientSideOnClick"] != null) {
						item.ClientSideOnClick = child.Attributes["ClientSideOnClick"].Value;
					}

					mic.Add(item);
				}
			}
			else {
				throw new Exception("requested id is not found in any Xml element.");
			}

			return mic;
		}

		public MenuItemControlCollection GetMenu(string id) {
			// The id is ignored, and the full top-level menu is returned.
			return this.GetMenu();
		}

		public MenuItemControlCollection GetMenu(List<string> ids) {
			string selectedId;
			// Only the first id is passed on, and it is ignored in turn. An empty list gives an
			// empty collection.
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
