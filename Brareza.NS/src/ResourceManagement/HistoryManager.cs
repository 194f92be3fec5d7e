using System;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.Database;

namespace Brareza.NS.ResourceManagement
{
	public class HistoryManager
	{
		/// <summary>
		/// Only static members are used, so no instances are created.
		/// </summary>
		private HistoryManager() { }

		/// <summary>
		/// Sets the default history settings for the server
		/// </summary>
		///<param name="bEnable">enable/disable history</param>
		///<param name="keepDays">number of days to keep history</param>
		public static void SetHistoryDefaultSettings(bool bEnable, int keepDays)
		{
			// The server-wide defaults are stored even for classes whose history cannot be
			// updated.
			Core.Settings["HistoryEnabled"] = bEnable ? 1 : 0;
			Core.Settings["HistoryKeepDays"] = keepDays;

			// There are 2 reasons this is done in this manner.
			// 1.) This thread *probably* already has a context set and we want to use that connection rather than
			//     create a new one.
			// 2.) If this thread *does* have a context already, we don't EVER want to dispose of it.  If *we* don't
			//     create it, we don't dispose of it.
			using (AdminDatabaseContext Context = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				//Scan the entire inventory
				var cmd = Context.CreateCommand();
				cmd.CommandText = "select Guid from vInventoryClass";
				// All guids are read and the reader is closed before any item is loaded or saved.
				// The saves below may use the same context connection while a reader is still
				// open.
				var codes = new GuidCollection();
				using (var rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						codes.Add(rdr.GetGuid(0));
					}
				}

				foreach (Guid inventoryGuid in codes)
				{
					DataClass inventoryItem = Item.GetItem<DataClass>(inventoryGuid, ItemLoadFlags.Writeable | ItemLoadFlags.IgnoreAttributes);
					// Only classes that allow history updates are changed; the others keep their
					// own settings.
					if (inventoryItem.UpdatableHistory == true)
					{
						inventoryItem.KeepHistory = bEnable;
						inventoryItem.KeepHistoryDays = keepDays;
						//Explicitly set any changes to the limit for this table
						inventoryItem.Save();
					}
				}
			}
		}
	}
}
