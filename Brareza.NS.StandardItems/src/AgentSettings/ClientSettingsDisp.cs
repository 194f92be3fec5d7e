/*
 * Reads the agent settings UI tab rows from the database and clears the cached policies for every
 * item of one item class. Each method opens and disposes its own database context, so the instance
 * keeps no state. Deriving from MarshalByRefObject lets callers use the object across application
 * domain boundaries by reference.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.NS.AgentManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.AgentSettings
{
	public class ClientSettingsDisp
											: MarshalByRefObject
	{	
		public ClientSettingsDisp()
		{
			
		}

		public DataTable GetDisplayControlDataTable()
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataTable dataTable = new DataTable();

			using (DatabaseContext dbcontext = DatabaseContext.GetContext())
			using (SqlCommand cmd = (SqlCommand)dbcontext.CreateCommand())
			{
				// Rows come back sorted by Ordinal, so callers can lay the tabs out in that order.
				cmd.CommandText = "Select * From AgentSettingsUITab order by Ordinal";
				adapter.SelectCommand = cmd;
				adapter.Fill(dataTable);
			}
			return dataTable;
		}

		public static void DeleteClientSettingsCache()
		{
			try
			{
				GuidCollection cSettingsSetItems = new GuidCollection();
				using (DatabaseContext dbcontext = DatabaseContext.GetContext())
				using (SqlCommand cmd = (SqlCommand)dbcontext.CreateCommand())
				{
					cmd.CommandText = "select Guid from [vNonResourceItem] where ClassGuid=@ClassGuid";
					// This class GUID decides which non-resource items are gathered for
					// invalidation.
					cmd.Parameters.Add("@ClassGuid", SqlDbType.UniqueIdentifier).Value = new Guid("{980DA611-A927-40c2-AE97-331F7E88CB53}");
					using (SqlDataReader rdr = cmd.ExecuteReader())
					{
						while (rdr.Read())
						{
							cSettingsSetItems.Add(rdr.GetGuid(0));
						}
					}
				}
				// The GUIDs are read in full and the reader closed before any cache work, so
				// invalidation runs after the database context is disposed.
				foreach (Guid resourceGuid in cSettingsSetItems)
				{
					// Each item is cleared from both the policy cache and the target policy cache.
					PolicyCache.InvalidatePolicy(resourceGuid);
					TargetPolicyCache.InvalidatePolicy(resourceGuid);
				}

			}
			catch (Exception ex)
			{
				// The failure is logged and then rethrown with its original stack, so callers
				// still see it.
				EventLog.ReportException("DeleteClientSettingsCache failed. Error:", ex);
				throw;
			}
		}

	}
}
