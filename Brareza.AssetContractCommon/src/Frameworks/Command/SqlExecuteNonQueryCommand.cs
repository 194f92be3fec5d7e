/*
 * Command that runs a fixed SQL text as a non-query. Each Execute gets a database context and a
 * command, disposes both, and discards the affected-row count.
 */
namespace Brareza.AssetContractCommon.Frameworks.Command
{

    using System.Data;
    using Brareza.NS.ContextManagement;

    public class SqlExecuteNonQueryCommand : ICommand
	{
		protected string m_sql;

		public SqlExecuteNonQueryCommand(string sql)
		{
			m_sql = sql;
		}

		public void Execute( )
		{
			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				using ( IDbCommand cmd = context.CreateCommand(m_sql) )
				{
					cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
