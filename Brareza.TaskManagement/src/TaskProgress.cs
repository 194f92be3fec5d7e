/*
 * Stores and retrieves the progress of one task instance in the TaskProgress table, keyed by the
 * instance Guid given at construction. Load copies the stored percentage and status message into
 * the inherited properties, and Save writes them back, inserting a row when none exists and
 * updating it otherwise. Each call opens its own database context, which the using block disposes.
 * Any failure is written to the event log with the instance Guid and then rethrown to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.TaskManagement
{
	public class TaskProgress : Progress
	{
		#region Data Members

		/// <summary>
		/// Set only by the constructor and never reassigned, so it identifies the same table row
		/// for the life of the object.
		/// </summary>
		private Guid m_taskInstanceGuid = Guid.Empty;
		
		#endregion
		
		#region Constructors
		
		public TaskProgress(Guid taskInstanceGuid) : base()
		{
			m_taskInstanceGuid = taskInstanceGuid;
		}
		
		#endregion

		#region Properties

		public virtual Guid TaskInstanceGuid
		{
			get
			{
				return m_taskInstanceGuid;
			}
		}

		#endregion

		#region Methods

		public virtual void Load()
		{
			using(DatabaseContext context = DatabaseContext.GetContext())
			{
				try 
				{
					SqlCommand cmd = (SqlCommand)context.CreateCommand(@"
						SELECT PercentageCompleted, StatusMessage
						FROM TaskProgress
						WHERE TaskInstanceGuid = @taskInstanceGuid");
					context.AddParameter(cmd, "@taskInstanceGuid", DbType.Guid).Value = m_taskInstanceGuid;

					using(SqlDataReader dataReader = cmd.ExecuteReader())
					{
						// Only the first row is read; if no row exists, PercentCompleted and
						// StatusMessage keep their current values and no error is raised.
						if (dataReader.Read())
						{
							this.PercentCompleted = dataReader.GetInt32(0);
							// The ordinals follow the SELECT list: 0 is PercentageCompleted and 1
							// is StatusMessage.
							this.StatusMessage = dataReader.GetString(1);
						}
					}
				} 
				catch (Exception exception) 
				{
					EventLog.ReportError(String.Format("Failed to load TaskProgress: '{0}' (additional info: {1})", TaskInstanceGuid, exception));
					// A bare throw rethrows the original exception with its stack trace after it
					// has been logged.
					throw;
				}
			}
		}

		public virtual void Save()
		{
			using(DatabaseContext context = DatabaseContext.GetContext())
			{
				try 
				{
					// Insert and update run as one batch, so a caller can use Save for the first
					// report and for every later one without knowing whether a row exists.
					SqlCommand cmd = (SqlCommand)context.CreateCommand(@"
						IF NOT EXISTS (SELECT 1 FROM TaskProgress WHERE TaskInstanceGuid = @taskInstanceGuid)
						BEGIN
							INSERT INTO TaskProgress (TaskInstanceGuid, PercentageCompleted, StatusMessage) 
							VALUES (
								@taskInstanceGuid,
								@percentageCompleted,
								@statusMessage)
						END		
						ELSE
						BEGIN
							UPDATE TaskProgress
								SET PercentageCompleted = @percentageCompleted,
								StatusMessage = @statusMessage
							WHERE TaskInstanceGuid = @taskInstanceGuid
						END");

					cmd.Parameters.Add("@taskInstanceGuid", System.Data.SqlDbType.UniqueIdentifier).Value = TaskInstanceGuid;
					cmd.Parameters.Add("@percentageCompleted", System.Data.SqlDbType.Int).Value = PercentCompleted;
					// A null StatusMessage is passed as DBNull.Value, so the command always
					// sends a value for the parameter.
					cmd.Parameters.Add("@statusMessage", System.Data.SqlDbType.NVarChar).Value = (object)StatusMessage ?? DBNull.Value;
					
					// The statement returns no rows, and the affected-row count is ignored.
					cmd.ExecuteNonQuery();
				} 
				catch (Exception exception) 
				{
					EventLog.ReportError(String.Format("Failed to update TaskProgress: '{0}' (additional info: {1})", TaskInstanceGuid, exception));
					throw;
				}
			}
		}
		
		#endregion
	}
}
