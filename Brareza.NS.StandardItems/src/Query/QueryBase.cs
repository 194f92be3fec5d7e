/*
 * Defines the abstract base for report queries. Subclasses supply execution, schema, query text
 * and XML writing, while the base owns the drilldown, view, parameter and filter collections and
 * loads them from XML. XmlFactory picks the concrete subclass from the node's type attribute, and
 * FromXml fills the shared collections. The query then runs through RunQuery, or later through a
 * DelayedQuery, into a DataSet. Static helpers cap result size through the core ReportMaxRowCount
 * setting, log when a result may have been cut off, and turn query exceptions into a user message
 * plus an error flag.
 */
namespace Brareza.NS.StandardItems.Query
{
	using System;
	using System.Xml;
    using System.Reflection;
    using System.Resources;
    using Brareza.NS;
	using System.Data;
	using System.Data.SqlClient;
    using Brareza.NS.Configuration;
    using Brareza.NS.ContextManagement;
	using Brareza.NS.Logging;
    using Brareza.NS.Exceptions;

    using Brareza.NS.Presentation;
    using Brareza.NS.Utilities;

	[System.Serializable]
    [System.Runtime.InteropServices.Guid("94e1547d-1872-4aae-8dcb-8763cea0c313")]
    [Obsolete("6.0 reporting will be removed at some future date.")]
	public abstract class QueryBase : ICollectableQuery 
	{
		/// <summary>
		/// Subclasses fill the given DataSet; the out-DataTable overload and DelayedQuery both
		/// route through this method.
		/// </summary>
		public abstract void	RunQuery(DataSet ds);
		public abstract string	ResolvedQueryString{get;}

		public abstract void	FillSchema(out DataSet ds);

		public abstract void	ToXml(XmlWriter xw);

		public abstract string	Query{get;}

        protected DrilldownArray	myDrilldowns;
		public DrilldownArray	Drilldowns{get{return myDrilldowns;}}

		protected ViewArray		myViews;
		public ViewArray		Views{get{return myViews;}}

		protected ParameterArray myParameters;

		protected FilterArray myFilters;
		
		/// <summary>
		/// Creates all four collections empty, so the accessors and FromXml can use them without
		/// null checks unless a subclass replaces them.
		/// </summary>
		protected QueryBase()
		{
			myDrilldowns = new DrilldownArray();
			myViews = new ViewArray();
			myParameters = new ParameterArray();
			myFilters = new FilterArray();
		}

		public ParameterArray Parameters
		{
			get { return myParameters;}
		}

		public FilterArray Filters
		{
			get { return myFilters; }
		}		

		/// <summary>
		/// Runs the query into a fresh DataSet under a profiler and hands back only its first
		/// table, or null when no table was produced; any further tables are dropped.
		/// </summary>
		public void RunQuery(out DataTable dt)
		{
			DataSet ds = new DataSet();

            using (Profiling.CodeProfiling.CodeProfiler lcp = Profiling.CodeProfiling.CodeProfiler.StartProfiling("QueryBase", "RunQuery"))
            {
                // StartProfiling can return null, so the query type is attached only when a
                // profiler is active; a using statement accepts a null resource.
                if (lcp != null)
                {
                    Profiling.CodeProfiling.CodeProfiler.AttachFunctionParameterTypeOf(lcp, "queryBaseType", this);
                }

                RunQuery(ds);
            }
			
			if (ds != null && ds.Tables.Count > 0)
			{
				dt = ds.Tables[0];
			}
			else
			{
				dt = null;
			}
		}

		//
		// Applies the MAXROWCOUNT setting in the core settings before the query is exectued
		//
		public static void SetMaxRowCount(SqlCommand command)
		{
			// A value of -1 or less disables the cap. For 500, the command text gains a SET
			// ROWCOUNT 500 line ahead of the original statement, so SQL Server stops returning
			// rows after 500.
			int maxRowCount = Core.ReportMaxRowCount;
			if(maxRowCount > -1)
			{
				// Added some additional return statements so we can see this clearly in SQL Profiler if there are questions
				string statementToInject = "\r\n\t\t\t\t-- MAX ROWCOUNT\r\n\t\t\t\tSET ROWCOUNT {0}\r\n\t\t\t\t--\r\n\t\t\t\t";

				// Inserting at position 0 puts the setting before the query, so it applies to the
				// statement that follows in the same batch.
				command.CommandText = command.CommandText.Insert(0, string.Format(statementToInject, maxRowCount));
			}
		}

		// Writes a warning into the event log if the # of rows returned by the query
		// is equal the MAXROWCOUNT, indicating there could be truncated results.
		internal static void CheckIfResultsAreTruncated(DataSet results)
		{
			// Any failure here is only logged at verbose level and swallowed, so a problem while
			// checking never breaks the report run.
			try
			{
				if(results != null && results.Tables != null && results.Tables.Count > 0)
				{
					int rowCount =results.Tables[0].Rows.Count;
					int maxRowCount = Core.ReportMaxRowCount;
					// Reaching the cap exactly counts as possibly truncated: with a cap of 500, a
					// 500-row result cannot be told apart from a larger result that was cut off.
					if((maxRowCount > -1) && (rowCount >= maxRowCount))
					{
						EventLog.ReportInfo(
							string.Format(
							"The results from a report may have been truncated. " 
							+ "The configured maximum result set size is currently {0}" 
							+ ", as set by the core configuration setting 'ReportMaxRowCount'.", maxRowCount));
					}
				}
			}
			catch(Exception e)
			{
				EventLog.ReportVerbose("CheckIfResultSetIsTruncated failed. Error " + e.ToString());
			}
		}

		/// <summary>
		/// Only packages the query, the target DataSet and the stats; nothing executes until Run is
		/// called on the returned object.
		/// </summary>
		public DelayedQuery RunDelayedQuery (DataSet ds, Report.ReportRunStats reportStats )
		{
			return new DelayedQuery(this,ds, reportStats);
		}

        /// <summary>
        /// Holds a query and its target DataSet so that execution can happen later; Result is
        /// usable only after a successful Run.
        /// </summary>
        public class DelayedQuery
        {
            DataSet m_result;
            QueryBase m_query;
            Report.ReportRunStats m_reportStats;
            bool m_haveRun = false;

            public DelayedQuery(QueryBase query, DataSet dataSet, Report.ReportRunStats reportStats)
            {
                m_result = dataSet;
                m_query = query;
                m_reportStats = reportStats;
            }

            public bool HaveRun
            {
                get { return m_haveRun; }
            }

            public DataSet Result
            {
                get
                {
                    // m_haveRun is set only after RunQuery returns, so this still throws after a
                    // failed Run.
                    if (!m_haveRun)
                        throw new BrireRenException("Tried to get the results of the delayed query thread before it had been run.");
                    return m_result;
                }
            }
            public string ErrorContextInfo
            {
                get { return String.Format("Report: \"{0}\" {1}.", m_reportStats.ItemName, m_reportStats.ItemGuid.ToString("B")); }
            }

            public void Run()
            {
                m_reportStats.Start();
                try
                {
                    // Tables are cleared first so that a DataSet reused across runs does not mix
                    // old tables with the new results.
                    m_result.Tables.Clear();

                    using (Profiling.CodeProfiling.CodeProfiler lcp = Profiling.CodeProfiling.CodeProfiler.StartProfiling("QueryBase", "RunQuery"))
                    {
                        if (lcp != null)
                        {
                            Profiling.CodeProfiling.CodeProfiler.AttachFunctionParameterTypeOf(lcp, "queryBaseType", m_query);
                        }

                        m_query.RunQuery(m_result);
                    }
                    m_haveRun = true;
                    // The row count reported to the stats is that of the first table, or 0 when no
                    // table was filled.
                    int rows = m_result.Tables.Count > 0 ? m_result.Tables[0].Rows.Count : 0;
                    m_reportStats.Finish(rows);
                }
                catch (Exception e)
                {
                    // The failure is recorded on the stats before it is rethrown, and m_haveRun
                    // stays false.
                    m_reportStats.Error(e);
                    throw;
                }
            }
        }

		/// <summary>
		/// Serializes through the abstract ToXml(XmlWriter) into an in-memory string with indented
		/// formatting.
		/// </summary>
		public virtual string ToXml()
		{
			System.IO.StringWriter sw = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(sw);

			xw.Formatting = Formatting.Indented;

			this.ToXml(xw);

			return sw.ToString();
		}
		
		/// <summary>
		/// Writes the shared collections in a fixed order: drilldowns, then views, then only the
		/// local parameters and the local filters.
		/// </summary>
		public virtual void ToXmlContent(XmlWriter xw)
		{
			foreach(Drilldown drilldown in myDrilldowns)
			{
				drilldown.ToXml(xw);
			}
			
			foreach(ViewBase view in myViews)
			{
				view.ToXml(xw);
			}
			
			foreach(Parameter parameter in myParameters.LocalParameters)
			{
				parameter.ToXml(xw);
			}

			foreach(FilterParameter parameter in myFilters.LocalParameters)
			{
				parameter.ToXml(xw);
			}

		}

		/// <summary>
		/// Parses the string and delegates to the node overload with the document's root element.
		/// </summary>
		public virtual void FromXml(string xmlString)
		{
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.LoadXml(xmlString);

			this.FromXml(xmlDoc.DocumentElement);
		}

		public virtual void FromXml(System.Xml.XmlNode xml)
		{
			XmlNodeList drilldownList =  xml.SelectNodes("drilldown");
			// Drilldowns are cleared before loading, so repeated loads do not duplicate them.
			this.Drilldowns.Clear();
			foreach(XmlNode xdn in drilldownList)
			{
				myDrilldowns.Add(Drilldown.XmlFactory(xdn));
			}

			XmlNodeList views=  xml.SelectNodes("view");
			foreach(XmlNode xdn in views)
			{
				myViews.Add(ViewBase.XmlFactory(xdn));
			}

			// There is no break, so when several views are both Default and Enabled the last one
			// becomes current and default. If none qualifies, the indexes are left as they were.
			for(int i = 0; i < views.Count; i++)
			{
				if(myViews[i].Default && myViews[i].Enabled)
				{
					myViews.CurrentViewIndex = i;
					myViews.DefaultViewIndex = i;
				}
			}

			// These are all of the parameters in the query part of the XML.
			XmlNodeList parameterList =  xml.SelectNodes("parameter");
			this.Parameters.Clear();
			foreach(XmlNode xdn in parameterList)
			{
				Parameter p = Parameter.XmlFactory(xdn);
				// Every parameter read from the query node is marked Local, which matches the
				// LocalParameters lists that ToXmlContent writes back out.
				p.Scope = ParameterScope.Local;

				// FilterParameter instances go to Filters and all others go to Parameters, so each
				// collection can bind its own kind to commands.
				if(p is FilterParameter)
				{
					myFilters.Add(p);
				}
				else
				{
					myParameters.Add(p);
				}
			}

		}

        /// <summary>
        /// Maps a query exception to a localized user message and an isError flag; the first
        /// matching test wins. Bad format, missing SQL object and missing data table leave isError
        /// false. All other cases set it true, and database-not-ready, BrireRenException and
        /// unknown exceptions are also written to the event log with contextInfo.
        /// </summary>
        public static void HandleQueryException(Exception ex, string contextInfo, out String userMessage, out bool isError)
        {
            BrarezaResourceManager rmBrireRenWebUtilities = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
			isError = false;
            if (ex is BrireRenBadFormatException)
            {
                // The parameter name comes first, followed by the localized 'bad format parameter'
                // text.
                userMessage = ((BrireRenBadFormatException)ex).BadlyFormatedParameter + rmBrireRenWebUtilities.GetString("bad format parameter");
            }
            else if (ex is BrireRenSqlMissingObjectException)
            {
                EventLog.ReportInfo(String.Format("Query requires missing object: {0} {1}",ex.Message,contextInfo));
                userMessage = ex.Message;
            }
            else if (ex is BrireRenMissingDataTableException)
            {
                EventLog.ReportInfo(String.Format("Query requires missing datatable: {0} {1}", ex.Message, contextInfo));
                userMessage = rmBrireRenWebUtilities.GetString("missing object");
            }
            else if (ex is System.Data.SqlClient.SqlException)
            {
				isError = true;
				userMessage = String.Format(rmBrireRenWebUtilities.GetString("errorInSql"), ex.Message);
            }
			else if(ex is System.FormatException)
			{
				isError = true;
				userMessage = rmBrireRenWebUtilities.GetString("errorParameterFormat");
			}
			else if(ex is DatabaseNotReadyException)
			{
				isError = true;
				EventLog.ReportException("There has been an error connection to the DB." + contextInfo, ex);
				userMessage = rmBrireRenWebUtilities.GetString("errorDBNotReady");
			}
            else if (ex is BrireRenException)
            {
				isError = true;
				EventLog.ReportException("Unexpected exception encountered while running a query." + contextInfo,ex);
                userMessage = ex.Message;
            }
            else
            {
				isError = true;
				EventLog.ReportException("Unexpected exception encountered while running a query." + contextInfo, ex);
                userMessage = rmBrireRenWebUtilities.GetString("unknownError");
            }
			
		}

		/// <summary>
		/// Chooses the concrete query from the node's type attribute: rawSqlQuery, builderQuery or
		/// codeQuery. A missing attribute becomes an empty string and, like any other value, falls
		/// to the throwing default case.
		/// </summary>
		public static QueryBase XmlFactory(XmlNode xmlNode)
		{
			QueryBase q;

            String queryType;
            XmlAttribute qt = xmlNode.Attributes["type"];
            if (qt != null)
                queryType = qt.Value;
            else
                queryType = "";
            switch (queryType)
            {
                case "rawSqlQuery":
                    q = new RawSqlQuery(xmlNode);
                    break;
                case "builderQuery":
                    q = new BuilderQuery(xmlNode);
                    break;
                case "codeQuery":
                    q = new CodeQuery(xmlNode);
                    break;
                default:
                    throw new BrireRenException("Unexpected query type: " + xmlNode.LocalName);
            }

			return q;
		}
	}
}
