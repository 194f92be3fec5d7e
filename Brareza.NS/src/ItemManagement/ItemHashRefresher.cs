/*
 * Refreshes replication hashes on schedule: it deletes replication rows for items that are no
 * longer installed, clears all stored hashes, then loads each distinct replicated item and calls
 * GetHashString, logging the start and the finish.
 */
using System;
using System.Runtime;
using System.Data;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.Common;


namespace Brareza.NS.ItemManagement
{
	[Serializable()]
	[System.Runtime.InteropServices.GuidAttribute("D2A993BC-9BD2-4204-9F48-505A4EF89378")]
	class ItemHashRefresher : Item , IItemScheduling
	{
		public override void OnSchedule(string identifier)
		{
			using (AdminDatabaseContext adc = AdminDatabaseContext.GetContext())
			{
				EventLog.ReportInfo("Started refreshing item hashs for NS");
				GuidCollection guids = new GuidCollection();

				// The left join leaves Guid null for rows with no installed item, and only those
				// rows are deleted.
				adc.CreateCommand("delete ir from ItemReplication ir left join vInstalledItem on ItemGuid = Guid where Guid is null ").ExecuteNonQuery();
				adc.CreateCommand("update ItemReplication set HashString = null where HashString is not null").ExecuteNonQuery();

				using (IDataReader reader = adc.CreateCommand("select DISTINCT ItemGuid from ItemReplication").ExecuteReader())
				{
					while (reader.Read())
						guids.Add(reader.GetGuid(0));
				}

				int maxFailures = 10;
				int failures = 0;
				foreach (Guid guid in guids)
				{
					try
					{
						Item item = Item.GetItem(guid) as Item;
						if (item != null)
							item.GetHashString();
					}
					catch (Exception ex)
					{
						EventLog.ReportException(string.Format("Failed to Update Hash: {0} ", guid), ex);
						// The post-increment compares the old count, so failures 1 to 11 are
						// logged and skipped, and the 12th rethrows.
						if (failures++ > maxFailures)
							throw;
					}
				}

				// The count covers every guid that was read, including ones that were skipped or
				// failed.
				EventLog.ReportInfo("Finished refreshing item hashs for NS. " + guids.Count + " items were refreshed!");
			}
		}
	}
}
