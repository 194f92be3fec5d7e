/*
 * Static wrappers for the currency-conversion records of the database. Add, update and delete each
 * call a stored procedure; a read selects rows from Inv_Currency_Conversion for a comma-separated
 * list of row IDs. Each call obtains its own DatabaseContext and disposes it at the end of a using
 * block, so there is no state shared between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace Brareza.AssetContractCommon.Utilities
{
	public class CurrencyConversionHelper
	{
		/// <summary>
		/// Runs dbo.spAddCurrencyConversionRecord with the row ID, data class, currency and
		/// exchange rate bound as named parameters.
		/// </summary>
		public static void AddCurrencyConversionRecord( Guid ResourceGuid, Guid RowID, Guid DataClassGuid, Guid CurrencyGuid, double ExchangeRate)
		{
			using (DatabaseContext aContext = DatabaseContext.GetContext()) 
			{
				SqlCommand comm = (SqlCommand)aContext.CreateCommand("dbo.spAddCurrencyConversionRecord");		
				comm.CommandType = CommandType.StoredProcedure;		

				// Add the parameters utilized in the Stored Procedure
				comm.Parameters.AddWithValue("@RowID", RowID);
				comm.Parameters.AddWithValue("@DataClassGuid", DataClassGuid);
				comm.Parameters.AddWithValue("@CurrencyGuid", CurrencyGuid);
				comm.Parameters.AddWithValue("@ExchangeRate", ExchangeRate);

				// execute method
				comm.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Binds the same parameter set as the add method, but calls
		/// dbo.spUpdateCurrencyConversionRecord.
		/// </summary>
		public static void UpdateCurrencyConversionRecord( Guid ResourceGuid, Guid RowID, Guid DataClassGuid, Guid CurrencyGuid, double ExchangeRate)
		{
			using (DatabaseContext aContext = DatabaseContext.GetContext()) 
			{
				SqlCommand comm = (SqlCommand)aContext.CreateCommand("dbo.spUpdateCurrencyConversionRecord");		
				comm.CommandType = CommandType.StoredProcedure;		

				// Add the parameters utilized in the Stored Procedure
				comm.Parameters.AddWithValue("@RowID", RowID);
				comm.Parameters.AddWithValue("@DataClassGuid", DataClassGuid);
				comm.Parameters.AddWithValue("@CurrencyGuid", CurrencyGuid);
				comm.Parameters.AddWithValue("@ExchangeRate", ExchangeRate);

				// execute method
				comm.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// A blank or whitespace-only string does nothing. Text that is not a valid GUID throws
		/// from the Guid constructor, and a null string throws at Trim.
		/// </summary>
		public static void DeleteCurrencyConversionRecord( string RowIDString )
		{
			if ( RowIDString.Trim() != "" )
				DeleteCurrencyConversionRecord( new Guid(RowIDString) );
		}

		/// <summary>
		/// Calls dbo.spDeleteCurrencyConversionRecord with the RowID as its only parameter.
		/// </summary>
		public static void DeleteCurrencyConversionRecord( Guid RowID )
		{
			using (DatabaseContext aContext = DatabaseContext.GetContext()) 
			{
				SqlCommand comm = (SqlCommand)aContext.CreateCommand("dbo.spDeleteCurrencyConversionRecord");		
				comm.CommandType = CommandType.StoredProcedure;		

				// Add the parameters utilized in the Stored Procedure
				comm.Parameters.AddWithValue("@RowID", RowID);
				// execute method
				comm.ExecuteNonQuery();
			}
		}

		public static DataTable GetCurrencyConversionRecords( string RowIDsInStr )
		{
			using (DatabaseContext aContext = DatabaseContext.GetContext()) 
			{
				string strSQL = "select * from Inv_Currency_Conversion where RowID in (select str from fnListToTable(@RowIDs, ','))";

				SqlDataAdapter da = aContext.CreateDataAdapter(strSQL) as SqlDataAdapter;
				da.SelectCommand.Parameters.AddWithValue("@RowIDs", RowIDsInStr ?? string.Empty);
				DataSet ds = new DataSet();
				da.Fill(ds);

				// Returns the query's single result set, with every column of the matching rows.
				return ds.Tables[0];
			}

		}
	}

}
