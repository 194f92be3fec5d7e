#region

using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using System.Security.Principal;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using System.Threading;
using System.Text;


using Brareza.NS.Logging;

#endregion

namespace   Brareza.AssetContractCommon.Controls.ComboPicker
{

	/// <summary>
	/// This class is a queue of requests to be sent to the database
	/// for a query. This class reads from the database and
	/// appends the results to be consumed later.
	/// </summary>
	public class QueuingQuery : System.Collections.Queue
	{
		#region fields

		string m_query;
		string m_filter = string.Empty;
		ArrayList	m_parameters = new ArrayList();
		IPrincipal m_user;
		private bool m_stop;
		private bool m_isFinished;

		#endregion

		#region internal parameters

		/// <summary>
		/// Results are queued in lists of up to 200 pairs, letting a reader take partial results
		/// while the query is still running.
		/// </summary>
		private int batchMax = 200;
		private int resultMaxLength = Int32.MaxValue;
		private TimeSpan resultMaxTime = TimeSpan.MaxValue;
		private int batchWaitInMS=0;

		#endregion

		#region properties

		public bool IsFinished { get { return m_isFinished; } }

		/// <summary>
		/// Sends a command to the running query filling this
		/// queue to stop.
		/// </summary>
		public void Stop()
		{
			m_stop = true;
		}

		/// <summary>
		/// The filter applied to query inputing this queue.
		/// </summary>
		public string Filter { get { return m_filter; } }

		/// <summary>
		/// Parameters passed inot the query input to this queue.
		/// </summary>
		public ArrayList Parameters { get { return m_parameters; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new queuing query.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="user"></param>
		public QueuingQuery(string query, IPrincipal user)
		{
			m_query = query;
			m_isFinished = false;
			m_stop = false;
			m_user = user;
		}

		/// <summary>
		/// Used to copy a ready to run version of this queuing query.
		/// </summary>
		/// <param name="newFilter"></param>
		public QueuingQuery CopyReadyToRun(string newFilter)
		{
			QueuingQuery newQuery = new QueuingQuery(m_query, m_user);
			newQuery.Parameters.AddRange(this.Parameters.ToArray());
			// The copy shares the query text, user and parameter objects but starts unfinished,
			// with an empty queue and its own filter.
			newQuery.m_filter = newFilter;
			return newQuery;
		}

		#endregion

		#region synchronized access

		/// <summary>
		/// The worker thread enqueues while a reader dequeues, so both take the queue's SyncRoot.
		/// </summary>
		public override void Enqueue(Object obj)
		{
			lock (SyncRoot) { base.Enqueue(obj); }
		}

		public override Object Dequeue()
		{
			lock (SyncRoot) { return base.Dequeue(); }
		}

		#endregion

		#region query worker

		/// <summary>
		/// Runs as a thread-pool style callback; the argument is ignored. Every exception is logged
		/// and swallowed, so a reader must check IsFinished rather than expect an error.
		/// </summary>
		public void RunQuery(Object dummy)
		{
			try
			{
				using (Impersonate.ImpersonateAsSvc())
				{
					try
					{
						SecurityContextManager.SetContextData();
						
						SqlConnection conn = null;

						using (conn = DbUtils.CreateConnection())
						{
							using( SqlCommand cmd = new SqlCommand( m_query ,conn ) )
							{
								// append the parameterized values ArrayList to our SqlCommand Parameters
								foreach (SqlParameter sqlParam in Parameters)
								{
									// The parameters are re-added by name and value so the same
									// SqlParameter objects can feed several commands; a parameter
									// cannot belong to two commands at once.
									cmd.Parameters.AddWithValue(sqlParam.ParameterName , sqlParam.Value);
								}
								
								// this section forces the SQL filtering to occur on our query
								cmd.Parameters.AddWithValue( ComboPickerQueryHelper.FILTER_PARAM_NAME , m_filter);

								using( SqlDataReader rdr = cmd.ExecuteReader() )
								{
									int i = 0, resultCount = 0;           // Count per recordset
									ArrayList results = new ArrayList();  // Cache of recordsets

									while (rdr.Read()
										&& !m_stop
										&& resultCount < resultMaxLength // limits the total number of results queued by this query
										)
									{
										// Column 0 becomes the key and column 1, which must be a
										// string, becomes the text; a null in column 1 fails the
										// read and ends the query.
										results.Add(new Brareza.AssetContractCommon.Utilities.KeyValuePair(rdr.GetValue(0).ToString(), rdr.GetString(1).ToString()));
										i++; resultCount++;
										if (i >= batchMax)
										{
											this.Enqueue(results);
											i = 0;
											results = new ArrayList();
											Thread.Sleep(batchWaitInMS);
										}

									}
									if (results.Count > 0)
									{
										this.Enqueue(results);
									}
								}
							}
						}
					}
					finally
					{
						SecurityContextManager.FreeContextData();
					}
				}
			}
			catch (Exception e)
			{
				EventLog.ReportException(
					99,
					"ComboPicker query thread failed with exception. Exception not propagated.",
					e);
			}
			finally
			{
				// Set in finally so a reader never waits forever, even after a failure or stop.
				m_isFinished = true;
			}
		}

		#endregion
	}


}
