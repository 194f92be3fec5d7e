/*
 * Wraps a SqlDataAdapter built from the given command, and forwards fill, schema, parameter and
 * update calls to it. Callers can hold the general DataAdapter type while the SQL Server adapter
 * does the work.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;


namespace Brareza.SV.Utilities.Database
{
	/// <summary>
	/// This essentially a wrapper class around the SqlDataAdapter.
	/// </summary>
	public class SVDataAdapter : System.Data.Common.DataAdapter
	{
		protected SqlDataAdapter m_daInternal = null;

		public SVDataAdapter (IDbCommand Command)
		{
			// A command that is not a SqlCommand becomes null here, so the inner adapter gets no
			// select command.
			m_daInternal = new SqlDataAdapter( Command as SqlCommand );
		}

		public override int Fill(DataSet dataSet)
		{
			return m_daInternal.Fill( dataSet );
		}

		public int Fill( DataTable dataTable )
		{
			return m_daInternal.Fill( dataTable );
		}

		/// <summary>
		/// srcTable is the source table name used to map the result into the DataSet.
		/// </summary>
		public int Fill(DataSet dataSet, string srcTable)
		{
			return m_daInternal.Fill( dataSet, srcTable );
		}

		public override DataTable[] FillSchema( DataSet dataSet, SchemaType schemaType )
		{
			return m_daInternal.FillSchema( dataSet, schemaType );
		}

		public override IDataParameter[] GetFillParameters()
		{
			return m_daInternal.GetFillParameters();
		}
		
		public override int Update(DataSet dataSet)
		{
			return m_daInternal.Update( dataSet );
		}
	}
}
