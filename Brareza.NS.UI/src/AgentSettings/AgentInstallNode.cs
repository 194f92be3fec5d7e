/*
 * Keeps a list of tab item Guids on a tree node and merges those tab items' hierarchy-editable
 * property collections into the node's own collection. The list is read from "Tabs/Guid" XML,
 * changed by add, remove and clear update elements, written back as a "Tabs" element, and reported
 * as dependent items so the tabs are loaded along with the node. The first read of
 * HierarchyEditableProperties builds and caches the merged collection together with a per-tab map.
 * Save later uses that map to replace each tab item's collection with the captured one and save
 * the tab.
 */
using System;
using Brareza.Common;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Diagnostics.Utility;


namespace Brareza.NS.UI.AgentSettings
{
	[System.Runtime.InteropServices.Guid("73F7B72C-BC8D-46EC-BE47-C612AFE26EFE")]
	public class AgentInstallNode : TreeNode, IItemHierarchyEditable
	{
		/// <summary>
		/// Order follows the XML or update elements, and an "add" update can put the same Guid in
		/// twice.
		/// </summary>
		private readonly List<Guid> _tabs = new List<Guid>(4);

		/// <summary>
		/// Maps each resolved tab Guid to that tab's collection; it is filled only when the merged
		/// collection is first built.
		/// </summary>
		private Dictionary<Guid, HierarchyEditablePropertyCollection> _heps;

		private HierarchyEditablePropertyCollection _hepsColl;

		/// <summary>
		///   Gets a collection describing modifications of this <see cref = "Item">Item</see> in regard to item hierarchy.
		/// </summary>
		public override HierarchyEditablePropertyCollection HierarchyEditableProperties
		{
			get
			{
				// In these states callers get null instead of a collection, and nothing is built
				// or cached.
				if (Is(EInternalState.RemovedPermanently) || Is(EInternalState.Saving) || Is(EInternalState.ActivatedAfterSave) || Is(EInternalState.New))
				{
					return null;
				}
				// Once built, the same merged collection is returned on every later read.
				if (_hepsColl != null)
				{
					return _hepsColl;
				}
				_hepsColl = base.HierarchyEditableProperties;
				_heps = new Dictionary<Guid, HierarchyEditablePropertyCollection>(4);
				foreach (var tabGuid in _tabs)
				{
					var item = Item.GetItem(tabGuid) as IItemHierarchyEditable;
					// The key check skips duplicate Guids in _tabs; tabs that don't load or don't
					// implement IItemHierarchyEditable are left out.
					if (item != null && !_heps.ContainsKey(tabGuid))
						_heps.Add(tabGuid, item.HierarchyEditableProperties);
				}
				_hepsColl.AddRange(_heps.Values.SelectMany(h => h));
				return _hepsColl;
			}
		}

		/// <summary>
		///   Overridden from <see cref = "Item">Item</see>.Determines additional items that should be loaded for this Item before the item will be returned from DbItemCache.GetItem call.
		/// </summary>
		/// <returns>Returns list of guids.</returns>
		public override GuidCollection GetDependentItems()
		{
			var ret = base.GetDependentItems();

			ret.AddRange(_tabs);

			return ret;
		}

		protected override void OnFromXml(XmlNode xmlNode)
		{
			base.OnFromXml(xmlNode);
			var tabs = xmlNode.SelectNodes("Tabs/Guid");
			if (tabs != null)
			{
				_tabs.Clear();
				Guid g;
				foreach (XmlNode node in tabs)
				{
					g = GuidOps.Str2Guid(node.InnerText);
					// A Guid that comes back empty is logged as a warning and not added.
					if (g != Guid.Empty)
					{
						_tabs.Add(g);
					}
					else
					{
						EventLog.ReportWarning("Incorrect Tab Guid[" + node.InnerText + "] was provided for AgentInstallNode[" + Guid + "].");
					}
				}
			}
		}


		public override void Save()
		{
			base.Save();
			// The map exists only after HierarchyEditableProperties has been read, so tab items
			// are written only if the merged collection was built.
			if (_heps != null)
			{
				foreach (var t in _heps)
				{
					var item = Item.GetItem(t.Key, ItemLoadFlags.Save) as IItemHierarchyEditable;
					if (item != null)
					{
						item.HierarchyEditableProperties.Clear();
						item.HierarchyEditableProperties.AddRange(t.Value);
						item.Save();
					}
				}
			}
		}

		protected override void OnUpdateItem(XmlElement updateTypeElement)
		{
			base.OnUpdateItem(updateTypeElement);
			// Only a "Tabs" update element is handled, with its name matched ignoring case.
			if (updateTypeElement.Name.Equals("Tabs", StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (XmlNode node in updateTypeElement.ChildNodes)
				{
					var element = node as XmlElement;
					if (element != null)
					{
						var t = GuidOps.Str2Guid(element.InnerText);

						// Child element names are matched case-sensitively, and any name other
						// than add, remove or clear throws.
						switch (element.Name)
						{
							case "add":
								_tabs.Add(t);
								break;

							case "remove":
								_tabs.Remove(t);
								break;

							case "clear":
								_tabs.Clear();
								break;

							default:
								throw new BrireRenInvalidXmlSchemaException(String.Format("Failed to perform an AgentInstallNode[" + Guid + "] update. Invalid element '{0}' found under the <itemUpdate> tag", element.Name));
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one Guid child per list entry, in list order, in the same shape that OnFromXml
		/// reads.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlTextWriter)
		{
			base.OnToXml(xmlTextWriter);

			xmlTextWriter.WriteStartElement("Tabs");
			foreach (var g in _tabs)
			{
				xmlTextWriter.WriteElementString("Guid", g.ToString());
			}
			xmlTextWriter.WriteEndElement();
		}
	}
}
