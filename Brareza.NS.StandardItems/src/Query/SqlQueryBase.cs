/*
 * Builds and runs a SQL query from select and where text supplied by a subclass, binding the
 * query's parameters and filters as command parameters. FillSchema, ResolvedQueryString and
 * RunQuery follow one sequence. They run any parameter queries, then require the parameters to be
 * filled and valid or throw BrireRenUnfilledParametersException. They then assemble the statement
 * as the select text, plus " where " and the where text when HasWhere is true. RunQuery also
 * applies the row cap, converts SQL failures into this library's exceptions and keeps the server's
 * error list in LastErrors.
 */
namespace Brareza.NS.StandardItems.Query
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.Logging;
    
	[System.Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
	public abstract class SqlQueryBase : QueryBase
	{
		protected abstract bool		HasWhere{get;}
		protected abstract string	WhereString{get;}
		protected abstract string	SelectString{get;}
		protected SqlErrorCollection m_lastErrors;

		private const string ErrorMessageUnfilledParameters = "Unfilled parameters, so query can not be run.";

		public SqlQueryBase()
		{
			m_lastErrors = null;
		}

		public override void FillSchema(out DataSet ds)
        {
            ds = new DataSet();

            // run any parameter queries before trying to resolve the query string.
            this.Parameters.RunQueries();

            if(this.Parameters.IsFilled && this.Parameters.IsValid)
            {
                using(DatabaseContext dc = DatabaseContext.GetContext())
                {
                    // Fetches only column metadata, and the context is requested without an
                    // identity, unlike RunQuery, which asks for BrarezaPrimary.
                    SqlCommand com = (SqlCommand)dc.CreateCommand(SelectString + ((HasWhere)?" where " + WhereString:""));
                    this.myParameters.AddParametersToCommand(com);
                    this.myFilters.AddParametersToCommand(com);
                    
                    IDbDataAdapter adap = dc.CreateDataAdapter(com);
                    adap.FillSchema(ds, SchemaType.Source);
                }
            }
            else
            {
                ds = null;
                throw new BrireRenUnfilledParametersException(this.Parameters);
            }
        }


		public override string ResolvedQueryString
		{
			get
			{
				// run any parameter queries before trying to resolve the query string.
				this.Parameters.RunQueries();

                if (this.Parameters.IsFilled && this.Parameters.IsValid)
                {
                    string resolvedQuery = (SelectString + ((HasWhere) ? " where " + WhereString : ""));
                    // Here values are substituted into the text instead of bound to a command,
                    // parameters before filters, so the result is the full statement as a string.
                    resolvedQuery = myParameters.SubstituteValue(resolvedQuery);
                    resolvedQuery = myFilters.SubstituteValue(resolvedQuery);
                    return resolvedQuery;
                }
                else
                {
                    throw new BrireRenUnfilledParametersException(this.Parameters);
                }
            }
		}

		public override void RunQuery(DataSet ds)
		{
			// run any parameter queries before trying to resolve the query string.
			this.Parameters.RunQueries();

			if( this.Parameters.IsFilled && this.Parameters.IsValid)
			{
				using(DatabaseContext dc = DatabaseContext.GetContext(ContextIdentity.BrarezaPrimary))
				{
					SqlCommand com = (SqlCommand)dc.CreateCommand(SelectString + ((HasWhere)?" where " + WhereString:""));
					this.myParameters.AddParametersToCommand(com);
					this.myFilters.AddParametersToCommand(com);

					// Called after the parameters are attached; it only rewrites CommandText,
					// prefixing the row cap.
					SetMaxRowCount(com);

					try
					{
						IDbDataAdapter adap = dc.CreateDataAdapter(com);
						adap.Fill(ds);
						// Runs after Fill, so the row count of the first table can be compared
						// with the cap.
						QueryBase.CheckIfResultsAreTruncated(ds);
					}
					catch(SqlException ex)
					{
						// Catch a special case that commonly occurs and turn it into a
						// managed exception
						if(ex.Number == 208)
						{
							// SQL error 208 is an invalid object name; it becomes
							// BrireRenSqlMissingObjectException, which HandleQueryException treats as
							// informational and not as an error.
							EventLog.ReportInfo("Query run with suspected missing table: " + ex.ToString(), "SqlQueryBase/RunQuery");
							throw new BrireRenSqlMissingObjectException(ex);
						}
						else
						{
							// Kept for LastErrors. A later successful run does not reset it, so it
							// describes the most recent failing run.
							m_lastErrors = ex.Errors;
							string strError = "Sql error in query. Error: ";

							foreach(SqlError sqlError in m_lastErrors)
							{
								strError += sqlError.ToString();
							}
							// The command text is appended so that the logged message shows the
							// exact statement that failed.
							strError = strError + "Sql CommandText: " + com.CommandText;

							EventLog.ReportError(strError, "SqlQueryBase/RunQuery");

							throw new BrireRenSqlException(
								strError ,
								ex);

						}
					}
				}
			}
			else
			{
				ds = null;
                throw new BrireRenUnfilledParametersException(this.Parameters);
			}
		}

		public SqlErrorCollection LastErrors
		{
			get{ return m_lastErrors; }
			set{ m_lastErrors = value; }
		}
	}
}
