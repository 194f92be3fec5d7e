/*
 * A BasicContract subtype for leased hardware schedules, which record the serial numbers they
 * cover in Inv_Covered_Hardware. The static GetCoveringLeaseSchedule overloads find schedules
 * whose covered serial numbers match either a resource's serial number or a given serial number.
 * Both overloads return an empty collection when the contract or the asset solution is not
 * installed. Instance methods count covered serial entries and covered assets grouped by resource
 * type, and the resource tabs are trimmed of one fixed tab.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

using Brareza.Resource;

using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Contract
{
	/// <summary> 
	/// Summary description for LeaseSchedule.
	/// </summary>
    [Serializable, Guid("774DB669-1AAB-4259-AA69-F46181EBB3BA")]
    public class LeasedSchedule : Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract
	{
		#region constructor
		public LeasedSchedule()
		{    
			// Runs after the BasicContract constructor and replaces the contract type Guid with
			// the leased hardware type.
			ResourceTypeGuid = ContractConstants.constLeasedHardwareTypeGuid;
		}
		#endregion

		#region private members

		#endregion

		#region public Members

		public GuidCollection GetCoveredAssets()
		{
			return null;
		}

		public StringCollection GetCoveredSerialNumbers()
		{
			return null;
		}

		public void AddCoveredSerialNumber(string serialNumber)
		{
		}

		public void RemoveCoveredSerialNumber(string serialNumber)
		{
		}

		public void AddCoveredAsset(Guid resourceGuid)
		{
		}

		public void RemoveCoveredAsset(Guid resourceGuid)
		{
		}
		#endregion

		#region static public methods

        /// <summary>
        /// Returns a collection of the Leased Hardware Guids that cover the specified resource
        /// </summary>
        /// <param name="resourceGuid">Guid - the Guid we are looking for</param>
        /// <returns>GuidCollection</returns>
		public static GuidCollection GetCoveringLeaseSchedule(Guid resourceGuid)
		{
         // Guids collected before a failure are still returned, because the catch below swallows
         // every exception; a failure before any row is read yields an empty collection.
         GuidCollection coveringItems = new GuidCollection();
         try
         {
            if(GeneralUtilities.IsContractSolutionInstalled() && GeneralUtilities.IsAssetSolutionInstalled())
            {
               // A resource is linked to a covering row through a shared serial number; empty
               // serials are excluded so resources without a real serial match nothing, and only
               // items of the leased hardware type count.
               string sql = @"
					SELECT lh.[_ResourceGuid]
					FROM Inv_Covered_Hardware lh
						JOIN vResource vr ON (lh.[_ResourceGuid] = vr.[Guid])
						JOIN Inv_Serial_Number sn ON (lh.[Serial Number] = sn.[Serial Number])
					WHERE (sn.[_ResourceGuid] = @ResourceItemGuid)
						AND (lh.[Serial Number] IS NOT NULL)
						AND (lh.[Serial Number] <> N'')
						AND (vr.[ResourceTypeGuid] = @ResourceTypeGuidLS)";

               using(DatabaseContext dbContext = DatabaseContext.GetContext())
               {

                  SqlCommand cmd = dbContext.CreateCommand(sql) as SqlCommand;
                  cmd.Parameters.AddWithValue("@ResourceItemGuid", resourceGuid);
                  cmd.Parameters.AddWithValue("@ResourceTypeGuidLS", ContractConstants.constLeasedHardwareTypeGuid);
                  using (SqlDataReader reader = cmd.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        coveringItems.Add( reader.GetGuid(0));
                     }

                     reader.Close();
                  }

               }
            }
         }
         catch
         {
         }
			return coveringItems;
		}

        /// <summary>
        /// Returns a collection of resource guids that are associated to the passed in serial number
        /// </summary>
        /// <param name="serialNumber">string - The serial number the lease may be covering</param>
        /// <returns>GuidCollection</returns>
		public static GuidCollection GetCoveringLeaseSchedule(string serialNumber)
		{
         // Unlike the Guid overload, exceptions here reach the caller and no resource-type filter
         // is applied.
         GuidCollection resourceGuids = new GuidCollection();
         if(GeneralUtilities.IsContractSolutionInstalled() && GeneralUtilities.IsAssetSolutionInstalled())
         {
            string sql = @"
					SELECT lh.[_ResourceGuid]
					FROM Inv_Covered_Hardware lh
					JOIN Inv_Serial_Number sn ON (lh.[Serial Number] = sn.[Serial Number])
					WHERE (sn.[Serial Number] = @SerialNumber) AND (lh.[Serial Number] IS NOT NULL) AND (lh.[Serial Number] <> N'')";
            using(DatabaseContext dbContext = DatabaseContext.GetContext())
            {
               SqlCommand cmd = dbContext.CreateCommand(sql) as SqlCommand;
               cmd.Parameters.AddWithValue("@SerialNumber", serialNumber);
               using (SqlDataReader reader = cmd.ExecuteReader())
               {
                  // Only the first matching row is read, so the collection holds at most one Guid
                  // even when several schedules cover the serial number.
                  if (reader.Read())
                  {
                     resourceGuids.Add( reader.GetGuid(0) );
                  }
                  reader.Close();
               }
            }
         }

			return resourceGuids;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Counts the total number of serial numbers in this license 
		/// </summary>
		/// <returns>Int</returns>
		public int TotalSerialNumbers()
		{
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// Counts this schedule's rows in Inv_Covered_Hardware, one per covered serial
				// entry; count(*) yields an int, which matches the cast below.
				string sql = "select count(*) as Number " +
					" from [Inv_Covered_Hardware] where _ResourceGuid = @resourceGuid " +
					" ";
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(sql);
				cmd.Parameters.AddWithValue("@resourceGuid", Guid);
				return (int)(cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// Counts the number assets that are covered by this item
		/// </summary>
		/// <returns></returns>
		public SortedList CountCoveredAssetsByType()
		{
			// Keyed by resource type Guid, so enumeration follows Guid sort order, not type name.
			SortedList counts = new SortedList(); // key:ResourceType guid, value:count

         // If either solution is missing, an empty list is returned without touching the database.
         if(!GeneralUtilities.IsContractSolutionInstalled() || !GeneralUtilities.IsAssetSolutionInstalled())
            return counts;

			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// Joins covered serial entries to the resources that carry those serials and
				// groups them by type; a serial that matches several covered rows is counted once
				// per match.
				string sql = @"
					select RT.Guid, Count(RT.Name) as Number, RT.Name from  [Inv_Serial_Number]
					serial join [Inv_Covered_Hardware] LeaseIds on LeaseIds.[Serial Number] = serial.[Serial Number]
					and LeaseIds._ResourceGuid = @resourceGuid
					join vResource IR on IR.Guid = serial._ResourceGuid
					join ResourceType RT on IR.ResourceTypeGuid = RT.Guid
					group by RT.Guid, RT.Name";
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(sql);
				cmd.Parameters.AddWithValue("@resourceGuid", Guid);
				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					// With no rows, the empty list is returned.
					if(rdr.HasRows)
					{
						while(rdr.Read())
						{
							Guid type = rdr.GetGuid(0);
							int count = rdr.GetInt32(1);
							// The grouping also includes the type name, so a Guid can repeat only
							// if its names differ; in that case the first count read is kept.
							if(!counts.ContainsKey(type))
                     {
                        counts.Add(type, count);
                     }
						}
					}
					return counts;
				}
			}
		}
		#endregion

        #region overridden methods

        /// <summary>
        /// Overridden to remove the List Associated Assets Generic Task from the resource list.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override GuidCollection GetResourceTabs(Hashtable args)
        {
            // It may not be possible to delete this tab but we will hard code the tabs that are shown nontheless

            Guid listAssocAssetsTabGuid = new Guid("9463297E-773C-4514-86D9-D3E000C65D8F");
            // Takes the base tab list and drops the fixed associated-assets tab when it is
            // present; all other tabs pass through unchanged.
            GuidCollection tabs = base.GetResourceTabs(args);
            if (tabs.Contains(listAssocAssetsTabGuid))
            {
                tabs.Remove(listAssocAssetsTabGuid);
            }

            return tabs;
        }
		#endregion
	}
}
