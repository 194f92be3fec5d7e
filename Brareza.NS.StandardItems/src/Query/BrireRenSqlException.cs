/*
 * Wraps a SqlException together with the text and parameter values of the command that failed.
 * Those extras are written by GetObjectData and read back under the same keys by the serialization
 * constructor. ToString then renders each SQL error, the command text, the parameters and the
 * inner stack trace into one report.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Exception that contains sql exceptions extended with context information.
	/// </summary>
	[Serializable]
    public class BrireRenSqlException : BrireRenException
    {
    	public SqlException InnerSqlException;
		public string SqlCommandString;
		public ListDictionary Parameters;

		/// <summary>
		/// Leaves SqlCommandString and Parameters null, so ToString omits those sections.
		/// </summary>
		public BrireRenSqlException(string s, SqlException ex) : base(s,ex)
		{
			this.InnerSqlException = ex;
		}

		public BrireRenSqlException(string s, SqlCommand command, SqlException ex) : base(s,ex)
		{
			this.InnerSqlException = ex;
			
			if (command != null)
			{
				// A null CommandText is recorded as the literal text "null".
				this.SqlCommandString = command.CommandText == null ? "null" : command.CommandText;
				
				// make sure that the command has parameters
				if(command.Parameters.Count > 0)
				{				
					// Populate the collection.
					this.Parameters = new ListDictionary();
					// Keys come from each parameter's ToString, which for SqlParameter is its
					// name. A repeated key keeps the first value, and a null value is stored as
					// "null". Parameters stays null when the command has none.
					foreach (SqlParameter p in command.Parameters)
					{
						string key = (p == null? "null" : p.ToString());
						if (!this.Parameters.Contains(key))
						{
							string val = p == null ? "null" : p.Value == null ? "null" : p.Value.ToString();
							this.Parameters.Add(key, val);
						}
					}
				}
			}
		}

		// Serialization constructor
		protected BrireRenSqlException (SerializationInfo info, StreamingContext context): base(info, context)
		{
			// Reconstruct the object
			this.InnerSqlException = (SqlException)info.GetValue("InnerSqlException",typeof(SqlException));
			// The keys must match those written in GetObjectData.
			this.SqlCommandString = (string)info.GetValue("SqlCommandString",typeof(string));
			this.Parameters = (ListDictionary)info.GetValue("Parameters",typeof(ListDictionary));
		}

		// Required to serialize this extra information
		[SecurityPermissionAttribute(SecurityAction.Demand,SerializationFormatter=true)] 
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Serialize data to be passed
			info.AddValue("InnerSqlException",this.InnerSqlException,typeof(SqlException));
			info.AddValue("SqlCommandString",this.SqlCommandString,typeof(string));
			info.AddValue("Parameters",this.Parameters,typeof(ListDictionary));
			
			// Pass the data to base class
			base.GetObjectData(info, context);
		}

		public override string ToString()
		{
			string retVal = string.Empty;

			// Needs a non-null InnerSqlException. Errors are appended back to back, each starting
			// with "SqlException.".
			foreach(SqlError error in InnerSqlException.Errors)
			{
				retVal += String.Format("SqlException.\nThe '{0}' has received a severity {1}, state {2} error number {3} on line {4} of procedure '{5}' on server '{6}'.\nError Message:\n  '{7}'", error.Source, error.Class, error.State, error.Number, error.LineNumber, error.Procedure, error.Server, error.Message);
			}
			if (SqlCommandString != null)
			{
				retVal = retVal + "\nOriginal SqlCommand text:\n>>>\n" +SqlCommandString + "\n<<<";
			}
            if (Parameters != null)
            {
                retVal += "\nParameters:";
                foreach (string key in Parameters.Keys)
                {
                    string val = (string)Parameters[key];
                    retVal += "\n  Name: '" + key + "' \tValue: '" + val + "'";
                }
            }
			// This is the inner SqlException's stack trace, not the wrapper's.
			retVal = retVal + "\nStack Trace: \n" + InnerSqlException.StackTrace;
			
			return retVal;
		}
    }
}
