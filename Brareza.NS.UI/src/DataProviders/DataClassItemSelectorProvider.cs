/*
 * Supplies an item selector with data class items: a folder tree through DataClassTreeViewProvider
 * and, for the chosen folder, a grid of the items of one DataClassType. The grid can be narrowed
 * to the data classes that belong to given resource types, and non-replicable items can be left
 * out. Settings travel as a base64 state string built by GetStateString and read back by
 * InitializeWithState, and the two must agree on element order.
 */
using System;
using System.Collections;
using System.Data;
using Brareza.Common;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.Common.Collections.Generic;
using System.ComponentModel;
using Brareza.Resource;
using System.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
	using Brareza.Common.Collections.Generic;
	public class DataClassItemSelectorProvider : ItemSelectorProvider, IActivatable
	{
		private DataClassType m_dataClassType;
		private bool m_excludeNonReplicable; 
		private GuidCollection m_filterTypes = new GuidCollection();
		/// <summary>
		/// Derived from m_filterTypes, and rebuilt only in the FilterResourceTypes setter.
		/// </summary>
		private GuidCollection m_filterDataClasses = new GuidCollection();

		public DataClassItemSelectorProvider() : base()
		{
			// Fixed item class guid that GetGridData uses to find child items. Both constructors
			// set it.
			ItemClassGuid = new Guid("6AE0394D-AA8B-4ef2-958B-F4B1FD37D4C5");
		}

		public DataClassItemSelectorProvider( DataClassType type ) : base()
		{
			ItemClassGuid = new Guid("6AE0394D-AA8B-4ef2-958B-F4B1FD37D4C5");
			m_dataClassType = type;
		}

		/// <summary>
		/// Determines the data class type to select.
		/// </summary>
		public virtual DataClassType Type
		{
			get
			{
				return m_dataClassType;
			}
			set
			{
				m_dataClassType = value;
			}
		}
	
		/// <summary>
		/// Filter list of resource type guids for valid types to use. Default is empty (no filtering).
		/// </summary>
		public virtual GuidCollection FilterResourceTypes
		{
			get
			{
				return m_filterTypes;
			}
			// Setting the property rebuilds the derived data class list: each resource type that
			// loads adds its data classes once. Type guids that don't load add nothing, and a null
			// value keeps the previous data class list.
			set
			{
				m_filterTypes = value;
				if (value!= null)
				{
					m_filterDataClasses.Clear();
					foreach (Guid resGuid in m_filterTypes)
					{
						ResourceTypeItem type;
						if ((ResourceTypeItem.TryGetItem<ResourceTypeItem>(resGuid, out type)) && (null != type))
						{
							GuidCollection col = ResourceTypeItem.GetDataClasses(resGuid, true);
					 		foreach (Guid  idstr in col)
							{
								if (!m_filterDataClasses.Contains(idstr))
								{
									m_filterDataClasses.Add(idstr);
								}
							}
						}
					}
		
				}
			}
		}
		
		protected GuidCollection FilterDataClasses
		{
			get
			{
				return m_filterDataClasses;
			}
		}

		protected virtual bool ExcludeNonReplicable
		{
			get
			{
				return m_excludeNonReplicable;
			}
		}

		public override ITreeViewProvider TreeDataProvider
		{
			get
			{
				// Builds a new provider from the current TreeQuery on each read.
				return new DataClassTreeViewProvider(TreeQuery);
			}
		}

		public override DataTable GetGridData(Guid currentGroup)
		{
			// If the folder can't be loaded, the table is returned with its columns and no rows.
			DataTable table = new DataTable("itemTable");
			table.Columns.Add("ItemGuid");
			table.Columns.Add("Name");

			// Query Folder for the children matching the classname
			// Add these children to the table
			Folder group = Item.GetItem<Folder>(currentGroup, ItemLoadFlags.NoCache | ItemLoadFlags.SkipSecurityCheck);
			if ( group != null )
			{
				// Folder children are removed, so only items of the class remain even if a folder
				// matches the class.
				ISet<Guid> files = new Set<Guid>( Folder.GetChildrenByClass( currentGroup, ItemClassGuid ));
				ISet<Guid> folders = new Set<Guid>( Folder.GetChildrenByClass( currentGroup, typeof(Folder).GUID ));
				files = Set<Guid>.Difference(files, folders);

				// An empty filter list means no filtering. A non-empty list that maps to no data
				// classes leaves no rows.
				if ( (FilterResourceTypes != null) && (FilterResourceTypes.Count > 0) )
				{
					files = Set<Guid>.Intersection(files, new Set<Guid>(FilterDataClasses));
				}

				IList items = Item.GetItems(files, ItemLoadFlags.NoCache | ItemLoadFlags.SkipSecurityCheck);
				foreach (DataClassItem item in items)
				{
					try
					{
						if ( item != null )
						{
							if ( item.ClassType == Type)
							{
								// Determine replicability and whether we should exclude non-replicable items
								if (ExcludeNonReplicable && !item.IsReplicable )
								{
									continue;
								}
								
								// Read-only items are never listed.
								bool add = ((item.ItemAttributes & ItemAttribute.ReadOnly) == ItemAttribute.ReadOnly) ? false : true;
								if ( add )
								{
									DataRow row = table.NewRow();
									row[ItemGuidColumn]  = item.Guid;
									row[ItemNameColumn] = item.Name;
									table.Rows.Add(row);
								}
							}
						}
					}
					catch( Exception exc )
					{
						// A failing item is logged and skipped so the rest of the grid still
						// fills.
						EventLog.ReportException(String.Format("DataClassItemSelectorProvider GetgridData failure: {0}", exc.Message),
							                exc);
					}
				}
			}
			
			return table;
		}

		/// <summary>
		/// Three-element form, for which InitializeWithState sets ExcludeNonReplicable to false.
		/// </summary>
		public static string GetStateString( DataClassType type, string treeQuery, GuidCollection filterResourceTypes)
		{
			return ActivationHelper.SerializeStateDataToBase64String(new object[]{ type, treeQuery, filterResourceTypes });
		}

		public static string GetStateString( DataClassType type, string treeQuery, GuidCollection filterResourceTypes, bool excludeNonReplicable)
		{
			return ActivationHelper.SerializeStateDataToBase64String(new object[]{ type, treeQuery, filterResourceTypes, excludeNonReplicable });
		}

		public override void InitializeWithState( string stateString)
		{
			// Convert from base64 string to object array
			object[] array = null;
			try
			{
				// Only a wrong cast is wrapped here; other deserialization errors pass through
				// unchanged.
				array = (object[]) ActivationHelper.DeserializeStateDataFromBase64String (stateString);
			}
			catch (InvalidCastException ex)
			{
				throw new BrireRenException ("Could not cast state data to an object array.", ex);
			}


			// Allow 3 or 4 items: 4th item is ExcludeNonReplicable
			if (array.Length < 3 || array.Length > 4)
			{
				throw new BrireRenException ("Invalid number of arguments specified.");
			}

			// Assign values
			DataClassType type;
			string treeQuery;
			GuidCollection filterResourceTypes;
			bool excludeNonReplicable = false;

			try
			{
				type = (DataClassType)array[0];
				treeQuery = (string)array[1];
				filterResourceTypes = (GuidCollection)array[2];
				if (array.Length == 4) {excludeNonReplicable = (bool)array[3];}
			}
			catch (InvalidCastException ex)
			{
				throw new BrireRenException ("Could not cast a value in the state string to the required type.", ex);
			}

			m_dataClassType = type;
			TreeQuery = treeQuery;
			// Assigned through the property so the derived data class list is rebuilt.
			FilterResourceTypes = filterResourceTypes;
			m_excludeNonReplicable = excludeNonReplicable;
		}
	}
}
