/*
 * An abstract resource selector provider: derived classes supply one DataTable per group guid, and
 * the nested GridProvider wraps that table in a new DataSet for the grid, starting from
 * DefaultSelectedGuid. The menu, grid, tree and open/save properties build a new provider on every
 * read. The nested OpenSaveProvider turns a resource target into XML of the form items/item, and
 * saves such XML back by creating or loading a target and replacing its filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;

using Microsoft.Win32;

using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;

	[Guid("d330fabf-1774-4a39-9eb1-bbc0abf7f6a8")]
	public abstract class ResourceSelectorProviderBase : ScopeConsumerProviderBase, ISelectorProvider
	{
		#region Constructors
		public ResourceSelectorProviderBase()
		{
		}

		public ResourceSelectorProviderBase( Guid itemGuid ): base(itemGuid)
		{
		}
		#endregion

		#region abstract methods

		/// <summary>
		/// Called by GridProvider with the guid parsed from the grid's id. The table is added to a
		/// new DataSet, and a DataTable may belong to only one DataSet.
		/// </summary>
		public abstract DataTable GetGridData( Guid currentGroup );

		#endregion

		#region ISelectorProvider Members
	
		/// <summary>
		/// Each read returns a new instance; a caller that needs the same provider again must keep
		/// the reference.
		/// </summary>
		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{
				return ReflectedProviders.CreateSimpleMenuProvider();
			}
		}

		public virtual IGridProvider GridDataProvider
		{
			get
			{
				return new GridProvider( this );
			}
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get
			{
				return new NSScopedTreeViewProvider();
			}
		}


		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get
			{
				return new OpenSaveProvider();
			}
		}

		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get
			{
				// Filter builders not yet available
				throw new NotImplementedException();
			}
		}
		#endregion

		/// <summary>
		/// Initial selection for every new GridProvider; derived classes can override it.
		/// </summary>
		protected virtual Guid DefaultSelectedGuid
		{
			get{ return ScopeHelper.AllScopeCollectionGuid; }
		}

		#region Inner Classes
		//two sub class of the base class provide specific GridProvider and OpenSaveProvider for Resource Selector.
		public class GridProvider : IGridProvider
		{
			protected ResourceSelectorProviderBase parent;

			private Guid selectedGuid;
			
			#region Constructors

			public GridProvider( ResourceSelectorProviderBase parent )
			{
				if(parent == null)
				{
					throw new ArgumentNullException( "parent" );
				}

				this.parent = parent;

				// Read once at construction, so an existing GridProvider changes its selection
				// only through SelectedId.
				selectedGuid = this.parent.DefaultSelectedGuid;
			}
			#endregion

			#region IGridProvider Members

			public virtual DataSet GetGridData()
			{
				// Goes through the string overload, so both paths share the same guid parsing.
				return GetGridData( selectedGuid.ToString() );
			}

			public virtual DataSet GetGridData( string id )
			{
				Guid groupGuid;
				// Ids that ProviderHelpers.TryParseGuid rejects are reported as ArgumentException,
				// naming "id".
				if(!ProviderHelpers.TryParseGuid(id, out groupGuid))
					throw new ArgumentException("A guid was expected", "id");

				DataSet dataSet = new DataSet();
			
				DataTable resourceSubset = parent.GetGridData( groupGuid );
				dataSet.Tables.Add( resourceSubset );
				
				return dataSet;
			}

			public virtual bool IsGridDataComplete
			{
				get
				{
					return true;
				}
			}

			public virtual IMenuProvider ContextMenuDataProvider
			{
				get
				{
					return parent.ContextMenuDataProvider;
				}
			}

			public virtual string SelectedId
			{
				get{ return selectedGuid.ToString(); }
				// new Guid throws FormatException on malformed text and ArgumentNullException on
				// null, unlike the string overload of GetGridData.
				set{ selectedGuid = new Guid( value ); }
			}


			public virtual XmlDocument FilterXml
			{
				get{ throw new NotImplementedException(); }
				set{ throw new NotImplementedException(); }
			}
			#endregion

		}

		/// <summary>
		/// General purpose OpenSaveProvider for load and save dialogs
		/// </summary>
		public class OpenSaveProvider : ResourceGroupOpenSaveProvider
		{
			#region Constructors
			public OpenSaveProvider()
			{
			}
			#endregion

			public override XmlDocument OpenObject(string id)
			{
				if (string.IsNullOrEmpty(id))
				{
					// Null and empty ids are both reported as ArgumentNullException.
					throw new ArgumentNullException("id");
				}
				XmlDocument dataDocument = new XmlDocument();

				Guid targetGuid = Guid.Empty;

				try
				{
					// A malformed id throws FormatException here; the catch below logs it and
					// rethrows it.
					targetGuid = new Guid(id);
					IResourceTarget target = Item.GetItem<IResourceTarget>(targetGuid);

					// A null result is taken to mean the guid does not name a resource target.
					if (target == null)
					{
						throw new InvalidOperationException("The specified guid does not represent a Resource Target item");
					}

					IResourceList resources = target.Evaluate();
					// A null evaluation returns a document with no root element. An empty list
					// instead gives an items root with no children.
					if (resources == null)
					{
						return dataDocument;
					}

					IList<DelayLoadIItem<Resource>> resourceNames = DelayLoadIItem<Resource>.GetItems(resources.Keys, true, ItemLoadFlags.Default);

					// For example, a target "T" holding one resource produces an items element
					// with id and name="T", and one item child whose value is the resource guid
					// and whose text is its name.
					dataDocument.LoadXml("<items></items>");
					dataDocument.DocumentElement.SetAttribute("id", targetGuid.ToString());
					dataDocument.DocumentElement.SetAttribute("name", target.Name);

					XmlElement item;
					foreach (DelayLoadIItem<Resource> r in resourceNames)
					{
						item = dataDocument.CreateElement("item");
						dataDocument.DocumentElement.AppendChild(item);
						item.SetAttribute("value", r.Guid.ToString());
						item.SetAttribute("text", r.Name);
					}
				}
				catch (Exception exception)
				{
					// The failure is logged, then the bare throw rethrows it with its original
					// stack.
					EventLog.ReportException("Failed to open the Resource Target", exception);
					throw;
				}
				return dataDocument;
			}

			public override string SaveObject(XmlDocument dataDocument)
			{
				string ret;
				try
				{
					if (dataDocument == null)
					{
						throw new ArgumentNullException("dataDocument");
					}
					// Selected relative to the document, so this matches only a root element named
					// items.
					XmlNode root = dataDocument.SelectSingleNode("items");
					if (root == null)
					{
						throw new FormatException("XmlDocument doesn't contain a root 'items' element");
					}

					IResourceTarget target = null;
					XmlAttribute attribute;

					//get the GUID attribiute and load the resourcetarget for modification, or..
					attribute = root.Attributes["value"] ?? root.Attributes["id"];
					// A missing or empty attribute, or the sentinels "undefined" or "new", creates
					// a new target instead of loading one.
					if (attribute == null || string.IsNullOrEmpty(attribute.Value) || attribute.Value == "undefined" || attribute.Value == "new")
					{
						//create a default scoped resource target
						target = (IResourceTarget)Item.CreateInstance(typeof(ResourceTarget).GUID);
						target.ScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
						target.Create(Core.ProductGuid);
					}
					else
					{
						//load the existing obj
						target = (IResourceTarget)Item.GetItem(new Guid(attribute.Value), ItemLoadFlags.Writeable);
						// Clearing first makes the document's items the complete new filter set;
						// the scope is reset to all scopes either way.
						target.Filters.Clear();
						target.ScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
					}

					attribute = root.Attributes["name"];
					if (attribute != null)
					{
						target.Name = attribute.Value;
					}

					XmlNodeList resourceNodes = root.SelectNodes("item");
					GuidCollection rguids = new GuidCollection();
					// Items without a value attribute are skipped. A malformed value throws
					// FormatException, which is logged and rethrown before Save runs.
					foreach (XmlNode r in resourceNodes)
					{
						attribute = r.Attributes["value"];
						if (attribute != null)
						{
							rguids.Add(new Guid(attribute.Value));
						}
					}

					//add the resources
					ITargetFilter rfilter;
					// For example, two item values give one Union filter over those two guids. No
					// items give a single Intersect filter over all scopes, with a fresh guid on
					// each save.
					if (rguids.Count > 0)
					{
						rfilter = new ResourceTargetFilter(ResourceTargetOperation.Union, rguids);
					}
					else
					{
						//or the default scope collection as the resource filter
						rfilter = new ScopeCollectionTargetFilter(ResourceTargetOperation.Intersect, ScopeHelper.AllScopeCollectionGuid, Guid.NewGuid());
					}
					target.Filters.Add(rfilter);
					target.Save();
					// The saved target's guid is returned so the caller can pass it back to
					// OpenObject.
					ret = target.Guid.ToString();
				}
				catch (Exception exception)
				{
					EventLog.ReportException("Failed to save ResourceTarget", exception);
					throw;
				}
				return ret;
			}
		}
		#endregion
	}
}
