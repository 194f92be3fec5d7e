using System;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Resources;
using System.Data;

namespace Brareza.SV.Utilities
{
	public class Utilities
	{
		protected static ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(Utilities));

		public Utilities()
		{
		}

		public static int GetTaskCountForProgram(Guid ProgramGuid)
		{
			int intResult = 0;

			try
			{	
				
				// OleDb binds parameters by position, so the two Add calls must follow the order
				// of the placeholders.
				string strSQL = "SELECT COUNT(*) FROM ItemReference Where ChildItemGuid = @Guid and UPPER(Hint) = UPPER(@Hint)";

				// With OleDb, parameter names are ignored, so the repeated name has no effect on
				// binding.
				using(Brareza.NS.ContextManagement.DatabaseContext dbc = Brareza.NS.ContextManagement.DatabaseContext.GetContext(false))
				{
					IDbCommand Command = dbc.CreateCommand(strSQL);
					System.Data.OleDb.OleDbParameter pa;
					pa = new System.Data.OleDb.OleDbParameter("paramGuid", System.Data.DbType.Guid );
					pa.Value = ProgramGuid;

					Command.Parameters.Add(pa);

					pa = new System.Data.OleDb.OleDbParameter("paramGuid", System.Data.DbType.Guid);
					pa.Value = AdvertisementItem.ProgramReferenceHint;

					Command.Parameters.Add(pa);

					object objResult = Command.ExecuteScalar();
					if(objResult != null)
					{
						intResult = (int) objResult;
					}
				}
			}
			catch(Exception e)
			{
				// Errors are swallowed and the method returns 0, which cannot be told apart from
				// no tasks.
				string strMessage = e.Message;
			}

			return intResult;			
		}
	}
}
