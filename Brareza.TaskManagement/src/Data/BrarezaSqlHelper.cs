/*
 * Runs SQL commands and caller-supplied database work with retries, and copies DataTables into SQL
 * Server in bulk. ExecuteCommands and RepeatForDeadlocks each loop over attempts and treat
 * deadlocks apart from other errors. They log every retry under the first caller outside this
 * class, found by GetCallerMethod, and sleep between attempts. The Execute, ExecuteQuery and
 * ExecuteTransaction wrappers fix the retry counts. The Using and Perform extensions run an init
 * SQL statement, then the caller's work, then a dispose SQL statement, through DualUsing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.DotNetLib.Data;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Threading;
using Brareza.TaskManagement.Performance;
using Brareza.TaskManagement.ServerTasks;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// New data access layer for sql server and task management.
	/// </summary>
	[Obsolete("Obsoleted in 7.5. Will be made internal.")]
	public static class BrarezaSqlHelper
	{
		#region SqlCommands

        /// <summary>
        /// One SqlCommand is reused across several definitions, so the parameters are cleared
        /// first; otherwise those of the previous command would remain.
        /// </summary>
        private static void SetupCommand( SqlCommandDefinition command, SqlCommand cmd )
        {
            cmd.CommandText = command.Command;
            cmd.CommandType = command.Type;
            cmd.Parameters.Clear();

            if( command.ParamTypeValue != null )
            {
                // ParamTypeValue is a flat array of triples: name, SqlDbType, value. For example,
                // {"@Id", SqlDbType.Int, 5} adds one Int parameter @Id with value 5.
                for( int i = 0; i < command.ParamTypeValue.Length; i += 3 )
                {
                    cmd.Parameters.Add( (string) command.ParamTypeValue[i], (SqlDbType) command.ParamTypeValue[i + 1] ).Value = command.ParamTypeValue[i + 2];
                }
            }
        }

        internal static DataTable GetSchemaTable( SqlCommandDefinition sqlComamand)
        {

            DataTable result = new DataTable();
            using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext())
            {
                using (SqlCommand dbCommand = (SqlCommand)ctx.CreateCommand())
                {
                    SetupCommand(sqlComamand, dbCommand);
                    // SchemaOnly makes the reader return column metadata and no rows, so the
                    // loaded table has the result's columns and is empty.
                    using (System.Data.IDataReader dataReader = dbCommand.ExecuteReader(System.Data.CommandBehavior.SchemaOnly))
                    {
                        result.Load(dataReader);
                        return result;
                    }
                }
            }

        }

        /// <summary>
        /// Runs every command on one context and one command object, inside a single transaction
        /// when bTransaction is set. On failure it retries the whole batch from the first command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DataSet[] ExecuteCommands( SqlCommandDefinitionCollection comamands, bool bTransaction, 
            bool bReturnsData, int nRetries, int nDeadlockRetries, int nBaseSleepMSec)
        {
            DataSet[] results = null;
            DeadlockRetryArgs retryArgs = null;
            string logCategory = null;
            while (true)
            {
                try
                {
                    // The index and the results array are reset on each attempt, so a retry fills
                    // fresh DataSets.
                    int i = 0;
                    if (bReturnsData)
                        results = new DataSet[comamands.Count];

                    using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext(bTransaction))
                    {
                        using (SqlCommand dbCommand = (SqlCommand)ctx.CreateCommand())
                        {
                            try
                            {
                                foreach( SqlCommandDefinition command in comamands )
                                {
                                    SetupCommand(command, dbCommand);
                            
                                    if (bReturnsData)
                                    {
                                        results[i] = new DataSet();
                                        // Each command fills its own DataSet at the same index in
                                        // results. A command with several result sets gives
                                        // several tables.
                                        SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                                        dataAdapter.Fill(results[i]);
                                        i++;
                                    }
                                    else
                                        dbCommand.ExecuteNonQuery();
                                }

                                if (bTransaction)
                                    ctx.Commit();
                            }
                            catch
                            {
                                // Without bTransaction, commands that ran before the failure stay
                                // applied and run again on retry.
                                if (bTransaction)
                                    ctx.Rollback();
                                throw;
                            }
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
	                bool isDeadlock = DbHelper.IsDeadlockException( ex );
	                if( isDeadlock )
	                {
			                DeadlockPerformanceCounter.OnDeadlock();
			                nDeadlockRetries--;
	                }
	                else
	                {
			                nRetries--;
	                }
	                // Deadlocks and other errors draw from separate budgets, and the loop gives up
	                // when either reaches zero. With the defaults 1 and 6, a non-deadlock error is
	                // rethrown the first time it occurs, while deadlocks allow six attempts in
	                // all.
	                if( nRetries <= 0 || nDeadlockRetries <= 0 )
	                {
		                throw;
	                }

	                // RetryCount grows by one per failure. The remaining count passed along is the
	                // budget for the kind of error just seen.
	                retryArgs = DeadlockRetryArgs.Next( retryArgs, retryArgs == null ? 1 : retryArgs.RetryCount + 1,
		                isDeadlock ? nDeadlockRetries : nRetries, ex );

	                if( logCategory == null )
	                {
		                // The caller name is looked up once, on the first failure, and reused for
		                // later retries.
		                logCategory = EventLog.GetFullName( GetCallerMethod( 1 ) );
	                }

	                if( isDeadlock )
	                {
		                if( EventLog.IsDeadlock )
		                {
			                EventLog.ReportDeadlock( retryArgs, "Retrying after exception.", logCategory );
		                }
	                }
	                else
	                {
		                EventLog.ReportException( EventLog.SEVERITY_WARNING,
			                "[NonDeadlock #" + retryArgs.RetryCount + "]: Retrying after exception.\n retry details: " +
			                retryArgs, logCategory, ex );
	                }
                }

                // A negative base sleep uses the configured deadlock delay through
                // SleepBeforeRetry. Otherwise the wait doubles each time: 500, 1000, 2000 ms and
                // so on.
                if( nBaseSleepMSec < 0 )
                {
	                retryArgs.SleepBeforeRetry( Brareza.NS.Configuration.Core.DBDeadlockDelayMSecs, true );
                }
                else
                {
	                ProfilingPerformance.Sleep( nBaseSleepMSec, false );
	                nBaseSleepMSec *= 2;
                }
            }

            // This is null unless bReturnsData was set.
            return results;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static void ExecuteTransaction(SqlCommandDefinition sqlCommand, int nRetries, int nDeadlockRetries, int nBaseSleepMSec)
        {
            // Wraps the single command in a collection and runs it in a transaction without
            // reading results.
            SqlCommandDefinitionCollection commands = new SqlCommandDefinitionCollection();
            commands.Add(sqlCommand);
            ExecuteCommands(commands, true, false, nRetries, nDeadlockRetries, nBaseSleepMSec);
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static void ExecuteTransaction(SqlCommandDefinition sqlCommand)
        {
	        // One attempt for other errors, six for deadlocks, and 500 ms for the first wait.
	        ExecuteTransaction(sqlCommand, 1, 6, 500);
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static void Execute(SqlCommandDefinition sqlCommand)
        {
	        SqlCommandDefinitionCollection commands = new SqlCommandDefinitionCollection();
	        commands.Add(sqlCommand);
	        // Same retry defaults as ExecuteTransaction, but with no transaction and no results
	        // read.
	        ExecuteCommands(commands, false, false, 1, 6, 500);
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static DataSet ExecuteQuery(SqlCommandDefinition sqlCommand)
        {
            SqlCommandDefinitionCollection commands = new SqlCommandDefinitionCollection();
            commands.Add(sqlCommand);
            DataSet[] tables = ExecuteCommands(commands, false, true, 1, 6, 500);
            // This is the single command's DataSet, allocated whenever results are requested and
            // the call succeeds.
            return tables[0];
        }

        /// <summary>
        /// Called once per attempt with a fresh transactional context and the caller's state. Its
        /// return value becomes the result of RepeatForDeadlocks.
        /// </summary>
        public delegate object RepeatForDeadlocksDelegate(DatabaseContext ctx, object state);

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static object RepeatForDeadlocks( int retries, int sleep, object state,
                                                        RepeatForDeadlocksDelegate func )
        {
	        // Uses the given fixed sleep, with no custom message or log category.
	        return RepeatForDeadlocks(retries, sleep, state, func, null, null);
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static object RepeatForDeadlocks( int retries, object state, RepeatForDeadlocksDelegate func )
        {
            // A sleep of -1 selects the configured deadlock delay between attempts.
            return RepeatForDeadlocks(retries, -1, state, func, null, null);
        }
        
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        public static object RepeatForDeadlocks( RepeatForDeadlocksDelegate func, object state, string message, string category)
        {
	        // Takes the retry count and the delay from configuration, and uses the caller's
	        // message and category.
	        return RepeatForDeadlocks(Brareza.NS.Configuration.Core.DBDeadlockMaxRetries, -1, state, func, message, category);
        }
        
        /// <summary>
        /// Runs func in its own transaction up to retries times, committing on success and rolling
        /// back on any exception. Unlike ExecuteCommands, all errors share one attempt count and
        /// the sleep does not grow.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static object RepeatForDeadlocks(int retries, int sleep, object state, RepeatForDeadlocksDelegate func,
                                                string message, string category)
        {
            // At least one attempt is made even when retries is zero or negative.
            retries = Math.Max( 1, retries );
            DeadlockRetryArgs retryArgs = null;
            Exception ex = null;
            string logCategory = null;

            for( int i = 1; i <= retries; i++ )
            {
                try
                {
                    using( DatabaseContext ctx = DatabaseContext.GetContext( true ) )
                    {
                        try
                        {
                            object result = func( ctx, state );
                            ctx.Commit();
                            return result;
                        }
                        catch
                        {
                            ctx.Rollback();
                            throw;
                        }
                    }
                }
                catch( ThreadAbortException )
                {
                    throw;
                }
                catch( Exception tryException )
                {
	                // If the admin context still reports a transaction, the exception is rethrown
	                // without retry or wrapping. It is logged only when profile logging and medium
	                // server-task verbosity are both on.
	                if( DatabaseContext<AdminDatabaseContext>.ContextInTransaction )
	                {
		                if( EventLog.IsProfile && ServerTaskVerboseLevel.Medium )
		                {
			                EventLog.ReportException( ( message ?? EventLog.GetFullName( GetCallerMethod( 2 ) ) ) + 
				                ": aborted, since there is an outer transaction existing.", tryException );
		                }
		                throw;
	                }

	                // base InnerRetry decisions on the real exception
	                ex = tryException;

	                // On the last attempt, logging and sleeping are skipped and the loop ends in
	                // the failure block below. With retries 3, attempts one and two log and sleep,
	                // and attempt three goes straight to the wrap.
	                if( i >= retries )
	                {
		                continue;
	                }

	                retryArgs = DeadlockRetryArgs.Next( retryArgs, i, retries, tryException );

	                if( logCategory == null )
	                {
		                // Skipping two frames drops GetCallerMethod and this method. The walk then
		                // passes over any remaining frames of this class.
		                logCategory = EventLog.GetFullName( GetCallerMethod( 2 ) );
	                }

	                // Non-deadlock errors are always logged as warnings. Deadlocks feed the
	                // performance counter and are logged only when deadlock logging is on.
	                if( !DbHelper.IsDeadlockException( tryException ) )
	                {
		                // NonDeadlock Exception:
		                int severity = EventLog.SEVERITY_WARNING;
		                string evmsg = "[NonDeadlock #" + retryArgs.RetryCount + "]: " + ( message ?? logCategory ) +
		                               "\n retry details: " + retryArgs;
		                EventLog.ReportException( severity, evmsg, category ?? logCategory, tryException );
	                }
	                else
	                {
		                DeadlockPerformanceCounter.OnDeadlock();
		                if( EventLog.IsDeadlock )
		                {
			                EventLog.ReportDeadlock( retryArgs, message ?? logCategory, category ?? logCategory );
		                }
	                }

	                if( sleep < 0 )
	                {
		                retryArgs.SleepBeforeRetry( Brareza.NS.Configuration.Core.DBDeadlockDelayMSecs, true );
	                }
	                else
	                {
		                // A fixed sleep stays the same on every retry.
		                ProfilingPerformance.Sleep( sleep, false );
	                }
                }
            }

            {
	            // Failed to execute through all retries

	            string retriesReport = retryArgs != null
		            ? retryArgs.ToString()
		            : retries.ToString( System.Globalization.CultureInfo.InvariantCulture );
	            // retryArgs is null only when retries is 1, so the report is then just the count.
	            message = ( message != null ? message + " failed all retries: " : "Failed all retries: " )
	                      + retriesReport;

	            // The last exception becomes the inner exception, and the wrapper is logged before
	            // it is thrown.
	            DatabaseContextRetryFailureException retryEx = new DatabaseContextRetryFailureException( message, ex );
	            EventLog.ReportException( message, retryEx );
	            throw retryEx;
            }
        }

        /// <summary>
        /// Returns the first frame outside BrarezaSqlHelper. If there is none, it returns the
        /// first frame examined, or null when the stack cannot be read. Any error is swallowed
        /// because this is used only for log names.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private static MethodBase GetCallerMethod( int skipFrames )
        {
            MethodBase first = null;
            try
            {
	            // Frame 0 of this trace is this method itself; NoInlining keeps it present, so
	            // skipFrames counts from here.
	            StackTrace trace = new StackTrace( skipFrames, false );
	            int framesMax = trace.FrameCount;
	            int framesCur;
	            for( framesCur = 0; framesCur < framesMax; framesCur++ )
	            {
		            var frame = trace.GetFrame( framesCur );
		            if( frame == null )
		            {
			            break;
		            }
		            var met = frame.GetMethod();
		            if( met == null )
		            {
			            break;
		            }
		            if( framesCur == 0 )
		            {
			            first = met;
		            }
		            // ReflectedType is compared, so frames of the nested DualUsing type count as
		            // outside this class.
		            if( met.ReflectedType != typeof(BrarezaSqlHelper) )
		            {
			            return met;
		            }
	            }
            }
            catch
            {
            }
            return first;
        }
        #endregion

        #region sql specific

        /// <summary>
        /// Runs init immediately and returns an object whose Dispose runs dispose. If init throws,
        /// nothing is returned and dispose never runs.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        internal static IDisposable Using( Action init, Action dispose )
        {
	        return new DualUsing( init, dispose );
        }

        /// <summary>
        /// Runs sqlInit, copies dt into tableName, and calls action with the same context.
        /// sqlDispose still runs when the copy or the action throws, because it runs when the using
        /// block ends.
        /// </summary>
        internal static void Perform<T>( this T ctx, DataTable dt, string tableName,
			string sqlInit, string sqlDispose, Action<T> action, int batchSize = 0 )
			where T : IDatabaseContext
        {
	        using( ctx.Using( sqlInit, sqlDispose ) )
	        {
		        ctx.BulkCopy( dt, tableName, batchSize );
		        action( ctx );
	        }
        }

        /// <summary>
        /// Each SQL string is skipped when null or empty. A failing dispose statement is logged as
        /// a warning and swallowed, unless safeDispose is false, in which case the exception
        /// propagates.
        /// </summary>
        internal static IDisposable Using<T>( this T ctx, string sqlInit, string sqlDispose, bool safeDispose = true ) where T : IDatabaseContext
        {
	        return Using( () =>
		        {
			        if( !String.IsNullOrEmpty( sqlInit ) )
			        {
				        using( var dbc = ctx.CreateCommand( sqlInit ) )
				        {
					        dbc.ExecuteNonQuery();
				        }
			        }
		        },
		        () =>
		        {
			        if( !String.IsNullOrEmpty( sqlDispose ) )
			        {
				        try
				        {
					        using( var dbc = ctx.CreateCommand( sqlDispose ) )
					        {
						        dbc.ExecuteNonQuery();
					        }
				        }
				        catch( Exception ex )
				        {
							if(!safeDispose)
								throw;
					        EventLog.ReportWarning( "Failed to dispose with SQL query.", ex );
				        }
			        }
		        } );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("Performance critical")]
        internal static bool IsNullOrEmpty( this DataTable dt )
        {
            return dt == null || dt.Rows.Count == 0;
        }

        /// <summary>
        /// Opens its own admin context for the copy and disposes it afterwards.
        /// </summary>
        internal static void BulkCopy( this DataTable dt, string targetTable, int batchSize = 0 )
        {
	        using( AdminDatabaseContext ctx = AdminDatabaseContext.GetContext() )
	        {
		        BulkCopy( ctx, dt, targetTable, batchSize );
	        }
        }

        internal static void BulkCopy( this IDatabaseContext ctx, DataTable dt, string targetTable, int batchSize = 0 )
        {
	        using( CodeProfiler icp = CodeProfiler.StartProfiling( "BrarezaSqlHelper", "BulkCopy" ) )
	        {
				// Details are attached only when a profiler was returned.
				if(icp != null)
				{
					CodeProfiler.Attach( icp, "targetTable", targetTable );
					CodeProfiler.AttachCount( icp, "rows", dt.Rows );
				}

		        IDbTransaction tran = null;
		        try
		        {
			        // The copy runs in its own transaction on the context's connection, so a
			        // failed copy is rolled back as a whole.
			        tran = ctx.Connection.BeginTransaction();
					// KeepNulls writes null source values as nulls instead of applying the
					// destination column defaults.
					using( SqlBulkCopy bc = new SqlBulkCopy( (SqlConnection)ctx.Connection,
						SqlBulkCopyOptions.KeepNulls, (SqlTransaction)tran ) )
					{
						// A batch size of 0 or less keeps SqlBulkCopy's default, which sends all
						// rows as one batch.
						if( batchSize > 0 )
						{
							bc.BatchSize = batchSize;
						}
						bc.DestinationTableName = targetTable;
						bc.WriteToServer( dt );
					}
					tran.Commit();
					// Clearing tran after Commit tells the finally block that nothing is left to
					// roll back.
					tran = null;
		        }
		        finally
		        {
			        if( tran != null )
			        {
				        tran.Rollback();
			        }
		        }
	        }
        }

        /// <summary>
        /// Pairs an init action, run at construction, with a dispose action, run on Dispose. Either
        /// may be null.
        /// </summary>
        private sealed class DualUsing : IDisposable
        {
	        private readonly Action _dispose;

	        [MethodImpl( MethodImplOptions.AggressiveInlining )]
	        [TargetedPatchingOptOut("Performance critical")]
	        public DualUsing( Action init, Action dispose )
	        {
		        if( init != null )
		        {
			        init();
		        }
		        _dispose = dispose;
	        }

	        void IDisposable.Dispose()
	        {
		        if( _dispose != null )
		        {
			        _dispose();
		        }
	        }
        }
        #endregion
    }
}
