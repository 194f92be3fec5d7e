/*
 * Feeds a selector dialog with the resource types derived from a chosen base type, showing only
 * those the caller may read. State arrives through InitializeWithState. It is either a Base64
 * package made by GetStateString, holding a state string and a hidden-type flag, or a plain
 * string. The state preselects the grid, and the flag goes to the tree provider. The nested grid
 * provider parses its selected id as a guid and calls back into the parent's GetGridData. That
 * method queries the types, filters them with one security demand, and returns a two-column table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	public class ResourceTypeHierarchySelectorProvider : ISelectorProvider, IActivatable
	{
		protected string state;

		#region ISelectorProvider Members

		public virtual IGridProvider GridDataProvider
		{
			get
			{ 
				//You can use the tree provider with this object
				ResourceTypeHierarchyGridProvider provider = new ResourceTypeHierarchyGridProvider(this);

				// this is not too typical behavior, but this provider really is configured by the parent
				if (state != null)
				{
					// SelectedId parses the value as a guid, so a state that is not a guid throws
					// here when the grid provider is requested.
					provider.SelectedId = state;
				}
				return provider;
			}
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get {return new ResourceTypeHierarchyTreeViewProvider(m_includeHiddenResourceType);}
		}

		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get {throw new Exception("The method or operation is not implemented.");}
		}

		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get {throw new Exception("The method or operation is not implemented.");}
		}

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get {return ReflectedProviders.CreateSimpleMenuProvider();}
		}

		public virtual DataSet GetGridData(Guid currentGroup)
		{
			//Create the data set
			DataTable dt = new DataTable();
			
			//Add the known columns
			dt.Columns.Add("ItemGuid");
			dt.Columns.Add("Name");

			//Get the resource types, based on the group
			ResourceManagementDataAccessLayer access = DataAccessLayer<ResourceManagementDataAccessLayer>.Instance;
			// currentGroup is the base type whose resource types are listed, with names in the
			// current UI culture.
			DataTable rt = access.spGetResourceTypeFromBaseType(currentGroup, CultureInfo.CurrentUICulture.Name, false);

			// Guids are first gathered into a set, so permissions are checked in a single Demand
			// call rather than once per row; duplicate rows collapse here.
			Set<Guid> itemIds = new Set<Guid>();
			foreach (DataRow row in rt.Rows)
			{
				itemIds.Add(new Guid(row["Guid"].ToString()));
			}

			//Figure out what we have read access to
			Guid guid;
			DataRow new_row;
			{
				Brareza.Common.Collections.Generic.ISet<Guid> actions = new Set<Guid>();
				actions.Add(SecurityPermissionConstant.Read);

				Brareza.Common.Collections.Generic.ISet<Guid> allowed = SecurityCache.Demand(itemIds, actions);
				
				//Loop through everything, only adding the ones in the allowed set
				foreach (DataRow row in rt.Rows)
				{
					guid = new Guid(row["Guid"].ToString());
					// Rows keep their query order. Denied types are dropped, so the table may have
					// fewer rows, or none, while its columns stay in place.
					if (allowed.Contains(guid))
					{
						new_row = dt.NewRow();
						new_row["ItemGuid"] = guid;
						new_row["Name"] = row["Name"].ToString();
						dt.Rows.Add(new_row);
					}
				}
				
				//Create and return the data set
				DataSet ds = new DataSet();
				ds.Tables.Add(dt);
				return ds;
			}
		}

		#endregion

		public class ResourceTypeHierarchyGridProvider : IGridProvider
		{
			protected ResourceTypeHierarchySelectorProvider parent;
			private Guid selectedGuid;

			/// <summary>
			/// This constructor leaves parent unset, and GetGridData(string) dereferences it.
			/// </summary>
			public ResourceTypeHierarchyGridProvider()
			{
			}

			public ResourceTypeHierarchyGridProvider(ResourceTypeHierarchySelectorProvider parent)
			{
				if (parent == null)
				{
					throw new ArgumentNullException("parent");
				}
				this.parent = parent;
			}

			#region IGridProvider Members

			public virtual DataSet GetGridData()
			{
				// Uses the guid last stored through SelectedId.
				return GetGridData(selectedGuid.ToString());
			}

			public virtual DataSet GetGridData(string id)
			{
				Guid guid;
				// Ids that do not parse as guids are rejected before the parent is called.
				if (!ProviderHelpers.TryParseGuid(id, out guid))
				{
					throw new ArgumentException("A guid was expected", "id");
				}
				
				

				//Call into the parent data provider
				DataSet toBeReturned = parent.GetGridData(guid);

				return toBeReturned;
			}

			public virtual bool IsGridDataComplete
			{
				// Reports the data as complete, since GetGridData returns every allowed row in one
				// call.
				get {return true;}
			}

			public virtual IMenuProvider ContextMenuDataProvider
			{
				get {return parent.ContextMenuDataProvider;}
			}

			#endregion

			#region IProvider Members

			public virtual string SelectedId
			{
				set { selectedGuid = new Guid(value); }
				get { return selectedGuid.ToString(); }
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

		#region IActivatable Members

        public static string GetStateString(string strState, bool includeHiddenResourceType)
        {
            // Packs the two values in the order InitializeWithState reads them back: the state at
            // index 0 and the flag at index 1.
            return ActivationHelper.SerializeStateDataToBase64String(new object[] { strState, includeHiddenResourceType });
        }

		public virtual void InitializeWithState(string stateString)
		{
			object[] obj = null;

			try
			{
                obj = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			}
			catch ( FormatException )
			{
				// A FormatException from decoding is taken to mean a plain string, which becomes
				// the state as is; the flag keeps its current value.
				EventLog.ReportInfo( string.Format( "'{0}' is just a string. DeserializeStateDataFromBase64String process id not required.", stateString ) );
				state = stateString;
				return;
			}
			catch (InvalidCastException e)
			{
				// Decoded data that is not an object array is an error and is rethrown, wrapped.
				throw new Brareza.NS.Exceptions.BrireRenException("Could not cast state data to an object array.", e);
			}

			try
			{
				if (obj != null && obj.Length > 0)
				{
					// A one-element array sets only the state; the flag keeps its current value.
					state = obj[0].ToString();

					//Older state strings carry only the state value; the hidden resource type flag
					//is read only when it was passed along.
					if (obj.Length == 2 )
					{
						m_includeHiddenResourceType = bool.Parse(obj[1].ToString());
					}
				}
			}
			catch (Exception e)
			{
				// Failures after decoding are only logged, so the state may already be set while
				// the flag is unchanged.
				EventLog.ReportException(string.Format("Failed to get Initailized string. reason: {0}.", e.Message), e);
			}
		}

		#endregion

		/// <summary>
		/// Defaults to including hidden types, which is what plain-string and one-element states
		/// end up with.
		/// </summary>
		private bool m_includeHiddenResourceType = true;
	}
}
