/*
 * Represents a stored report whose queries run into a DataSet, with the chosen result table
 * exposed through LastResults and failures recorded for LastErrorMessage. InternalRun drives each
 * run, and ReportRunStats logs how long it took, how many rows came back and any error.
 * CreateSavedXml and LoadFromSavedXml turn one run's query level, view, parameters, error and
 * result table into XML kept in the SavedReport table, and back again. OnToXml and OnFromXml carry
 * the definition, schedule and optional localization references in item XML, while FromBuilderXml
 * builds the queries from builder XML. OnSchedule applies stored ScheduleInformation, runs the
 * report and always saves the outcome.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Exceptions;
using Brareza.Resource;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;
using Brareza.NS.Presentation;
using Brareza.NS.Security;
using Brareza.Profiling.CodeProfiling;
using DataRow=System.Data.DataRow;
using DataTable=System.Data.DataTable;
using DateTime=System.DateTime;
using SqlConnection=System.Data.SqlClient.SqlConnection;
using SqlCommand=System.Data.SqlClient.SqlCommand;
using SqlTransaction=System.Data.SqlClient.SqlTransaction;
using SqlDataAdapter=System.Data.SqlClient.SqlDataAdapter;
using SqlException=System.Data.SqlClient.SqlException;
using SqlErrorCollection=System.Data.SqlClient.SqlErrorCollection;
using SqlError=System.Data.SqlClient.SqlError;

namespace Brareza.NS.StandardItems.Query
{
	
	/// <summary>
	/// The type is serializable except for the resource manager field, and GuidAttribute gives it a
	/// fixed class GUID.
	/// </summary>
	[Serializable]
	[GuidAttribute("67033A4E-A848-4A0B-B037-AB02854A315A")]
    [System.Obsolete("6.0 reporting will be removed at some future date.")]
	public class Report : PresentationManagementItem, IReport
	{
		#region Members

		/// <summary>
		/// Identifies the Run entry that OnGetCurrentContextMenu adds to the item's context menu.
		/// </summary>
		public static readonly Guid ReportRunContextMenuGuid = new Guid("{777677C9-364B-48c7-B5AC-94C72970170F}" );

		/// <summary>
		/// Ordered query levels: FromBuilderXml puts the main query at index 0 and an optional
		/// drilldown query at 1. OnFromXml replaces the whole array.
		/// </summary>
		protected ReportQueryArray queryList;
		
		/// <summary>
		/// Assigned to Version by the constructor, and written by OnToXml in place of Version when
		/// that field is null.
		/// </summary>
		private readonly Version currentVersion = new Version(6, 0);

        protected string myManufacturer;

		/// <summary>
		/// Public and can be set to null. OnToXml then writes currentVersion instead.
		/// </summary>
		public Version Version;

		
		/// <summary>
		/// Defaults to true. OnFromXml changes it only when an alwaysPromptParameters element is
		/// present.
		/// </summary>
		private bool myAlwaysPromptParams = true;
		
		/// <summary>
		/// HasStringReferences treats null and an empty collection the same way.
		/// </summary>
		protected System.Collections.Specialized.StringCollection myStringRefs = null;

		public bool DisplayName = false;

		public bool DisplayDescription = false;
		
		protected DataSet m_lastSet;  // always use this.LastResults - which takes in to account table index into multiple tables
		/// <summary>
		/// Selects which table of m_lastSet LastResults returns. Only LoadFromSavedXml sets it, and
		/// CreateSavedXml writes it only when it is not 0.
		/// </summary>
		protected int m_dataTableIndex = 0;

		/// <summary>
		/// Set by the bad-format and general catch blocks of InternalRun and by LoadFromSavedXml.
		/// Cleared at the start of every run.
		/// </summary>
		private string m_lastErrorMessage;

		/// <summary>
		/// Rebuilt or cleared by OnFromXml, written by OnToXml, and applied in OnSchedule before
		/// the scheduled run.
		/// </summary>
		protected ScheduleInformation m_scheduleData;

		/// <summary>
		/// Left out of serialization. The ResMgr property recreates it on first use, including
		/// after deserialization.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr = null;
		#endregion Members

		/// <summary>
		/// Returns ModifiedDate, and any value assigned is discarded.
		/// </summary>
		public DateTime CreatedOn
		{
			get
			{
				return this.ModifiedDate;
			}
			set
			{
			}
		}

		public bool AlwaysPromptParams
		{
			get
			{
				return myAlwaysPromptParams;
			}
			set
			{
				myAlwaysPromptParams = value;
			}
		}

		public string Manufacturer
		{
			get
			{
				return myManufacturer;
			}
			set
			{
				myManufacturer = value;
			}
		}

		/// <summary>
		/// Both flags come straight from the query array, so they follow whichever query is
		/// currently active.
		/// </summary>
		public virtual bool HaveActiveDrilldowns
		{
			get
			{
				return Queries.HaveActiveDrilldowns;
			}
		}

		public virtual bool HaveActiveQuery
		{
			get { return Queries.HaveActiveQuery; }
		}

		public Report()
		{
			queryList = new ReportQueryArray();
			Version = currentVersion;
		}

		public ReportQueryArray Queries
		{
			get { return queryList; }
		}

		/// <summary>
		/// In delayed mode a DataSet holding one empty table and the stats object go to the active
		/// query's RunDelayedQuery. Stats are neither started nor finished here, and the returned
		/// DelayedQuery is the result. In immediate mode stats are started, every level runs
		/// through Queries.RunQuery into a fresh DataSet, and the row count of LastResults is
		/// logged. Every catch block rethrows, so the final return is reached only on success, and
		/// it returns null in immediate mode.
		/// </summary>
		private QueryBase.DelayedQuery InternalRun(bool runDelayed)
		{
			ReportRunStats stats = new ReportRunStats(this);

			// The LastResults setter empties the old result tables, and the LastErrors setter
			// clears errors kept on a SQL active query, so stale output cannot outlive a new run.
			LastResults = null;
			LastErrors = null;
			m_lastErrorMessage = null;
			QueryBase.DelayedQuery delayed = null;
			int numRowsTotal = 0;
			string errorMessage = string.Empty;
			Exception ex = null;

			try
			{
				// Each RuntimeParameter of the active query gets this report as its DataSource
				// before the query runs.
				foreach (Parameter param in this.Queries.ActiveQuery.Parameters)
				{
					if (param is RuntimeParameter)
						((RuntimeParameter)param).DataSource = this;
				}

                if (runDelayed)
                {
                    // The DataSet already holds one empty table when it is handed over, so
                    // LastResults has a table at index 0 until results arrive.
                    m_lastSet = new DataSet();
                    DataTable table = new DataTable();
                    m_lastSet.Tables.Add(table);
                    delayed = this.Queries.ActiveQuery.RunDelayedQuery(m_lastSet, stats);
                }
                else
                {
                    stats.Start();

				    m_lastSet = new DataSet();

				    this.Queries.RunQuery(m_lastSet);

				    // numRowsTotal stays 0 when no table exists at m_dataTableIndex, because
				    // LastResults is then null.
				    if (null != m_lastSet.Tables)
				    {
					    if (m_lastSet.Tables.Count > 0 && LastResults != null)
					    {
						    numRowsTotal = LastResults.Rows.Count;
					    }
				    }

                    stats.Finish(numRowsTotal);
                }
			}
			catch (SqlException sqlException)
			{
				// Each SqlError gets its own formatted message and its own database log entry.
				foreach (SqlError error in sqlException.Errors)
				{
                    string errorString = string.Format("SqlException. The {0} has received a severity {1}, state {2} error number {3}\non line {4} of procedure {5} on server {6}:\n{7}",
                        error.Source,
                        error.Class,
                        error.State,
                        error.Number,
                        error.LineNumber,
                        error.Procedure,
                        error.Server,
						error.Message);

					// log to database
					EventLog.ReportError(errorString, "Report/Run");
					
					// add it to the error list
					errorMessage = errorMessage + errorString + "; ";
				}

				ex = sqlException;

                // m_lastErrorMessage stays null on this path, so LastErrorMessage falls back to
                // the first of these SQL errors.
                LastErrors = sqlException.Errors;

                // Stats are only written for immediate runs, because the delayed path never called
                // Start on them.
                if (!runDelayed) stats.Error(sqlException);
				
				// rethrow 
				throw;
			}
			catch(BrireRenBadFormatException aeBadFormat)
			{
				// A placeholder is used when the exception does not name the parameter, so the
				// message can still be built.
				string bp;
				if (aeBadFormat.BadlyFormatedParameter == null)
					bp = "<unknown>";
				else
					bp = aeBadFormat.BadlyFormatedParameter;

				// Kept in m_lastErrorMessage so that LastErrorMessage, and any saved report, show
				// this readable text.
				m_lastErrorMessage = string.Format(
					"Invalid query parameter found: '{0}' for Report '{1}' ({2}). \r\n" +  
					"\t\t\t\t\t\t\t\t\t\t\t\t\t" + 
					"Please correct the parameter value before executing this report.",
					bp,
					this.Name,
					this.Guid);
	
				// log to database
				EventLog.ReportError(m_lastErrorMessage, "Report/Run");
				
				if (!runDelayed) stats.Error(aeBadFormat);
				
				// rethrow 
				throw;
			}
			catch (Exception e)
			{
				// For any other exception the full ToString text, stack trace included, becomes
				// the last error message.
				errorMessage = e.ToString();
				ex = e;
				m_lastErrorMessage = ex.ToString();
				
			    if (!runDelayed) stats.Error(e);

				// rethrow 
				throw;
			}

            return delayed;
		}
		
		/// <summary>
		/// StartProfiling can return null, so the report GUID and type are attached only when a
		/// profiler object exists.
		/// </summary>
		public virtual void Run()
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling("Report", "Run"))
			{
				if (cp != null)
				{
					CodeProfiler.AttachFunctionParameter(cp, "reportGuid", Guid);
					CodeProfiler.AttachFunctionParameterTypeOf(cp, "reportType", this);
				}
				this.InternalRun(false);
			}
		}

        /// <summary>
        /// Runs with the same bookkeeping as Run, but returns the active query's DelayedQuery so
        /// the caller can complete it.
        /// </summary>
        public virtual QueryBase.DelayedQuery RunDelayed()
        {
			using (CodeProfiler cp = CodeProfiler.StartProfiling("Report", "RunDelayed"))
			{
				if (cp != null)
				{
					CodeProfiler.AttachFunctionParameter(cp, "reportGuid", Guid);
					CodeProfiler.AttachFunctionParameterTypeOf(cp, "reportType", this);
				}
				return this.InternalRun(true);
			}
        }

		protected override bool ContextMenuSupportedInDownLevel(Hashtable args)
		{
			// supported for downlevel (report.aspx)
			return true;
		}

		/// <summary>
		/// Only a SqlQueryBase active query keeps SQL errors. For any other query type the getter
		/// returns null and the setter does nothing.
		/// </summary>
		public virtual SqlErrorCollection LastErrors
		{
			get
			{
				if (this.Queries.ActiveQuery is SqlQueryBase )
					return ((SqlQueryBase)this.Queries.ActiveQuery).LastErrors;

				return null;
			}
			set
			{
				if (this.Queries.ActiveQuery is SqlQueryBase )
					((SqlQueryBase)this.Queries.ActiveQuery).LastErrors = value;
			}
		}

		public string LastErrorMessage
		{
			get
			{
				// An explicit message takes priority over the SQL error list. It is cleared when a
				// run starts and set again by a failure or a load.
				if ( null != m_lastErrorMessage )
					return m_lastErrorMessage;
				else if (LastErrors != null)
					return LastErrors[0].ToString();
				else
					return null;
			}
		}

		/// <summary>
		/// Returns null for every row number.
		/// </summary>
		public string GetDrilldownParameterString(int rowNumber)
		{
			return null;
		}

		/// <summary>
		/// Returns null when there is no DataSet, no table, or the index is past the last table.
		/// For example, with an index of 2 and two tables it returns null. The setter replaces
		/// every table with the given one at index 0, so the getter returns it only while
		/// m_dataTableIndex is 0.
		/// </summary>
		public virtual DataTable LastResults
		{
			get
			{
				if (m_lastSet == null || m_lastSet.Tables.Count == 0 || m_lastSet.Tables.Count <= m_dataTableIndex)
					return null;

				return m_lastSet.Tables[m_dataTableIndex];
			}
			set
			{
				if (m_lastSet == null)
					m_lastSet = new DataSet();
                
				m_lastSet.Tables.Clear();

				if (value != null)
				{
					m_lastSet.Tables.Add(value);
				}
			}
		}

		public virtual int LastResultsTableIndex
		{
			get { return m_dataTableIndex; }
		}

		/// <summary>
		/// True only when the selected table exists and has no rows. It is false when there is no
		/// table at all.
		/// </summary>
		public virtual bool HaveEmptyResults
		{
			get
			{
				return (m_lastSet != null && LastResults != null && (LastResults.Rows.Count < 1));
			}
		}

		/// <summary>
		/// True whenever the selected table exists, even if that table has zero rows.
		/// </summary>
		public virtual bool HaveResults
		{
			get
			{
				return (m_lastSet != null && (m_lastSet.Tables.Count > 0) && (m_dataTableIndex < m_lastSet.Tables.Count));
			}
			set
			{
				// Only false is accepted. It drops the result set and the SQL errors but leaves
				// m_lastErrorMessage as it is.
				if (value)
				{
					throw new BrireRenException("HaveResults can only be selt to false.");
				}
				m_lastSet = null;
				LastErrors = null;
			}
		}

		/// <summary>
		/// Time the report was last run.
		/// </summary>
		public virtual DateTime LastRunTime
		{
			get
			{
				// Takes the newest event time recorded for this item with Action 'Run'. MAX over
				// no rows gives DBNull, so the result then stays DateTime.MinValue.
				string sql = "SELECT MAX(_eventTime) FROM Evt_NS_Item_Management WHERE ItemGuid = @guid AND Action = 'Run'";
				object result = null;
				DateTime time = DateTime.MinValue;

				try
				{
					using (DatabaseContext dbContext = DatabaseContext.GetContext())
					{
						SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(sql);
						cmd.Parameters.AddWithValue("@guid",this.Guid);
						result = cmd.ExecuteScalar();

						if ( result != null && result != DBNull.Value )
						{
							// The scalar is turned back into a DateTime by going through its
							// string form, which DateTime.Parse reads with the current culture.
							time = DateTime.Parse(result.ToString());
						}
					}
				}
				catch
				{
					// The failure is logged with the item GUID, then rethrown to the caller.
					EventLog.ReportError("Failed to determine the objects last run time. Item Guid: " + this.Guid.ToString("B"));
					throw;
				}

				return time;
			}
		}

		//----------------------------------------------------------------------
		// Saving of results and parameters
		//----------------------------------------------------------------------

		public Guid CreateSavedReport(string description)
		{
			// A fresh GUID on every call, so each save adds a new row and never overwrites an
			// older one.
			Guid savedGuid = Guid.NewGuid();
			
			string insertSql = @"		
				insert into SavedReport ( SavedGuid, ReportGuid, State, Description, CreatedDate, ModifiedDate ) 
				values ( @savedGuid, @reportGuid, @state, @description, @savedDateTime, @savedDateTime); ";

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(insertSql);

				cmd.Parameters.AddWithValue("@savedGuid",savedGuid);
				cmd.Parameters.AddWithValue("@reportGuid", this.Guid);
				// The state column holds the XML built by CreateSavedXml, so the current results,
				// parameters and error must be in place before this call.
				cmd.Parameters.AddWithValue("@state",CreateSavedXml());
				cmd.Parameters.AddWithValue("@description", description);
				// CreatedDate and ModifiedDate both get this one timestamp.
				cmd.Parameters.AddWithValue("@savedDateTime", DateTime.Now);

				// NOTE: ModifiedDate is not changed
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (SqlException e)
				{
					// Only a SqlException is wrapped, and it keeps the original as the inner
					// exception. Other exceptions pass through unchanged.
					throw new BrireRenException("Database update failed for SavedReport. Guid=" + Guid.ToString(), e);
				}
			}
			
			return savedGuid;
		}

		/// <summary>
		/// Produces a results element holding queryLevel, viewIndex and parameters, then
		/// dataSetTableIndex, error and dataset only when there is something to write.
		/// LoadFromSavedXml reads this exact shape, so the element names and the name-then-value
		/// order inside each parameter must stay in step with it.
		/// </summary>
		private string CreateSavedXml()
		{
			StringWriter sw = new StringWriter();

			XmlTextWriter xml = new XmlTextWriter(sw);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartElement("results");

			xml.WriteElementString("queryLevel",this.Queries.ActiveQueryIndex.ToString());
			xml.WriteElementString("viewIndex", this.Queries.ActiveQuery.Views.CurrentViewIndex.ToString());

			xml.WriteStartElement("parameters");
			foreach (Parameter param in this.Queries.ActiveQuery.Parameters)
			{
				// ConstParameter entries are not written, so a restore never assigns their values.
				if (!(param is ConstParameter))
				{
					xml.WriteStartElement("parameter");
					xml.WriteStartElement("name");
					xml.WriteCData(param.Name);
					xml.WriteEndElement();
					xml.WriteStartElement("value");
					xml.WriteCData(param.Value);
					xml.WriteEndElement();
					xml.WriteEndElement();
				}
			}
			xml.WriteEndElement();

			if (m_dataTableIndex != 0  )
			{
				// only write element if index isnot 0 / no multiple tables
				xml.WriteElementString("dataSetTableIndex", m_dataTableIndex.ToString());
			}

			// only write error element if error message is present
			if (LastErrorMessage != null)
			{
				xml.WriteStartElement("error");
				xml.WriteString(LastErrorMessage.ToString());
				xml.WriteEndElement();
			}

			//only write dataset element if dataset is present
			if (LastResults != null)
			{
				xml.WriteStartElement("dataset");

				DataSet ds = new DataSet("Saved");
				// A copy is added because a DataTable can belong to only one DataSet, and the live
				// table still belongs to m_lastSet.
				ds.Tables.Add(LastResults.Copy());
				ds.AcceptChanges();
				// WriteSchema embeds the table schema, so LoadFromSavedXml can read it back with
				// ReadSchema and restore the column types.
				ds.WriteXml(xml, XmlWriteMode.WriteSchema);

				xml.WriteEndElement();
			}

			xml.WriteEndElement();

			return sw.ToString();
		}

		private void LoadFromSavedXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading the saved XML does not fetch any external DTD or entity.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			XmlNode queryLevelNode = doc.SelectSingleNode("/results/queryLevel");
			XmlNode viewIndexNode = doc.SelectSingleNode("/results/viewIndex");
			XmlNodeList paramsNodeList = doc.SelectNodes("/results/parameters/*");
			XmlNode errorNode = doc.SelectSingleNode("/results/error");
			XmlNode dataNode = doc.SelectSingleNode("/results/dataset");
			
            
            
			// queryLevel and viewIndex are required, and so is at least one of dataset or error. A
			// saved failed run therefore carries only the error.
			if (queryLevelNode == null || viewIndexNode == null || paramsNodeList == null || (dataNode == null && errorNode == null))
			{
					throw new BrireRenException("Missing nodes from SavedReport xml");
			}

			// The active query must be set first, because the view index and the parameter values
			// below are applied to ActiveQuery.
			Queries.SetActiveQuery(int.Parse(queryLevelNode.InnerText));
			Queries.ActiveQuery.Views.CurrentViewIndex = int.Parse(viewIndexNode.InnerText);
			
			// set parameter values
			foreach (XmlNode node in paramsNodeList)
			{
				// Child 0 is the name element and child 1 the value element, and FirstChild is the
				// CDATA section that CreateSavedXml wrote. Names the active query no longer has
				// are skipped.
				string paramName = node.ChildNodes[0].FirstChild.InnerText;
				string paramValue = node.ChildNodes[1].FirstChild.InnerText;
                
				if (Queries.ActiveQuery.Parameters[paramName] != null)
				{
					Queries.ActiveQuery.Parameters[paramName].Value = paramValue;
				}
			}

			if (errorNode != null)
			{
				// finally set error message
				m_lastErrorMessage = errorNode.InnerText;
			}
			
			//load up any saved data
			if (dataNode != null)
			{
				// The first child of the dataset element is the DataSet element written by
				// WriteXml.
				XmlNodeReader reader = new XmlNodeReader(dataNode.FirstChild);
				DataSet tableData = new DataSet();
				tableData.ReadXml(reader, XmlReadMode.ReadSchema);
				
				// The table index is only restored when saved data exists, because it only
				// positions that data.
				XmlNode dataSetTableIndexNode = doc.SelectSingleNode("/results/dataSetTableIndex");
				if (dataSetTableIndexNode != null)
				{
					m_dataTableIndex = int.Parse(dataSetTableIndexNode.InnerText);
				}
				// Replaces the whole result set with the loaded one. The saved table is moved to
				// the selected index, after empty tables, so that LastResults returns it.
				if (tableData.Tables.Count == 1 && m_dataTableIndex > 0)
				{
					DataTable savedTable = tableData.Tables[0];
					tableData.Tables.Remove(savedTable);
					// With an index of 2 and a saved table named T, the set becomes T_0, T_1 and
					// then T, so Tables[2] is the saved table.
					for (int i = 0; i < m_dataTableIndex; i++)
						tableData.Tables.Add(new DataTable(savedTable.TableName + "_" + i));
					tableData.Tables.Add(savedTable);
				}
				// When there is no dataset node, m_lastSet is not touched and any earlier results
				// stay in place.
				m_lastSet = tableData;
			}
		}
		
		/// <summary>
		/// Looks the row up by SavedGuid alone and restores it into this instance. It throws when
		/// no row matches, and reads description and date only after the XML has been applied.
		/// </summary>
		public void LoadSaved(Guid savedGuid, out string description, out DateTime savedDate)
		{
			DataTable results;
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlDataAdapter adapter = (SqlDataAdapter)dbContext.CreateDataAdapter("select State, Description, CreatedDate from SavedReport where SavedGuid = @savedGuid");
				adapter.SelectCommand.Parameters.AddWithValue("@savedGuid", savedGuid);
				results = new DataTable();
				adapter.Fill(results);
			}

			if (results.Rows.Count == 0)
			{
				throw new BrireRenException(string.Format("Failed to load saved report {0} from report {1}", savedGuid, Guid));
			}
			
			LoadFromSavedXml((string)results.Rows[0]["State"]);
			description = (string)results.Rows[0]["Description"];
			savedDate = (DateTime)results.Rows[0]["CreatedDate"];
		}

		/// <summary>
		/// Static because it only needs the saved-run GUID. A GUID that matches no row deletes
		/// nothing and raises no error.
		/// </summary>
		public static void DeleteSaved(Guid savedGuid)
		{
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("delete from SavedReport where SavedGuid = @savedGuid");

				cmd.Parameters.AddWithValue("@savedGuid", savedGuid);

				cmd.ExecuteNonQuery();
			}
		}

		public override bool SupportsDownLevelBrowser()
		{
			return true;
		}
        
		/// <summary>
		/// Get the name of the gif image file that represents this node
		/// </summary>
		/// <param name="image">how to image is used</param>
		/// <returns>the name of the gif that is used in the htm</returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{      
			return "/Brareza/images/icn20Reports.gif";
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			// The GUID is escaped for use in a query string before it is appended to the URL.
			return "/Brareza/NS/Admin/Reports/report_intro.aspx?Guid=" + Escaping.Escape(this.Guid.ToString(), EscapeFor.QueryString);
		}

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			// One security check decides the enabled state of both the separator and the Run
			// entry. The caller's args are appended to the summary page URL.
			bool isEnabled = SecurityCache.Demand(this.Guid, SecurityPermissionConstant.RunReport);

			contextMenu.Items.Add( ContextMenuItem.CreateSeparator(isEnabled));
			contextMenu.Items.Add( new ContextMenuItem(ReportRunContextMenuGuid,
                ResMgr.GetString("Run"),
					UIUtilities.AppendArgsToUrl(string.Format("/Brareza/NS/Admin/Reports/report_summary.aspx?Guid={0}", Escaping.Escape(this.Guid.ToString(), EscapeFor.QueryString)),args),
				ContextMenuItemTarget.SuppliedGuid,
				isEnabled));
		}

		protected override void OnDelete()
		{
			// The base delete and the removal of this report's saved runs share one context, which
			// is committed at the end. A SqlException from the saved-run delete is only logged as
			// a warning, so the commit still happens.
			using (DatabaseContext dbContext = DatabaseContext.GetContext(true))
			{
				base.OnDelete();
				// delete saved reports
				string deleteSql = @"delete from SavedReport where ReportGuid = @reportGuid;";
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(deleteSql);
				cmd.Parameters.AddWithValue("@reportGuid", Guid);
				
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (SqlException e)
				{
					EventLog.ReportWarning("Deleting of saved reports failed. Ignored. Exception = " + e.ToString(), "Report/OnDelete");
				}
				dbContext.Commit();
			}
		}

		/// <summary>
		/// Runs on the caller's connection and transaction. Any exception is logged and swallowed,
		/// so the caller's transaction goes on.
		/// </summary>
		private static void DeleteSavedReport(Guid savedReportGuid, SqlConnection connect, SqlTransaction trans)
		{
			string deleteSql = @"
					delete from SavedReport where SavedGuid = @reportGuid;";

			SqlCommand cmd = new SqlCommand(deleteSql, connect, trans);
			cmd.Parameters.AddWithValue("@reportGuid", savedReportGuid);

			try
			{
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				EventLog.ReportError("Failed to delete saved report, Ignoring. Exception " + e.ToString(), "Report/DeleteSavedReport");
			}
		}
		public ScheduleInformation ScheduleData
		{
			get
			{
				return m_scheduleData;
			}
			set
			{
				m_scheduleData = value;
			}
		}

		/// <summary>
		/// Errors from the base call, from Apply or from Run are logged and not rethrown. The saved
		/// report is created regardless, so a failed run stores its error text and no dataset. An
		/// exception from CreateSavedReport does reach the caller.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			EventLog.ReportVerbose("Started running scheduled report: " + this.Name);

			try
			{
				base.OnSchedule(identifier);
			
				if ( m_scheduleData != null )
				{
					m_scheduleData.Apply(this);
				}

				this.Run();
			}
			catch(Exception e)
			{
				EventLog.ReportException("Report/OnSchedule",e);
			}
			
			this.CreateSavedReport( ResMgr.GetString("Scheduled Report Run") );
		}

		public ScheduleInformation CreateScheduleInfomation()
		{
			// Captures the active query's parameters and level as they are now. Apply later
			// restores them on a report.
			return new ScheduleInformation(this.Queries.ActiveParameters, this.Queries.ActiveQueryIndex);
		}

		public void FromXml(string xmlString)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			// OnFromXml receives the root element of the parsed string.
			OnFromXml(doc.DocumentElement);
		}

        protected override void OnFromXml(XmlNode node)
        {
            base.OnFromXml(node);

            // The query list and the results are reset before the queries element is checked, so
            // if it is missing the exception leaves the report with no queries.
            queryList = new ReportQueryArray();
			m_lastSet = null;

			Manufacturer = "";
			XmlNode manufacturerNode = node.SelectSingleNode("manufacturer");
			if (manufacturerNode == null) manufacturerNode = node.SelectSingleNode("manufacturer");
			if (manufacturerNode != null)
			{
				Manufacturer = manufacturerNode.InnerText;
			}

            XmlNode queryNode = node.SelectSingleNode("queries");
            if (queryNode == null)
            {
                throw new BrireRenException("Queries missing from report Xml. " + node.OuterXml);
            }

            queryList.FromXml(queryNode);
			
				XmlNode alwaysParamNode = node.SelectSingleNode("alwaysPromptParameters");
				if (alwaysParamNode != null)
				{
					string alwaysPromptParams = alwaysParamNode.InnerText.ToLower().Trim();
					// The text is lower-cased and trimmed first, then bool.Parse accepts only
					// "true" or "false" and throws on anything else.
					myAlwaysPromptParams = bool.Parse(alwaysPromptParams);
				}

			// The schedule is cleared first, so XML without scheduleInformation removes any
			// earlier schedule.
			m_scheduleData = null;
			XmlNode schedNode = node.SelectSingleNode("scheduleInformation");
			if ( schedNode != null )
			{
				this.m_scheduleData = new ScheduleInformation(schedNode);
			}
		}

		/// <summary>
		/// Any failure is logged and an empty string is returned in place of partial XML.
		/// </summary>
		public string LocalizationToXml()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				StringWriter stringWriter = new StringWriter(sb);
				XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

				LocalizationToXml(ref xmlTextWriter);

				xmlTextWriter.Flush();

				return sb.ToString();
			}
			catch (Exception exc )
			{
				EventLog.ReportException(
					string.Format("LocalizationToXml failed for report: {0}", Guid),
					exc);
                return String.Empty;
			}
		}


		/// <summary>
		/// Builds everything into its own buffer and writes it to the caller's writer as raw XML
		/// only at the end. A failure midway is logged and leaves the caller's writer untouched.
		/// </summary>
		public void LocalizationToXml( ref XmlTextWriter xmlTextWriter)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				StringWriter stringWriter = new StringWriter(sb);
				XmlTextWriter xw = new XmlTextWriter(stringWriter);
				
				xw.WriteStartElement("localization");
				
				if (this.Queries.Count > 0)
				{
					xw.WriteStartElement("globalPromptableParameters");
				
					// Global parameters are read from query level 0 only. They produce
					// "parameter." references for non-empty prompt values and "listitem."
					// references for each non-empty entry of a fixed dropdown list.
					foreach (Object obj in Queries[0].Parameters.GlobalParameters)
					{
						Parameter parameter = (Parameter)obj;
						
						IPromptableParameter promptableParameter = parameter as IPromptableParameter;
						if (null != promptableParameter)
						{
							if (null != promptableParameter.PromptValue && promptableParameter.PromptValue.Length > 0)
							{
								xw.WriteElementString("stringRef", "parameter." + promptableParameter.PromptValue);
							}

							DropdownParameter ddParameter = parameter as DropdownParameter;

							if (ddParameter != null && ddParameter.IsFixedList)
							{ 
								for (int i = 0; i < ddParameter.Contents.Count; i++)
								{
									string item = ddParameter.Contents[i];

									if (null != item && item.Length > 0)
									{
										xw.WriteElementString("stringRef", "listitem." + item);
									}

								}
							}
						}
					}
					
					xw.WriteEndElement();
				}

				for (int i = 0; i < this.Queries.Count; i++)
				{
					xw.WriteStartElement("query");
					xw.WriteAttributeString("level", i.ToString());

					QueryBase query = this.Queries[i];
					DataSet schemaSet = null;

					// Each query level fills its schema into a new DataSet. Every table in it
					// produces its own columns and localPromptableParameters elements, so local
					// parameters are listed once per table.
					query.FillSchema(out schemaSet);

					foreach (DataTable table in schemaSet.Tables)
					{
						xw.WriteStartElement("columns");
						
						foreach (DataColumn column in table.Columns)	
						{
							//localizable strings that begin with _ are always suppressed
							if (null != column.ColumnName && column.ColumnName.Length > 0 && !column.ColumnName.Trim().StartsWith("_"))
							{
								xw.WriteElementString("stringRef", "column." + column.ColumnName);
							}
						}	

						xw.WriteEndElement();

						xw.WriteStartElement("localPromptableParameters");
				
						foreach (Object obj in query.Parameters.LocalParameters)
						{
							Parameter parameter = (Parameter)obj;
						
							IPromptableParameter promptableParameter = parameter as IPromptableParameter;
							if (null != promptableParameter)
							{
								if (null != promptableParameter.PromptValue && promptableParameter.PromptValue.Length > 0)
								{
									xw.WriteElementString("stringRef", "parameter." + promptableParameter.PromptValue);
								}
								
								DropdownParameter ddParameter = parameter as DropdownParameter;

								if (ddParameter != null && ddParameter.IsFixedList)
								{ 
									for (int j = 0; j < ddParameter.Contents.Count; j++)
									{
										string item = ddParameter.Contents[j];

										if (null != item && item.Length > 0)
										{
											xw.WriteElementString("stringRef", "listitem." + item);
										}
									}
								}
							}
						}
						
						xw.WriteEndElement();
					}
					
					xw.WriteEndElement();
				}

				xw.WriteEndElement();
				xw.Flush();

				String xml = sb.ToString();
				// Nothing is written to the caller's writer when the buffer is empty.
				if ( null != xml && xml.Length > 0)
				{
					xmlTextWriter.WriteRaw(sb.ToString());
				}
			}
			catch (Exception exc )
			{
				EventLog.ReportException(
					string.Format("LocalizationToXml failed for report: {0}", Guid),
					exc);
			}
		}

        protected override void OnToXml(XmlTextWriter xw)
        {
            // Writes base item data, version, manufacturer and alwaysPromptParameters, then the
            // optional schedule, the queries and the optional localization block. OnFromXml finds
            // these by element name.
            base.OnToXml(xw);

			if (Version == null)
                xw.WriteElementString("version", currentVersion.ToString());
			else
                xw.WriteElementString("version", Version.ToString());
			xw.WriteElementString("manufacturer", Manufacturer);
			xw.WriteElementString("alwaysPromptParameters", AlwaysPromptParams.ToString());

			if (m_scheduleData != null)
			{
				m_scheduleData.ToXml(xw);
			}
			
			queryList.ToXml(xw);

			// add localized info if requested
			string includeLocalization = Core.Settings["IncludeLocalizationInfoInReportXml"] as string;
			// Localization is appended only when the setting is non-empty and not "0".
			if (includeLocalization != null && includeLocalization.Length > 0)
			{
				if ("0" != includeLocalization)
				{
					this.LocalizationToXml(ref xw);
				}
			}
        }

		/// <summary>
		/// Create a Report from an item node tree.
		/// </summary>
		[Obsolete("5_5 item xml is no longer supported. this function has changed to throw an exception.")]
		public static Report From5xXmlFactory(string xml)
		{
			// Always throws, whatever XML is passed.
			throw new NotSupportedException("5_5 item xml is not supported.");
		}

		[Obsolete("5_5 item xml is no longer supported.  This function has changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}

		public void FromBuilderXml(string xml)
		{
			// The queries are cleared before the XML is parsed, so any failure below leaves the
			// report with no queries.
			this.Queries.Clear();

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			XmlNode root = doc.FirstChild;
			// Takes the first of queryBuilder, queryBuilderSummary or queryBuilderDirect found
			// under the root, and otherwise the root itself. Name and description prefer their Ref
			// forms.
			XmlNode queryNode = root.SelectSingleNode("queryBuilder");
			if (queryNode == null)
					queryNode = root.SelectSingleNode("queryBuilderSummary");
			if (queryNode == null)
					queryNode = root.SelectSingleNode("queryBuilderDirect");
			if (queryNode == null)
				queryNode = root;
			XmlNode name = root.SelectSingleNode("nameRef");
			if (name == null)
				name = root.SelectSingleNode("name");
			XmlNode desc = root.SelectSingleNode("descriptionRef");
			if (desc == null)
				desc = root.SelectSingleNode("description");

			if (name != null) this.Name = name.InnerText;
			if (desc != null) this.Description = desc.InnerText;

			// Only a queryBuilder child, or a root itself named directSql or directEntry, is
			// accepted. Any other selected node ends in the exception at the bottom.
			if (queryNode.Name == "queryBuilder")
			{
				BuilderQuery mainQuery = new BuilderQuery();
				mainQuery.FromBuilderXml(queryNode);
				Queries.Add(mainQuery);	
			

				//query may or may not have additional summary & detail queries
				XmlNode simpleReportNode = root.SelectSingleNode("queryBuilder/simpleReport");

				if (simpleReportNode != null)
				{
					XmlNode simpleReportTypeNode = simpleReportNode.SelectSingleNode("type");

					if (simpleReportTypeNode != null)
					{
						// The type is read from the numeric id attribute, and only id 1 adds a
						// detail query as level 1.
						int simpleQueryType = int.Parse(simpleReportTypeNode.Attributes["id"].Value);

						if (simpleQueryType == 1)
						{
							//create a query object for summary report 
							XmlNode detailedQueryNode = queryNode.SelectSingleNode("detailedQuery");
							RawSqlQuery Query2 = new RawSqlQuery(detailedQueryNode.InnerText);
							Queries.Add(Query2);						

							// Get a list of what the drilldown level query will need as params
							XmlNodeList paramColumnNodeList = queryNode.SelectNodes("drilldownColumns/column");
							if (paramColumnNodeList.Count > 0)
							{
								foreach (XmlNode paramColumnNode in paramColumnNodeList)
								{
									string param = paramColumnNode.InnerText;
									// Each drilldownColumns/column name becomes a TextParameter on
									// Queries[1], with prompting turned off.
									TextParameter theParam = new TextParameter(param,"", "%"); // db value to look for in the drilldown
									theParam.Prompt = false;	// The value we chose in the summary is the one we should
									// use, don't prompt for more
									Queries[1].Parameters.Add(theParam);
								}								
							}

							//add chart views if graphing is enabled
							XmlNode graphNode = queryNode.SelectSingleNode("summaryGraph");
							// Views are added only when summaryGraph parses as true. The chart
							// view is marked default and a grid view follows it.
							if (graphNode != null && bool.Parse(graphNode.InnerText))
							{
								ChartView chartView = new ChartView();
								chartView.Default = true;
								Queries[0].Views.Add(chartView);
								Queries[0].Views.Add(new GridView());								
							}
						}
					}
				}
			}
			else if (queryNode.Name =="directSql")
			{
				//find the direct sql node which will contain the sql statement
				XmlNode sqlNode = root.SelectSingleNode("directSql");
				// If the directSql child is absent, no query is added and the report ends up with
				// none.
				if (sqlNode != null)
				{
					Queries.Add(new RawSqlQuery(sqlNode.InnerText));			
				}
			}
			else if (queryNode.Name =="directEntry")
			{
				//find the direct sql node which will contain the sql statement
				XmlNode sqlNode = root.SelectSingleNode("directSql");
				if (sqlNode != null)
				{
					Queries.Add(new RawSqlQuery(sqlNode.InnerText));			
				}
			}
			else
			{
					throw new BrireRenException("unexpected queryBuilder node");
			}
		}

		/// <summary>
		/// Check if the item can be run
		/// </summary>
		public bool CanRun()
		{
			bool canRun = false;

			// Either the RunReport permission or the RunReports permission on this item allows a
			// run.
			if (this.CheckPermission( SecurityPermissionConstant.RunReport )
				|| this.CheckPermission( SecurityPermissionConstant.RunReports )
				)
			{
					canRun = true;
			}
			return canRun;
		}

		/// <summary>
		/// Check if the item can be saved
		/// </summary>
		public bool CanSaveReports()
		{
			bool canSave = false;

			// Either RunReport or SaveReports allows saving. The next three checks test the same
			// pair of permissions.
			if (this.CheckPermission( SecurityPermissionConstant.RunReport )
				|| this.CheckPermission( SecurityPermissionConstant.SaveReports )
				)
			{
					canSave = true;
			}
			return canSave;
		}

		/// <summary>
		/// Check if the item can view saved reports
		/// </summary>
		public bool CanViewSavedReports()
		{
			bool canViewSavedReports = false;

			if (this.CheckPermission( SecurityPermissionConstant.RunReport )
				|| this.CheckPermission( SecurityPermissionConstant.SaveReports )
				)
			{
					canViewSavedReports = true;
			}
			return canViewSavedReports;
		}

		/// <summary>
		/// Check if the item can delete saved reports
		/// </summary>
		public bool CanDeleteSavedReports()
		{
			bool canDeleteSavedReports = false;

			if (this.CheckPermission( SecurityPermissionConstant.RunReport )
				|| this.CheckPermission( SecurityPermissionConstant.SaveReports )
				)
			{
					canDeleteSavedReports = true;
			}
			return canDeleteSavedReports;
		}

		/// <summary>
		/// Check if the item can be scheduled
		/// </summary>
		public bool CanSchedule()
		{
			bool canSchedule = false;

			if (this.CheckPermission( SecurityPermissionConstant.RunReport )
				|| this.CheckPermission( SecurityPermissionConstant.SaveReports )
				)
			{
					canSchedule = true;
			}
			return canSchedule;
		}
        
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			Brareza.NS.Logging.EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", Name));
			// The base state is wrapped in a reportItem element. OnRestoreState passes the element
			// straight to the base class.
			xmlBuilder.WriteStartElement("reportItem");
			base.OnSaveState(xmlBuilder);
			xmlBuilder.WriteEndElement();
		}
        
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			Brareza.NS.Logging.EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", Name));
			base.OnRestoreState(restoreXmlElement);
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Lazy creation under a lock on this instance, so concurrent first calls build
				// only one manager. ReflectedType of this getter is Report, subclasses included.
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
					}
				}

				return m_resMgr;
			}
		}

		/// <summary>
		/// Holds parameter name-to-value pairs plus a query level. It is kept in the report XML and
		/// applied to the report before each scheduled run.
		/// </summary>
		public class ScheduleInformation
		{
			/// <summary>
			/// Keyed by parameter name. Assigning through the indexer means a repeated name keeps
			/// its last value.
			/// </summary>
			ListDictionary m_paramValues = new ListDictionary();
			int m_queryLevel = 0;

			public ScheduleInformation(ParameterArray parameters, int queryLevel)
			{
				foreach (Parameter param in parameters)
				{
					m_paramValues[param.Name] = param.Value;
				}

				m_queryLevel = queryLevel;
			}

			public ScheduleInformation(XmlNode node)
			{
				FromXml(node);
			}

			/// <summary>
			/// The level is set first, so the values land on the right query. A value the parameter
			/// rejects is skipped. A name the query no longer has is added as a non-prompting
			/// TextParameter carrying the stored value.
			/// </summary>
			public void Apply(Report r)
			{
				r.Queries.SetActiveQuery(m_queryLevel);

				foreach (DictionaryEntry paramVal in m_paramValues)
				{
					Parameter param = r.Queries.ActiveQuery.Parameters[paramVal.Key.ToString()];

					if (param != null)
					{
						try
						{
							param.Value = paramVal.Value.ToString();
						}
						catch
						{
							// just ignore parameters that can't be set as the list of params may have changed.
						}
					}
					else
					{
						TextParameter p = new TextParameter(paramVal.Key.ToString(), "", paramVal.Value.ToString());
						p.Prompt = false;
						r.Queries.ActiveQuery.Parameters.Add(p);
					}
				}
			}

			public void ToXml(XmlWriter writer)
			{
				// Element names and CDATA name/value pairs match what FromXml reads back.
				writer.WriteStartElement("scheduleInformation");

				writer.WriteElementString("queryLevel", m_queryLevel.ToString());

				foreach (DictionaryEntry paramVal in m_paramValues)
				{
					writer.WriteStartElement("paramValue");
					writer.WriteStartElement("name");
					writer.WriteCData(paramVal.Key.ToString());
					writer.WriteEndElement();
					writer.WriteStartElement("value");
					writer.WriteCData(paramVal.Value.ToString());
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			private void FromXml(XmlNode node)
			{
				// A missing queryLevel leaves the level at 0, and each paramValue must contain
				// both name and value elements.
				XmlNode queryLevelNode = node.SelectSingleNode("queryLevel");
				if (queryLevelNode != null)
				{
					m_queryLevel = int.Parse(queryLevelNode.InnerText);
				}

				XmlNodeList paramValList = node.SelectNodes("paramValue");
				if (paramValList != null)
				{
					foreach (XmlNode paramVal in paramValList)
					{
						string name = paramVal.SelectSingleNode("name").InnerText;
						string val = paramVal.SelectSingleNode("value").InnerText;
						m_paramValues[name] = val;
					}
				}
			}
		}

		/// <summary>
		/// Statistics gathering for report runs.
		/// </summary>
		public class ReportRunStats
		{
			DateTime m_startTime;

			Guid   m_itemGuid;
			string m_itemName;
			string m_itemDescription;
			string m_paramString;

			ItemAttributes m_itemAttributes;

			/// <summary>
			/// Names in this list are left out of the logged parameter string.
			/// </summary>
			static StringCollection s_ignoreParamList;

			static ReportRunStats()
			{
				s_ignoreParamList = new StringCollection();
				s_ignoreParamList.AddRange(new String[] { "ContentFrame", "Url", "ConsoleGuid", "TreeGuid", "ItemGuid", "ParentGuid", "TabGuid" });
			}

			public Guid ItemGuid
			{
				get { return m_itemGuid; }
			}

			public string ItemName
			{
				get { return m_itemName; }
			}

			public string Description
			{
				get { return m_itemDescription; }
			}
			
			public ReportRunStats(Report r)
			{
				m_itemGuid = r.Guid;
				m_itemName = r.Name;
				m_itemDescription = r.Description;

				//build std param string
				m_paramString = r.Queries.ActiveParameters.ToString(240,50,s_ignoreParamList);
				// Levels above 0 are prefixed, for example "queryLevel=1; " followed by the
				// parameter string.
				if (r.Queries.ActiveQueryIndex > 0)
					m_paramString = string.Format("queryLevel={0}; {1}",r.Queries.ActiveQueryIndex, m_paramString);

				m_itemAttributes = r.ItemAttributes;
			}

			public void Start()
			{
				m_startTime = DateTime.Now;
			}

			public void Error(Exception ex)
			{
				Log(0, ex);
			}

			public void Finish(int numRowsTotal)
			{
				Log(numRowsTotal, null);
			}

			private void Log(int numRowsTotal, Exception ex)
			{
				// Elapsed time since Start. Convert.ToInt32 rounds half to even, so 2.5 seconds is
				// logged as 2 and 3.5 as 4.
				TimeSpan runTime = (DateTime.Now - m_startTime);

				string error = (ex != null) ? ex.ToString() : String.Empty;

				//log event
				DataClassRow data = new DataClassRow();
				// Formatted with the invariant culture, so the stored text does not depend on
				// server locale.
				data.AddColumn(new DataClassColumn("StartTime",			m_startTime.ToString("yyyy-MM-dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture) ));
				data.AddColumn(new DataClassColumn("ItemGuid",			m_itemGuid.ToString("B") ));
				data.AddColumn(new DataClassColumn("ItemName",			m_itemName ));
				data.AddColumn(new DataClassColumn("TimeTakenSecs",		System.Convert.ToInt32(runTime.TotalSeconds).ToString() ));
				data.AddColumn(new DataClassColumn("User",				SecurityContextManager.GetAuthenticationNameFromContext() ));
				data.AddColumn(new DataClassColumn("Browser",			"" ));
				// Both row columns get the same count.
				data.AddColumn(new DataClassColumn("NumRowsReturned",	numRowsTotal.ToString() ));
				data.AddColumn(new DataClassColumn("NumRowsTotal",		numRowsTotal.ToString() ));
				// Parameter and error text are cut to their first 255 characters.
				data.AddColumn(new DataClassColumn("ReportParams",		((m_paramString.Length>255)? m_paramString.Substring(0,255):m_paramString) ));
				data.AddColumn(new DataClassColumn("Error",				((error.Length>255)? error.Substring(0,255):error) ));

				EventLog.ReportEvent(Core.NSReportRunDataClassGuid, data );
				data = null;

				// Only successful runs also report an item-management event with Action "Run".
				if (ex == null)
				{
					//only add successful runs to ItemManagement
					data = new DataClassRow();

					data.AddColumn(new DataClassColumn("ItemGuid",			m_itemGuid.ToString("B") ));
					data.AddColumn(new DataClassColumn("ItemName",			m_itemName ));
					data.AddColumn(new DataClassColumn("ItemAttributes",	m_itemAttributes.ToString("d") ));
					data.AddColumn(new DataClassColumn("User",				SecurityContextManager.GetAuthenticationNameFromContext() ));
					data.AddColumn(new DataClassColumn("Action",			"Run" ));
		
					// GetType() here is ReportRunStats, which has no GuidAttribute, so the else
					// branch records the Report class GUID.
					if( this.GetType().IsDefined(typeof(GuidAttribute),false) )
					{
						data.AddColumn(new DataClassColumn("ItemClassGuid",	this.GetType().GUID.ToString("B") ));
					}
					else
						data.AddColumn(new DataClassColumn("ItemClassGuid",	typeof(Report).GUID.ToString("B") ));

					data.AddColumn(new DataClassColumn("ResourceTypeGuid",	Guid.Empty.ToString("B") ));
					data.AddColumn(new DataClassColumn("Description",		Description ));

					EventLog.ReportEvent(Core.NSItemManagementDataClassGuid, data );
				}
			}
		}
		#region IReport Members

		public virtual bool HasStringReferences
		{
			get
			{
				return ( myStringRefs != null && myStringRefs.Count > 0);
			}

		}

		public virtual StringCollection StringReferences
		{
			get
			{
				return this.myStringRefs;
			}
		}

		/// <summary>
		/// The body is empty, so myStringRefs is left as it is.
		/// </summary>
		public virtual void DetermineStringReferences()
		{
		}
		#endregion
	}
}
