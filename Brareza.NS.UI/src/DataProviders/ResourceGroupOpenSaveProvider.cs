using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	// Open/save of resource groups (resource targets) as the builder's filter document:
	// <target name collectionName><filters><filter type operation><item value name/>...</filter></filters></target>
	public class ResourceGroupOpenSaveProvider : IOpenSaveProvider
	{
		public static readonly Guid ReservedComputerFilterGuid = new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05");
		public static readonly Guid ReservedUserFilterGuid = new Guid("25BB095F-9C12-460f-AC6D-C34E33EBB344");

		private Guid m_defaultScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;

		public virtual Guid DefaultScopeCollectionGuid
		{
			get { return m_defaultScopeCollectionGuid; }
			set { m_defaultScopeCollectionGuid = value; }
		}

		public virtual IList<IOpenSaveItem> GetExistingObjects()
		{
			IList<IOpenSaveItem> resultList = new List<IOpenSaveItem>();
			foreach (DelayLoadIItem<ResourceTarget> target in DelayLoadItemHelper.GetDelayLoadItemsByClass<ResourceTarget>())
			{
				resultList.Add(new OpenSaveItemClass(target.Name, target.Guid.ToString()));
			}
			return resultList;
		}

		public virtual XmlDocument OpenObject(string id)
		{
			IResourceTarget target = Item.GetItem<IResourceTarget>(new Guid(id));
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("target");
			document.AppendChild(root);
			root.SetAttribute("id", target.Guid.ToString());
			root.SetAttribute("name", target.Name);
			root.SetAttribute("collectionName", Item.GetName(target.ScopeCollectionGuid));
			XmlElement filters = document.CreateElement("filters");
			root.AppendChild(filters);

			foreach (ITargetFilter filter in target.Filters)
			{
				// the reserved filters are the builder's post filters, added again on evaluation
				if (filter.FilterGuid == ReservedComputerFilterGuid || filter.FilterGuid == ReservedUserFilterGuid)
					continue;
				XmlElement element = document.CreateElement("filter");
				element.SetAttribute("operation", filter.Operation.ToString());
				List<Guid> values = new List<Guid>();
				if (filter is ResourceCollectionTargetFilter)
				{
					element.SetAttribute("type", "resourceCollection");
					values.Add(((ResourceCollectionTargetFilter)filter).ResourceCollectionGuid);
				}
				else if (filter is ScopeCollectionTargetFilter)
				{
					element.SetAttribute("type", "scopeCollection");
					values.Add(((ScopeCollectionTargetFilter)filter).ScopeCollectionGuid);
				}
				else if (filter is ResourceTargetFilter)
				{
					element.SetAttribute("type", "individualResources");
					values.AddRange(((ResourceTargetFilter)filter).ResourceGuids);
				}
				else
				{
					continue;
				}
				foreach (Guid value in values)
				{
					XmlElement item = document.CreateElement("item");
					item.SetAttribute("value", value.ToString());
					item.SetAttribute("name", Item.GetName(value));
					element.AppendChild(item);
				}
				filters.AppendChild(element);
			}
			return document;
		}

		public virtual string SaveObject(XmlDocument dataDocument)
		{
			IResourceTarget target = SaveObjectInternal(dataDocument);
			target.Save();
			return target.Guid.ToString();
		}

		// Builds the target from the document: an "old" one (attribute id) is loaded and its filters replaced; otherwise a new one is made in the collection of attribute collectionId, or in DefaultScopeCollectionGuid.
		protected virtual IResourceTarget SaveObjectInternal(XmlDocument dataDocument)
		{
			XmlElement root = dataDocument.DocumentElement;
			IResourceTarget target;
			if (root.GetAttribute("type") == "old")
			{
				target = (IResourceTarget)Item.GetItem(new Guid(root.GetAttribute("id")), ItemLoadFlags.Writeable);
				target.Filters.Clear();
			}
			else
			{
				target = (IResourceTarget)Item.CreateInstance(typeof(ResourceTarget).GUID);
				Guid collection;
				target.ScopeCollectionGuid = ProviderHelpers.TryParseGuid(root.GetAttribute("collectionId"), out collection) && collection != ScopeHelper.ResourceViewsFolderGuid
					? collection : DefaultScopeCollectionGuid;
				target.Create(Core.ProductGuid);
			}
			if (root.HasAttribute("name"))
				target.Name = root.GetAttribute("name");

			ResourceTargetBuilderGridProvider builder = new ResourceTargetBuilderGridProvider();
			builder.FilterXml = dataDocument;
			builder.ProcessFilterXml(target);
			return target;
		}
	}
}
