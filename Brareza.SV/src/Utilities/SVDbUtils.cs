using System.Data;
using System.Data.OleDb;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// Helpers that create a parameter and add it to a command's parameter list.
	/// </summary>
	public class SVDbUtils
	{

		private SVDbUtils()
		{
		}

        /// <summary>
        /// Creates and adds a parameter to the command
        /// </summary>
        /// <param name="Command"></param>
		public static IDbDataParameter AddParameter( IDbCommand Command )
		{
			// The parameter comes from the command itself, so its type matches the command's
			// provider.
			IDbDataParameter Param = Command.CreateParameter( );
			Command.Parameters.Add( Param );
			
			return Param;
		}

        /// <summary>
        /// Creates and adds a parameter to the command
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ParameterName"></param>
        /// <param name="ParameterType"></param>
        /// <returns></returns>
		public static IDbDataParameter AddParameter( IDbCommand Command, string ParameterName, System.Data.DbType ParameterType )
		{
			// The name is set before the parameter is added; with a positional provider such as
			// OleDb the order in which parameters are added is what counts.
			IDbDataParameter Param = Command.CreateParameter( );
			Param.ParameterName = ParameterName;
			Param.DbType = ParameterType;
			Command.Parameters.Add( Param );
			
			return Param;
		}

        /// <summary>
        /// Creates and adds a parameter to the command
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ParameterName"></param>
        /// <param name="ParameterType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static IDbDataParameter AddParameter( IDbCommand Command, string ParameterName, System.Data.DbType ParameterType, object Value )
		{
			IDbDataParameter Param = Command.CreateParameter( );
			Param.ParameterName = ParameterName;
			Param.DbType = ParameterType;
			// A null Value is stored as it is; if a database null is needed, pass DBNull.Value.
			Param.Value = Value;
			Command.Parameters.Add( Param );
			
			return Param;
		}


	}
}
