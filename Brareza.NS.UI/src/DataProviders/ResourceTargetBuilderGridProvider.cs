using System;
using System.Xml;
using System.Text;
using System.Resources;
using System.Data;
using System.Collections.Generic;
using Brareza.Common;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS.Targeting;
using Brareza.NS.Scoping;
using Brareza.NS.Exceptions;
using Brareza.WebControls;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.Configuration;

using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.Common.Collections.Generic;

using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.UI.DataProviders
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;
	[System.Runtime.InteropServices.Guid("3c617e9e-d92d-419f-b759-2633cab8acad")]
	public class ResourceTargetBuilderGridProvider : PostFilterProvider, IGridProvider
	{
		#region IGridProvider Members

		/// <summary>
		/// Uses the default scope collection guid as the target id, so a provider built without a
		/// stored target always falls through to building one from the filters.
		/// </summary>
		public virtual DataSet GetGridData()
		{
			return GetGridData(this.SelectedId.ToString());
		}

		public virtual DataSet GetGridData(string id)
		{
			// Builds a one-table DataSet named "resourceTable" with columns ItemGuid and Col1. A
			// stored target is used when the id loads one; otherwise a new target is built from
			// the filter XML and the post filters.
			using (CodeProfiler.StartProfiling("GetTargetBuilderGridData", "GetTargetBuilderGridData"))
			{
				IResourceTarget rt = null;

				if (string.IsNullOrEmpty(id) != true)
				{
					using (CodeProfiler.StartProfilingNamedSubOperation("GetTargetBuilderGridData", "GetTarget"))
					{
						#region load the target from the id
						// A malformed id or a missing item leaves rt null here, which sends the
						// request down the create path instead of failing.
						try
						{
							rt = Item.GetItem<IResourceTarget>(new Guid(id));
						}
						catch (Exception)
						{
							//probably bad guid format
						}

						#endregion load the target from the id
					}
				}

				if (rt == null)
				{
					using (CodeProfiler.StartProfilingNamedSubOperation("GetTargetBuilderGridData", "CreateTarget"))
					{
						#region create the target and apply the filters to it.
						rt = (Brareza.NS.Targeting.IResourceTarget)Brareza.NS.ItemManagement.Item.CreateInstance(typeof(global::Brareza.NS.StandardItems.Targeting.ResourceTarget).GUID);

						// The Resource Views folder and an empty guid both widen to the all-scope
						// collection. A target scoped to the folder itself would mean "what is not
						// in a collection", not "everything".
						if (m_defaultScopeCollectionGuid == ScopeHelper.ResourceViewsFolderGuid || m_defaultScopeCollectionGuid == Guid.Empty)
						{
							rt.ScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
						}
						else
						{
							rt.ScopeCollectionGuid = m_defaultScopeCollectionGuid;
						}

						// XML filters are added first so that ProcessPostFilters can find them by
						// FilterGuid and push them to the end of the list.
						this.ProcessFilterXml(rt);

						this.ProcessPostFilters(rt);
						#endregion create the target and apply the filters to it.
					}
				}

				DataTable table;

				using (CodeProfiler.StartProfilingNamedSubOperation("GetTargetBuilderGridData", "EvaluateTarget"))
				{
					table = new DataTable();
					table.Columns.Add("ItemGuid");
					table.Columns.Add("Col1");

					IResourceList rl = rt.Evaluate();
					// Copied into a set so the column filters below can remove guids without
					// touching the evaluated list.
					Brareza.Common.Collections.Generic.ISet<Guid> rGuids = new Set<Guid>(rl.Keys);

					//filter the guids by guid for each column in the view
					if (this.CanFilter() == true)
					{
						this.Filter(rGuids);
					}
					//load the data to send down into the browser
					IList<DelayLoadIItem<Resource>> delayLoadResources = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>(rGuids, true, default(ItemLoadFlags), true, true);
					foreach (DelayLoadIItem<Resource> res in delayLoadResources)
					{
						string name = res.Name;
						DataRow row = null;
						row = table.NewRow();
						row["ItemGuid"] = res.Guid.ToString();	
						// Only an exactly empty name gets the localized "unnamed" text; a null
						// name is not equal to string.Empty and is stored as is.
						if (name != string.Empty)
						{
							row["Col1"] = name;	
						}
						else
						{
							row["Col1"] = rm.GetString("unnamed");
						}
						table.Rows.Add(row);
						
					}

					table.TableName = "resourceTable";
				}

				DataSet ds = new DataSet() { Tables = { table } };

				return ds;
			}
		}

		/// <summary>
		/// Reads each &lt;filter&gt; element: "type" selects the filter kind (matched
		/// case-insensitively), and "operation" defaults to Union. An unparsable operation makes
		/// Enum.Parse throw out of the whole method. Unknown or missing types are skipped.
		/// </summary>
		protected internal virtual void ProcessFilterXml(IResourceTarget target)
		{
			//set the target filter xml attributes if we have them.
			if (m_filterXml != null)
			{
				XmlNodeList filterList = m_filterXml.GetElementsByTagName("filter");

				if (filterList != null)
				{
					foreach (XmlNode filter in filterList)
					{
						//get filter type
						XmlAttribute attribute = filter.Attributes["type"];
						string filterType = string.Empty;
						if (attribute != null)
						{
							filterType = attribute.Value;
						}

						//get filter operation
						ResourceTargetOperation operation = ResourceTargetOperation.Union;
						attribute = filter.Attributes["operation"];
						if (attribute != null)
						{
							operation =  (ResourceTargetOperation)Enum.Parse(typeof (ResourceTargetOperation), attribute.Value, true);
						}

						switch (filterType.ToLower())
						{
								#region resource collection filter
							case "resourcecollection":

							{
								//someone may have dragged in multiple collections into the grid view.  Only take the first one
								//the more common case for this is that the collection no longer exists and the children still exist in the grid view.
								if (filter.ChildNodes.Count <= 0)
									continue;

								// Only the first child is read, so extra collections dropped into
								// the view are ignored. An unparsable value throws out of this
								// method, since new Guid sits outside the try below.
								attribute = filter.FirstChild.Attributes["value"];

								if (attribute == null)
									continue;

								Guid rc = new Guid(attribute.Value);

								try
								{
									// Membership is refreshed before the filter is added so
									// evaluation sees current members. Any failure here keeps the
									// existing membership, and the filter is still added.
									IItem item = Item.GetItem(rc);
									if (item != null)
									{
										INSResourceCollection INSResourceCollectionItem = item as INSResourceCollection;
										if (INSResourceCollectionItem != null)
										{
											try
											{
												CollectionUpdateUserRequestMessage message = new CollectionUpdateUserRequestMessage(true);
												INSResourceCollectionItem.UpdateMembership(message);
												
											}
											catch
											{
												//not able to update for some reason, so fall back on the current collection membership
											}
										}
										else
										{
											// Non-INS collections get the same refresh through the
											// more general interface.
											IResourceCollection collection = item as IResourceCollection;
											if (collection != null)
											{
												try
												{
													CollectionUpdateUserRequestMessage message = new CollectionUpdateUserRequestMessage(true);
													collection.UpdateMembership(message);
												}
												catch
												{
													//not able to update for some reason, so fall back on the current collection membership
												}
											}
										}
									}
								}
								catch
								{
								}

								ResourceCollectionTargetFilter resourceCollectionFilter = new ResourceCollectionTargetFilter(operation);
								resourceCollectionFilter.ResourceCollectionGuid = rc;
								target.Filters.Add(resourceCollectionFilter);
							}
								break;
								
								#endregion resource collection filter
								#region scope collection filter
							case "scopecollection":

							{
								//someone may have dragged in multiple collections into the grid view.  Only take the first one
								if (filter.ChildNodes.Count <= 0)
									continue;

								attribute = filter.FirstChild.Attributes["value"];

								if (attribute == null)
									continue;

								ScopeCollectionTargetFilter scopeCollectionFilter = new ScopeCollectionTargetFilter(operation);
								
								//don't add the Resource Views folder here, use Scope.All.  Filtering on what is not in a collection is different than filtering by all
								Guid collectionGuid = new Guid(attribute.Value);
								// Same widening as for the default scope: the Resource Views
								// folder stands for all scopes, not for unfoldered items.
								if (collectionGuid == ScopeHelper.ResourceViewsFolderGuid)
								{
									collectionGuid = ScopeHelper.AllScopeCollectionGuid;
								}

								scopeCollectionFilter.ScopeCollectionGuid = collectionGuid;
								target.Filters.Add(scopeCollectionFilter);
							}
								break;
								#endregion scope collection filter
								#region resource guid filter
							case "individualresources":

							{
								// Every <item> child's value becomes one guid in a single filter.
								// Items without a value are skipped, and an empty list still adds
								// an empty filter.
								XmlNodeList resourceList = filter.SelectNodes("item");
								if (resourceList == null)
									continue;

								ResourceTargetFilter resourceFilter = new ResourceTargetFilter(operation);
								resourceFilter.ResourceGuids = new GuidCollection();

								foreach (XmlNode item in resourceList)
								{
									attribute = item.Attributes["value"];
									if (attribute != null)
									{
										resourceFilter.ResourceGuids.Add(new Guid(attribute.Value));
									}
								}
								target.Filters.Add(resourceFilter);
							}
								break;
								#endregion resource guid filter
							default:
								continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Process the post filters.  If they are not in the resource target builder guid create them.
		/// If they are in the index then bump them to the end of the filter list to ensure that they will be 
		/// evaluated last.
		///
		/// This is done by removing the filter and then re-adding it.
		/// </summary>
		/// <param name="target"></param>
		protected virtual void ProcessPostFilters(IResourceTarget target)
		{
			foreach (ResourceTargetBuilderPostFilter filter in this.PostFilters)
			{
				// Post filters are matched to existing target filters by FilterGuid only, not by
				// type.
				bool filterPresentInResourceTargetBuilderTarget = false;

				TargetFilter resourceTargetBuilerContainingTheFilter = null;

				foreach (TargetFilter filtersInTheResourceTarget in target.Filters)
				{
					if (filtersInTheResourceTarget.FilterGuid == filter.FilterGuid)
					{
						filterPresentInResourceTargetBuilderTarget = true;
						resourceTargetBuilerContainingTheFilter = filtersInTheResourceTarget;
						break;
					}
				}

				if (filterPresentInResourceTargetBuilderTarget == false)
				{
					if (filter is ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter)
					{
						ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter collectionFilter =
							filter as ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter;
						//force a target membership update for collection to make sure that we don't leave the model with outdated membership information

						INSResourceCollection collection = Item.TryGetItem(collectionFilter.ResourceCollectionGuid) as INSResourceCollection;



						// A missing collection drops this post filter entirely, because the load
						// bypasses the not-found exception and returns null. Unlike the XML path,
						// a failed UpdateMembership here is not caught.
						if (collection != null)
						{
							CollectionUpdateUserRequestMessage message = new CollectionUpdateUserRequestMessage(true);
							collection.UpdateMembership(message);

							ResourceCollectionTargetFilter resourceCollectionFilter =
								new ResourceCollectionTargetFilter(collectionFilter.Operation, collectionFilter.ResourceCollectionGuid, collectionFilter.FilterGuid);


							target.Filters.Add(resourceCollectionFilter);
						}
					}
					else if (filter is ResourceTargetBuilderPostFilter.ResourcePostFilter)
					{

						//the xml based filters should have already been loaded into the target when the pre filters are processed.

						ResourceTargetBuilderPostFilter.ResourcePostFilter individualResourcesFilter = filter as ResourceTargetBuilderPostFilter.ResourcePostFilter;

						// Copies the guids so the target filter does not share the post filter's
						// collection.
						GuidCollection guids = new GuidCollection(individualResourcesFilter.ResourceGuids);

						ResourceTargetFilter targetFilter = new ResourceTargetFilter(individualResourcesFilter.Operation, guids, individualResourcesFilter.FilterGuid);

						target.Filters.Add(targetFilter);

					}
					else if (filter is ResourceTargetBuilderPostFilter.ScopeCollectionPostFilter)
					{
						ResourceTargetBuilderPostFilter.ScopeCollectionPostFilter scopeFilter = filter as ResourceTargetBuilderPostFilter.ScopeCollectionPostFilter;

						ScopeCollectionTargetFilter targetFilter = new ScopeCollectionTargetFilter(
							scopeFilter.Operation,
							scopeFilter.ScopeCollectionGuid,
							scopeFilter.FilterGuid);

						target.Filters.Add(targetFilter);
					}
				}
				else
				{
					//move the filter to the back of the filter pile
					target.Filters.Remove(resourceTargetBuilerContainingTheFilter);
					// Remove then Add moves an existing filter to the end, so post filters are
					// evaluated after every XML filter, in PostFilters order.
					target.Filters.Add(resourceTargetBuilerContainingTheFilter);
				}
			}
		}

		public virtual bool IsGridDataComplete
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{
				return ReflectedProviders.CreateXmlMenuProvider();
			}
		}

		public virtual string SelectedId
		{
			get
			{
				// "B" format gives braces, e.g. {00000000-0000-0000-0000-000000000000} for an
				// unset guid. GetGridData passes this to new Guid, which accepts it.
				return m_defaultScopeCollectionGuid.ToString("B");

			}
			set
			{
				// Throws FormatException on a value that is not a guid; a null value throws as
				// well.
				m_defaultScopeCollectionGuid = new Guid(value);
			}
		}

		public virtual XmlDocument FilterXml
		{
			get
			{
				return m_filterXml;
			}
			set
			{
				m_filterXml = value;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public ResourceTargetBuilderGridProvider()
			: base()
		{ }

		public ResourceTargetBuilderGridProvider(Guid itemGuid)
			: base(itemGuid)
		{ }

		public ResourceTargetBuilderGridProvider(Guid itemGuid, IList<ResourceTargetBuilderPostFilter> postFilters)
			:
			base(itemGuid, postFilters)
		{ }

		public ResourceTargetBuilderGridProvider(Guid itemGuid, IList<ResourceTargetBuilderPostFilter> postFilters, Guid defaultScopeCollectionGuid)
			:
			base(itemGuid, postFilters, defaultScopeCollectionGuid)
		{ }

		#endregion

		#region member vars
		protected XmlDocument m_filterXml;
		protected BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();
		#endregion
	}
}
