using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Utilities;


namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// The VirtualSoftwareLayerResource class is an implementation of the ResourceItem 
	/// class. It is the class that represents vsa layer resources in the database.
	/// </summary>
	[Guid("DA459878-ABAA-4e81-8201-A014EAB930A7")]
	public class VirtualSoftwareLayerResource : ResourceItem, IItemCache
	{
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the appropriate default resource type.
		/// </remarks>
		public VirtualSoftwareLayerResource() : base(Constants.ResourceTypes.VirtualSoftwareLayer)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the supplied resource type
		/// </remarks>
		public VirtualSoftwareLayerResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

		#endregion Constructors

		#region Public Members

		/// <summary>
		/// Convenience method to create a new software virtual layer resource.
		/// </summary>
		/// <param name="Name">VSA layer name</param>
		/// <param name="Description">VSA layer description</param>
		/// <returns>A new software resource instance</returns>
		public static VirtualSoftwareLayerResource CreateSoftwareSoftwareLayer(string Name, string Description)
		{
			// Unlike CreateSoftwareType, this does no duplicate or empty-name check before
			// creating the layer.
			VirtualSoftwareLayerResource vslr = new VirtualSoftwareLayerResource();
			vslr.Name = Name;
			vslr.Description = Description;
			vslr.Create(Constants.Guids.Product);
			return vslr;
		}

		/// <summary>
		/// Gets all of the VSA layers from the database.
		/// </summary>
		/// <returns></returns>
		public static SoftwareManagementReadOnlyCollection GetVirtualLayers()
		{
            List<Guid> itemList = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteGuidList("select Guid from vVirtualSoftwareLayerResource", 5);
            return new SoftwareManagementReadOnlyCollection(itemList);
        }

		#endregion Public Members

		#region Resource Properties
		/// <summary>
		/// Returns the table we want to manipulate
		/// </summary>
		protected ResourceDataTable PrimaryDataTable
		{
			// This looks the table up by name in the resource data on every access.
			get { return this.Data.Tables[Constants.DataClasses.SVSLayerDetails.TableName]; }
		}

		/// <summary>
		/// The CastPrimaryDataTable method casts the primary data table object to the type specified for this
		/// resource type.  If the underlying table is derived from the VirtualSoftwareLayerDataTable, then we will
		/// get a valid reference back.
		/// </summary>
		protected SVSLayerDetailsDataTable SVSLayerDetailsDataTable
		{
			get { return PrimaryDataTable as SVSLayerDetailsDataTable; }
		}

		/// <summary>
		/// Used to cast the primary data row to the type used for this resource type.  If the underlying row
		/// is derived from the VirtualSoftwareLayerRow type, then a valid reference is returned.
		/// </summary>
		protected SVSLayerDetailsRow PrimarySVSLayerDetailsRow
		{
			// This reading of PrimaryDataRow can itself add a row, so it is not a pure read.
			get { return PrimaryDataRow as SVSLayerDetailsRow; }
		}

		/// <summary>
		/// The properties in the VirtualSoftwareLayerResource directly correspond to individual columns within
		/// the data table.  For this reason, use only the PrimaryDataRow property within the Properties region.
		/// </summary>
		protected DataRow PrimaryDataRow
		{
			get
			{
				/// Check to see if the data table contains a row
				if( PrimaryDataTable.Rows.Count == 0 )
				{
					/// This resource did not previously have an record within this table.  In order to ensure
					/// sound object behavior, add a new record to the table here and use it to fill the 
					/// properties.
					DataRow row = PrimaryDataTable.NewRow();
					// The row is added on first access so that property setters always have a row
					// to write into; an empty table therefore gains a row even when only a getter
					// is called.
					PrimaryDataTable.Rows.Add( row );
				}

				/// return the first row within the data table -- there is only one row within a VSA 
				return PrimaryDataTable.Rows[0];
			}
		}

		/// <summary>
		/// This property gives the layer Guid of the layer associated with this virtual layer resource.
		/// </summary>
		public Guid LayerGuid
		{
			get
			{
				// When the row is not typed as SVSLayerDetailsRow, reads give Guid.Empty and
				// writes are silently dropped.
				if( this.PrimarySVSLayerDetailsRow != null )
					return this.PrimarySVSLayerDetailsRow.LayerGuid;
				else
					return Guid.Empty;
			}
			set
			{
				if( this.PrimarySVSLayerDetailsRow != null )
					this.PrimarySVSLayerDetailsRow.LayerGuid = value;
			}
		}



		#endregion Resource Properties

		#region IItemCache Members

		/// <summary>
		/// This value indicates whether this resource type will be cached or not
		/// </summary>
		public override bool IsCacheable
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
