/*
 * Receives software delivery event messages and loads their rows into a summary data class.
 * OnClientMessage checks the license for the message's resource and hands the message to
 * ProcessEventMessage with OnDataLoadedCallback. That callback chooses a summary class and a
 * required key field from the incoming class GUID, drops rows lacking that key, and loads the
 * rest.
 */
using System;

using Brareza.NS.ClientMessaging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Messaging;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[System.Runtime.InteropServices.Guid("DC86D4F4-BE90-4b4a-960B-2FB2A8C32FDF")]
	public class SWDEventCaptureItem : EventCaptureItem
	{
		#region protected methods
		protected override void OnClientMessage( ClientMessage message )
		{
			OnLicenseCheck(message.ResourceGuid);
			ProcessEventMessage(message, EventSchemas,
				new DataLoadedCallback( this.OnDataLoadedCallback ));
		}

		protected void OnDataLoadedCallback(IDataLoaderConnection connection, Guid classGuid, DataClassRows rows, string eventTableName)
		{
			DataClass parentItem = new DataClass();

			// Stays empty for the execution class or for a GUID matching none of the three, and
			// then every row is kept.
			string keyField = string.Empty;
			
			//Determine which type of event we have
			if (m_executionGuid == classGuid)
			{
				((Item)parentItem).Load(m_executionSummaryGuid);
				keyField = string.Empty; //no key field required
			}
			else if (m_statusGuid == classGuid) 
			{
				keyField = "AdvertisementId";
				((Item)parentItem).Load(m_statusSummaryGuid);
			}
			else if (m_packageGuid == classGuid)
			{
				keyField = "PackageId";
				((Item)parentItem).Load(m_packageSummaryGuid);
			}

			//Go thru rows to see to see which ones have key field data.
			//Otherwise remove.
			DataClassRows validRows = new DataClassRows(rows.UsingShortNames);
			foreach (DataClassRow row in rows)
			{
				if (keyField.Length != 0)
				{
					string keyValue = row[keyField];
					// A null or zero-length key value counts as missing; the row is logged as a
					// warning and skipped rather than failing the batch.
					if (keyValue == null || keyValue.Length == 0)
					{
						Brareza.NS.Logging.EventLog.ReportWarning(
							String.Format("Event data recieved for DataClass {0} where the row did not contain data for a required key field ({1})", eventTableName, keyField));
						continue;
					}
				}
				validRows.Add(row);
			}
			// Skipping LoadData when every row was dropped avoids a call with an empty batch.
			if (validRows.Count > 0)
			{
				DataClassRowCollection.LoadData(parentItem, validRows, true, connection);
			}
		}
		#endregion protected methods

		#region GUIDS of Data classes
		/// <summary>
		/// Incoming event class GUIDs; each pairs with the summary class GUID below it in the same
		/// order.
		/// </summary>
		private static readonly Guid m_executionGuid = new Guid("647E58CB-C63B-47e2-8A68-74E019139755");
		private static readonly Guid m_statusGuid = new Guid("516A0559-6784-4103-A294-4A26BCA0EF8F");
		private static readonly Guid m_packageGuid = new Guid("ECA2ABCB-D02E-4d00-B3ED-D61CCC54CF58");

		private static readonly Guid m_executionSummaryGuid = new Guid("A51C1D4C-44EF-4396-A726-510199F6334B");
		private static readonly Guid m_statusSummaryGuid = new Guid("9AD97065-1993-43c3-979D-D0621D66B6F0");
		private static readonly Guid m_packageSummaryGuid = new Guid("491218BB-6D8B-44b6-A3B9-127E9E428077");
		#endregion GUIDS of Data classes
	}
}
