// StatusMessageManager
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.StatusMessage
{
	/// <summary>
	/// This class is used by Task to report the important status message.
	/// The message is save in the database.
	/// The message is the language independen.
	/// The message definition is in:
	///  Source/CLCL/NetSol/Server/Resources/En/StatusMessage.Template.xml
	/// </summary>
	[System.Obsolete("Not used so it will be removed.")]
	[System.Runtime.InteropServices.ProgId("Brareza.StatusMessageManager")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
	[System.Runtime.InteropServices.ComVisible (true)]
	[System.Runtime.InteropServices.Guid ("29B75F94-E79A-42c6-9194-C2CAE0DB51A7")]
	public class StatusMessageManager
	{
        ///<summary>
		/// The guid in   Source/CLCL/NetSol/Server/Resources/En/StatusMessage.Template.xml.
		///</summary>
		public static readonly Guid STRINGBASEGUID = new Guid("{466A5E42-E1E7-4adf-82D8-7CE2687378B1}");

		/// <summary>
		/// Upper bound on message parameters, and also the number of Parameter columns that
		/// ListStatusMessage reads back by ordinal; the insert loop in RaiseAuditMessage uses its
		/// own literal 6 for the same columns.
		/// </summary>
		public const int MAXPARAMETER = 6;

		public const string CLASSNAME = "StatusMessageManager";

		/// <summary>
		/// Every '{' in a template counts as one placeholder, so "Task {0} failed on {1}" counts 2.
		/// </summary>
		public const char FORMATSPACEHOLDER = '{';

		public const string STATUSMESSAGETABLE = "StatusMessage";

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, ArrayList objectList)
		{
			string methodName = "ReportStatusMessage";

			// Too many items is logged and then thrown straight to the caller, unlike most
			// failures inside RaiseAuditMessage, which are only logged.
			if(objectList.Count > MAXPARAMETER)
			{
				string message = "More than " +  MAXPARAMETER  + " members in the ArrayList";
				EventLog.ReportError(message, CLASSNAME + "." + methodName);
				Exception ex = new Exception(message);
				throw ex;
			}

			// Each item is turned into text with ToString; a list holding three integers gives
			// three strings.
			int length = objectList.Count;
			string[] parameters = new string[length];
			for(int i = 0; i < length; i ++)
			{
				parameters[i] = objectList[i].ToString();
			}

			// The lower-cased enum name is the key for the template lookup, while the source keeps
			// its enum name's casing.
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), parameters);
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source)
		{
			// Null counts as zero parameters, so the matching template must contain no '{'.
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), null);
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1)
		{
			// A null argument here is later replaced by "", so it still counts toward the
			// placeholder match.
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1, string parameter2)
		{
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1,parameter2});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1, string parameter2, string parameter3)
		{
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1,parameter2,parameter3});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1, string parameter2, string parameter3, string parameter4)
		{
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1,parameter2,parameter3,parameter4});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1, string parameter2, string parameter3, string parameter4, string parameter5)
		{
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1,parameter2,parameter3,parameter4,parameter5});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		public static void ReportStatusMessage(EnumMessageRef messageRef, EnumMessageSource source, string parameter1, string parameter2, string parameter3, string parameter4, string parameter5, string parameter6)
		{
			RaiseAuditMessage(messageRef.ToString().ToLower(), source.ToString(), new string[]{parameter1,parameter2,parameter3,parameter4,parameter5,parameter6});
		}

		/// <summary>
		/// Raise the audit message.
		/// </summary>
		private static void RaiseAuditMessage(string messageRef, string source, string[] parameters)
		{
			// The context is opened for each call and disposed when the using block ends, which
			// also covers the early throws below.
			using(AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				string methodName = "RaiseAuditMessage";

				//validation
				if(parameters != null && parameters.Length > MAXPARAMETER)
				{
					string message = "More than " +  MAXPARAMETER + " members in the String array";
					EventLog.ReportError(message, CLASSNAME + "." + methodName);
					Exception ex = new Exception(message);
					throw ex;
				}
				// An empty array becomes null so that both cases count as zero parameters below.
				if (parameters != null && parameters.Length == 0)
				{
					parameters = null;
					EventLog.ReportInfo("Set parameters to null", CLASSNAME + "." + methodName);
				}
				try
				{
					// The template is looked up under the fixed string-base GUID; a null result
					// means no definition, and the throw is caught by the catch block below.
					string messageString = StringManager.GetString(STRINGBASEGUID, messageRef);
					if(messageString == null)
					{
						EventLog.ReportInfo("Message definition was not found.", CLASSNAME + "." + methodName);
						Exception ex = new Exception("Message definition was not found.");
						throw ex;
					}
					int spaceholder_Count = 0;


					// Each search resumes one past the last hit; for "{0} of {1}" the hits are at
					// 0 and 7, then -1, giving 2. An escaped "{{" counts as two.
					int index = messageString.IndexOf(FORMATSPACEHOLDER);
					while(index != -1)
					{
						spaceholder_Count ++;
						index = messageString.IndexOf(FORMATSPACEHOLDER, ++index);
					}

					int parameterCount = 0;
					if(parameters == null)
					{
						parameterCount = 0;
					}
					else
					{
						// Nulls become "" so that every slot holds a value and is bound as a
						// parameter rather than written as SQL null.
						for(int i = 0; i < parameters.Length; i ++)
						{ 
							if(parameters[i] == null)
							{
								parameters[i] = "";
							}
						}
						parameterCount = parameters.Length;
					}

					// A mismatch between template and arguments is thrown inside the try block, so
					// it is logged by the catch block and does not reach the caller.
					if( spaceholder_Count != parameterCount )
					{
						string message = "Number of the spaceholder is " + spaceholder_Count + ", but the number of parameters is " + parameterCount;
						EventLog.ReportError(message, CLASSNAME + "." + methodName);
						Exception ex = new Exception(message);
						throw ex;
					}

					//insert audit message	
					DateTime now = DateTime.Now;

					string sql = "insert into [StatusMessage] (MessageRef, CreatedDate, Source, Parameter1, Parameter2, Parameter3, Parameter4, Parameter5, Parameter6) values( @MessageRef, @Now, @Source";
						
					// The command starts with the partial statement; CommandText is replaced with
					// the finished statement before it runs.
					SqlCommand cmd = (SqlCommand)context.CreateCommand(sql);

					int parStringMaxLength = 64;

					// Fills the six Parameter slots: a bound @par0 to @par5 for each value
					// present, and a literal null for the rest. With two values the text ends ",
					// @par0, @par1, null, null, null, null)".
					for(int i = 0; i < 6; i ++)
					{
						if( parameters == null || i >= parameters.Length || parameters[i] == null)
						{
							sql += ", null";
						}
						else
						{
							sql = sql + ", @par" + i;
							// Values longer than 64 characters are cut to their first 64, and the
							// cut value is written back into the array the caller passed in.
							if(parameters[i].Length > parStringMaxLength)
							{
								parameters[i] = parameters[i].Substring(0, parStringMaxLength);
							}
							cmd.Parameters.Add("@par" + i, SqlDbType.NVarChar).Value = parameters[i];
						}
					}

					sql += ")";

					cmd.Parameters.Add("@MessageRef", SqlDbType.NVarChar, 64).Value = messageRef;
					cmd.Parameters.Add("@Now", SqlDbType.DateTime).Value = now;
					cmd.Parameters.Add("@Source", SqlDbType.NVarChar, 64).Value = source;
					cmd.CommandText = sql;
					
					// A single-row insert should affect exactly 1 row; any other count is thrown
					// and then logged by the catch block.
					int result = cmd.ExecuteNonQuery();
					if(result != 1)
					{
						string message = "ExecuteNonQuery returns wrong number " + result;
						EventLog.ReportError(message, CLASSNAME + "." + methodName);
						Exception ex = new Exception(message);
						throw ex;
					}
					// Reached only when the insert succeeds.
					cmd.Dispose();
				}
				catch(Exception ex)
				{
					// Every failure inside the try block ends here: its full text is logged and
					// the exception is swallowed, so the ReportStatusMessage overloads return
					// normally.
					EventLog.ReportError(ex.ToString(), CLASSNAME + "." + methodName);
				}
			}
		}

		/// <summary>
		/// Get the message in the given period.
		/// </summary>
		public static ArrayList ListStatusMessage(string startDate, string endDate, string source)
		{

			string methodName = "ListStatusMessage";

			ArrayList list = new ArrayList();

			using(AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				try
				{
					// Column order matters: ordinal 0 is MessageRef, and ordinals 1 to 6 are
					// Parameter1 to Parameter6, which the read loop reaches as i+1.
					string sql = "select MessageRef, Parameter1, Parameter2, Parameter3, Parameter4, Parameter5, Parameter6 ";
					
					sql += "from [StatusMessage] where [Source]=@Source and [CreatedDate] >=@StartDate";
					sql += " and [CreatedDate]<=@EndDate";

					SqlCommand command = (SqlCommand)context.CreateCommand(sql);
					// Null filters become empty strings. The dates are bound as NVarChar text, so
					// the server converts them when comparing with CreatedDate, and both ends of
					// the range are inclusive.
					command.Parameters.Add("@Source", SqlDbType.NVarChar).Value = source ?? "";
					command.Parameters.Add("@StartDate", SqlDbType.NVarChar).Value = startDate ?? "";
					command.Parameters.Add("@EndDate", SqlDbType.NVarChar).Value = endDate ?? "";

					SqlDataReader reader = command.ExecuteReader();

					while(reader.Read())
					{
						// A null column leaves its slot null, and string.Format renders a null
						// argument as empty text.
						string[] parameters = new string[MAXPARAMETER];
						for(int i = 0; i < MAXPARAMETER; i ++)
						{
							if(!reader.IsDBNull(i+1))
							{
								parameters[i] = reader.GetString(i+1);
							}
						}
						string messageRef = reader.GetString(0);
						messageRef.Trim();

						// The template is looked up again for each row; a missing definition
						// throws, which ends the loop while rows already formatted stay in the
						// list.
						string messageFormat = StringManager.GetString(STRINGBASEGUID, messageRef);
						
						if(messageFormat == null)
						{
							EventLog.ReportInfo("Message definition was not found.", CLASSNAME + "." + methodName);
							Exception ex = new Exception("Message definition was not found.");
							throw ex;
						}

						messageFormat.Trim();

						// The template is filled by position with the six values; "{0} of {1}"
						// with "3" and "5" gives "3 of 5".
						string message = string.Format(messageFormat, parameters);

						list.Add(message);
					}
				}
				catch(Exception ex)
				{
					// Only the exception message is logged; the method then returns whatever was
					// collected, which may be empty but is never null.
					EventLog.ReportError(ex.Message, CLASSNAME + "." + methodName);
				}
			}
			return list;
		}
	}
}
