#region Using directives

using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using Brareza.NS.ContextManagement;
using Brareza.NS.TaskManagement;

using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Utilities;

#endregion


namespace Brareza.AssetContractCommon.Controls.ComboPicker
{
	/// <summary>
	/// ComboPickerQuery provides a way to return values from a SQL Runner task by providing a single source of results using eith a Command or CommandCollection result set
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("705e9f0c-17bc-4ace-a13e-dd6195552283")]
	public class ComboPickerQuery : MarshalByRefObject, ITask, IComboPickerQuery, IDisposable
	{
		public ComboPickerQuery()
		{
			// Set LastFilter To Guid Default
			m_LastFilter = new Guid().ToString();
			m_ChunkMaxTime = new TimeSpan(0, 0, 1);
			m_ChunkMaxRecords = 200;
			m_ContinueGettingData = true;
			// initComplete is manual-reset so that every waiter passes once init is done.
			// taskComplete releases the single blocked task thread.
			taskComplete = new AutoResetEvent(false);
			initComplete = new ManualResetEvent(false);
		}
		
		~ComboPickerQuery()
		{
		}

		/// <summary>
		/// Runs on the task thread. After signalling initComplete it blocks on taskComplete until
		/// Dispose sets it, so that thread lives as long as this object. Every other member waits
		/// on initComplete, because m_Command and m_DBContext exist only after this point.
		/// </summary>
		public void InitDatabaseContext(string sql)
		{
			Sql = sql;
			m_DBContext = DatabaseContext.GetContext();
			this.m_Command = ( SqlCommand ) m_DBContext.CreateCommand( m_Sql );
            // Added empty at init so InitReader can set the filter parameter by name. The
            // parameter indexer throws if the name is absent.
            this.m_Command.Parameters.AddWithValue( ComboPickerQueryHelper.FILTER_PARAM_NAME, string.Empty );

			// Tell the calling code we are done initing
			this.initComplete.Set();

			// Now wait until we are told the task can go away.
			this.taskComplete.WaitOne();
		}

		#region Public Interface

		/// <summary>
		/// Gets or Sets the SQL to be used to run the query.
		/// NOTE: The SQL *MUST!!!!* have a filter on the query it selects from if it is returning more than 
		/// 			a few rows. By defualt the SQL is selecting rows in too aggregated a view and 
		/// 			causes performance problems when the number of results is significant. In testing
		/// 			in the assetportal, it was found that having roughly 800 rows or less could be
		/// 			sent back to the picker query and not affect performance signficantly. 
		/// 			We recommend having a max of 500 rows max.
		/// </summary>
		public virtual string Sql
		{
			get{ return m_Sql;}
			set
			{ 
				// Validation happens first, so rejected SQL leaves the previous value in place.
				ComboPickerQueryHelper.ValidateSql(value);
				m_Sql = value;
			}
		}

		/// <summary>
		/// Get or Set the Time in TimeSpan format to have the control wait before returning the results for a given fetch.
		/// </summary>
		public virtual TimeSpan ChunkMaxTime
		{
			get{ return m_ChunkMaxTime;}
			set{ m_ChunkMaxTime = value;}
		}

		/// <summary>
		/// Get or Set the Number of records to fetch at one time.
		/// </summary>
		public virtual int ChunkMaxRecords
		{
			get{ return m_ChunkMaxRecords;}
			set{ m_ChunkMaxRecords = value;}
		}

		/// <summary>
		/// Get the Data in keyvalue pair format.
		/// NOTE: This is a destructive call, once data is taken it cannot be accessed again
		/// </summary>
		public virtual KeyValuePair[] Data
		{
			get
			{ 
				KeyValuePair[] tmpData = m_Data; 
				m_Data = null;
				return tmpData;
			}
		}

        /// <summary>
        /// Adds Add Command Parameter to command used in a get data, 
        /// Used to pass additional data to your sql query in dynamic contexts.
        /// Parameter value to pass in will always supercede the fitlerName parameter
        /// name in sql data, this parameter is controlled on the Query side and cannot 
        /// be overridden from the Client.
        /// </summary>
        /// <param name="ParameterName">Holds the Name of the Sql parameter to be added</param>
        /// <param name="inputSqlDbType">Sql Db type of the parameter as defined in the database</param>
        /// <param name="ParameterValue">Value to pass to the param in the database.</param>
		public virtual IDbDataParameter AddCommandParameter(string ParameterName, DbType inputSqlDbType, object ParameterValue) 
		{
			SqlParameter newParameter = null;

			// wait for the reader to be  initialized before doing this.
			this.WaitForInit();

			// The new parameter is sent the next time InitReader executes the command, which is
			// when the filter next changes.
			newParameter = (SqlParameter)(m_DBContext.AddParameter(this.m_Command, ParameterName, inputSqlDbType));

			newParameter.Value = ParameterValue;

			return newParameter;
		}

		/// <summary>
		/// Gets the data passed from the database.
		/// </summary>
		/// <param name="CurrentFilter">Holds the text of the passed filter to send to the database.</param>
		/// <param name="DataComplete">Used to tell the client Code that all data has been returned from the query. 
		/// NOTE: If true, the client can stop querying the database for additional data.
		/// </param>
		public virtual KeyValuePair[] GetData( string CurrentFilter, ref bool DataComplete)
		{
			KeyValuePair[] results = null;

			try
			{
				// wait for the reader to be  initialized before doing this.
				this.WaitForInit();
			
				// Check to see if the filter has changed.
				// If the filter has changed, stop the old thread and 
				// refetch and continue.
				CurrentFilter = ((CurrentFilter != null) ? CurrentFilter : string.Empty) ;
				// Reset on every call because StopOldThread sets it false to end a previous Fetch
				// loop.
				m_ContinueGettingData = true;

				// The reader is re-executed only when the filter text changes. Otherwise the next
				// chunk continues from the open reader.
				if(CurrentFilter != m_LastFilter)
				{
					// Tell the Stop and the Refestch to be in the lock
					lock(m_LastFilter)
					{
						// Kill the thread that was getting us the old data
						this.StopOldThread();
						// StopOldThread cleared the flag to end the old Fetch, so set it again
						// for this fetch.
						m_ContinueGettingData = true;
						// Kill the old reader to get rid of the data
						this.DisposeReader();
						// fetch the data to the reader so that we refilter on the server.
						// This is very inefficent but this will only happen once per keystroke on
						// control at most.
						this.InitReader(CurrentFilter);
						// Reset the last filter member
						m_LastFilter = CurrentFilter;
					}
				}
				// Save this current thread off so we can kill it in the middle of this function 
				// if we get a new filter
				m_OldThread = Thread.CurrentThread;

				// Fetch the data
				results = this.Fetch(ref DataComplete);

				// Cleared so that a later filter change does not join or abort a thread that is no
				// longer fetching.
				m_OldThread = null;
			}
			catch (ThreadAbortException)
			{
				// Aborted by a newer call or by Dispose, which owns the cleanup of the shared
				// objects, so the task is not torn down here.
				throw;
			}
			catch
			{
				// Any other failure tears down the whole task through Stop, then rethrows the original
				// exception. Cleanup errors are swallowed so they cannot replace it.
				try
				{
					// Make sure we clean ourselves up if we cannot get data.
					this.Stop();
				}
				catch
				{
				}
				throw;
			}

			return results;
		}
		#endregion

		#region Data Retrieval Methods

		/// <summary>
		/// Initializes the reader with the SQL and the filter to fetch data.
		/// </summary>
		/// <param name="CurrentFilter">Filter to use to get the rows from the database</param>
		protected void InitReader(string CurrentFilter)
		{
			// wait for the reader to be  initialized before doing this.
			this.WaitForInit();

			CurrentFilter = ((CurrentFilter != null) ? CurrentFilter : string.Empty) ;

			this.m_Command.Parameters[ComboPickerQueryHelper.FILTER_PARAM_NAME].Value = CurrentFilter;

			this.m_Reader = m_Command.ExecuteReader();
		}

		protected virtual KeyValuePair[] Fetch(ref bool DataComplete)
		{
			DateTime BeginTime=DateTime.Now;
			DateTime EndTime = BeginTime + this.m_ChunkMaxTime;
			// Calculate the last record we can return in this chunk (InclusiveEnding)
			int LastRecord = this.m_RowCounter + this.m_ChunkMaxRecords;

			ArrayList resultList = null;
			Brareza.AssetContractCommon.Utilities.KeyValuePair[] results = null;

            bool eof = false;
			int BeginingRowCounter = this.m_RowCounter;

			// Begin an array list to hold the KeyValue structures.
			resultList = new ArrayList();
			// wait for the reader to be  initialized before doing this.
			this.WaitForInit();
	
			// The time limit is only checked between reads, so one slow Read can run past
			// ChunkMaxTime. The defaults are 1 second and 200 rows.
			while(!eof && DateTime.Now < EndTime && this.m_RowCounter < LastRecord && this.m_ContinueGettingData)
			{
				if(this.m_Reader.Read())
				{
					// Add it to the collection for the KeyValue parse
					resultList.Add( new KeyValuePair(this.m_Reader.GetValue(0).ToString(), this.m_Reader.GetString(1).ToString()));
					// inc the counter of actual results to the client
					this.m_RowCounter++;
				}
				else
				{
					// Out of Data, Kill the loop
					eof = true;
				}
			}

			// A chunk that returns no rows is reported complete, even if the time limit or a stop
			// ended it.
			if(eof || BeginingRowCounter == this.m_RowCounter)
			{
				// We hit eof or got no new rows, so all data has been returned
				DataComplete = true;

			}
			else
			{
				// We are stopping because of the time or record limit so more data may remain.
				DataComplete = false;
			}
            
			// Setup class var with respons from server
			this.m_GotAllData = DataComplete;

			// When no rows were read, the caller gets null rather than an empty array.
			if(resultList.Count > 0)
			{
				// Convert arrayList to KeyValuePair structure
				results = (KeyValuePair[])resultList.ToArray(typeof(KeyValuePair));
			}

			return results;
		}
		#endregion

		#region DataBase Support methods

		/// <summary>
		/// This method is called by the initting methods to ensure that 
		/// the reader class is constructed and initalized. Data that is 
		/// needed by any member function on init must also be 
		/// dealt with at the start of the function because this validates
		/// that the task has completed init. 
		/// Calling this function 
		/// in the proper context will ensure this.
		/// </summary>
		private void WaitForInit()
		{
			// Waits 30 seconds. Stop runs before the throw so that the blocked task thread is
			// released.
			if(!this.initComplete.WaitOne(30000,false))
			{
				this.Stop();
				throw new System.TimeoutException(m_resMgr.MSG_EXCEPTION_INIT_TIMEOUT);
			}
		}	

		/// <summary>
		/// Stops the thread and cleans 
		/// up the connections and reader objects.
		/// </summary>
		public void Dispose()
		{
			// tell the original thread to terminate
			this.taskComplete.Set();
			// Cleared so that any call after Dispose waits out the 30-second timeout and throws
			// instead of using the disposed command. Combined with IsRestartable being false, a
			// stopped instance cannot be reused.
			this.initComplete.Reset();
			this.StopOldThread();
			this.DisposeDBObjects();
		}

		/// <summary>
		/// Kill/Dispose the DB objects so we don't leave sql critical sections out there.
		/// </summary>
		public void DisposeDBObjects()
		{
			this.DisposeReader();

			try
			{
				m_DBContext.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Cleans up the Reader from the database.
		/// </summary>
		protected void DisposeReader()
		{
			// A guard is needed because Dispose can run more than once, from Stop in the catch
			// block and from WaitForInit.
			if(this.m_Reader != null && !this.m_Reader.IsClosed)
			{
				// Kill the reader so that we release the DB transaction.
				this.m_Reader.Close();
			}
		}

		/// <summary>
		/// Kills the thread if its currently teching the data.
		/// </summary>
		protected void StopOldThread()
		{
			// If the thread looks sane, see if its alive
			if(this.m_OldThread != null && this.m_OldThread.IsAlive)
			{
				// Tell it to stop getting data and when the current fecth compltes.
				// Then wait for it.
				this.m_ContinueGettingData = false;

				// Peek it back on the receive thread 
				if (!this.m_OldThread.Join(200))
				{
					try
					{
						if(this.m_OldThread != null)
						{
							this.m_OldThread.Abort();
						}
					}
					catch (ThreadAbortException)
					{
					}
				}
			}
		}
		#endregion

		#region ITask Members

		public bool IsStoppable
		{
			get
			{
				return true;
			}
		}

		public event TaskProgressEventHandler OnProgress;

		/// <summary>
		/// Gets or Sets the ID for the Task.
		/// </summary>
		public virtual string ID
		{
			get
			{ 
				return m_ID;
			}
			set
			{ 
				// Trim throws on a null ID.
				m_ID = value.Trim();
			}
		}

		public bool IsRestartable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Calls our internal Dispose routine. 
		/// Handles teardown of the current task.
		/// </summary>
		public void Stop()
		{
			this.Dispose();
		}

		#endregion

		#region Member Variables

		private string m_Sql;
		private string m_ID;
		private string m_LastFilter;
		private TimeSpan m_ChunkMaxTime;
		private int m_ChunkMaxRecords;
		private int m_RowCounter;

		// Flags setup by the fetch to tell when the client should go/no go
		private bool m_ContinueGettingData;
		private bool m_GotAllData;

		// Holds the callers data
		private KeyValuePair[] m_Data;

		// Holds the thread object that is running right now
		private Thread m_OldThread;
		// Holds a flag to tell the task that it can shut down
		private AutoResetEvent taskComplete;

		/// <summary>
		/// Used to sync when the task is done initting.
		/// </summary>
		private ManualResetEvent initComplete;

		// Databbase support
		private DatabaseContext m_DBContext;
		private SqlDataReader m_Reader;
		private SqlCommand m_Command;

		/// <remarks>Holds the Strings for this message, which are read from a resource manager.</remarks>
		private static readonly ComboPickerQueryStrings m_resMgr = new ComboPickerQueryStrings();
		[Serializable]
		[System.Runtime.InteropServices.Guid("9315e6f7-a0c5-4edc-b2ad-a9bbb350e54c")]
		private class ComboPickerQueryStrings : Brareza.NS.Utilities.BrarezaResourceManager
		{
			public ComboPickerQueryStrings() : base( typeof(ComboPickerQuery) )
			{
			}
			public string MSG_EXCEPTION_SQL_MUST_HAVE_FILTER
			{ get { return GetString( "MSG_EXCEPTION_SQL_MUST_HAVE_FILTER" ); } }
			public string MSG_EXCEPTION_INIT_TIMEOUT 
			{ get { return GetString( "MSG_EXCEPTION_INIT_TIMEOUT" ); } }
		}

		#endregion
	}
}
