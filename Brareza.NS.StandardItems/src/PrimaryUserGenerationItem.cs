/*
 * Runs a scheduled policy that reads primary user rows from a stored procedure, turns each
 * resource's first row into an XML data class row, loads them as inventory and then flags the
 * loaded resources as server generated. OnSchedule calls GeneratePrimaryUser. Its reading loop and
 * its loading loop share one elapsed-seconds counter with a 20-second limit and a per-run machine
 * cap read from the registry. A registry "Enable" value can switch the item on when the item is
 * read from XML, and it is deleted when the item is written to XML. Each run that gets past the
 * Enabled check ends by reporting a timing event, even when it fails.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.UI.Controls;
using Brareza.NS.ItemManagement;

using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.StandardItems
{
	[Serializable()]
	[Guid("00132374-742F-4bfe-A22B-2865A6F73E1D")]
	public class PrimaryUserGenerationItem : Policy, IItemScheduling
	{
		/// <summary>
		/// Chooses whether FiveFiveEnabledKey removes the registry "Enable" value or applies it to
		/// Enabled.
		/// </summary>
		public enum FiveFiveRegKeyAction { Delete, Read }
		
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// Write the base class info to the XML
			base.OnToXml( xmlBuilder );
			// Deleting the registry value after the XML is written means a later OnFromXml will
			// not find it and will not switch the item on again.
			FiveFiveEnabledKey( FiveFiveRegKeyAction.Delete );
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml( itemNode );
			// This runs after base.OnFromXml, so a registry value of 1 overrides the Enabled state
			// loaded from XML. The registry value can only switch the item on, never off.
			FiveFiveEnabledKey( FiveFiveRegKeyAction.Read );
		}

		/// <summary>
		/// The key is opened writable because DeleteValue needs write access. If the key is
		/// missing, or "Enable" is absent or not an int, the method does nothing.
		/// </summary>
		public void FiveFiveEnabledKey( FiveFiveRegKeyAction action )
		{
			using( RegistryKey rk = Registry.LocalMachine.OpenSubKey( "Software\\Brareza\\eXpress\\Notification Server\\Primary User Update", true ) )
			{
				if( rk != null )
				{
					object oKeyVal = rk.GetValue( "Enable" );
				    
					if( oKeyVal is int )
					{
						if( action == FiveFiveRegKeyAction.Delete )
						{
							rk.DeleteValue( "Enable", false );
						}
						else
						{
							if( ( int ) oKeyVal == 1 ) Enabled = true;
						}
					}				    
				}
			}
		}
		/// <summary>
		/// The identifier is only logged. Each scheduled call runs one generation pass.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			EventLog.ReportVerbose( string.Format( "OnSchedule called. Identifier={0}", identifier ), "PrimaryUserGenerationItem" );
			GeneratePrimaryUser();
		}

		private void GeneratePrimaryUser()
		{
			// A disabled item returns before the try block, so no timing event is reported for
			// this run.
			if( !Enabled ) return;
				
			EventLog.ReportInfo( "Generating primary user inventory for 5.X computers.", "PrimaryUserGenerationItem" );

			Core.SettingsCollection configurationSettings = Core.Settings;
			// nextRunTime holds the seconds elapsed since lastStartAction, not a future time. Both
			// loops stop once it reaches maxSecondsPerItem.
			double nextRunTime = 0;
			string errString = string.Empty;
			TimeSpan t;
			DateTime lastStartAction = System.DateTime.Now;
			// This counts resources whose XML was built, even if loading stops before they are
			// imported. The final event reports this number.
			int numBrireRenMachines = 0;
			try
			{
				string dataClassFormatHeaderTag, dataClassFormatBottomTag;
				Profile BrireRenProfileReading, BrireRenProfileProcessing;
				int BrireRenRowCount = 0;

				ArrayList guidList = new ArrayList();
				ArrayList xmlSeries4DataClass = new ArrayList();

				BrireRenProfileReading = new Profile( "Generating Primary User Inventory for 5.X computers." );
				BrireRenProfileReading.Start();

				// Each resource's XML fragment is placed between this header and the bottom tag to
				// form one data class document.
				dataClassFormatHeaderTag = "<dataClass guid= 'BECF506C-1A95-489D-BFF6-481F53845EBF'>\r\n\t<data>";
				dataClassFormatBottomTag = "\t</data>\r\n</dataClass>";

				int updateInterval = 0, MaxProcessMachines = 0;
				using ( RegistryKey rk = Registry.LocalMachine.OpenSubKey( "Software\\Brareza\\eXpress\\Notification Server" ) )
				{
					// Returning here still runs the finally block, so an event with zero machines
					// and no error is reported.
					if ( rk == null )
					{
						return;
					}

					// The defaults are 1440 and 20 when the values are absent. A value that is not
					// numeric makes Convert.ToInt32 throw, and the run ends in the catch block.
					object oKeyVal = rk.GetValue( "Update Interval (min)", 1440 );
					updateInterval = Convert.ToInt32( oKeyVal.ToString() );

					oKeyVal = rk.GetValue( "MaxProcessMachines", 20 );
					MaxProcessMachines = Convert.ToInt32( oKeyVal.ToString() );
				}
				int maxSecondsPerItem = 20;

				using ( DatabaseContext dbContext = DatabaseContext.GetContext() )
				{
					using (SqlCommand sqlComm = (SqlCommand)dbContext.CreateCommand())
					{
						sqlComm.CommandType = CommandType.StoredProcedure;
						sqlComm.CommandText = "sp_GeneratePrimaryUserData";

						using (SqlDataReader sqlDr = sqlComm.ExecuteReader())
						{
							Guid currentGuid = Guid.Empty;
							DateTime now = System.DateTime.Now;
							DateTimeFormatInfo dateTimeFmtInfo = new DateTimeFormatInfo();
							// A new DateTimeFormatInfo is culture-invariant, so c1 receives the
							// English month name, for example "March", for every row in this run.
							string monthStr = dateTimeFmtInfo.GetMonthName(now.Month);

							// The loop stops at the first of three conditions: the rows run out,
							// 20 seconds have elapsed, or MaxProcessMachines distinct resources
							// have been collected.
							while (sqlDr.Read() && nextRunTime < maxSecondsPerItem && BrireRenRowCount < MaxProcessMachines)
							{
								// Column 0 is the resource GUID, column 2 the user and column 3
								// the domain. Column 1 is not read.
								Guid reportingGuid = sqlDr.GetGuid(0);
								string userID = sqlDr.GetString(2);
								string userDomain = sqlDr.GetString( 3 );

								// Only adding one request per resource.
								if (currentGuid != reportingGuid)
								{
									// Only a GUID equal to the previous row's GUID is skipped.
									// Extra rows for a resource are therefore dropped only when
									// the procedure returns them next to each other.
									string dataClassDataSeriesStr;

									#region XML DoojOBBer
									StringWriter  sw = new StringWriter();
									XmlTextWriter tw = new XmlTextWriter( sw );
									// Indent the xml for better readability
									tw.Formatting=Formatting.Indented;

									// Root is always "resource"
									tw.WriteStartElement("resource");

									// inner data for the formated XML
									tw.WriteStartElement("row");
									tw.WriteAttributeString( "c1" , monthStr );
									tw.WriteAttributeString( "c2" , userID );
									tw.WriteAttributeString( "c3" , userDomain );
									tw.WriteEndElement();

									tw.WriteEndElement();
									tw.Close();
									sw.Close();
									// The result is a fragment such as <resource><row c1="March"
									// c2="user" c3="domain" /></resource>.
									dataClassDataSeriesStr = sw.ToString();
								#endregion

									numBrireRenMachines++;

									// guidList and xmlSeries4DataClass are parallel lists: index i
									// in both refers to the same resource.
									guidList.Add(reportingGuid);
									xmlSeries4DataClass.Add( dataClassDataSeriesStr );
									BrireRenRowCount++;
								}
								currentGuid = reportingGuid;
								// Elapsed time is measured from the start of the method, so time
								// spent reading counts toward the same 20-second limit as loading.
								t = DateTime.Now - lastStartAction;
								nextRunTime = t.TotalSeconds;
							}
						}
					} // using
					BrireRenProfileReading.Stop();
					BrireRenProfileReading.Report();

					BrireRenProfileProcessing = new Profile("Processing Primary User Inventory for 5.X computers.");			
					BrireRenProfileProcessing.Start();

					if ( BrireRenRowCount > 0 )
					{
						int loadedCount = 0;
						using ( DataClassImporter dci = new DataClassImporter() )
						{
							for (int i=0; i < BrireRenRowCount; i++)
							{
								// If reading used up the time budget, nothing is loaded.
								// loadedCount then marks how many entries at the start of guidList
								// were imported.
								if ( nextRunTime >= maxSecondsPerItem )
								{
									// We don't ReportError because this isn't an error, this just explains why we are giving up
									break;
								}
								string strTemp;
								strTemp = dataClassFormatHeaderTag + xmlSeries4DataClass[i] + dataClassFormatBottomTag;
								EventLog.BrireRenReportEvent(EventLog.SEVERITY_TRACE,
									"PrimaryUserGenerationItem", string.Format("Processing Primary User Inventory for resource guid - {0}", guidList[i].ToString()) );

								// Each resource is imported separately with its own wrapped
								// document.
								dci.LoadInventory( (Guid) guidList[i], strTemp );
								loadedCount++;
								t = DateTime.Now - lastStartAction;
								nextRunTime = t.TotalSeconds;
							}
						}

						// Set the server generated flags
						System.Text.StringBuilder strQuery = new System.Text.StringBuilder();
						// The IN list covers the first loadedCount GUIDs. For example, two loaded
						// GUIDs g1 and g2 give in ('g1','g2'). The closing parenthesis is added
						// only with the last GUID.
						strQuery.Append("Update Inv_BrireRen_AC_Primary_User set [Server Generated]=1 where _ResourceGuid in (");
						for (int i=0; i < loadedCount; i++)
						{
							Guid TheGuid = (Guid) guidList[i];
							if (i == loadedCount - 1)
								strQuery.AppendFormat("'{0}')", TheGuid.ToString());
							else
								strQuery.AppendFormat("'{0}',", TheGuid.ToString());
						}
						// With zero loaded resources the statement would end at "in (" without a
						// list, so it is executed only when something was loaded.
						if ( loadedCount > 0 )
						using ( SqlCommand commandPrimaryUser = (SqlCommand)dbContext.CreateCommand( strQuery.ToString() ) )
						{
							commandPrimaryUser.ExecuteNonQuery();
						}
					}
				} // dbContext
				BrireRenProfileProcessing.Stop();
				BrireRenProfileProcessing.Report();
			}
			catch(Exception e)
			{
				// The message is also kept in errString, which becomes the Error column of the
				// final event.
				string strErr = string.Format("Unable to generate primary user inventorye (Exception: {0}, Exception Type: {1} )", e.Message, e.GetType().FullName);
				EventLog.ReportError( strErr, "PrimaryUserGenerationItem::GeneratePrimaryUser" );
				errString = e.Message;
			}
			finally
			{
				// The elapsed time is recomputed here so the event covers the whole run, including
				// runs that failed or returned early.
				t = DateTime.Now - lastStartAction;
				nextRunTime = t.TotalSeconds;
				DataClassRow r = new DataClassRow();
				// Convert.ToInt32 rounds half to even, so 12.5 seconds is reported as 12 and 13.5
				// seconds as 14.
				r.AddColumn( new DataClassColumn("TimeTakenSecs", Convert.ToInt32( t.TotalSeconds ).ToString()));
				r.AddColumn( new DataClassColumn("NumberOfComputersUpdated", numBrireRenMachines.ToString()));
				r.AddColumn( new DataClassColumn("Error", errString));

				EventLog.ReportEvent( Core.NSEventPrimaryUserClassGuid, r );
				EventLog.ReportInfo( string.Format("Primary User information generated for {0} machines in {1} seconds.", numBrireRenMachines, nextRunTime.ToString()), "PrimaryUserGenerationItem" );
			}
		}

		/// <summary>
		/// The lookup is case-insensitive because both sides are upper-cased. It returns the first
		/// row's DataTableName, or an empty string when no row matches or any exception is logged.
		/// </summary>
		private string GetInventoryTableName( string strClassName )
		{
			string strQuery = "SELECT DataTableName FROM InventoryClass WHERE UPPER([Name]) = @className";
			try
			{
				using ( DatabaseContext dbContext = DatabaseContext.GetContext() )
				{
					SqlCommand command = (SqlCommand)dbContext.CreateCommand( strQuery );
					command.Parameters.AddWithValue( "@className", strClassName.ToUpper() );
					DataTable dataTable = new DataTable();
					SqlDataAdapter adapter = new SqlDataAdapter( command );
					adapter.Fill( dataTable );
					if ( dataTable.Rows.Count > 0 )
						return dataTable.Rows[ 0 ].ItemArray.GetValue( 0 ).ToString();
				}
			}
			catch (Exception e)
			{
				string strErr = "Failed to get InventoryClass table name data from DB. ";
				EventLog.ReportError( strErr + e.ToString(), this.GetType().ToString());
			}
			return "";
		}

		protected override void OnSaveState( XmlTextWriter xmlBuilder )
		{
			EventLog.ReportVerbose( string.Format("OnSaveState for Item \"{0}\"", this.Name) );

			// The base state is written inside a policyData element.
			xmlBuilder.WriteStartElement( "policyData" );
			base.OnSaveState( xmlBuilder );
			xmlBuilder.WriteEndElement();
		}

		protected override void OnRestoreState( XmlElement restoreXmlElement )
		{
			EventLog.ReportVerbose( string.Format("OnRestoreState for Item \"{0}\"", this.Name) );

			base.OnRestoreState(restoreXmlElement);
		}
	}
}
