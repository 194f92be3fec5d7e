/*
 * Supplies a grid control with one table of resources of a single resource type, limited by a
 * trustee list and optionally including hierarchy, all handed to DelayLoadResourceHelper. The
 * constructor fixes the type GUID and trustee list, and GetGridData turns each returned resource
 * into a row. Column headers are then renamed through a lazily created resource manager, so the
 * names the grid sees can be localised text rather than the keys used while filling.
 */
using System;
using System.Xml;
using System.Data;
using System.Web;
using System.Collections.Generic;

using Brareza.WebControls;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement.DelayLoad;
using Brareza.NS.ResourceManagement;

using System.Runtime.InteropServices;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.UI.DataProviders
{
	[Guid("dc1bfc30-3114-49f8-b141-1d95f64f5168")]
	public class ResourceSelectorGridScopedProvider : IGridProvider
	{
		#region Private Fields
		
		//Resource type guid selects specific type of resources from dll.
		protected Guid m_resourceTypeGuid; 

		//List of scopes as \n separated guids to filter out resources from dataset
		protected string m_trusteeList;

		protected bool m_includeHierarchy = false;
		#endregion

		#region Public Properties
	
		public virtual string TrusteeList 
		{
			get
			{
				return m_trusteeList;
			}
			set
			{
				m_trusteeList = value;
			}

		}
		public virtual Guid ResourceTypeGuid
		{
			get
			{
				return m_resourceTypeGuid;
			}
			set
			{
				m_resourceTypeGuid = value;
			}
		}
		
		public virtual bool IncludeHierarchy
		{
			get
			{
				return m_includeHierarchy;
			}
			set
			{
				m_includeHierarchy = value;
			}
		}
		#endregion

		#region Brareza.WebControls.IGridDataProvider impementation
		/// <summary>
		/// A null trustee list or a Guid.Empty type GUID throws, so an instance starts with both
		/// set.
		/// </summary>
		public ResourceSelectorGridScopedProvider(Guid resourceTypeGuid, string trusteeList, bool includeHierarchy)
		{
			if (trusteeList != null) TrusteeList = trusteeList;
			else throw new ArgumentNullException("trustee list cannot be null");
			
			if (resourceTypeGuid != Guid.Empty) ResourceTypeGuid = resourceTypeGuid;
			else throw new ArgumentException("Incorrect resource type guid specified.");

			IncludeHierarchy = includeHierarchy;
		}

		#region IGridProvider Members

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual XmlDocument FilterXml
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// This GetGrid methods is part of interface IGridProvider
		/// This is obsolete method and doesn't requires return dataset to filtering by containers
		/// (SelectedidList) obviousely used only group guid (m_trustees)
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual DataSet GetGridData(string id)
		{
			// The id is ignored; both overloads return the same data.
			return GetGridData();
		}

		/// <summary>
		/// Returns dataset of resources grid
		/// </summary>
		public virtual DataSet GetGridData()
		{
			// Columns added without a type hold strings, so the GUIDs and dates set below are
			// stored converted to text.
			DataTable infoTable = new DataTable();
			infoTable.Columns.Add("ItemGuid");
			infoTable.Columns.Add("ResourceName");
			infoTable.Columns.Add("CreatedDate");
			infoTable.Columns.Add("CreatedBy");
			infoTable.Columns.Add("ModifiedDate");
			infoTable.Columns.Add("ModifiedBy");
			infoTable.Columns.Add("ResourceTypeName");

			// The type GUID, trustee list and hierarchy flag are passed straight to the helper; an
			// empty result still yields a table with all seven columns and no rows.
			IList<DelayLoadResource> namelist = DelayLoadResourceHelper.GetDelayLoadResourceByResourceType(ResourceTypeGuid, TrusteeList, IncludeHierarchy);

			foreach (DelayLoadResource resource in namelist)
			{
				DataRow newRow = infoTable.NewRow();
				newRow["ItemGuid"] = resource.Guid;
				newRow["ResourceName"] = resource.Name;
				newRow["CreatedDate"] = resource.CreatedDate;
				newRow["CreatedBy"] = resource.CreatedBy;
				newRow["ModifiedDate"] = resource.ModifiedDate;
				newRow["ModifiedBy"] = resource.ModifiedBy;
				newRow["ResourceTypeName"] = resource.ResourceTypeName;
				infoTable.Rows.Add(newRow);
			}
			infoTable.TableName = "ResourcesTable";

			// Localising runs after filling because rows are filled by the unlocalised column
			// names, which may no longer exist once this has run.
			LocaliseDataTableColumns(infoTable, ResourceManager);

			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(infoTable);
			return dataSet;
		}

		private BrarezaResourceManager _rm;
		protected BrarezaResourceManager ResourceManager
		{
			get
			{
				// Created on first use and then reused for this instance.
				if ( _rm == null )
				{
					_rm = new BrarezaResourceManager(typeof (ResourceSelectorGridScopedProvider));
				}
				return _rm;
			}
		}

		protected DataTable LocaliseDataTableColumns(DataTable dt, BrarezaResourceManager rm)
		{
			foreach (DataColumn dc in dt.Columns)
			{
				// A column is renamed only when the manager has a string for its name; other
				// columns keep their keys.
				if(rm.GetString(dc.ColumnName) != null)
					dc.ColumnName = rm.GetString(dc.ColumnName);
			}
			return dt;
		}

		public virtual bool IsGridDataComplete
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public virtual string SelectedId
		{
			get
			{
				// SelectedId is another view of ResourceTypeGuid; setting it parses the value with
				// new Guid, which throws on text that isn't a GUID.
				return ResourceTypeGuid.ToString();
			}
			set
			{
				ResourceTypeGuid = new Guid(value);
			}
		}

		#endregion
		#endregion Brareza.WebControls.IGridDataProvider impementation
	}
}
