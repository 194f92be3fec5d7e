using Brareza.NS.Logging;

namespace Brareza.TaskManagement.Jobs
{
	public static class JobImportHelper
	{
		/// <summary>
		/// Remaps fixed old sample and folder ids to their new ids by plain text replacement over
		/// the whole XML. Each mapping is reported to the event log when it applies.
		/// </summary>
		public static string ConvertOldGuids(string xml)
		{
			int changes = 0;

			// Each check runs on the output of the previous replacement. Reordering is safe only
			// while no new id equals another entry's old id.
			string retVal = xml;

            //
            // Send Basic Inventory
            //
            // Conver the old 8.0 Sample GUID to the 8.1 sample GUID.
            //
            if (-1 < retVal.IndexOf("38024ae2-b865-41c5-a08e-256d498b3230"))
			{
				changes++;
				retVal = retVal.Replace("38024ae2-b865-41c5-a08e-256d498b3230", "8ca1dd7d-07b6-4163-b04c-87d4b47cd3fe");
				EventLog.ReportInfo("Old Send Basic Inventory sample GUID (38024ae2-b865-41c5-a08e-256d498b3230) was mapped to new Send Basic Inventory sample GUID (8ca1dd7d-07b6-4163-b04c-87d4b47cd3fe).");
			}

            //
            // Update Client Configuration
            //
            // Conver the old 8.0 Sample GUID to the 8.1 sample GUID.
            //
			if (-1 < retVal.IndexOf("df0e7481-f297-411c-a77f-6438eed25a7c"))
			{
				changes++;
				retVal = retVal.Replace("df0e7481-f297-411c-a77f-6438eed25a7c", "a32fee52-ae19-4402-97be-79fe05552879");
                EventLog.ReportInfo("Old Update Agent Config sample GUID (df0e7481-f297-411c-a77f-6438eed25a7c) was mapped to new Update Client Configuration sample GUID (a32fee52-ae19-4402-97be-79fe05552879).");
			}

            //
            // Sample Condition Job
            //
            // Convert the old 8.0 Sample GUID to the 8.1 sample GUID.
            //
            if (-1 < retVal.IndexOf("10f25e87-2a9f-4f8e-984e-eff13e7aea65"))
			{
				changes++;
				retVal = retVal.Replace("10f25e87-2a9f-4f8e-984e-eff13e7aea65", "0aebed28-fbd2-4af9-9f36-3c95e5196afa");
                EventLog.ReportInfo("Old Sample Condition Job sample GUID (10f25e87-2a9f-4f8e-984e-eff13e7aea65) was mapped to new Sample Condition Job sample GUID (0aebed28-fbd2-4af9-9f36-3c95e5196afa).");
			}

            //
            // "Tasks" top level folder.
            //
            // Convert the old 8.0 "Tasks" GUID to the 8.0 "Tasks and Jobs" GUID.
            //
            if (-1 < retVal.IndexOf("297171fd-395f-41d8-a482-ea4271bc9572"))
			{
				changes++;
				retVal = retVal.Replace("297171fd-395f-41d8-a482-ea4271bc9572", "455ae0db-ec74-455b-b262-89421c96908d");
                EventLog.ReportInfo("Old Tasks folder GUID (297171fd-395f-41d8-a482-ea4271bc9572) was mapped to new Jobs and Tasks folder GUID (455ae0db-ec74-455b-b262-89421c96908d).");
            }

            
			// When anything changed, the full before and after XML is logged. That can be large
			// for big items.
			if (0 < changes)
			{
				EventLog.ReportInfo(string.Format("GUIDs in XML converted from \n{0}to\n{1}", xml, retVal));
			}
			
			return retVal;
		}
	}
}
