/*
 * Models one execution of an item task, persisted as a row in the ItemTaskState table. Create
 * inserts a new row with a fresh state guid, the StartPending status, the serialized arguments and
 * the owner taken from the security context. Save later updates the status, progress, exception,
 * result and times. Load reads a row by state guid, and GetLatestItemTaskState reads the newest
 * row for a task guid, or fills in NeverStarted defaults when there is none. Object columns hold
 * BinaryFormatter payloads, and DateTime.MinValue and Guid.Empty map to database NULL in both
 * directions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Text;

using Brareza.Common;
using Brareza.Database;
using Brareza.Diagnostics;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;

namespace Brareza.NS.ItemTaskManagement
{

	/// <summary>
	/// Represents knowledge for an individual Item Task Execution
	/// </summary>
	[Serializable]
	public class ItemTaskState
	{
		/// <summary>
		/// Each new instance gets a fresh guid. Create replaces it, Load overwrites it from column
		/// 0, and LoadLatestItemTaskState sets it to Guid.Empty when no row exists.
		/// </summary>
		internal Guid		m_itemTaskStateGuid = Guid.NewGuid();
		internal Guid		m_itemTaskGuid;
		/// <summary>
		/// The arguments are written only by CreateTry and read only by Load. Save never updates
		/// them.
		/// </summary>
		internal Hashtable	m_arguments;
		internal ItemTaskStatus	m_status = ItemTaskStatus.StartPending;
		internal Exception	m_exception;
		/// <summary>
		/// MinValue means the time is unset. Save stores it as NULL, and Load turns NULL back into
		/// MinValue.
		/// </summary>
		internal DateTime	m_startTime = DateTime.MinValue;
		internal DateTime	m_endTime = DateTime.MinValue;
		internal Progress	m_progress;
		internal object		m_result;

		/// <summary>
		/// Guid.Empty means there is no owner, and it is stored as NULL.
		/// </summary>
		internal Guid OwnerTrustee { get;set; }

		public object Result
		{
            get { return m_result; }
		}

		public Exception Exception
		{
            get { return m_exception; }
		}

		public ItemTaskStatus Status
		{
			get { return m_status; }
		}

		public Guid ItemTaskStateGuid
		{
			get { return m_itemTaskStateGuid; }
		}

		public Guid ItemTaskGuid
		{
			get { return m_itemTaskGuid; }
		}

		public DateTime StartTime
		{
			get { return m_startTime; }
		}

		public DateTime EndTime
		{
			get { return m_endTime; }
		}

		public Progress Progress
		{
			get { return m_progress; }
		}

        /// <summary>
        /// TOP 1 with ORDER BY StartTime DESC picks the most recently started row. SQL Server sorts
        /// NULLs last in descending order, so a row with no start time is chosen only when no row
        /// for the task has one.
        /// </summary>
        private void LoadLatestItemTaskState(Guid itemTaskGuid)
        {
            using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
            using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand("SELECT TOP 1 ItemTaskState.* FROM ItemTaskState WHERE ItemTaskGuid = @itemTaskGuid ORDER BY StartTime DESC"))
            {
                cmd.Parameters.AddWithValue("@itemTaskGuid", itemTaskGuid);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        Load(reader);
                    }
                    else
                    {
                        // When no row exists, the state reports NeverStarted with an empty state
                        // guid. Progress and arguments are not reset here, so they keep the
                        // constructor's null values.
                        m_itemTaskGuid = itemTaskGuid;
                        m_itemTaskStateGuid = Guid.Empty;
                        m_result = null;
                        m_exception = null;
                        m_startTime = DateTime.MinValue;
                        m_endTime = DateTime.MinValue;
                        m_status = ItemTaskStatus.NeverStarted;
                        OwnerTrustee = Guid.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no row has the given state guid.
        /// </summary>
        public void Load(Guid itemTaskStateGuid)
        {

			using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand("SELECT ItemTaskState.* FROM ItemTaskState WHERE ItemTaskStateGuid = @itemTaskStateGuid"))
			{

				ctx.AddParameter(cmd,"@itemTaskStateGuid",DbType.Guid).Value = itemTaskStateGuid;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						Load(reader);
					}
					else
					{
						throw new InvalidOperationException("Invalid ItemTaskState specified");
					}
				}

			} 

		}

		/// <summary>
		/// Reads columns by position from ItemTaskState.*. The indices assume this table order: 0
		/// state guid, 1 task guid, 2 arguments, 3 status, 4 progress, 5 result, 6 exception, 7
		/// start, 8 end, 9 owner. Adding or reordering columns in the table shifts every index.
		/// </summary>
		private void Load(SqlDataReader reader)
		{
			            
			m_itemTaskStateGuid = reader.GetGuid(0);
			m_itemTaskGuid = reader.GetGuid(1);
			// A NULL Arguments column has no else branch, so m_arguments keeps whatever value it
			// already had.
			if (!reader.IsDBNull(2))
			{
				SqlBinary		arg = reader.GetSqlBinary(2);
				// The stream wraps exactly arg.Length bytes of the column value before
				// deserializing.
				using (MemoryStream ms = new MemoryStream(arg.Value,0,arg.Length))
				{
					ms.Position = 0;
					BinaryFormatter bf = new BinaryFormatter();
					m_arguments = (Hashtable) bf.Deserialize(ms); 
				}
			}
			m_status = (ItemTaskStatus) reader.GetInt32(3);
			if (!reader.IsDBNull(4))
			{
				SqlBinary		prog = reader.GetSqlBinary(4);
				using (MemoryStream ms = new MemoryStream(prog.Value,0,prog.Length))
				{
					ms.Position = 0;
					BinaryFormatter bf = new BinaryFormatter();
					m_progress = (Progress) bf.Deserialize(ms); 
				}
			}
			else
			{
				m_progress = null;
			}
			if (!reader.IsDBNull(5))
			{
				SqlBinary		res = reader.GetSqlBinary(5);
				using (MemoryStream ms = new MemoryStream(res.Value,0,res.Length))
				{
					ms.Position = 0;
					BinaryFormatter bf = new BinaryFormatter();
					m_result = bf.Deserialize(ms); 
				}
			}
			else
			{
				m_result = null;
			}
			if (!reader.IsDBNull(6))
			{
				SqlBinary		ex = reader.GetSqlBinary(6);
				using (MemoryStream ms = new MemoryStream(ex.Value,0,ex.Length))
				{
					ms.Position = 0;
					BinaryFormatter bf = new BinaryFormatter();
					m_exception = (Exception) bf.Deserialize(ms); 
				}
			}
			else
			{
				m_exception = null;
			}
			// NULL times become MinValue and a NULL owner becomes Guid.Empty, matching the values
			// Save and CreateTry write as NULL.
			m_startTime = (reader.IsDBNull(7) ? DateTime.MinValue : reader.GetDateTime(7));
			m_endTime = (reader.IsDBNull(8) ? DateTime.MinValue : reader.GetDateTime(8));
			OwnerTrustee = (reader.IsDBNull(9) ? Guid.Empty : reader.GetGuid(9));
		}
		
		/// <summary>
		/// The fields are set before the insert because CreateTry reads only these fields, so each
		/// call of it issues the same INSERT. The owner is taken from the current security context.
		/// </summary>
		public void Create(Guid itemTaskGuid, Hashtable taskArguments)
		{

            m_itemTaskGuid = itemTaskGuid;
			m_itemTaskStateGuid = Guid.NewGuid();
			m_status = ItemTaskStatus.StartPending;
			m_arguments = taskArguments;
            OwnerTrustee = SecurityContextManager.GetGuidUserFromContext();
			AdminDatabaseContext.PerformTransactedDeadlockRetry(CreateTry,"Creating item task state","ItemTaskState");

       }

		private void CreateTry(IDatabaseContext ctx)
		{
			// The INSERT leaves Progress, Result, Exception, StartTime and EndTime unset, and Save
			// fills them in later.
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand(
				"INSERT INTO ItemTaskState\r\n" +
				"						(ItemTaskStateGuid, ItemTaskGuid, Status, Arguments, OwnerTrustee)\r\n" +
				"						values (@itemTaskStateGuid, @itemTaskGuid, @status, @arguments, @owner)"))
			{
				cmd.Parameters.AddWithValue("@itemTaskStateGuid",m_itemTaskStateGuid);
				cmd.Parameters.AddWithValue("@itemTaskGuid",m_itemTaskGuid);
				cmd.Parameters.AddWithValue("@status",(int)m_status);
				cmd.Parameters.AddWithValue("@owner",(OwnerTrustee != Guid.Empty ? (object) OwnerTrustee : DBNull.Value));
				using (MemoryStream		ms = new MemoryStream())
				{
					BinaryFormatter bf = new BinaryFormatter();
					bf.Serialize(ms,m_arguments);
					// The arguments are stored as the BinaryFormatter byte array in an Image
					// parameter.
					cmd.Parameters.Add("@arguments",System.Data.SqlDbType.Image).Value = ms.ToArray();
					cmd.ExecuteNonQuery();
				}
			}
		}

        /// <summary>
        /// Failures are logged through EventLog together with the item and state guids, then
        /// swallowed, so the caller is never told that the save failed.
        /// </summary>
        public void Save()
        {
            try
            {
                AdminDatabaseContext.PerformTransactedDeadlockRetry(SaveTry,"Saving itemm task state","ItemTaskState");
            }
            catch(Exception e)
            {
                EventLog.ReportException("Failed to update item task state: " + Item.ToString(m_itemTaskGuid,true) + ", state=" + m_itemTaskStateGuid,e);
            }
        }

		/// <summary>
		/// Rewrites every changeable column and writes DBNull for null objects and unset times.
		/// ItemTaskGuid, Arguments and OwnerTrustee are left unchanged.
		/// </summary>
		private void SaveTry(IDatabaseContext ctx)
		{
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand(
				"UPDATE ItemTaskState\r\n" +
				"							SET \r\n" +
				"								Status = @status,\r\n" +
				"								Progress = @progress,\r\n" +
				"								[Exception] = @exception,\r\n" +
				"								[Result] = @result,\r\n" +
				"								StartTime = @startTime, \r\n" +
				"								EndTime = @endTime\r\n" +
				"							WHERE ItemTaskStateGuid = @itemTaskStateGuid"))
			{
				cmd.Parameters.AddWithValue("@status",(int)m_status);
				cmd.Parameters.AddWithValue("@startTime",(m_startTime != DateTime.MinValue ? (object) m_startTime : DBNull.Value) );
				cmd.Parameters.AddWithValue("@endTime",(m_endTime != DateTime.MinValue ? (object) m_endTime : DBNull.Value));
				cmd.Parameters.AddWithValue("@itemTaskStateGuid",ItemTaskStateGuid);
				if (m_progress != null)
				{
					using (MemoryStream		ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(ms,m_progress);
						cmd.Parameters.Add("@progress",System.Data.SqlDbType.Image).Value = ms.ToArray();
					}
				}
				else
				{
					cmd.Parameters.Add("@progress",System.Data.SqlDbType.Image).Value = DBNull.Value;
				}
				if (m_exception != null)
				{
					using (MemoryStream		ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(ms,m_exception);
						cmd.Parameters.Add("@exception",System.Data.SqlDbType.Image).Value = ms.ToArray();
					}
				}
				else
				{
					cmd.Parameters.Add("@exception",System.Data.SqlDbType.Image).Value = DBNull.Value;
				}
				if (m_result != null)
				{
					using (MemoryStream		ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(ms,m_result);
						cmd.Parameters.Add("@result",System.Data.SqlDbType.Image).Value = ms.ToArray();
					}
				}
				else
				{
					cmd.Parameters.Add("@result",System.Data.SqlDbType.Image).Value = DBNull.Value;
				}
				// Zero rows affected means no row has this state guid, for example when Create was
				// never called. The exception thrown here is caught and logged by Save.
				if (cmd.ExecuteNonQuery() < 1 )
				{
					throw new Exception("Failed to update task: task identity not found.");
				} 

			} 
		}

		/// <summary>
		/// The states value is a combination of flags, and each recognised flag adds one OR-ed
		/// clause. For example, Completed|Error produces "WHERE ((Status &amp; c) = c ) OR ((Status
		/// &amp; e) = e )", where c and e are the flags' integer values. The method returns one
		/// guid per matching row, so a task that has several matching state rows appears more than
		/// once.
		/// </summary>
		public static GuidCollection GetItemTaskGuids(ItemTaskStatus states)
		{

			// This is an equality test only, so a combination of NeverStarted with other flags
			// still goes on to the checks below.
			if (states == ItemTaskStatus.NeverStarted)
			{
				return new GuidCollection();
			}

			try
			{
				
				StringBuilder	sql = new StringBuilder(1024);
				sql.Append("SELECT ItemTaskGuid FROM ItemTaskState ");
				bool			addOR = false;
				if ((states & ItemTaskStatus.Completed) == ItemTaskStatus.Completed)
				{
					AddTaskStateWhereClause(ItemTaskStatus.Completed,addOR,ref sql);
					addOR = true;
				}
				if ((states & ItemTaskStatus.Error) == ItemTaskStatus.Error)
				{
					AddTaskStateWhereClause(ItemTaskStatus.Error,addOR,ref sql);
					addOR = true;
				}
				if ((states & ItemTaskStatus.Running) == ItemTaskStatus.Running)
				{
					AddTaskStateWhereClause(ItemTaskStatus.Running,addOR,ref sql);
					addOR = true;
				}
				if ((states & ItemTaskStatus.StartPending) == ItemTaskStatus.StartPending)
				{
					AddTaskStateWhereClause(ItemTaskStatus.StartPending,addOR,ref sql);
					addOR = true;
				}
				if ((states & ItemTaskStatus.Stopped) == ItemTaskStatus.Stopped)
				{
					AddTaskStateWhereClause(ItemTaskStatus.Stopped,addOR,ref sql);
					addOR = true;
				}

				// When none of the five known flags is set, the method returns an empty collection
				// instead of running a query with no WHERE clause.
				if (!addOR)
				{
					return new GuidCollection();
				}

				GuidCollection		result = new GuidCollection(128);

				using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
				using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand(sql.ToString()))
				{
					using (SqlDataReader reader = cmd.ExecuteReader())
					{

						while (reader.Read())
						{
							
							Guid itemTaskGuid = Brareza.Diagnostics.Utility.GuidOps.Obj2Guid(reader.GetGuid(0));

							result.Add(itemTaskGuid);

						} 

					}    
				}
				return result;

			}
			catch (Exception)
			{
				throw;
			}      
		}

		/// <summary>
		/// Only the enum's integer values are put into the SQL text.
		/// </summary>
		private static void AddTaskStateWhereClause(ItemTaskStatus state, bool addOR, ref StringBuilder sql)
		{
			
			sql.Append((addOR ? " OR " : " WHERE "));
			// The clause matches rows whose Status contains every bit of state.
			sql.Append("((Status & " + (int)state + ") = " + (int)state + " ) ");

		}

		/// <summary>
		/// Throws through Load when no row exists for the given state guid.
		/// </summary>
		public static ItemTaskState GetItemTaskState(Guid itemTaskStateGuid)
		{
			ItemTaskState result = new ItemTaskState();
			result.Load(itemTaskStateGuid);
			return result;
		}

        /// <summary>
        /// Never returns null. When the task has no rows, the returned state has the NeverStarted
        /// status.
        /// </summary>
        public static ItemTaskState GetLatestItemTaskState(Guid itemTaskGuid)
        {
            ItemTaskState result = new ItemTaskState();
            result.LoadLatestItemTaskState(itemTaskGuid);
            return result;
        }

		/// <summary>
		/// The start time is always printed, including MinValue when it is unset, while the finish
		/// time is added only when it is set.
		/// </summary>
		public override string ToString()
		{
			return ("id=[" + m_itemTaskGuid.ToString() + "], state=" + m_status +
				", started=" + m_startTime.ToString()
				+ (m_endTime != DateTime.MinValue ? (", finished=" + m_endTime).ToString() : null));
		}

    }

	/// <summary>
	/// Carries the guid of the stopped task. The serialization constructor and GetObjectData write
	/// and read ItemTaskGuid under the same key, so the guid survives the BinaryFormatter round
	/// trip through the Exception column.
	/// </summary>
	[Serializable]
	public class ItemTaskStoppedException:Exception
	{
		public Guid	ItemTaskGuid = Guid.Empty;

		public ItemTaskStoppedException(Guid itemTaskGuid)
		{
			this.ItemTaskGuid = itemTaskGuid;
		}

		/// <summary>
		/// These constructors leave ItemTaskGuid as Guid.Empty.
		/// </summary>
		public ItemTaskStoppedException()
		{
		}

		public ItemTaskStoppedException(string message)
			: base(message)
		{
		}
		public ItemTaskStoppedException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected ItemTaskStoppedException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			ItemTaskGuid = (Guid) info.GetValue("ItemTaskGuid",typeof(Guid));
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("ItemTaskGuid",ItemTaskGuid);
		}

	}


}
