using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Resources;

using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders 
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// The <tt>ResourceSelectorProvider</tt> class provides the following data to the <see cref="ResourceSelectorControl"/>:
	/// <ul>
	/// <li>A tree from the group service.</li>
	/// <li>All <see cref="Resource"/> that belong to the group as a <see cref="DataTable"/>.</li>
	/// <li>Context menu data.</li>
	/// </ul>
	/// </summary>
	/// 
	/// <remarks>
	/// <para>
	/// This data-provider is not to be customized inside the product. In 
	/// the event that it becomes neccessary to customize it, create a new
	/// copy of this class and name it <tt>ResourceSelectorProvider</tt>.
	/// This new version will then be use instead of this version.
	/// </para>
	/// 
	/// <para>
	/// Extending this provider inside the product through inheritance is not
	/// encouraged since this class is not intended for extension.
	/// </para>
	/// </remarks>
	[System.Runtime.InteropServices.GuidAttribute( "9E3998D6-2BA2-4101-AE0A-5A51C9115560" )]
	public class ResourceSelectorProvider : ResourceSelectorProviderBase, IActivatable 
	{

		/// <summary>
		/// Default folder id, used for both the tree and the grid until InitializeWithState
		/// replaces it.
		/// </summary>
		private string _selectedId = "91c68fcb-1822-e793-b59c-2684e99a64cd";

		private BrarezaResourceManager resMgr = new BrarezaResourceManager(typeof(ResourceSelectorProvider));


        /// <summary>
        /// Default ctor.
        /// </summary>
        public ResourceSelectorProvider() {}

		public ResourceSelectorProvider( Guid itemGuid ) : base( itemGuid )
		{
		}

		public override ITreeViewProvider TreeDataProvider 
		{ 
			get 
			{
				// Filter at the resourceview/folder level.
				return new NSScopedTreeViewProvider(new Guid(_selectedId));
			} 
		}

		public override IGridProvider GridDataProvider
		{
			get
			{
				IGridProvider provider = new GridProvider(this);
				provider.SelectedId = this._selectedId;
				return provider;
			}
		}

		/// <summary>
		/// Columns are read by position (guid, name, type). The name and type headings are
		/// localized, so they cannot be addressed by name.
		/// </summary>
		public override DataTable GetGridData( Guid currentGroup )
		{
			try 
			{
				// Create a "Resource" table with a guid, a name and
				// a type.
				DataTable resourceTable = new DataTable("resourceTable");
				resourceTable.Columns.Add("ItemGuid");
				resourceTable.Columns.Add(resMgr.GetString("Name"));
				resourceTable.Columns.Add(resMgr.GetString("Type"));

				// Get the list of resources.
				IResourceList resList = null;

				// Check for the "Root resourceview" node.  This node is created on the fly
				// and thus doesn't have it's own guid, thus Guid.Empty is passed.
				if ( Guid.Empty == currentGroup ) 
				{
					// Use the resourceview guid
					resList = ScopeHelper.GetInheritedMembership(ScopeHelper.ResourceViewsFolderGuid);
				}
				else 
				{
					// Use the current selected folder guid
					resList = ScopeHelper.GetInheritedMembership(currentGroup);
				}

				// Convert collection's keys into a hashset.
				// This is a lightwight copy of the key of each item stored in the list.
				ISet<Guid> resourceIds = new Set<Guid>( resList.Keys );

				// Filtering runs on the set of ids before the detail query, so excluded resources
				// are never fetched.
				if ( CanFilter() ) 
				{
					// Finally, before handing this list of item guids back
					// to the "GetResourceDetails" database method, allow
					// the consumer to filter the list.
					Filter(resourceIds);
				}

				// Finally, get the data.
				List<Guid> resourceGuids = new List<Guid>( resourceIds );
				// The culture name is passed so that the query can return localized names and
				// types.
				foreach ( ResourceSelectorRecord record in DataAccessLayer<DataProviderDataAccessLayer>.Instance.spGetResourceSelectorDetails( resourceGuids,
					CultureInfo.CurrentUICulture.Name)
				)
				{
					// A bad record is logged and skipped, so one row cannot stop the whole grid
					// from loading.
					try
					{
						// Records without a name are left out of the grid completely.
						if( record.Name == null )
							continue;
						
						DataRow resourceRow = resourceTable.NewRow();

						resourceRow[0] = record.Guid;
						resourceRow[1] = record.Name;
						resourceRow[2] = record.Type;

						resourceTable.Rows.Add( resourceRow );
					}
					catch ( Exception exc )
					{
						EventLog.ReportVerbose( string.Format("ResourceSelectorProvider failure: {0}", exc.Message ) );
					}
				}
				
				return resourceTable;
			}
			catch (Exception x) 
			{
				EventLog.ReportException("ResourceSelectorProvider failure", x);
				// Rethrown after logging so the caller still sees the failure.
				throw;
			}
		}

		public override IMenuProvider ContextMenuDataProvider 
		{
			get 
			{
				// Create context menu data
				// Create a XML menu configuration
				return ReflectedProviders.CreateXmlMenuProvider();
			}
		}

		private ICollection<Guid> GetAllResourceGuids()
		{
			return ItemHelper.GetItemGuidsByClass(typeof(Resource).GUID);
		}


		#region IActivatable Members

		/// <summary>
		/// An empty or null state leaves the default folder id unchanged.
		/// </summary>
		public void InitializeWithState ( string stateString )
		{
			if ( stateString == null || stateString == String.Empty )
				return;

			_selectedId = stateString;
		}

		#endregion
	}
}
