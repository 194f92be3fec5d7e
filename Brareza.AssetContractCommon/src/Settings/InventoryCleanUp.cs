using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.StandardItems.Messaging;
using Brareza.NS.ContextManagement;
using Brareza.NS;
using Brareza.Reporting;
using Brareza;
using Brareza.NS.Logging;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.Database.DataAccessLayer;
using Brareza.AssetContractCommon.Settings.DataAccessLayer;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Interfaces;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.ItemTaskManagement;

namespace Brareza.AssetContractCommon.Settings
{
	/// <summary>
	/// Settings task for performing inventory clean up.
	/// </summary>
	[Guid("f1bc3cdd-f067-40c2-b0da-f58acc03870b")]
	[Serializable]
	public class InventoryCleanUp: ManagementItem, IItemPresentation, IItem, IItemScheduling, IItemTask, IAsynchronouslyExecuteAction
		{
			/// <summary>
			/// private member to hold an array of included collection Guids
			/// </summary>
			ReferencedCollections m_includeCols = new ReferencedCollections( "includeCollection" );

			/// <summary>
			/// private member to hold array of exclude collection Guids
			/// </summary>
			ReferencedCollections m_excludeCols = new ReferencedCollections( "excludeCollection" );

		    /// <summary>
		    /// private member to hold a list of asset statuses
		    /// </summary>
		    ReferencedCollections m_assetStatusCols = new ReferencedCollections("assetStatus");

            #region private members

		    private InventoryCleanUpStrings      m_resMgr         = null;

		    #endregion

		    /// <summary>
        /// localization storage 
        /// </summary>
        private InventoryCleanUpStrings ResMgr
	    {
	        get
	        {
	            if( m_resMgr == null) 
				{
					m_resMgr = new InventoryCleanUpStrings();
				}

			    return m_resMgr;
	        }
	    }
         
        /// <summary>
        /// public include collection property
        /// </summary>
        public GuidCollection IncludeCollections
        {
            get
            {
                return m_includeCols.Collection;
            }

            set
            {
                m_includeCols.Collection = value;
            }

        }

        public GuidCollection AssetStatusCollections
        {
            get
            {
                return m_assetStatusCols.Collection;
            }

            set
            {
                m_assetStatusCols.Collection = value;
            }

        }

		/// <summary>
		/// public exclude collection property 
		/// </summary>
		public GuidCollection ExcludeCollections
		{
			get
			{
				return m_excludeCols.Collection;
			}

			set
			{
				m_excludeCols.Collection = value;
			}

		}

		/// <summary>
		/// Executes the inventory cleanup, using the various GuidCollections to determine which records
		/// to get the giud of.
		/// </summary>
		public bool ExecuteInventoryCleanUp(GuidCollection includeCollections, GuidCollection excludeCollections, GuidCollection assetStatus)
		{
			EventLog.ReportInfo("Beginning Inventory Cleanup");

            bool returnVal = false;
            // An empty status list skips the whole cleanup, and returns false without writing the
            // start or completion log entries, so a missing status filter never purges everything.
            if (assetStatus.Count == 0)
            {
                returnVal = false;
                return returnVal;
            }
			string processingMessage = string.Empty;

			CultureInfo cultureInfo = ItemTaskLocalizationHelper.GetItemTaskUICulture(Guid.ToString(), "Locale");
			if (cultureInfo == null)
				cultureInfo = CultureInfo.CurrentCulture;

            string includeCollection = string.Empty;
			string excludeCollection = string.Empty;
			string assetStatusList = string.Empty;

			// Each list is built as ",a,b,c" and the leading comma is cut off below; for two guids
			// that gives "a,b". An empty collection stays an empty string.
			foreach (Guid guid in includeCollections)
			{
				includeCollection += "," + guid.ToString();
			}

			foreach (Guid guid in excludeCollections)
			{
				excludeCollection += "," + guid.ToString();
			}

            foreach (Guid guid in assetStatus)
			{
                assetStatusList += "," + guid.ToString();
			}

			// Substring(1, Length - 1) drops only the first character, which is always the leading
			// comma when any guid was added.
			if (includeCollection.IndexOf(",") >=0)
			{
				includeCollection = includeCollection.Substring(1, includeCollection.Length - 1);
			}

			if (excludeCollection.IndexOf(",") >= 0)
			{
				excludeCollection = excludeCollection.Substring(1, excludeCollection.Length - 1);
			}

			if (assetStatusList.IndexOf(",") >= 0)
			{
				assetStatusList = assetStatusList.Substring(1, assetStatusList.Length - 1);
			}

			// Any failure inside this block is logged and swallowed, so the method then returns
			// false rather than throwing.
			try
			{	
				DataSet ds = new DataSet();

				DatabaseContext context = DatabaseContext.GetContext();	
				try
				{
					SqlCommand command = (SqlCommand) context.CreateCommand("[dbo].spAssetInventoryCleanUp");
					command.CommandType = CommandType.StoredProcedure;
					command.Parameters.Add( "@includeCollectionGuid", includeCollection );
					command.Parameters.Add( "@excludeCollectionGuid", excludeCollection );
                    command.Parameters.Add( "@includeAssetStatusGuid", assetStatusList );

					SqlDataAdapter da = (SqlDataAdapter) context.CreateDataAdapter ( command );

					da.Fill( ds );
				}
				finally
				{
					context?.Dispose();
				}
			
				int processedCount = 0;
				int totalMachinesToProcess = 0;

				// The first result table lists one row per later table: column 0 is the link name
				// and column 1 its guid. Row i - 1 therefore describes table i.
				DataTable table = ds.Tables[0];

				DatabaseContext cleanUpContext = DatabaseContext.GetContext();
				try
				{
					// The first pass marks each non-empty result table through the data access
					// layer and counts them, so the progress figures below can use that total.
					for( int i = 1; i < ds.Tables.Count; i++ )
					{
						string linkName = table.Rows[ i - 1 ][ 0 ].ToString();
						DataTable dataClassTable = ds.Tables[i];


						if( dataClassTable.Rows.Count > 0 )
						{
							// Counts tables that have rows, not rows; this is the progress
							// denominator used below.
							totalMachinesToProcess++;
						}

						for( int j = 0; j < dataClassTable.Rows.Count; j++ )
						{
							InventoryCleanUpDAL.Instance.spCMDB_Settings_InventoryCleanUp_ExecuteInventoryCleanUp( (Guid)dataClassTable.Rows[ j ][ 0 ], DateTime.Now, linkName );
						}

					}
				}
				finally
				{
					cleanUpContext?.Dispose();
				}

				string processMessage = "";
				// This includes the index table, so for 3 data tables the "of" figure in the error
				// message is 4.
				int totalMessageCount = ds.Tables.Count;
				
				int errorCounter = 0;

				for( int i = 1; i < totalMessageCount; i++ )
				{
					//sub link name and GUID
					string linkName =  table.Rows[ i - 1 ][ 0 ].ToString();
					Guid linkGuid = ( Guid )table.Rows[ i - 1 ][ 1 ];

					DataTable dataClassTable = ds.Tables[ i ];

					// only subtables with records are processed
					if( dataClassTable.Rows.Count > 0 )
					{
						/// generate purge xml
						try
						{
							// process purge resource nodes for each resource
							InventoryCaptureItem.ProcessMessage( GetPurgeXml( linkGuid, dataClassTable ) );
						}
						catch( Exception exc )
						{
							// Errors are counted per table; that table still counts as processed
							// so progress keeps moving.
							errorCounter++;
							EventLog.ReportException( "An error occurred while processing message.", exc );
						}
	
						processedCount += 1;
						if( errorCounter > 0 )
						{
						    processMessage = string.Format( ResMgr.GetString("status_message_with_errors", cultureInfo), processedCount, totalMessageCount, errorCounter);
						}
						else
						{
						    processMessage = string.Format( ResMgr.GetString("resource_number_purged", cultureInfo), dataClassTable.Rows.Count, linkName );
						    processMessage += string.Format( ResMgr.GetString("status_message_successful", cultureInfo ), processedCount, totalMachinesToProcess );
						}
					

						// Only non-empty tables reach here, so totalMachinesToProcess is at least
						// 1. Example: 2 of 4 gives 0.5, which is reported as 50.
						decimal Progress = System.Decimal.Divide( (decimal)processedCount, (decimal)totalMachinesToProcess );
						ProgressContext.ReportProgress(processMessage, (int)(Progress * 100)); 
					}

				}

				// True means the queries and the loop finished, even if some purge messages
				// failed.
				returnVal = true;

				string result = "";

				if( processedCount > 0 )
				{
				    if( errorCounter == 0 )
				    {
					    result = string.Format( ResMgr.GetString("total_resource_number_purged", cultureInfo ), processedCount );
					    // The event log gets the invariant-culture text while the progress display
					    // uses the task's culture.
					    EventLog.ReportInfo( string.Format( ResMgr.GetString("total_resource_number_purged", CultureInfo.InvariantCulture ), processedCount ));
				    }
				    else
				    {
					    // Successes are processed minus errors; for 5 tables with 2 failures this
					    // reports 3 and 2.
					    result = string.Format( ResMgr.GetString("total_resource_number_purged_with_errors", cultureInfo ), processedCount - errorCounter, errorCounter );
					    EventLog.ReportInfo( string.Format( ResMgr.GetString("total_resource_number_purged_with_errors", CultureInfo.InvariantCulture ), processedCount - errorCounter, errorCounter ));
				    }
				}
				else
				{
					result = ResMgr.GetString("no_records_processed", cultureInfo);
				}
				
				ProgressContext.ReportProgress( result, 100 );
			}
			catch( Exception exc )
			{
				EventLog.ReportException( "An error occurred while performing computer Inventory data cleanup.", exc );
			}

			EventLog.ReportInfo(  "Completed Inventory Cleanup");

			return( returnVal );

		}

		/// <summary>
		/// Generates the XML needed for the client to 'properly' purge the requested records
		/// </summary>
		private string GetPurgeXml( Guid invClassGuid, DataTable resourceTable )
		{
			// generate xml
			StringWriter writer = new StringWriter();
			// Writes no XML declaration; the result is just the message element tree.
			XmlTextWriter xmlWriter = new XmlTextWriter( writer );

			xmlWriter.WriteStartElement( "message" );

			// send request to core service
			xmlWriter.WriteElementString( "to", "0baba5a1-b08e-4f76-8dfd-a541c7bf8f62" );

			xmlWriter.WriteStartElement( "body" );

			xmlWriter.WriteStartElement( "inventory" );

			// add resource guids
			xmlWriter.WriteStartElement( "resources" );

			// The "ref" index ties each resource here to the entry with the same "resourceRef"
			// under data below, so both loops must walk the rows in the same order.
			for( int i = 0; i < resourceTable.Rows.Count; i++ )
			{
				xmlWriter.WriteStartElement( "resource" );
				xmlWriter.WriteAttributeString( "guid", resourceTable.Rows[ i ][ 0 ].ToString() );
				xmlWriter.WriteAttributeString( "ref", i.ToString() );
				xmlWriter.WriteEndElement();
			}
			
			xmlWriter.WriteEndElement(); // resources

			// add data for invcapture item
			xmlWriter.WriteStartElement( "inventoryClass" );
			xmlWriter.WriteAttributeString( "guid", invClassGuid.ToString() );

			// add resource guids
			xmlWriter.WriteStartElement( "data" );

			for( int i = 0; i < resourceTable.Rows.Count; i++ )
			{
				xmlWriter.WriteStartElement( "resource" );
				xmlWriter.WriteAttributeString( "resourceRef", i.ToString() );
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement(); // data
			xmlWriter.WriteEndElement(); // inventoryClass
			xmlWriter.WriteEndElement(); // inventory
			xmlWriter.WriteEndElement(); // body
			xmlWriter.WriteEndElement(); // message

			return writer.ToString();
		}
		
		/// <summary>
		/// Execute the Inventory cleanup during a schedule
		/// </summary>
		/// <param name="identifier"></param>
		public override void OnSchedule(string identifier)
		{
			ExecuteInventoryCleanUp(this.IncludeCollections, this.ExcludeCollections, this.AssetStatusCollections);
		}

		/// <summary>
		/// read in the item's Xml to memory
		/// </summary>
		/// <param name="itemNode">reference to the xml node for this object</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			m_includeCols.OnFromXml( itemNode );
			m_excludeCols.OnFromXml( itemNode );
            // The list is emptied before reading so the asset statuses loaded from XML replace the
            // current ones rather than adding to them.
            this.AssetStatusCollections.Clear();
		    m_assetStatusCols.OnFromXml( itemNode );
		}

		/// <summary>
		/// write out xml of the object to the database
		/// </summary>
		/// <param name="xmlBuilder">xml builder that contains the xml to be updated</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			m_includeCols.OnToXml( xmlBuilder );
			m_excludeCols.OnToXml( xmlBuilder );
		    m_assetStatusCols.OnToXml(xmlBuilder);
		}

		/// <summary>
		/// single place for firing off the server-side functionality
		/// </summary>
		/// <param name="taskArgs">task arguments</param>
		/// <returns>true, if successful; false, otherwise</returns>
		protected virtual object OnExecuteTask( Hashtable taskArgs )
		{
			return ExecuteInventoryCleanUp(IncludeCollections, ExcludeCollections, AssetStatusCollections);
		}
		
		/// <summary>
		/// kicks off the task and returns null
		/// </summary>
		/// <returns>null</returns>
		public object Execute()
		{
			// Runs through the task manager with empty arguments and returns at once; the cleanup
			// runs later through ExecuteTask.
			ItemTaskManager.Start( base.Guid, new Hashtable() );
  			return null;
		}

		#region protected methods
		/// <summary>
		/// Perform pre-save processing
		/// </summary>
		/// <param name="bExistingItem">indicates whether the item exists on the database already</param>
		protected override void OnSave(bool bExistingItem)
		{
			// Earlier collection references are cleared first so that removed collections do not
			// keep stale references before the current ones are added.
			this.References.ClearReferences( ReferencedCollections.ScheduleAppliesToCollectionHint );
			m_includeCols.AddItemReferences( this );
			m_excludeCols.AddItemReferences( this );
            m_assetStatusCols.AddItemReferences(this);
			base.OnSave (bExistingItem);
		}


		#endregion

		#region IItemTask Members

		/// <summary>
		/// single place for firing off the server-side functionality
		/// </summary>
		/// <param name="taskArgs">task arguments</param>
		/// <param name="state">a state of that task</param>
		/// <returns>true, if successful; false, otherwise</returns>
		/// <seealso cref="IItemTask"/>
		/// <see cref="Brareza.NS.ItemTaskManagement.ItemTaskState">state</seealso>
		public object ExecuteTask( Hashtable taskArgs, ItemTaskState state)
		{
			object result = null;

			try
			{
				result = OnExecuteTask( taskArgs );
			}
			catch( Exception ex )
			{
				EventLog.ReportError( string.Format( "Error executing Task {0} ({1}). Exception: {2}", this.Name, this.Guid.ToString(), ex.ToString() ) );
				// Rethrows after logging so the task manager still sees the failure.
				throw;
			}
			return result; 
		}

		/// <summary>
		/// Stops task execution
		/// </summary>
		public void Stop()
		{
		}

		public bool IsStoppable
		{
			get
			{
				// Stop does nothing, so the task reports that it cannot be stopped.
				return false;
			}
		}

		#endregion

		/// <summary>
		/// private class for localized strings
		/// </summary>
		protected class InventoryCleanUpStrings : BrarezaResourceManager
		{
			public InventoryCleanUpStrings() : base( typeof( InventoryCleanUp ) ) { }
		    
			public string statusMessageSuccessful
			{
				get
				{
					return GetString("status_message_successful");
				}
			}

			public string noRecordsProcessed
			{
				get
				{
					return GetString("no_records_processed");
				}
			}

			public string statusMessageWithErrors
			{
				get
				{
					return GetString("status_message_with_errors");
				}
			}

			public string resourceNumberPurged
			{
				get
				{
					return GetString("resource_number_purged");
				}
			}

			public string totalResourceNumberPurged
			{
				get
				{
					return GetString("total_resource_number_purged");
				}
			}

		}
	}

}
