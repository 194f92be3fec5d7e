/*
 * Runs a stored list of SQL statements each time the item is scheduled. Each statement is kept as
 * the raw XML of a query element, with optional sqlParameter children whose values come from core
 * configuration settings. OnFromXml captures those elements and OnToXml writes them back
 * unchanged. OnSchedule runs them in order on one context and one command. Deadlocks are retried
 * through PerformWithDeadlockRetry and timeouts through its own retry loop; other failures are
 * logged and the run goes on to the next statement.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS;
using Brareza.Parameters;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.Database;

namespace Brareza.NS.StandardItems
{
	[Guid("9A9E83BF-4028-4250-9511-7160C11781A2")]
	public class RunQueryOnScheduleItem : Item, IItemScheduling
	{
		private string m_SQLQuery = string.Empty;
		/// <summary>
		/// Each entry is the full outer XML of one query element, sqlParameters included, and is
		/// parsed again on every run.
		/// </summary>
		private StringCollection m_SQLQueriesColl = new StringCollection();

		public RunQueryOnScheduleItem() 
			: base()
		{
			//clear the colls
			m_SQLQueriesColl.Clear();
		}

		/// <summary>
		/// The list is cleared first, so loading the same item twice doesn't double its statements.
		/// </summary>
		protected override void OnFromXml(XmlNode itemElem) 
		{
			//clear the colls
			m_SQLQueriesColl.Clear();
			
			base.OnFromXml(itemElem);
			
			//get the list of queries
			XmlNodeList SQLQueryList = itemElem.SelectNodes("sqlQueries" +
				"/query");
			foreach(XmlNode SQLQueryNode in SQLQueryList)
			{
				m_SQLQueriesColl.Add(SQLQueryNode.OuterXml);
			}
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder) 
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("sqlQueries");

			foreach (string  SQLQuery in m_SQLQueriesColl) 
			{
				// WriteRaw writes each stored fragment as it is, without escaping, so the saved
				// XML matches what OnFromXml read.
				xmlBuilder.WriteRaw(SQLQuery);
			}
			xmlBuilder.WriteEndElement();
		}

		public override void OnSchedule(string identifier)
		{
			// With no statements, no database context is opened.
			if (m_SQLQueriesColl.Count == 0 ) return;
			
			// One command serves every statement; its parameters are cleared and its text is
			// replaced for each one.
			using (DatabaseContext context = DatabaseContext.GetContext())
			using (System.Data.SqlClient.SqlCommand command = (System.Data.SqlClient.SqlCommand) context.CreateCommand())
			{
				//create temp xmldocument
				XmlDocument sqlQueryDoc = new XmlDocument();
				// Counts the timeouts of the current statement only; it goes back to 0 when the
				// loop moves on to the next.
				int timeoutCount = 0;
				int strindex = 0;
				// An index loop is used instead of foreach so the finally block can step back and
				// run the same statement again.
				while (strindex < m_SQLQueriesColl.Count)
				{
					bool retry = false;
					string queryXml = m_SQLQueriesColl[strindex];

					try
					{
                        // The first delegate may run several times when deadlocks occur; the
                        // second runs between tries and waits DBDeadlockDelayMSecs times the try
                        // count, for example 500, 1000 and 1500 ms with a 500 ms setting.
                        ContextManagement.DatabaseContext.PerformWithDeadlockRetry(Configuration.Core.DBDeadlockMaxRetries, delegate(IDatabaseContext context_loopvar)
                        {
							        //create temp xmldocument
							        sqlQueryDoc.LoadXml(queryXml);

							        //get the actual node value
							        XmlNode query = sqlQueryDoc.SelectSingleNode("query");
							        // A statement whose root element is not named "query" runs
							        // nothing and raises no error.
							        if (query != null)
							        {
								        string sqlQuery = query.InnerText;

								        //get the parameters if they exist	
								        XmlNodeList sqlParams = query.SelectNodes("sqlParameters" + 
									        "/sqlParameter");

								        // Clearing on every try keeps parameters from an earlier
								        // statement or an earlier try from piling up on the
								        // command.
								        command.Parameters.Clear();
								        foreach (XmlNode sqlParamNode in sqlParams)
								        {
									        string paramName = string.Empty;
									        string coreSettingName = string.Empty;
									        string sqlParamType = string.Empty;
								
									        XmlNode attribute = null;
									        attribute = sqlParamNode.Attributes.GetNamedItem("name");
									        if (attribute != null)
									        {
										        paramName = attribute.InnerText;
									        }
									        attribute = sqlParamNode.Attributes.GetNamedItem("coreSettingName");
									        if (attribute != null)
									        {
										        coreSettingName = attribute.InnerText;
									        }
									        attribute = sqlParamNode.Attributes.GetNamedItem("dbType");
									        if (attribute != null)
									        {
										        sqlParamType = attribute.InnerText;
									        }
							
									        // A parameter missing its name, setting name or dbType
									        // is skipped without any message.
									        if (paramName.Length > 0 &&
										        coreSettingName.Length > 0 &&
										        sqlParamType.Length > 0)
									        {
										        // The type name is matched ignoring case, so "int32"
										        // works; an unknown name throws and is logged below
										        // as a general failure.
										        DbType dbType = (DbType) Enum.Parse(typeof(DbType), sqlParamType, true);
										        object paramValue = Configuration.Core.Settings[coreSettingName];
										        // Setting values are converted to match the declared
										        // type; for example a setting "30" with dbType Int32
										        // becomes 30. The Guid and default branches cast to
										        // string, so a setting value that is not a string
										        // throws InvalidCastException.
										        switch (dbType)
										        {
											        case DbType.Int32:
												        paramValue = Convert.ToInt32(paramValue);
												        break;
											        case DbType.Int16:
												        paramValue = Convert.ToInt16(paramValue);
												        break;		
											        case DbType.Int64:
												        paramValue = Convert.ToInt64(paramValue);
												        break;
											        case DbType.Guid:
												        paramValue = new Guid((string)paramValue);
												        break;
											        default:
												        paramValue = (string)paramValue;
												        break;
										        }
                                                context_loopvar.AddParameter(command, paramName, dbType).Value = paramValue;
									        }
								        }

								        //set the sql command text
								        command.CommandText = sqlQuery;

								        //execute the query
								        command.ExecuteNonQuery();
							        }
                        },
                                delegate(DeadlockRetryArgs retryArgs)
                                {
                                    Brareza.NS.Logging.EventLog.ReportWarning(string.Format("RunQueryOnScheduleItem: Deadlock #{0} encountered, retrying to execute query. This warning is normal on systems encountering heavy loads!", retryArgs.RetryCount));
                                    System.Threading.Thread.Sleep(Configuration.Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);
                                }
                        );
					}
					catch (Exception e)
					{
						DatabaseExceptionType dbError;
						// The context sorts the exception into deadlock, timeout or other, and
						// that picks the branch below.
						dbError = context.IdentifyException(e);
						if(dbError == DatabaseExceptionType.ItemDeadlock)
						{
							// A deadlock that reaches this point means PerformWithDeadlockRetry
							// used up its retries, so the statement is logged and skipped.
							Brareza.NS.Logging.EventLog.ReportException(string.Format("RunQueryOnScheduleItem: encountered numerous deadlocks for the following query and reached the maximum limit of #{0} retries -> [ {1} ]", Configuration.Core.DBDeadlockMaxRetries, command.CommandText), e);
						}
						else if(dbError == DatabaseExceptionType.Timeout)
						{
							// The post-increment compares the old count; with DBTimeoutMaxRetries
							// 3, timeouts at counts 0 to 3 retry, so a statement gets five tries
							// before the fifth timeout is logged.
							if(timeoutCount++ <= Configuration.Core.DBTimeoutMaxRetries)
							{
								retry = true;
								Brareza.NS.Logging.EventLog.ReportWarning(string.Format("RunQueryOnScheduleItem: Timeout #{0} encountered, retrying to execute query. This warning is normal on systems encountering heavy loads!", timeoutCount));
												
								// Timeout retries wait a fixed delay, unlike the deadlock delay,
								// which grows with each try.
								System.Threading.Thread.Sleep(Configuration.Core.DBTimeoutDelayMSecs);
							}
							else
							{
								Brareza.NS.Logging.EventLog.ReportException(string.Format("RunQueryOnScheduleItem: encountered numerous timeouts for the following query and reached the maximum limit of #{0} retries -> [ {1} ]", timeoutCount, command.CommandText), e);
							}
						}
						else
							Brareza.NS.Logging.EventLog.ReportException(string.Format("Item {0} failed to run SQL query: error {1}",
								Guid.ToString("B"), e.ToString()), e);
					}
					finally
					{ // determine the query array index. If retry is true then the index stays the same and the query is run again
						if (retry)
						{ // If retry is TRUE then reset the index to retry the same query again
							// Stepping back here cancels the increment below, so the same
							// statement runs again.
							strindex--;
						}
						else 
						{
							// Any outcome other than a retry resets the count, so the next
							// statement starts with its own timeout budget.
							timeoutCount = 0;
						}
					}

					strindex++;
				}
			}
		}
	}
}
