using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Common.Collections.Generic;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Security;
using System.Xml;

namespace Brareza.NS.UI.DataProviders
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// the data source for the Item Selector web control
	/// </summary>
	public class ItemSelectorProvider : ISelectorProvider, IActivatable
	{
		#region fields
		// the item attribute bit that marks an item as hidden
		private const int HiddenItemAttribute = 1;

		// the node to start the tree from
		private Guid m_startNodeGuid = Guid.Empty;

		// constrains the tree to containers with members of this Guid class type
		private Guid m_itemClassGuid = Guid.Empty;

		// this is used for the constrained tree - from a query 
		private string m_treeQuery = string.Empty;

        #endregion fields

		/// <summary>
		/// empty constructor
		/// </summary>
		public ItemSelectorProvider()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="startNodeGuid">node to start from</param>
		/// <param name="classGuid">the item type that constrains the tree</param>
		public ItemSelectorProvider(Guid startNodeGuid, Guid classGuid)
		{
			// Goes through the virtual Init, so subclasses that override it run before their own
			// constructor bodies.
			Init(startNodeGuid, classGuid);
		}

		/// <summary>
		/// common initialization for GUID constructor
		/// </summary>
		/// <param name="startNodeGuid"></param>
		/// <param name="classGuid"></param>
		protected virtual void Init(Guid startNodeGuid, Guid classGuid)
		{
			m_startNodeGuid = startNodeGuid;
			m_itemClassGuid = classGuid;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="sqlQuery"></param>
		/// <param name="classGuid"></param>
		public ItemSelectorProvider(string sqlQuery, Guid classGuid)
		{
			Init(sqlQuery, classGuid);
		}

		/// <summary>
		/// common initialization for query constructor
		/// </summary>
		/// <param name="sqlQuery"></param>
		/// <param name="classGuid"></param>
		protected virtual void Init(string sqlQuery, Guid classGuid)
		{
			m_itemClassGuid = classGuid;
			m_treeQuery = sqlQuery;
		}

		#region Properties

		/// <summary>
		/// the starting tree node (folder) for this tree view
		/// </summary>
		public virtual Guid StartNodeGuid
		{
			get { return m_startNodeGuid; }
			set { m_startNodeGuid = value; }
		}

		/// <summary>
		/// the NSItem class type that constrains the tree
		/// </summary>
		public virtual Guid ItemClassGuid
		{
			set { m_itemClassGuid = value; }
			get { return m_itemClassGuid; }
		}

		/// <summary>
		/// this sql query selects the folder ID's for the tree
		/// </summary>
		public virtual string TreeQuery
		{
			set { m_treeQuery = value; }
			get { return m_treeQuery; }
		}

		#endregion

		#region IGridProvider

		/// <summary>
		/// Get the grid data
		/// </summary>
		/// <param name="currentGroup"></param>
		/// <returns></returns>
		public virtual DataTable GetGridData(Guid currentGroup )
		{
		// create the table structure
		string sortOrder = "Name";
		DataTable itemTable = new DataTable("itemTable");
		// Columns are untyped strings, so the sort below is an ordinal-style string sort on Name.
		itemTable.Columns.Add("ItemGuid");
		itemTable.Columns.Add(sortOrder);
		
		// get the specified folder
		Folder folder = Item.GetItem<Folder>( currentGroup, ItemLoadFlags.IgnoreSecurity );

		// construct from children
		if (folder != null)
		{
			// Get a list of children from that folder that are type of ItemClassGuid
			ISet<Guid> items = new Set<Guid>( Folder.GetChildrenByClass(currentGroup, this.ItemClassGuid) );

			// get a list of children of that folder that are "Folder" itself.
			// This will catch items that derive off of folder - such as the Filter folder.
			ISet<Guid> folders = new Set<Guid>( Folder.GetChildrenByClass( currentGroup, typeof( Folder ).GUID ) );

			// we construct "Folder" instances, and thus would get duplicate results.
			// we discard the "true folder" instances, since we don't want to filter on 
			// folders, just folder-derived objects (ie: Filter).
			items = Set<Guid>.Difference( items, folders );

			// keep only the items the current user can read
			items = SecurityCache.DemandForItems(
				items,
				new Guid[]
						{
							Brareza.NS.Security.SecurityPermissionConstant.Read
						},
				false );

			// convert list to DelayLoadIItem objects.
			IList<DelayLoadIItem<Item>> items2 = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Item>(
				items, true, Brareza.NS.ItemManagement.ItemLoadFlags.Default, true, true );

			// for every child that's hidden, DNI.
			foreach (DelayLoadIItem<Item> item in items2)
			{
				try
				{
					// Bit 1 of ItemAttributes marks a hidden item; any item with that bit set is
					// left out.
					bool readable = ((((int)item.ItemAttributes) & HiddenItemAttribute) != 
						HiddenItemAttribute);
					if (readable)
					{
						// add it to the array.
						DataRow row = itemTable.NewRow();

						row[0] = item.Guid;
						row[1] = item.Name;
            
						itemTable.Rows.Add(row);
					}
				}
				catch ( Exception ex )
				{
					// A failing child is logged and skipped so one bad item does not empty the
					// whole grid.
					NS.Logging.EventLog.ReportVerbose( string.Format( "ItemSelectorProvider failure: {0}", ex.Message ) );
				}
			}
		}

		// Inorder to be able to sort the datatable without the need to Fill the table first, we do the following. 
		DataView defaultView = itemTable.DefaultView;
		// ToTable copies the rows in view order, so the caller gets a table already sorted by
		// Name.
		defaultView.Sort = sortOrder + " asc";

		// read-only
		DataTable sortedTable = defaultView.ToTable();

		return sortedTable;
		}

		#endregion IGridProvider Members

		#region ISelectorProvider Members

		/// <summary>
		/// 
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public virtual IMenuProvider ContextMenuDataProvider
		{
			get { return ReflectedProviders.CreateSimpleMenuProvider(); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public virtual IGridProvider GridDataProvider
		{
			get { return new GridProvider(this); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public virtual ITreeViewProvider TreeDataProvider
		{
			get 
			{
				// if we have a sql query to constrain the tree, use that...
				if ( string.IsNullOrEmpty(TreeQuery) == false )
				{
					return new QueryTreeViewProvider( TreeQuery );
				}
				
				// else, use the folders, constrained to a collection
				if ( StartNodeGuid != Guid.Empty )
				{
					return new NSTreeViewFromStartNodeProvider( StartNodeGuid );
				}

				// no constraints at all.
				return new NSTreeViewProvider();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Returns the filter builder provider
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get { throw new NotImplementedException(); }
		}

		#endregion ISelectorProvider Members

		#region IActivatable Members

		/// <summary>
		/// Builds the state string for a provider constructed from a start node and a class
		/// </summary>
		/// <param name="startNodeGuid"></param>
		/// <param name="classGuid"></param>
		/// <returns></returns>
		public static string GetStateString(Guid startNodeGuid, Guid classGuid)
		{
			// The state array order (Guid, Guid) must match what InitializeWithState reads back.
			return ActivationHelper.SerializeStateDataToBase64String(new object[] { startNodeGuid, classGuid });
		}

		/// <summary>
		/// Builds the state string for a provider constructed from a query and a class
		/// </summary>
		/// <param name="sqlQuery"></param>
		/// <param name="classGuid"></param>
		/// <returns></returns>
		public static string GetStateString(string sqlQuery, Guid classGuid)
		{
			return ActivationHelper.SerializeStateDataToBase64String(new object[] { sqlQuery, classGuid });
		}

		/// <summary>
		/// Initializes the provider from a state string built by GetStateString
		/// </summary>
		/// <param name="stateString"></param>
		public virtual void InitializeWithState(string stateString)
		{
			object[] state = null;
			try
			{
				state = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			}
			catch (InvalidCastException ex)
			{
				throw new BrireRenException("Could not cast state data to an object array.", ex);
			}

			// The shape of state[0] selects the constructor path: a Guid means start node, a
			// string means query. A null state[0] throws NullReferenceException.
			if (state.Length != 2)
			{
				throw new BrireRenException("There should be 2 items in the state string data.");
			}

			if (state[0].GetType() == typeof(Guid))
			{
				Guid startNodeGuid;
				Guid classGuid;
				try
				{
					startNodeGuid = (Guid)state[0];
					classGuid = (Guid)state[1];
				}
				catch (InvalidCastException ex)
				{
					throw new BrireRenException("Value in state string data was of an invalid type.", ex);
				}
				Init(startNodeGuid, classGuid);
				return;
			}

			if (state[0].GetType() == typeof(string))
			{
				string sqlQuery;
				Guid classGuid;
				try
				{
					sqlQuery = (string)state[0];
					classGuid = (Guid)state[1];
				}
				catch (InvalidCastException ex)
				{
					throw new BrireRenException("Value in state string data was of an invalid type.", ex);
				}
				Init(sqlQuery, classGuid);
				return;
			}

			throw new BrireRenException("Found unexpected value types in state string. Should be (Guid, Guid) or (String, Guid).");
		}

		#endregion IActivatable Members

		#region GridProvider

		public class GridProvider : IGridProvider
		{
			/// <summary>
			/// the client constructed to this provider
			/// </summary>
			protected ItemSelectorProvider parent = null;

			private Guid selectedGuid;

			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="parent"></param>
			public GridProvider( ItemSelectorProvider parent )
			{
				if (parent == null)
				{
					throw new ArgumentNullException( "parent" );
				}
				this.parent = parent;

				if ( parent.StartNodeGuid == Guid.Empty )
				{
					// With no start node, the grid opens on this fixed root folder guid.
					Guid rootResources = new Guid( "D0E33520-C160-11D2-8612-00104B74A9DF" );
					this.selectedGuid = rootResources;
				}
				else
				{
					this.selectedGuid = parent.StartNodeGuid;
				}
			}


			#region IGridProvider Members

			public virtual DataSet GetGridData()
			{
				return GetGridData( this.selectedGuid.ToString() );
			}

			public virtual DataSet GetGridData( string id )
			{
				Guid groupGuid;
				// Rejects ids that are not guids before any item lookup is made.
				if ( !ProviderHelpers.TryParseGuid( id, out groupGuid ) )
				{
					throw new ArgumentException( "A guid was expected", "id" );
				}

				DataSet ds = new DataSet();

				DataTable resourceTable = this.parent.GetGridData( groupGuid );
				ds.Tables.Add( resourceTable );

				return ds;
			}

			public virtual bool IsGridDataComplete
			{
				get { return true; }
			}

			public virtual IMenuProvider ContextMenuDataProvider
			{
				get { return parent.ContextMenuDataProvider; }
			}

			public virtual string SelectedId
			{
				get
				{
					return this.selectedGuid.ToString();
				}
				set
				{
					// Throws FormatException when value is not a guid.
					this.selectedGuid = new Guid( value );
				}
			}

			public virtual XmlDocument FilterXml
			{
				get
				{
					throw new NotImplementedException();
				}
				set
				{
					throw new NotImplementedException();
				}
			}

			#endregion
		}
		#endregion
	}
}
