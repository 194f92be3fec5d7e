/*
 * Loads the client status rows for a task server and decorates them for the computer grid.
 * LoadData fetches the table inside profiling and timing scopes and hands it to UpdateData.
 * UpdateData adds the Icon, Status, LastRegisteredText, TaskServerName and ViewComputerUrl columns
 * that the grid control binds by name. It fills them only for computers found in the task target
 * device cache and removes every other row, including any row that throws while being processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Resource;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Utilities;


namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
	public class TaskServiceComputerGridProvider : IGridDataTableProvider
	{
		#region Fields
		protected Guid m_taskServerResource;
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskServiceComputerGridControl));
		#endregion Fields

		#region Constructors

		public TaskServiceComputerGridProvider( Guid taskServiceResource )
		{
			m_taskServerResource = taskServiceResource;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// This method loads the computer data for the task server.
		/// </summary>
		/// <param name="options">The grid options.</param>
		/// <param name="request">The current request.</param>
		public virtual DataTable LoadData( BrarezaGridControlOptions options, HttpRequest request )
		{
			using ( CodeProfiler cp = CodeProfiler.StartProfiling( "TaskServiceComputerGridProvider", "LoadData" ) )
			{
				if ( cp != null )
				{
					// Runs only while profiling is on, because StartProfiling returned an object,
					// and records which task server was loaded.
					CodeProfiler.AttachFunctionParameter( "taskServerComputerGuid", m_taskServerResource );
				}

				using(EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, delegate { return( LogHelper.General > 1 ); }, "Loading Task Service computers UI data", "TaskServiceComputerGridProvider", "LoadData" ))
				{

					DataTable dataTable = TaskInformationAccess.GetTaskServerClientStatusData( m_taskServerResource );
					UpdateData( dataTable );

					return( dataTable );
				}
			}
		}

		/// <summary>
		/// This method decorates each computer based on the task information we have.
		/// </summary>
		/// <param name="dt">The data table to update.</param>
		protected virtual void UpdateData( DataTable dt )
		{ 
			// Add additional columns not in the database
			DataColumn iconColumn = dt.Columns.Add( "Icon", typeof(string) );
			// The added columns start as null for every row. Only rows that pass the target check
			// get values, and the rest are removed later.
			DataColumn statusColumn = dt.Columns.Add("Status", typeof(string));
			DataColumn lastRegisteredTextColumn = dt.Columns.Add("LastRegisteredText", typeof( string ) );
			DataColumn taskServerNameColumn = dt.Columns.Add("TaskServerName", typeof(string));
			DataColumn viewComputerUrlColumn = dt.Columns.Add( "ViewComputerUrl", typeof( string ) );
			
			// Get our localized strings.
			string sActive = _rm.GetString( "active" );
			string sInactive = _rm.GetString( "inactive" );
			string sUnmanaged = _rm.GetString( "unmanaged" );
			string sNA = _rm.GetString( "na" );
			string sNotRegistered = _rm.GetString( "notRegistered" );

			// Caches task server names per GUID, so Item.GetName runs once for each distinct
			// server, including a failed lookup. For example, 50 rows across 2 servers make at
			// most 2 lookups. Guid.Empty is cached as "unassigned".
			Dictionary<Guid, string> guidToPath = new Dictionary<Guid, string>();
			List<DataRow> invalidRows = new List<DataRow>();
			Brareza.Common.Collections.Generic.ISet<Guid> validResources;

			using ( CodeProfiler cp = CodeProfiler.StartProfiling( "TaskServiceComputerGridProvider", "FilterResources" ) )
			{
				// To reduce the number of reads from the database only get the computers that are targetable devices in the task system.
				IDictionary<Guid,TaskTargetDeviceEntry> idToTarget;
				idToTarget = TaskTargetDeviceCache.GetTargetDevices();
				// Copies the target device IDs into a set, so each row is checked with one
				// Contains call instead of a database read.
				validResources = new Set<Guid>();
				validResources.AddRange( idToTarget.Keys );
			}

			// Suspends notifications, index upkeep and constraints while many cells are written.
			// The finally block restores them even if the loop throws.
			dt.BeginLoadData();

			try
			{
				foreach(DataRow dr in dt.Rows)
				{
					try
					{
						Guid taskServerGuid = Guid.Empty;
						if( !dr.IsNull("TaskServerResourceGuid") )
						{
							taskServerGuid = new Guid( dr["TaskServerResourceGuid"].ToString() );
						}

						// A missing or malformed ResourceGuid throws here. The catch below logs it
						// and drops the row.
						Guid c_resourceGuid = new Guid( dr["ResourceGuid"].ToString() );
						if( validResources.Contains( c_resourceGuid ) )
						{
							// Compute the status for this row and show it.
							bool hasTaskAgent = false;
							bool isActive = false;
							bool validStatus = true;
							if( !dr.IsNull("HasTaskAgent") )
							{
								hasTaskAgent =  (0 != Convert.ToInt32( dr["HasTaskAgent"] ));
							}
							else
							{
								validStatus = false; 
							}

							if( !dr.IsNull("IsActive") )
							{
								isActive = (0 != Convert.ToInt32( dr["IsActive"] ));
							}
							else
							{
								validStatus = false;
							}

							string status;
							// Example: HasTaskAgent=1 and IsActive=0 gives "inactive".
							// HasTaskAgent=0 and IsActive=1 still gives "active", because this
							// first branch ignores the agent. A null in either column gives "not
							// registered".
							if( true == validStatus && true == isActive )
							{
								status = sActive;
							}
							else if( true == validStatus && true == hasTaskAgent && false == isActive )
							{
								status = sInactive;
							}
							else if( true == validStatus && false == hasTaskAgent )
							{
								status = sUnmanaged;
							}
							else
							{
								status = sNotRegistered;
							}

							dr[statusColumn] = status;

							// Compute the icon for this row.
							string icon = "/Brareza/TaskManagement/images/16x16/desktop.gif";
							
							// The icon is stricter than the status. A row shown as "active" with
							// no task agent still gets the disabled icon.
							if( false == isActive 
								|| false == hasTaskAgent
								|| false == validStatus
							  )
							{
								icon = "/Brareza/TaskManagement/images/16x16/desktop_dis.gif";
							}

							dr[iconColumn] = icon;
							
							// Handle the last registered date time and the text if it's datetime.MinValue.
							if(dr.IsNull( "LastRegistered"))
							{
								dr[lastRegisteredTextColumn] = sNA;
								// Runs after the text is set to "na", so the n/a text is kept
								// while the date column gets a sortable non-null value.
								dr["LastRegistered"] = DateTime.MinValue;
							}
							else
							{
								dr[lastRegisteredTextColumn] = Convert.ToString( dr["LastRegistered"] );
							}

							// Update the task server column and cache names.
							string taskServerName;
							if( !guidToPath.ContainsKey( taskServerGuid ) )
							{
								if( taskServerGuid != Guid.Empty ) 
								{
									try 
									{
										taskServerName = Item.GetName( taskServerGuid);
										guidToPath.Add( taskServerGuid, taskServerName );
									}
									catch( BrireRenException ex )
									{
										// Logs the failure once per server, since the fallback
										// name is cached just like a real name.
										EventLog.ReportWarning( String.Format( "TaskServiceComputerGridProvider::UpdateData(): unable to get name for {0}: {1}", taskServerGuid, ex.ToString()) );
										taskServerName = _rm.GetString( "unknown" );
										guidToPath.Add( taskServerGuid, taskServerName );
									}
								}
								else
								{
									taskServerName = _rm.GetString( "unassigned" );
									guidToPath.Add( taskServerGuid, taskServerName );
								}
							}
							else
							{
								taskServerName = guidToPath[taskServerGuid];
							}
							
							dr[taskServerNameColumn] = taskServerName;

							dr[viewComputerUrlColumn] = TaskExecutionInstance.GetResourceManagerUrl(new BrarezaResourceGuid( c_resourceGuid ));
						}
						else
						{
							invalidRows.Add( dr );
						}
					}
					catch( System.Exception ex )
					{
						EventLog.ReportException( EventLog.SEVERITY_WARNING, " Error processing row.", ex );
						// Any failure on one row, such as a bad GUID or a name lookup error other
						// than BrireRenException, removes only that row.
						invalidRows.Add( dr );
					}

				}

				// Only show the rows for objects that we know about
				foreach( DataRow dr in invalidRows )
				{
					dt.Rows.Remove( dr );
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}

		#endregion Methods
	}
}
